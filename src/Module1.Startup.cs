using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace iCopyBot
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LanguageSupport { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _GCHandle_ { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ip { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct iq { }

    internal enum __enative_startup_state
    {
        __uninitialized,
        __initializing,
        __initialized
    }

    internal class Progress
    {
        internal enum State
        {
            Indeterminate
        }
    }

    internal class ThisModule
    {
    }

    internal partial class Module1
    {
        // Domain start-up finished; domain torn down; this is the default domain.
        internal static uint pe;
        internal static int os;
        internal static bool ox;
        internal static Progress.State ph, pc, pk, ov;
        // Per-process part up; native part up; native part started by this module; domains loaded.
        internal static bool pn, pp, pt;
        internal static int pq;
        // Never set: no DllMain runs here.
        internal static uint __native_dllmain_reason = 4294967295U, __native_vcclrit_reason = 4294967295U;
        internal static __enative_startup_state __native_startup_state;
        // The module lock's handle and its reference count.
        internal static unsafe void* qa;
        internal static int qb;
        // Process and domain exit lists: capacity in 4-byte entries, start and end.
        internal static uint px, __exit_list_size_app_domain;
        internal static unsafe void* py, pz, __onexitbegin_app_domain, __onexitend_app_domain;

        static unsafe Module1()
        {
            dlh();
            dli();
            dlj();
            dlk();
            dll();
            dlm();
            dln();
            LanguageSupport l;
            dmb(&l);
            try
            {
                dma(&l);
            }
            finally
            {
                dmc(&l);
            }
        }

        internal static unsafe void dlu(LanguageSupport* c)
        {
            ox = AppDomain.CurrentDomain.IsDefaultAppDomain();
            if (dlf())
            {
                dlp(c);
            }
            _initatexit_app_domain();
            pe = 1U;
            dlt(c);
        }

        internal static void dlg()
        {
            if (!dlb())
            {
                throw new InvalidOperationException("Managed code cannot start during DLL attach or detach.");
            }
            pp = true;
            if (__native_startup_state == __enative_startup_state.__uninitialized)
            {
                // The module's native initializers are its managed statics, already run by now.
                pt = true;
                __native_startup_state = __enative_startup_state.__initialized;
            }
            _initatexit_m();
            duc();
            pn = true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool dld()
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool dle()
        {
            return true;
        }

        internal static unsafe void dlx()
        {
            if (pn || pp)
            {
                dlw(null);
            }
        }

        internal static unsafe void dmj(object value)
        {
            if (qa == null)
            {
                qa = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
                return;
            }
            GCHandle gchandle = GCHandle.FromIntPtr(new IntPtr(qa));
            gchandle.Target = value;
        }

        internal static object dmk()
        {
            ValueType handle = dmi();
            return handle == null ? null : ((GCHandle)handle).Target;
        }

        internal static unsafe void dml()
        {
            if (qa != null)
            {
                GCHandle.FromIntPtr(new IntPtr(qa)).Free();
                qa = null;
            }
        }

        internal static unsafe int _atexit_m(delegate*<void> func)
        {
            int result = -1;
            if (dmo())
            {
                if (py != null)
                {
                    long used = (byte*)pz - (byte*)py;
                    // The block holds px entries of 4 bytes; an entry here is pointer-sized.
                    if (used + sizeof(void*) > px * 4L)
                    {
                        py = Marshal.ReAllocHGlobal(new IntPtr(py), new IntPtr(px * 8L)).ToPointer();
                        pz = (byte*)py + used;
                        px *= 2U;
                    }
                    *(void**)pz = _encode_pointer(func);
                    pz = (void**)pz + 1;
                    result = 0;
                }
                dmp();
            }
            return result;
        }

        internal static unsafe void _exit_callback()
        {
            _run_exit_list(ref py, ref pz);
        }

        internal static unsafe void _app_exit_callback()
        {
            _run_exit_list(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
        }

        // Runs an exit list newest first (_encode_pointer leaves its entries as they are), frees its
        // block and releases the list's reference to the module lock.
        static unsafe void _run_exit_list(ref void* begin, ref void* end)
        {
            if (begin == null)
            {
                return;
            }
            for (void** f = (void**)end; --f >= (void**)begin;)
            {
                ((delegate*<void>)*f)();
            }
            Marshal.FreeHGlobal(new IntPtr(begin));
            begin = end = null;
            dmr();
        }

        internal static void fag(string message, Exception innerException)
        {
            throw new InvalidOperationException(message, innerException);
        }

        internal static void fai(Exception innerException, Exception nestedException)
        {
            throw new AggregateException("The module failed to load, and undoing the load failed too.\n",
                Array.FindAll(new[] { innerException, nestedException }, e => e != null));
        }

        internal static void faj(EventHandler handler)
        {
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }
}
