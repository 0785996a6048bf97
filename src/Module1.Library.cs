/*
 * Keeps the library reader's song blocks and the module's phone connection. A CiTunesXml is read
 * as the pointer array at its start: FreeLibrarySongs passes each song block in it to free, and
 * DestroyLibrarySongList then frees the array itself and zeroes it, so the songs must be freed
 * first or they are lost. The phone connection is one static 4-byte slot; DetectPhone fills it
 * with a handle when a folder is found, DestroyPhoneConnection frees it, and QueryFileSize reads
 * through it.
 */
using System.Runtime.InteropServices;

namespace iCopyBot
{
    [StructLayout(LayoutKind.Sequential, Size = 316)] internal struct Song { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ItemBase { }
    [StructLayout(LayoutKind.Sequential, Size = 64)] internal struct ListBase { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct C_ItemList { }
    // The library's song list: a pointer array of CLibSongInfo blocks from the C runtime heap.
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CiTunesLib { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CLibSongInfo { }
    // The library file reader: its CiTunesLib comes first.
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CiTunesXml { }
    // Connection to an attached phone: a handle to the phone's folder, 0 while not connected.
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct CAmdConnection { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CiPodDetectThread { }
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CiPhoneDetectThread { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct im { }
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct io { }

    internal partial class Module1
    {
        // The module's connection to an attached phone.
        internal static CAmdConnection phoneConnection;

        internal static unsafe void FreeLibrarySongs(CiTunesXml* c)
        {
            wxBaseArrayPtrVoid* songs = (wxBaseArrayPtrVoid*)c;
            for (uint i = 0U; i < songs->count; i++)
            {
                free(songs->items[i]);
            }
        }

        internal static unsafe void DestroyLibrarySongList(CiTunesXml* c)
        {
            FreePointerArray((wxBaseArrayPtrVoid*)c);
        }

        internal static unsafe int QueryFileSize(CAmdConnection* c, wxString* filename)
        {
            // A zero slot means no phone is connected, so -1 comes back without asking the device,
            // the same value FileSize gives for a missing file.
            if (*(int*)c == 0)
            {
                return -1;
            }
            return (int)PhoneDevice.FileSize(GetHandleTarget((_GCHandle_*)c), new string(StringBuffer(filename)));
        }

        internal static unsafe void DetectPhone()
        {
            string phone = PhoneDevice.Attached();
            // No phone attached: any open connection is dropped.
            if (phone == null)
            {
                DestroyPhoneConnection();
                return;
            }
            // A static field's address can only be taken inside fixed.
            fixed (CAmdConnection* c = &phoneConnection)
            {
                // Only an empty slot gets a new handle; a connection already open is kept, even if
                // the folder it names differs from the one just found.
                if (*(int*)c == 0)
                {
                    SetHandleTarget(AllocHandle((_GCHandle_*)c), phone);
                }
            }
        }

        internal static unsafe void DestroyPhoneConnection()
        {
            fixed (CAmdConnection* c = &phoneConnection)
            {
                if (*(int*)c != 0)
                {
                    FreeHandle((_GCHandle_*)c);
                }
            }
        }
    }
}
