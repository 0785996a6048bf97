// Stand-in for the music library's classes and the phone database's track record: the module only keeps
// references to them and hands their pointers on, so no member is written here.
using System.Runtime.InteropServices;

namespace iTlibX
{
    internal class iTunesLibrary
    {
    }

    internal class Playlist
    {
    }
}

namespace iCopyBot
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct _Itdb_Track { }
}
