/*
 * Shows dictionary content in an embedded browser, loaded from an HTML string or a URL, and brings
 * the window to the front each time. Each time the window becomes visible, it writes a MID cookie
 * with the configured machine id for the service's scheme and host. After each page load it reads
 * that cookie back and passes any non-empty value to the service. Closing only hides the window,
 * so the instance and its browser stay alive for reuse.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using WeldaVio.Core;
using System.Threading;
using WeldaVio.Xaml.Elements;
using WeldaVio.Resources;
using System.Windows.Resources;
using Microsoft.Win32;
using System.IO.Compression;
using System.Windows.Threading;
using WeldaVio.Extensions;
using WeldaVio.OfflineContent;
using System.Reflection.Emit;

namespace WeldaVio.Windows
{
	/// <summary>
	/// Interaction logic for DictionaryWindow.xaml
	/// </summary>
	public partial class DictionaryWindow : Window
	{
		private readonly WeldaVioService _service;
		
		public DictionaryWindow(WeldaVioService service)
		{
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(service.ApplicationCulture);

			InitializeComponent();

			_service = service;
		}

		[DllImport(@"Wininet.dll")]
	public static extern int InternetSetCookieEx(string url, string cookieName, string cookieValue, int flags, int reserved = 0);

	[DllImport(@"Wininet.dll")]
	public static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieValue, ref int size, Int32 flags, int reserved = 0);

	private int INTERNET_COOKIE_HTTPONLY = 0x00002000;

		private void MouseDownWindow(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}

		private void ClickClose(object sender, RoutedEventArgs e)
		{
			Hide();
		}

		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// Runs only when the window is shown, so pages loaded while it is visible carry
				// the configured machine id in the MID cookie.
				InternetSetCookieEx(WeldaVioService.WELDAVIO_SCHEME + "://" + WeldaVioService.WELDAVIO_HOST, "MID", ConfigurationManager.Configuration.MachineId, 0);
			}
		}


		public void SetHtml(string html)
		{
			Browser.NavigateToString(html);
			Activate();
		}

		public void NavigateTo(string url)
		{
			Browser.Navigate(url);
			Activate();
		}

		private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
		{
			string scrollableDiv = "document.body.setAttribute('scroll', 'auto');";
			// execScript runs the script text inside the loaded page, setting the body's scroll
			// attribute to auto.
			Browser.InvokeScript("execScript", new Object[] { scrollableDiv, "JavaScript" });

			string machineId = GetCookie(WeldaVioService.WELDAVIO_SCHEME + "://" + WeldaVioService.WELDAVIO_HOST, "MID", false);
			// A missing or empty cookie leaves the service's machine id unchanged.
			if (!string.IsNullOrEmpty(machineId))
			{
				_service.SetMachineId(machineId);
			}
		}

		private string GetCookie(string url, string cookieName, bool httpOnly)
		{
			int datasize = 0;
			// The first call passes no buffer, so the API writes the required size into datasize;
			// the second call fills a builder of that capacity.
			InternetGetCookieEx(url, cookieName, null, ref datasize, httpOnly ? INTERNET_COOKIE_HTTPONLY : 0);

			var cookieData = new StringBuilder(datasize);
			InternetGetCookieEx(url, cookieName, cookieData, ref datasize, httpOnly ? INTERNET_COOKIE_HTTPONLY : 0);

			// The API returns text such as MID=abc, from which abc is returned; text without any
			// '=' yields null.
			if (cookieData.ToString().IndexOf('=') != -1)
				return cookieData.ToString().Split('=').Last();
			else
				return null;
		}
	}
}
