// Stand-in for the C++ library's wide string and the GUI toolkit's string, character and translation
// members. The wide string is a real growable UTF-16 buffer on the C runtime heap: pointer, length and
// capacity, where all zero is the empty string. No message catalog is loaded here, so no translations are set.
using System;
using System.Runtime.InteropServices;

namespace iCopyBot.std
{
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal unsafe struct wstring
    {
        internal char* p;
        internal uint n, cap;
    }
}

namespace iCopyBot
{
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct wxString
    {
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ConvertedBuffer { }
        [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct __non_rtti_object { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct wxUniChar { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct wxTranslations { }

    internal partial class Module1
    {
        internal const uint npos = uint.MaxValue;

        static unsafe void wset(std.wstring* s, string v)
        {
            if (s->p == null || v.Length >= s->cap)
            {
                free(s->p);
                s->cap = Math.Max((uint)v.Length + 1U, s->cap * 2U);
                s->p = (char*)calloc(s->cap, 2U);
            }
            fixed (char* v2 = v)
            {
                for (int i = 0; i <= v.Length; i++)
                {
                    s->p[i] = v2[i];
                }
            }
            s->n = (uint)v.Length;
        }

        static unsafe string wget(std.wstring* s)
        {
            return new string(WideChars(s), 0, (int)s->n);
        }

        internal static unsafe void WideAssign(std.wstring* c, std.wstring* r)
        {
            wset(c, wget(r));
        }

        internal static unsafe void WideAssign(std.wstring* c, char* pwz)
        {
            wset(c, new string(pwz));
        }

        internal static unsafe void WideClear(std.wstring* c)
        {
            wset(c, "");
        }

        internal static unsafe char* WideChars(std.wstring* c)
        {
            if (c->p == null)
            {
                wset(c, "");
            }
            return c->p;
        }

        internal static unsafe uint WideLength(std.wstring* c)
        {
            return c->n;
        }

        internal static unsafe void WideAppend(std.wstring* c, std.wstring* r)
        {
            wset(c, wget(c) + wget(r));
        }

        internal static unsafe bool WideIsEmpty(std.wstring* c)
        {
            return c->n == 0U;
        }

        /// <summary>
        /// A pos past the string's end, npos included (it becomes -1 as an int), throws
        /// ArgumentOutOfRangeException in this stub, while std::wstring::find returns npos.
        /// </summary>
        internal static unsafe uint WideFind(std.wstring* c, std.wstring* sub, uint pos)
        {
            int i = wget(c).IndexOf(wget(sub), (int)pos, StringComparison.Ordinal);
            return i < 0 ? npos : (uint)i;
        }

        internal static unsafe void WideErase(std.wstring* c, uint pos, uint len)
        {
            wset(c, wget(c).Remove((int)pos, (int)Math.Min(len, c->n - pos)));
        }

        internal static unsafe int StringCompare(wxString* c, char* s)
        {
            return Math.Sign(string.CompareOrdinal(wget((std.wstring*)c), new string(s)));
        }

        internal static unsafe int StringCompare(wxString* c, wxString* s)
        {
            return Math.Sign(string.CompareOrdinal(wget((std.wstring*)c), wget((std.wstring*)s)));
        }

        internal static unsafe void StringGetChar(wxString* c, wxUniChar* e, uint n)
        {
            *(int*)e = WideChars((std.wstring*)c)[n];
        }

        internal static unsafe char* StringBuffer(wxString* c)
        {
            return WideChars((std.wstring*)c);
        }

        internal static unsafe wxTranslations* CurrentTranslations()
        {
            return null;
        }

        internal static unsafe wxString* TranslateString(wxTranslations* t, wxString* str, wxString* domain)
        {
            return str;
        }

        internal static unsafe wxString* UntranslatedString(wxString* str)
        {
            return str;
        }
    }
}
