// Loads the module and runs a few of its jobs on the words given:
//   Example.exe FIRST SECOND BASE64GROUP
using System;
using System.Text;
using iCopyBot;

internal static unsafe class Program
{
    private static void Main(string[] args)
    {
        Console.WriteLine("module started: " + (Module1.domainStarted == 1U));

        // Both strings start all zero and are only reached through their addresses, since every
        // module call here takes pointers.
        wxString text = default(wxString), second = default(wxString);
        // The character pointers stay pinned only inside this block; the space after args[0] is
        // what separates the two words in the text that the equality check below expects.
        fixed (char* first = args[0] + " ", word = args[1])
        {
            Module1.StringAssign(&text, first);
            Module1.StringAssign(&second, word);
        }
        Module1.StringAppend(&text, &second);
        Console.WriteLine("built: \"" + new string(Module1.StringChars(&text)) + "\", length " + Module1.StringLength(&text));
        Console.WriteLine("\"" + args[1] + "\" found at " + Module1.StringFind(&text, &second));
        fixed (char* both = args[0] + " " + args[1], alone = args[0])
        {
            Console.WriteLine("equals \"" + args[0] + " " + args[1] + "\": " + Module1.StringEquals(&text, both));
            Console.WriteLine("equals \"" + args[0] + "\": " + Module1.StringEquals(&text, alone));
        }

        // The "x7" format gives lowercase hex padded with zeros to at least seven digits.
        Console.WriteLine("hash of \"" + new string(Module1.StringChars(&text)) + "\": 0x" + Module1.HashKey(Module1.StringChars(&text)).ToString("x7"));

        byte[] group = Encoding.ASCII.GetBytes(args[2]);
        // Three bytes is what one four-character Base64 group decodes to.
        byte* decoded = stackalloc byte[3];
        fixed (byte* g = group)
        {
            Module1.UnBase64(g, decoded);
        }
        Console.WriteLine("Base64 \"" + args[2] + "\" decodes to " + BitConverter.ToString(new[] { decoded[0], decoded[1], decoded[2] }));

        Song song = default(Song);
        fixed (char* name = "/Music/" + args[0] + " - " + args[1] + ".mp3")
        {
            Module1.SetSongFileName(&song, name);
        }
        Console.WriteLine("song file name: " + new string(Module1.GetSongFileName(&song)));
    }
}
