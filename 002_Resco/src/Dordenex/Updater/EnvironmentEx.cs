using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Dordenex.Updater
{
    //
    // Summary:
    //     Retrieves directory paths to system special folders.
    public class EnvironmentEx
    {
        //
        // Summary:
        //     Maximum path length allowed by SHGetSpecialFolderPath, not including the terminating
        //     null character.
        const Int32 MaxPath = 260;

        //
        // Summary:
        //     Retrieves the path of a special system folder based on a specified Windows CE
        //     enumerated constant.
        //
        // Parameters:
        //   folder:
        //     One of the enumerated constants that identifies a system special folder.
        //
        // Returns:
        //     The path of the specified system special folder.
        //
        // Exceptions:
        //   System.Exception:
        //     There was a problem retrieving the folder path.
        public static string GetFolderPath(SpecialFolder folder)
        {
            // Size the buffer above MaxPath to leave room for the terminating null the native call
            // writes.
            StringBuilder sb = new StringBuilder(MaxPath + 2);

            // The handle must be zero, and fCreate 0 means a missing folder is not created.
            if (!SHGetSpecialFolderPath(IntPtr.Zero, sb, (int)folder, 0))
            {
                throw new Exception("Error retrieving folder path. LastErr=" + Marshal.GetLastWin32Error());
            }
            return sb.ToString();
        }

        //
        // Summary:
        //     Specifies enumerated constants used to retrieve directory paths to special folders.
        //     The values are CSIDL constants passed straight to the native call, so they must not
        //     be renumbered.
        public enum SpecialFolder : int
        {
            Programs = 0x0002,  // e.g. \windows\Start Menu\Programs
            Personal = 0x0005,     // e.g. \My Documents
            Favorites = 0x0006,	    //e.g. \windows\Favorites
            Startup = 0x0007,       // e.g. \windows\Start Menu\Programs\StartUp
            Recent = 0x0008,        // e.g. \windows\Recent
            StartMenu = 0x000b,     // e.g. \windows\Start Menu
            DesktopDirectory = 0x0010,  // e.g. \windows\Desktop
            Fonts = 0x0014,         // e.g. \windows\Fonts (in WM5.0 - "\Windows")
            ApplicationData = 0x001A,  // e.g. \My Documents\Application Data
            Windows = 0x0024,           // e.g. \windows
            ProgramFiles = 0x0026,       // e.g. \Program Files
        };

        //
        // Summary:
        //     Retrieves the path of a Windows CE special folder.
        //
        // Parameters:
        //   hwndOwner:
        //     This parameter is no longer used and must be zero.
        //
        //   lpszPath:
        //     Buffer that receives the path of the folder.
        //
        //   nFolder:
        //     A CSIDL value that identifies the folder whose path is to be retrieved.
        //
        //   fCreate:
        //     If a folder to be returned does not exist, then TRUE will create it and FALSE
        //     will not.
        //
        // Returns:
        //     Returns TRUE on success or FALSE on failure.
        [DllImport("coredll.dll", SetLastError = true)]
        internal static extern bool SHGetSpecialFolderPath(
            IntPtr hwndOwner, 
            StringBuilder lpszPath, 
            int nFolder, 
            int fCreate);

    }
}
