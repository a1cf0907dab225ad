/*
 * Windows shell helpers through P/Invoke. One closes every open File Explorer window by walking
 * top-level windows of class "CabinetWClass" and sending each one WM_CLOSE. The other opens a
 * folder in Explorer with chosen items selected, turning each path into a shell item ID list
 * (PIDL) and freeing every PIDL it obtained.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalroLio.Controls.Utils
{
    public class ShellUtils
    {
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern void SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint cidl,
                        [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, uint dwFlags);
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern int SHParseDisplayName(string name, IntPtr pbc, out IntPtr pidl,
                        uint sfgaoIn, out uint psfgaoOut);

        [DllImport("user32.dll", EntryPoint = "FindWindowEx", ExactSpelling = false, CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        private const int WM_CLOSE = 0x0010;
        /// <summary>
        /// Each FindWindowEx call resumes after the previous handle, and the loop ends when no more
        /// windows of that class are found. SendMessage waits until each window has processed
        /// WM_CLOSE.
        /// </summary>
        public static void CloseAllExplorerWindows()
        {
            IntPtr hWnd = IntPtr.Zero;
            do
            {
                hWnd = FindWindowEx(IntPtr.Zero, hWnd, "CabinetWClass", null);
                if (hWnd != IntPtr.Zero)
                {
                    SendMessage(hWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                }
            }
            while (hWnd != IntPtr.Zero);
        }
        /// <summary>
        /// A path that SHParseDisplayName rejects, shown by a nonzero HRESULT, throws. The finally
        /// block still frees the file PIDLs gathered so far and the folder PIDL with
        /// Marshal.FreeCoTaskMem, the allocator the shell uses for them.
        /// </summary>
        public static void OpenFolderAndSelectFiles(string folderPath, List<string> filePaths)
        {
            IntPtr pidlFolder;
            if (SHParseDisplayName(folderPath, IntPtr.Zero, out pidlFolder, 0, out uint _) != 0)
            {
                throw new Exception("Unable to get the PIDL for the folder.");
            }

            var pidlFiles = new List<IntPtr>();
            try
            {
                foreach (var filePath in filePaths)
                {
                    IntPtr pidlFile;
                    if (SHParseDisplayName(filePath, IntPtr.Zero, out pidlFile, 0, out uint _) != 0)
                    {
                        throw new Exception("Unable to get the PIDL for the file: " + filePath);
                    }

                    pidlFiles.Add(pidlFile);
                }

                // The count and the array both come from pidlFiles, so cidl always matches the
                // array length.
                SHOpenFolderAndSelectItems(pidlFolder, (uint)pidlFiles.Count, pidlFiles.ToArray(), 0);
            }
            finally
            {
                foreach (var pidlFile in pidlFiles)
                {
                    Marshal.FreeCoTaskMem(pidlFile);
                }
                Marshal.FreeCoTaskMem(pidlFolder);
            }
        }
    }
}
