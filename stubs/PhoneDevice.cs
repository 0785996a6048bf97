// Stand-in for the phone's device library: no phone can be attached to this machine. A folder on this
// machine, named by the environment variable PHONE_FOLDER, plays the attached phone's file system;
// with the variable unset or the folder missing, no phone is attached.
using System;
using System.IO;

namespace iCopyBot
{
    internal static class PhoneDevice
    {
        // The attached phone's folder, or null when none is attached.
        internal static string Attached()
        {
            string folder = Environment.GetEnvironmentVariable("PHONE_FOLDER");
            return Directory.Exists(folder) ? folder : null;
        }

        // Size of the file at path on the phone, -1 when it has none.
        internal static long FileSize(string phone, string path)
        {
            FileInfo file = new FileInfo(Path.Combine(phone, path.TrimStart('/')));
            return file.Exists ? file.Length : -1L;
        }
    }
}
