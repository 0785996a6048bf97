/*
 * Exercises the module's wide-string helpers: building, searching, comparing and clearing a
 * wxString, C-style copy and concatenation into a stack buffer, translation lookup, key hashing,
 * and hex and base64 decoding. Wx.Of pins a managed string and assigns its characters to a zeroed
 * wxString, and each test then chains calls on such values, so every check depends on the state
 * the earlier calls left.
 */
using System.Text;
using iCopyBot;
using Xunit;

internal static unsafe class Wx
{
    internal static wxString Of(string text)
    {
        wxString s = default(wxString);
        fixed (char* p = text)
        {
            Module1.StringAssign(&s, p);
        }
        return s;
    }
}

public unsafe class StringTests
{
    [Fact]
    public void BuildsSearchesComparesAndClearsAString()
    {
        wxString s = Wx.Of("Hello"), tail = Wx.Of(" World"), word = Wx.Of("World"), none = Wx.Of("xyz");
        Module1.StringAppend(&s, &tail);
        // "Hello" plus " World" is 11 characters with "World" starting at index 6; a substring
        // that is not there gives -1.
        Assert.Equal(11U, Module1.StringLength(&s));
        Assert.Equal(6, Module1.StringFind(&s, &word));
        Assert.Equal(-1, Module1.StringFind(&s, &none));

        // swapped differs from s only in its last two characters, so equality has to compare the
        // whole text, not just the length.
        wxString same = default(wxString), swapped = Wx.Of("Hello Wordl");
        Module1.StringAssign(&same, &s);
        Assert.True(Module1.StringEquals(&s, &same));
        Assert.False(Module1.StringDiffers(&s, &same));
        Assert.False(Module1.StringEquals(&s, &swapped));
        Assert.True(Module1.StringDiffers(&s, &swapped));
        Assert.True(Module1.StringDiffers(&s, &word));
        fixed (char* p = "Hello World", q = "Hello Wordl")
        {
            Assert.True(Module1.StringEquals(&s, p));
            Assert.False(Module1.StringDiffers(p, &s));
            Assert.False(Module1.StringEquals(&s, q));
            Assert.True(Module1.StringDiffers(q, &s));
        }

        wxUniChar c;
        // StringCharAt fills c and returns its address, so the same c is checked again below; the
        // match is case-sensitive.
        Assert.True(Module1.UniCharEquals(Module1.StringCharAt(&s, &c, 6U), 'W'));
        Assert.False(Module1.UniCharEquals(&c, 'w'));

        Module1.StringRemove(&s, 0U, 6U);
        Assert.Equal("World", new string(Module1.StringChars(&s)));
        Module1.StringAssign(&s, (char*)null);
        Assert.True(Module1.StringIsEmpty(&s));
        Module1.StringAppend(&s, &word);
        Module1.StringClear(&s);
        Assert.True(Module1.StringIsEmpty(&s));
        Assert.Equal("", new string(Module1.StringChars(&s)));
    }

    [Fact]
    public void CopiesAndJoinsWideCStrings()
    {
        wxString heap = Wx.Of("abc");
        char* buffer = stackalloc char[8];
        // From the string's heap buffer into this stack buffer, far apart on a 64-bit host.
        Assert.Equal("abc", new string(Module1.wxStrcpy(buffer, Module1.StringChars(&heap))));
        fixed (char* x = "xxxxxxx")
        {
            Module1.wxStrcpy(buffer, x);
        }
        // Copying 2 characters writes no terminator, so the x's beyond stay; copying 5 writes
        // "abc" and zero-fills the next two slots, leaving the last two x's.
        Module1.wxStrncpy(buffer, &heap, 2U);
        Assert.Equal("abxxxxx", new string(buffer));
        Module1.wxStrncpy(buffer, &heap, 5U);
        Assert.Equal("abc\0\0xx", new string(buffer, 0, 7));

        buffer[0] = '\0';
        Assert.Equal(0U, Module1.wxStrlen(buffer));
        Module1.wxStrcat(buffer, &heap);
        Assert.Equal(3U, Module1.wxStrlen(buffer));
        // wxStrcpy returns its destination, so the copy made at buffer+4 is what gets appended to
        // the "abc" already in buffer.
        Module1.wxStrcat(buffer, Module1.wxStrcpy(buffer + 4, &heap));
        Assert.Equal("abcabc", new string(buffer));
        Assert.Equal(6U, Module1.wxStrlen(buffer));
    }

    [Fact]
    public void GivesTheStringBackWhileNoTranslationsAreSet()
    {
        wxString text = Wx.Of("Open"), domain = default(wxString);
        // With a zeroed domain and no translations set, the lookup hands back the same text.
        Assert.Equal("Open", new string(Module1.StringChars(Module1.wxGetTranslation(&text, &domain))));
    }

    [Fact]
    public void HashesAKeyOverAllOfItsUtf8Bytes()
    {
        fixed (char* three = "\u65e5\u672c\u8a9e", two = "\u65e5\u672c", empty = "")
        {
            // A different hash for the two-character prefix shows that every UTF-8 byte counts,
            // and an empty key hashes to 0.
            Assert.Equal(0xb09a2deU, Module1.HashKey(three));
            Assert.NotEqual(Module1.HashKey(two), Module1.HashKey(three));
            Assert.Equal(0U, Module1.HashKey(empty));
        }
    }

    [Fact]
    public void DecodesHexDigitsAndBase64Groups()
    {
        foreach (string digit in new[] { "00", "99", "a10", "f15", "A10", "F15", "g0" })
        {
            // Each case is a character followed by its expected value: hex digits in either case
            // map to 0–15, and a non-hex character such as 'g' maps to 0.
            Assert.Equal(int.Parse(digit.Substring(1)), Module1.HexToNum(digit[0]));
        }

        byte[] man = Encoding.ASCII.GetBytes("TWFu"), padded = Encoding.ASCII.GetBytes("TQ=="), decoded = new byte[3];
        fixed (byte* m = man, p = padded, d = decoded)
        {
            Module1.UnBase64(m, d);
            Assert.Equal("Man", Encoding.ASCII.GetString(decoded));
            // Each padding '=' decodes to a zero byte; a null input leaves the output untouched,
            // so it still holds the previous result.
            Module1.UnBase64(p, d);
            Assert.Equal(new byte[] { 0x4d, 0, 0 }, decoded);
            Module1.UnBase64(null, d);
            Assert.Equal(new byte[] { 0x4d, 0, 0 }, decoded);
        }
    }
}
