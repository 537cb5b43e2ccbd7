/*
 * Shows a third-party provider's login page in an embedded WebBrowser and watches for the redirect
 * back to a WeldaVio user URL containing "Login". On show it seeds the MID and PHPSESSID cookies
 * and navigates to the provider URL; on hide it clears the cookies and blanks the page. When the
 * redirect page finishes loading, a worker task takes the page text as URL-escaped JSON and hands
 * it to LoginFromThirdPartyServices; a failure hides the window and raises LoginFailed. The
 * browser stays hidden during navigation and is revealed only for pages that are not the redirect,
 * so the result JSON is never displayed.
 */
using WeldaVio.Core;
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Threading;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Reflection;
using Newtonsoft.Json.Linq;
using System.Runtime.InteropServices;
using System.ComponentModel;
using WeldaVio.mshtml;
using WeldaVio.GarveTec_API;
using System.Threading.Tasks;

namespace WeldaVio.Windows.LoginWindows
{
  public partial class ThirdPartyLoginWindow : Window
  {
    private readonly WeldaVioService _service;
    private readonly ThirdPartyLoginProvider _thirdPartyLoginProvider;

    private readonly Regex _loginRedirectUrlRegex;
    private readonly EventHandlerList Events = new EventHandlerList();
    private readonly object EventLoginFailed = new object();

    public event EventHandler<LoginFaildedEventArgs> LoginFailed
    {
      add { Events.AddHandler(EventLoginFailed, value); }
      remove { Events.RemoveHandler(EventLoginFailed, value); }
    }

    public ThirdPartyLoginWindow(WeldaVioService service, ThirdPartyLoginProvider thirdPartyLoginProvider, string title)
    {
      Thread.CurrentThread.CurrentUICulture = new CultureInfo(service.ApplicationCulture);
      InitializeComponent();
      _service = service;
      _thirdPartyLoginProvider = thirdPartyLoginProvider;
      this.Title = title;
      TitleText.Text = title;

      var loginRedirectUrl = WeldaVioService.WELDAVIO_SCHEME + "://services." + WeldaVioService.WELDAVIO_HOST + "/user/";
      // Regex.Escape makes the prefix match literally. The pattern is anchored at the start and
      // ignores case, and "Login" may appear anywhere after the prefix: for example, the prefix
      // followed by "auth/ThirdPartyLogin?x=1" matches.
      _loginRedirectUrlRegex = new Regex("^" + Regex.Escape(loginRedirectUrl) + ".*Login", RegexOptions.IgnoreCase);

      // SuppressScriptErrors reads WebBrowser's non-public COM field by reflection and sets its
      // Silent property to true, which suppresses script error dialogs. If the field does not
      // exist it does nothing. If the COM object is not created yet, it retries on Loaded.
      SuppressScriptErrors(Browser);
    }

    private void SuppressScriptErrors(WebBrowser wb)
    { 
      FieldInfo fiComWebBrowser = typeof(WebBrowser).GetField("_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic);  
      if (fiComWebBrowser == null) return;
      object objComWebBrowser = fiComWebBrowser.GetValue(wb); 
      if (objComWebBrowser == null)
      {
        wb.Loaded += (o, s) => SuppressScriptErrors(wb); //In case we are to early 
        return;
      } 
      objComWebBrowser.GetType().InvokeMember("Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { true }); 
    }

    private void ShowLoading(bool loading)
    {
      IconLoading.Visibility = loading ? Visibility.Visible : Visibility.Collapsed;
    }

    private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if ((bool)e.NewValue)
      {
        ShowLoading(true);
        var uri = _service.GetThirdPartyLoginUrl(_thirdPartyLoginProvider);

        // The cookies are set before Navigate so that the first request to the WeldaVio host
        // already carries the machine id and the session id.
        _service.SetEmbeddedBrowserCookie(WeldaVioService.WELDAVIO_SCHEME + "://" + WeldaVioService.WELDAVIO_HOST, "MID", ConfigurationManager.Configuration.MachineId);
        _service.SetEmbeddedBrowserCookie(WeldaVioService.WELDAVIO_SCHEME + "://" + WeldaVioService.WELDAVIO_HOST, "PHPSESSID", _service.GetCookieByName("PHPSESSID"));

        Browser.Navigate(uri);
      }
      else
      {
        // On hide, cookies are cleared and the page is blanked, so a later show starts a fresh
        // provider session.
        _service.ClearEmbeddedBrowserCookies();
        Browser.Navigate("about:blank");
      }
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
        DragMove();
    }

    private void Cancel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      Hide();
    }

