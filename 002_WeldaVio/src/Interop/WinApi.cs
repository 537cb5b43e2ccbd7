using System;
using System.Runtime.InteropServices;

namespace WeldaVio.Interop
{
    /// <summary>
    /// Native user32 calls for window focus, window text and class names, and the double-click
    /// interval.
    /// </summary>
    static class WinApi
    {
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// The count argument should not exceed the capacity of the StringBuilder passed in.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowText(IntPtr hWnd, System.Text.StringBuilder text, int count);

        [DllImport("user32.dll")]
        public static extern int GetClassName(IntPtr hWnd, System.Text.StringBuilder lpClassName, int nMaxCount);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern Int32 GetDoubleClickTime();
    }
}
