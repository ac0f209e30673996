using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace XSightUI.Utils
{
    public class WindowHelper
    {
        [DllImport("User32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        private const int SW_RESTORE = 9;

        /// <summary>
        /// Throws ArgumentException when no process has this id, and the caller must handle it.
        /// </summary>
        public static Process GetRunningProcessById(int processId)
        {
            //try find existing instance
            return Process.GetProcessById(processId);
        }

        /// <summary>
        /// Restores the process's main window if it is minimised and gives it the focus.
        /// </summary>
        public static void BringWindowToFront(Process process)
        {
            ShowWindow(process.MainWindowHandle, SW_RESTORE);
            SetForegroundWindow(process.MainWindowHandle);
        }
    }
}
