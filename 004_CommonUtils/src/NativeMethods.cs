using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace Common.Utils
{
    /// <summary>
    /// Win32 calls used by the helpers and the reports.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Frees a GDI object such as the HBITMAP that Bitmap.GetHbitmap creates.
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Brings the main window of the newest running process with this name (such as "excel")
        /// to the front. Nothing happens when no such process has a window.
        /// </summary>
        public static void BringWindowToFront(string processName)
        {
            var process = Process.GetProcessesByName(processName)
                .Where(p => p.MainWindowHandle != IntPtr.Zero)
                .OrderByDescending(p => p.StartTime)
                .FirstOrDefault();
            if (process == null)
                return;

            // 9 is SW_RESTORE: a minimized window is restored before it is activated.
            ShowWindow(process.MainWindowHandle, 9);
            SetForegroundWindow(process.MainWindowHandle);
        }
    }
}
