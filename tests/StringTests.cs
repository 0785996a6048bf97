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
            Module1.dnq(&s, p);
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
        Module1.dnu(&s, &tail);
        Assert.Equal(11U, Module1.dnt(&s));
        Assert.Equal(6, Module1.dnr(&s, &word));
        Assert.Equal(-1, Module1.dnr(&s, &none));

        wxString same = default(wxString), swapped = Wx.Of("Hello Wordl");
        Module1.dnq(&same, &s);
        Assert.True(Module1.dny(&s, &same));
        Assert.False(Module1.dnz(&s, &same));
        Assert.False(Module1.dny(&s, &swapped));
        Assert.True(Module1.dnz(&s, &swapped));
        Assert.True(Module1.dnz(&s, &word));
        fixed (char* p = "Hello World", q = "Hello Wordl")
        {
            Assert.True(Module1.dny(&s, p));
            Assert.False(Module1.dnz(p, &s));
            Assert.False(Module1.dny(&s, q));
            Assert.True(Module1.dnz(q, &s));
        }

        wxUniChar c;
        Assert.True(Module1.dnf(Module1.dno(&s, &c, 6U), 'W'));
        Assert.False(Module1.dnf(&c, 'w'));

        Module1.dye(&s, 0U, 6U);
        Assert.Equal("World", new string(Module1.dnp(&s)));
        Module1.dnq(&s, (char*)null);
        Assert.True(Module1.dnl(&s));
        Module1.dnu(&s, &word);
        Module1.dnm(&s);
        Assert.True(Module1.dnl(&s));
        Assert.Equal("", new string(Module1.dnp(&s)));
    }

    [Fact]
    public void CopiesAndJoinsWideCStrings()
    {
        wxString heap = Wx.Of("abc");
        char* buffer = stackalloc char[8];
        // From the string's heap buffer into this stack buffer, far apart on a 64-bit host.
        Assert.Equal("abc", new string(Module1.wxStrcpy(buffer, Module1.dnp(&heap))));
        fixed (char* x = "xxxxxxx")
        {
            Module1.wxStrcpy(buffer, x);
        }
        Module1.wxStrncpy(buffer, &heap, 2U);
        Assert.Equal("abxxxxx", new string(buffer));
        Module1.wxStrncpy(buffer, &heap, 5U);
        Assert.Equal("abc\0\0xx", new string(buffer, 0, 7));

        buffer[0] = '\0';
        Assert.Equal(0U, Module1.wxStrlen(buffer));
        Module1.wxStrcat(buffer, &heap);
        Assert.Equal(3U, Module1.wxStrlen(buffer));
        Module1.wxStrcat(buffer, Module1.wxStrcpy(buffer + 4, &heap));
        Assert.Equal("abcabc", new string(buffer));
        Assert.Equal(6U, Module1.wxStrlen(buffer));
    }

    [Fact]
    public void GivesTheStringBackWhileNoTranslationsAreSet()
    {
        wxString text = Wx.Of("Open"), domain = default(wxString);
        Assert.Equal("Open", new string(Module1.dnp(Module1.wxGetTranslation(&text, &domain))));
    }

    [Fact]
    public void HashesAKeyOverAllOfItsUtf8Bytes()
    {
        fixed (char* three = "\u65e5\u672c\u8a9e", two = "\u65e5\u672c", empty = "")
        {
            Assert.Equal(0xb09a2deU, Module1.dwz(three));
            Assert.NotEqual(Module1.dwz(two), Module1.dwz(three));
            Assert.Equal(0U, Module1.dwz(empty));
        }
    }

    [Fact]
    public void DecodesHexDigitsAndBase64Groups()
    {
        foreach (string digit in new[] { "00", "99", "a10", "f15", "A10", "F15", "g0" })
        {
            Assert.Equal(int.Parse(digit.Substring(1)), Module1.HexToNum(digit[0]));
        }

        byte[] man = Encoding.ASCII.GetBytes("TWFu"), padded = Encoding.ASCII.GetBytes("TQ=="), decoded = new byte[3];
        fixed (byte* m = man, p = padded, d = decoded)
        {
            Module1.UnBase64(m, d);
            Assert.Equal("Man", Encoding.ASCII.GetString(decoded));
            Module1.UnBase64(p, d);
            Assert.Equal(new byte[] { 0x4d, 0, 0 }, decoded);
            Module1.UnBase64(null, d);
            Assert.Equal(new byte[] { 0x4d, 0, 0 }, decoded);
        }
    }
}
