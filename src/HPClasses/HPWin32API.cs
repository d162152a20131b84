/*
 * Wraps shell32 and user32 calls for finding the program associated with a file, deleting a file
 * or folder through the shell, and placing a window. FindExecutable turns the native result into
 * either the executable path or an error text. DeleteFileOrFolder fills SHFILEOPSTRUCT for
 * SHFileOperation with undo allowed and no confirmation prompt.
 */
namespace HPClasses
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public class HPWin32API
    {
        [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
        private static extern IntPtr FindExecutableNative(string lpFile, string lpDirectory, StringBuilder lpResult);

        public static long FindExecutableA(string lpFile, string lpDirectory, StringBuilder lpResult)
        {
            // The native result is handle-sized, so ToInt64 turns it into a plain number that
            // callers can compare.
            return FindExecutableNative(lpFile, lpDirectory, lpResult).ToInt64();
        }

        // Need this for deleting files and folders
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        private const int FO_DELETE = 3;
        private const int FOF_ALLOWUNDO = 0x0040;
        private const int FOF_NOCONFIRMATION = 0x0010;

        //*********************************************************
        // FIND EXECUTABLE ASSOCIATION FOR A FILE
        //*********************************************************
        public static string FindExecutable(string pv_strFilename)
        {
            var sbResult = new StringBuilder(1024);

            long lResult = 0;
            lResult = FindExecutableA(pv_strFilename, string.Empty, sbResult);
            // Results from 32 up are taken as success and the buffer is read; lower codes come
            // back as text, so 2 gives "Error: (2)".
            if (lResult >= 32)
            {
                return sbResult.ToString();
            }
            else
            {
                return "Error: " + string.Format("({0})", lResult);
            }
        }

        /// <summary>
        /// Sequential layout with Auto charset keeps the field order and string encoding in line
        /// with the CharSet.Auto import of SHFileOperation.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;

            [MarshalAs(UnmanagedType.U4)]
            public int wFunc;
            public string pFrom;
            public string pTo;
            public short fFlags;

            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        public static void DeleteFileOrFolder(string path)
        {
            SHFILEOPSTRUCT fileop = new SHFILEOPSTRUCT();

            fileop.wFunc = FO_DELETE;
            // pFrom is a null-separated list of names that ends with an extra null, and these two
            // nulls close a one-path list.
            fileop.pFrom = path + "\0\0";
            // The combined flags equal 0x0050.
            fileop.fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION;

            SHFileOperation(ref fileop); // ignoriert die Rückgabe; es kann aber fehlschlagen
        }

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx,
            int cy, uint uFlags);

        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        public static readonly uint SWP_NOSIZE = 0x0001;
        public static readonly uint SWP_NOMOVE = 0x0002;
        public static readonly uint SWP_SHOWWINDOW = 0x0040;

    }
}
