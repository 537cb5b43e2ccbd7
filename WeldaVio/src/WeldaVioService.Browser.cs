using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WeldaVio
{
    /// <summary>
    /// The cookies of the embedded browser (the sign-in windows), which keeps them in the
    /// system's internet cookie store.
    /// </summary>
    public partial class WeldaVioService
    {
        private const int INTERNET_COOKIE_HTTPONLY = 0x2000;
        private const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool InternetSetCookie(string lpszUrl, string lpszCookieName, string lpszCookieData);

        [DllImport("wininet.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool InternetGetCookieEx(string lpszUrl, string lpszCookieName, StringBuilder lpszCookieData, ref int lpdwSize, int dwFlags, IntPtr lpReserved);

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public void SetEmbeddedBrowserCookie(string url, string name, string value)
        {
            InternetSetCookie(url, name, value ?? "");
        }

        /// <summary>The cookie's value, or null when the browser has none.</summary>
        public string GetEmbeddedBrowserCookie(string url, string name, bool httpOnly)
        {
            int size = 4096;
            var data = new StringBuilder(size);
            if (!InternetGetCookieEx(url, name, data, ref size, httpOnly ? INTERNET_COOKIE_HTTPONLY : 0, IntPtr.Zero))
                return null;
            // The store answers "name=value".
            foreach (var cookie in data.ToString().Split(';'))
            {
                var pair = cookie.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0] == name)
                    return pair[1];
            }
            return null;
        }

        /// <summary>Ends the browser's session, which drops its session cookies.</summary>
        public void ClearEmbeddedBrowserCookies()
        {
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_END_BROWSER_SESSION, IntPtr.Zero, 0);
        }
    }
}
