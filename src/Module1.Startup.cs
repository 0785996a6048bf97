/*
 * Starts the module once per application domain and keeps its exit lists and lock object. The
 * static constructor sets the domain flags, runs dlk, dll, dlm and dln, then hands a
 * LanguageSupport on the stack to StartModule and destroys it whether or not start-up throws.
 * StartDomain and StartNativeAndProcessParts mark their parts started through flags that
 * UninitializeLastDomain later reads. Functions registered with _atexit_m go into a heap block of
 * pointers grown under the module lock, and _exit_callback or _app_exit_callback runs a list once
 * and frees it.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace iCopyBot
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LanguageSupport { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _GCHandle_ { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LibraryRoot { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct PlaylistRoot { }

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
        internal static uint domainStarted;
        internal static int domainTornDown;
        internal static bool isDefaultDomain;
        internal static Progress.State ph, pc, pk, ov;
        // Per-process part up; native part up; native part started by this module; domains loaded.
        internal static bool processPartStarted, nativePartStarted, nativeStartedHere;
        internal static int loadedDomains;
        // Never set: no DllMain runs here.
        internal static uint __native_dllmain_reason = uint.MaxValue, __native_vcclrit_reason = uint.MaxValue;
        internal static __enative_startup_state __native_startup_state;
        // The module lock's handle and its reference count.
        internal static unsafe void* lockHandle;
        internal static int lockReferences;
        // Process and domain exit lists: capacity in 4-byte entries, start and end.
        internal static uint __exit_list_size, __exit_list_size_app_domain;
        internal static unsafe void* __onexitbegin_m, __onexitend_m, __onexitbegin_app_domain, __onexitend_app_domain;

        /// <summary>
        /// Runs before Module1's first use in each domain; if it throws, every later access to
        /// Module1 there raises TypeInitializationException.
        /// </summary>
        static unsafe Module1()
        {
            InitializeDomainStarted();
            InitializeDomainTornDown();
            InitializeIsDefaultDomain();
            dlk();
            dll();
            dlm();
            dln();
            LanguageSupport l;
            ConstructLanguageSupport(&l);
            try
            {
                StartModule(&l);
            }
            finally
            {
                DestroyLanguageSupport(&l);
            }
        }

        internal static unsafe void StartDomain(LanguageSupport* c)
        {
            isDefaultDomain = AppDomain.CurrentDomain.IsDefaultAppDomain();
            if (DefaultDomainNeedsInitialization())
            {
                InitializeDefaultDomain(c);
            }
            _initatexit_app_domain();
            // Set only after _initatexit_app_domain returns and before RegisterForUnload; the
            // example program reports start-up by testing this for 1.
            domainStarted = 1U;
            RegisterForUnload(c);
        }

        internal static void StartNativeAndProcessParts()
        {
            // Nothing is marked started when this throws.
            if (!IsSafeForManagedCode())
            {
                throw new InvalidOperationException("Managed code cannot start during DLL attach or detach.");
            }
            nativePartStarted = true;
            // Only a first start moves the state, straight from __uninitialized to __initialized;
            // if the state is already past __uninitialized, nativeStartedHere stays false.
            if (__native_startup_state == __enative_startup_state.__uninitialized)
            {
                // The module's native initializers are its managed statics, already run by now.
                nativeStartedHere = true;
                __native_startup_state = __enative_startup_state.__initialized;
            }
            _initatexit_m();
            InitializePhoneConnection();
            // Set last: if _initatexit_m or InitializePhoneConnection throws, nativePartStarted is
            // already true, so UninitializeLastDomain still tears down.
            processPartStarted = true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool HasPerProcessPart()
        {
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static bool HasNativePart()
        {
            return true;
        }

        internal static unsafe void UninitializeLastDomain()
        {
            if (processPartStarted || nativePartStarted)
            {
                UninitializeDefaultDomain(null);
            }
        }

        internal static unsafe void SetLockObject(object value)
        {
            // The first call allocates a normal handle, which keeps value alive until
            // FreeLockHandle; later calls retarget that handle instead of allocating another.
            if (lockHandle == null)
            {
                lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
                return;
            }
            GCHandle gchandle = GCHandle.FromIntPtr(new IntPtr(lockHandle));
            gchandle.Target = value;
        }

        internal static object GetLockObject()
        {
            ValueType handle = GetLockHandle();
            return handle == null ? null : ((GCHandle)handle).Target;
        }

        internal static unsafe void FreeLockHandle()
        {
            if (lockHandle != null)
            {
                GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
                // Clearing the pointer makes a second call do nothing and lets SetLockObject
                // allocate anew.
                lockHandle = null;
            }
        }

        internal static unsafe int _atexit_m(delegate*<void> func)
        {
            int result = -1;
            // Returns -1 when the lock cannot be entered or the list was never set up, and 0 once
            // func is stored.
            if (EnterLock())
            {
                if (__onexitbegin_m != null)
                {
                    long used = (byte*)__onexitend_m - (byte*)__onexitbegin_m;
                    // The block holds __exit_list_size entries of 4 bytes; an entry here is
                    // pointer-sized.
                    if (used + sizeof(void*) > __exit_list_size * 4L)
                    {
                        // Worked case with 8-byte pointers: a size of 32 means 128 bytes; with 16
                        // entries, used is 128 and 128 + 8 exceeds it, so the block becomes 32 * 8
                        // = 256 bytes and the size becomes 64, doubling the capacity.
                        __onexitbegin_m = Marshal.ReAllocHGlobal(new IntPtr(__onexitbegin_m), new IntPtr(__exit_list_size * 8L)).ToPointer();
                        // ReAllocHGlobal may move the block, so the end is rebuilt from the saved
                        // byte offset.
                        __onexitend_m = (byte*)__onexitbegin_m + used;
                        __exit_list_size *= 2U;
                    }
                    *(void**)__onexitend_m = _encode_pointer(func);
                    __onexitend_m = (void**)__onexitend_m + 1;
                    result = 0;
                }
                ExitLock();
            }
            return result;
        }

        internal static unsafe void _exit_callback()
        {
            _run_exit_list(ref __onexitbegin_m, ref __onexitend_m);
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
            // f starts one past the last entry and is decremented before each call, so entries A,
            // B, C run as C, B, A, and the loop stops once f drops below begin.
            for (void** f = (void**)end; --f >= (void**)begin;)
            {
                ((delegate*<void>)*f)();
            }
            Marshal.FreeHGlobal(new IntPtr(begin));
            // Both pointers are cleared, so a second run returns at the null check and _atexit_m
            // stops accepting entries for the process list.
            begin = end = null;
            ReleaseLockReference();
        }

        internal static void ThrowLoadError(string message, Exception innerException)
        {
            throw new InvalidOperationException(message, innerException);
        }

        internal static void ThrowUndoLoadError(Exception innerException, Exception nestedException)
        {
            // AggregateException rejects null inner exceptions, so only the non-null ones are
            // passed.
            throw new AggregateException("The module failed to load, and undoing the load failed too.\n",
                Array.FindAll(new[] { innerException, nestedException }, e => e != null));
        }

        internal static void RegisterUnloadHandler(EventHandler handler)
        {
            // The same handler is added to both events, so it must cope with being called by
            // either one.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }
}
