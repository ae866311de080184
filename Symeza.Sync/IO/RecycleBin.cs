/*
 * Sends a path to the Windows recycle bin through the shell's SHFileOperation call, filling its
 * parameter structure and returning the shell's result code, where zero means success.
 */
namespace Symeza.Sync.IO {
    using System;
    using System.Runtime.InteropServices;

    public static class RecycleBin
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct SHFILEOPSTRUCT
        {
            internal IntPtr hwnd;

            [MarshalAs(UnmanagedType.U4)]
            internal int wFunc;

            internal string pFrom;

            internal string pTo;

            internal short fFlags;

            [MarshalAs(UnmanagedType.Bool)]
            internal bool fAnyOperationsAborted;

            internal IntPtr hNameMappings;

            internal string lpszProgressTitle;
        }

        private const int FO_DELETE = 3;

        private const int FOF_ALLOWUNDO = 64;

        private const int FOF_SILENT = 4;

        private const int FOF_NOCONFIRMATION = 16;

        private const int FOF_NOERRORUI = 1024;

        /// <summary>
        /// 1044 is the sum of FOF_NOERRORUI (1024), FOF_NOCONFIRMATION (16) and FOF_SILENT (4), so
        /// no error dialog, confirmation prompt or progress window is shown.
        /// </summary>
        private const int FOF_NO_UI = 1044;

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT FileOp);

        public static int DeleteFiles(string filePath)
        {
            SHFILEOPSTRUCT FileOp = default(SHFILEOPSTRUCT);
            FileOp.wFunc = FO_DELETE;
            // pFrom is a list that must end in two null characters; the appended one plus the
            // terminator the marshaller adds gives the second.
            FileOp.pFrom = filePath + "\0";
            FileOp.fFlags = FOF_NO_UI | FOF_ALLOWUNDO;
            return SHFileOperation(ref FileOp);
        }
    }
}
