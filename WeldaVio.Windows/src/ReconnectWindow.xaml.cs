/*
 * A reconnect window that follows the service's connection-status events while the user is logged
 * in. When the connection drops, it shows a lost-connection message; when the connection returns,
 * it hides itself unless a reconnect is running. Calling Show while offline starts a background
 * reconnect: the panel switches to a checking state, then to success or failure.
 * _checkingConnection is shared between that background task and the UI thread. _ignoreShown lets
 * the event handler display the window without starting a reconnect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace WeldaVio.Windows
{
  public partial class ReconnectWindow
  {
    private WeldaVioService _service;
    private bool _checkingConnection = false;
    private bool _ignoreShown = false;

    public Thickness BorderMargin { get { return Border.Margin; } set { Border.Margin = value; } }

    public ReconnectWindow(WeldaVioService service)
    {
      // The culture is set before InitializeComponent, so the XAML loads under the service's
      // application culture.
      Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(service.ApplicationCulture);
      InitializeComponent();
      _service = service;
      _service.InternetConnectionStatusChanged += _service_InternetConnectionStatusChanged;
    }

    private void _service_InternetConnectionStatusChanged(object sender, EventArgs e)
    {
      // Status changes are dropped while logged out, so the window neither appears nor hides then.
      if (!_service.IsLoggedIn)
      {
        return;
      }

      if (!_service.HasInternetConnection)
      {
        Dispatcher.BeginInvoke(new Action(() =>
        {
          ConnectionLostTextBlock.Visibility = Visibility.Visible;
          CheckingStackPanel.Visibility = Visibility.Collapsed;
          SuccessTextBlock.Visibility = Visibility.Collapsed;
          FailStackPanel.Visibility = Visibility.Collapsed;
          ButtonsSeparator.Visibility = Visibility.Visible;
          BtnClose.Visibility = Visibility.Visible;
          // _ignoreShown wraps this call so the Show override returns right after displaying the
          // window and does not start a reconnect.
          _ignoreShown = true;
          Show();
          _ignoreShown = false;
        }));
      }
      else
      {
        // While a reconnect is running the window stays open so its outcome is shown. Invoke
        // blocks the raising thread until the window is hidden; the window is looked at on its
        // own thread.
        Dispatcher.Invoke(new Action(() =>
        {
          if (IsVisible && !_checkingConnection)
            Hide();
        }));
      }
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
      Hide();
    }

    public new void Show()
    {
      base.Show();


      if (_ignoreShown)
      {
        return;
      }

      if (_service.HasInternetConnection)
      {
        // We don't need to check if we have a connection because we already do
        return;
      }

      if (_checkingConnection)
      {
        return;
      }

      // The flag is set before the task starts. A second Show, or a status event arriving during
      // the attempt, then neither starts another reconnect nor hides the window.
      _checkingConnection = true;

      ConnectionLostTextBlock.Visibility = Visibility.Collapsed;
      CheckingStackPanel.Visibility = Visibility.Visible;
      SuccessTextBlock.Visibility = Visibility.Collapsed;
      FailStackPanel.Visibility = Visibility.Collapsed;
      ButtonsSeparator.Visibility = Visibility.Collapsed;
      BtnClose.Visibility = Visibility.Collapsed;

      Task.Factory.StartNew(() =>
      {
        _service.Reconnect();

        Dispatcher.Invoke(new Action(() =>
       {
         CheckingStackPanel.Visibility = Visibility.Collapsed;
         ButtonsSeparator.Visibility = Visibility.Visible;
         BtnClose.Visibility = Visibility.Visible;
         if (_service.HasInternetConnection)
         {
           SuccessTextBlock.Visibility = Visibility.Visible;
         }
         else
         {
           FailStackPanel.Visibility = Visibility.Visible;
         }
       }));

        // The flag is cleared only after Invoke has finished showing the outcome, so until then
        // status events leave the window open.
        _checkingConnection = false;
      });
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // The native handle exists only once the window is loaded, so it is passed to the service's
      // static ignore list here.
      WeldaVioService.AddWindowToIgnoreList(new WindowInteropHelper(this).Handle);
    }
  }
}
