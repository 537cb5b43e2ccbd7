using System;
using System.Runtime.InteropServices;

namespace WeldaVio.Interop
{
    /// <summary>
    /// Gives the OK button of the next message boxes of this thread another text: Register hooks
    /// window creation, each dialog that is activated gets the text, and Unregister removes the
    /// hook.
    /// </summary>
    public static class MessageBoxCustom
    {
        private const int WH_CBT = 5;
        private const int HCBT_ACTIVATE = 5;
        private const int IDOK = 1;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetDlgItemText(IntPtr hDlg, int nIDDlgItem, string lpString);

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        private static IntPtr _hook = IntPtr.Zero;
        // Kept in a field so the delegate lives as long as the hook.
        private static readonly HookProc _hookProc = CbtHook;

        public static string OK = "OK";

        public static void Register()
        {
            if (_hook == IntPtr.Zero)
                _hook = SetWindowsHookEx(WH_CBT, _hookProc, IntPtr.Zero, GetCurrentThreadId());
        }

        public static void Unregister()
        {
            if (_hook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(_hook);
                _hook = IntPtr.Zero;
            }
        }

        private static IntPtr CbtHook(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode == HCBT_ACTIVATE)
                SetDlgItemText(wParam, IDOK, OK);
            return CallNextHookEx(_hook, nCode, wParam, lParam);
        }
    }
}
