using System;
using System.IO;
using iCopyBot;
using Xunit;

public unsafe class LibraryTests
{
    [Fact]
    public void KeepsLibraryAndPlaylistReferences()
    {
        iTlibX.iTunesLibrary library = new iTlibX.iTunesLibrary(), other = new iTlibX.iTunesLibrary();
        LibraryRoot slot, copy;
        Module1.ConstructLibraryRoot(&slot, library);
        Assert.Same(library, Module1.GetLibrary(&slot));
        Assert.Same(library, Module1.ToLibrary(&slot));
        Module1.AssignLibraryRoot(&slot, other);
        Module1.ConstructLibraryRoot(&copy, null);
        Module1.AssignLibraryRoot(&copy, &slot);
        Assert.Same(other, Module1.ToLibrary(&copy));
        Module1.DestroyLibraryRoot(&slot);
        Module1.DestroyLibraryRoot(&copy);
        // Destroying a root leaves its 4-byte slot at zero.
        Assert.Equal(0, *(int*)&slot);

        iTlibX.Playlist playlist = new iTlibX.Playlist();
        PlaylistRoot list;
        // No constructor is called for the playlist root; its slot gets a handle directly, read as
        // a _GCHandle_ of the same 4 bytes.
        Module1.AllocHandle((_GCHandle_*)&list);
        Module1.AssignPlaylistRoot(&list, playlist);
        Assert.Same(playlist, Module1.GetPlaylist(&list));
        Assert.Same(playlist, Module1.ToPlaylist(&list));
        Module1.DestroyPlaylistRoot(&list);
        Assert.Equal(0, *(int*)&list);
    }

    [Fact]
    public void SongItemAndListRecordsReadWhatWasPutThere()
    {
        Song song = default(Song);
        fixed (char* name = "/Music/a.mp3")
        {
            Module1.SetSongFileName(&song, name);
        }
        Assert.Equal("/Music/a.mp3", new string(Module1.GetSongFileName(&song)));
        Module1.SetSongFileName(&song, null);
        Assert.Equal("", new string(Module1.GetSongFileName(&song)));
        Module1.SetSongTrackId(&song, 42);
        // Song keeps the track id at byte 312 and the track pointer at byte 304 of its 316 bytes.
        Assert.Equal(42, *(int*)((byte*)&song + 312));
        *(int*)((byte*)&song + 304) = 0x1000;
        Assert.True(Module1.GetSongTrack(&song) == (_Itdb_Track*)0x1000);

        ItemBase item = default(ItemBase);
        ListBase list = default(ListBase);
        C_ItemList items = default(C_ItemList);
        Assert.False(Module1.ech(&item));
        *((byte*)&item + 5) = 1;
        *(int*)((byte*)&list + 60) = 7;
        *(int*)((byte*)&items + 4) = 9;
        // The asserts tie ech to byte 5 of ItemBase, ecj to the int at byte 60 of ListBase, and
        // dub to the int at byte 4 of C_ItemList.
        Assert.True(Module1.ech(&item));
        Assert.Equal(7, Module1.ecj(&list));
        Assert.Equal(9, Module1.dub(&items));
    }

    [Fact]
    public void TheReaderFreesItsSongsAndTheirList()
    {
        CiTunesXml reader;
        // In a 64-bit process, the reader's 16 bytes serve as the pointer array: two 4-byte counts
        // and an 8-byte items pointer.
        Module1.ConstructArrayPtrVoid((wxArrayPtrVoid*)&reader);
        CLibSongInfo* first = (CLibSongInfo*)Module1.calloc(1U, 48U), second = (CLibSongInfo*)Module1.calloc(1U, 48U);
        Module1.AddLibrarySong((CiTunesLib*)&reader, first);
        Module1.AddLibrarySong((CiTunesLib*)&reader, second);
        wxBaseArrayPtrVoid* songs = (wxBaseArrayPtrVoid*)&reader;
        Assert.True(songs->count == 2U && songs->items[0] == first && songs->items[1] == second);

        Module1.DestroyLibraryReader(&reader);
        Assert.True(songs->count == 0U && songs->items == null);
        void* again = Module1.calloc(1U, 48U), again2 = Module1.calloc(1U, 48U);
        // The stub heap hands freed blocks of one size back last in, first out, so getting second
        // and then first back shows both songs were freed, first before second.
        Assert.True(again == second && again2 == first);
    }

    [Fact]
    public void DetectsThePhoneAndLooksUpItsFiles()
    {
        string phone = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(phone, "Music"));
        File.WriteAllText(Path.Combine(phone, "Music", "a.mp3"), "12345");
        wxString present = Wx.Of("/Music/a.mp3"), absent = Wx.Of("/Music/b.mp3");
        CiPhoneDetectThread thread = default(CiPhoneDetectThread);
        try
        {
            fixed (CAmdConnection* connection = &Module1.phoneConnection)
            {
                Environment.SetEnvironmentVariable("PHONE_FOLDER", phone);
                // Expected to connect, since the folder now exists.
                Module1.PhoneDetectThreadEntry(&thread);
                Assert.True(Module1.FileExists(connection, &present));
                Assert.False(Module1.FileExists(connection, &absent));
                // The file holds the 5 bytes "12345".
                Assert.Equal(5, Module1.GetFileSize(connection, &present));
                Module1.DestroyPhoneConnection();
                Assert.Equal(-1, Module1.GetFileSize(connection, &present));

                Module1.PhoneDetectThreadEntry(&thread);
                Environment.SetEnvironmentVariable("PHONE_FOLDER", null);
                // With the variable unset, no phone is attached, so this run drops the connection
                // made just before.
                Module1.PhoneDetectThreadEntry(&thread);
                Assert.False(Module1.FileExists(connection, &present));
            }
        }
        finally
        {
            // The variable is process-wide, so it is cleared here even when an assert fails.
            Environment.SetEnvironmentVariable("PHONE_FOLDER", null);
            Directory.Delete(phone, true);
        }
    }
}
