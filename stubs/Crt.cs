// Stand-in for the C runtime and the Windows calls the module makes: a heap, wcsncpy, the exit and
// pointer-encoding hooks, WideCharToMultiByte and SendMessageW. The module keeps heap pointers in
// 4-byte slots, so the heap is one region mapped below 2 GB for each application domain (statics are
// per domain); each block has its size in the 8 bytes before it, and a freed block is handed out
// again for the next request of that size.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace iCopyBot
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct HWND__ { }

    internal partial class Module1
    {
        const int heapSize = 64 << 20;
        static unsafe byte* heapTop = mapLow();
        static unsafe readonly byte* heapEnd = heapTop == null ? null : heapTop + heapSize;
        static readonly Dictionary<uint, Stack<IntPtr>> freeBlocks = new Dictionary<uint, Stack<IntPtr>>();

        [DllImport("libc")]
        static extern unsafe void* mmap(void* addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

        [DllImport("libc")]
        static extern unsafe int munmap(void* addr, UIntPtr length);

        // The first free region from 256 MB up that ends below 2 GB; another domain's heap may
        // already stand at a lower one. None left: an empty heap, whose calloc returns null.
        static unsafe byte* mapLow()
        {
            for (long at = 0x10000000; at + heapSize <= 0x80000000L; at += heapSize)
            {
                byte* p = (byte*)mmap((void*)at, (UIntPtr)heapSize, 3, 0x22, -1, IntPtr.Zero);
                if (p == (byte*)at)
                {
                    return p;
                }
                munmap(p, (UIntPtr)heapSize);
            }
            return null;
        }

        internal static unsafe void* calloc(uint num, uint size)
        {
            uint bytes = (num * size + 7U) & ~7U;
            byte* p;
            lock (freeBlocks)
            {
                if (freeBlocks.TryGetValue(bytes, out Stack<IntPtr> blocks) && blocks.Count > 0)
                {
                    p = (byte*)blocks.Pop();
                }
                else
                {
                    if (heapTop + 8 + bytes > heapEnd)
                    {
                        return null;
                    }
                    *(uint*)heapTop = bytes;
                    p = heapTop + 8;
                    heapTop = p + bytes;
                }
            }
            for (uint i = 0; i < bytes; i++)
            {
                p[i] = 0;
            }
            return p;
        }

        internal static unsafe void free(void* p)
        {
            if (p == null)
            {
                return;
            }
            uint bytes = *(uint*)((byte*)p - 8);
            lock (freeBlocks)
            {
                if (!freeBlocks.TryGetValue(bytes, out Stack<IntPtr> blocks))
                {
                    freeBlocks[bytes] = blocks = new Stack<IntPtr>();
                }
                blocks.Push((IntPtr)p);
            }
        }

        internal static unsafe char* wcsncpy(char* dest, char* src, uint n)
        {
            uint i = 0;
            for (; i < n && src[i] != '\0'; i++)
            {
                dest[i] = src[i];
            }
            for (; i < n; i++)
            {
                dest[i] = '\0';
            }
            return dest;
        }

        // No native exit functions are registered here.
        internal static void _cexit()
        {
        }

        // No pointer encoding here: the pointer comes back as it is.
        internal static unsafe void* _encode_pointer(void* ptr)
        {
            return ptr;
        }

        // Converts through the terminator when cchWideChar is -1; writes the whole characters that
        // fit and returns the bytes written, or 0 when not all of them fit.
        internal static unsafe int WideCharToMultiByte(uint CodePage, uint dwFlags, char* lpWideCharStr, int cchWideChar, sbyte* lpMultiByteStr, int cbMultiByte, int lpDefaultChar, int lpUsedDefaultChar)
        {
            Encoding encoding = Encoding.GetEncoding((int)CodePage);
            int count = cchWideChar == -1 ? (int)wxStrlen(lpWideCharStr) + 1 : cchWideChar;
            int written = 0;
            for (int i = 0; i < count;)
            {
                int units = char.IsHighSurrogate(lpWideCharStr[i]) && i + 1 < count ? 2 : 1;
                int bytes = encoding.GetByteCount(lpWideCharStr + i, units);
                if (written + bytes > cbMultiByte)
                {
                    return 0;
                }
                encoding.GetBytes(lpWideCharStr + i, units, (byte*)lpMultiByteStr + written, bytes);
                written += bytes;
                i += units;
            }
            return written;
        }

        // No windows here: every message goes unhandled.
        internal static unsafe int SendMessageW(HWND__* hWnd, uint Msg, uint wParam, int lParam)
        {
            return 0;
        }
    }
}