    private void Browser_Navigating(object sender, NavigatingCancelEventArgs e)
    {
      ShowLoading(true);
      Browser.Visibility = Visibility.Hidden;
    }

    private void Browser_Navigated(object sender, NavigationEventArgs e)
    {
      // A redirect URL keeps the browser hidden, so its raw response text is never shown.
      if (!_loginRedirectUrlRegex.IsMatch(e.Uri.AbsoluteUri))
        Browser.Visibility = Visibility.Visible;
    }

    private void Browser_OnLoadCompleted(object sender, NavigationEventArgs e)
    {
      ShowLoading(false);

      if (_loginRedirectUrlRegex.IsMatch(e.Uri.AbsoluteUri))
      {
        Task.Factory.StartNew(() =>
        {
          // A MID cookie returned by the server replaces the stored machine id; an empty or
          // missing value leaves it unchanged.
          var mid = _service.GetEmbeddedBrowserCookie(WeldaVioService.WELDAVIO_SCHEME + "://" + WeldaVioService.WELDAVIO_HOST, "MID", false);
          if (!string.IsNullOrEmpty(mid))
            _service.SetMachineId(mid);

          HTMLDocument doc = null;
          // Browser.Document belongs to the UI thread, so it is fetched through Dispatcher.Invoke
          // and then used on the worker.
          Dispatcher.Invoke(new Action(() =>
          {
            doc = (HTMLDocument)Browser.Document;
          }));

          if (doc == null)
          {
            Dispatcher.Invoke(new Action(() =>
            {
              Hide();
            }));

            OnLoginFailed("");
            return;
          }

          string str = doc.documentElement.innerText;
          if (!string.IsNullOrEmpty(str))
          {
            // The page body is expected to be URL-escaped JSON. If LoginFromThirdPartyServices
            // rejects it, its errorCode value becomes the LoginFailed message.
            str = Uri.UnescapeDataString(str);
            JObject thirdPartyDetails = JObject.Parse(str);
            if (!_service.LoginFromThirdPartyServices(thirdPartyDetails))
            {
              Dispatcher.Invoke(new Action(() =>
              {
                Hide();
              }));

              OnLoginFailed((string)thirdPartyDetails["errorCode"]);
            }
          }
          else
          {
            Dispatcher.Invoke(new Action(() =>
            {
              Hide();
            }));

            // An empty body hides the window and raises LoginFailed with that empty text.
            OnLoginFailed(str);
          }
        });
        // This return ensures the connectivity check below applies only to pages that are not the
        // redirect.
        return;
      }

      try
      {
        // For an ordinary page, a document URL that neither starts with "http" nor is about:blank
        // marks the service offline. Any exception, such as a null document, is swallowed.
        string str = ((HTMLDocument)Browser.Document).url;
        if (!(str.StartsWith("http")) && str != "about:blank")
          _service.UpdateInternetConnectionStatus(false);
      }
      catch (Exception) { }
    }

    private void OnLoginFailed(string errorMsg)
    {
      (Events[EventLoginFailed] as EventHandler<LoginFaildedEventArgs>)?.Invoke(this, new LoginFaildedEventArgs(errorMsg));
    }
  }
}
