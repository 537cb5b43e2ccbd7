/*
 * A borderless login dialog that collects a username and password, runs the login on a background
 * task, and offers a forgot-credentials panel. The panel swaps visibility among LoginTab,
 * ForgotTab and LoadingTab. ResetWindow ties the enabled state of the inputs to the service's
 * connection flag, and it runs again after each login attempt and each show or hide. Worker tasks
 * return to the UI thread through Dispatcher.Invoke before touching controls. Failures other than
 * connectivity exceptions raise LoginFailed, whose handlers are stored in an EventHandlerList
 * under a private key object.
 */
using WeldaVio.Core;
using WeldaVio.Exceptions;
using WeldaVio.GarveTec_API;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Globalization;
using WeldaVio.Resources;

namespace WeldaVio.Windows.LoginWindows
{
  public partial class SolleriaLoginWindow : Window
  {
    /// <summary>
    /// LoginFailed handlers live in this list under the EventLoginFailed key rather than in a
    /// delegate field, and OnLoginFailed fetches them with the same key.
    /// </summary>
    private readonly EventHandlerList Events = new EventHandlerList();
    private readonly object EventLoginFailed = new object();

    private readonly WeldaVioService _service;

    public event EventHandler<LoginFaildedEventArgs> LoginFailed
    {
      add { Events.AddHandler(EventLoginFailed, value); }
      remove { Events.RemoveHandler(EventLoginFailed, value); }
    }

    public SolleriaLoginWindow(WeldaVioService service)
    {
      // The UI culture is set before InitializeComponent so that localized resources loaded while
      // the window is built use the service's application culture.
      Thread.CurrentThread.CurrentUICulture = new CultureInfo(service.ApplicationCulture);
      InitializeComponent();
      _service = service;
    }

    private void SolleriaLoginWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.ChangedButton == MouseButton.Left)
        DragMove();
    }

    private void ClickClose(object sender, MouseButtonEventArgs e)
    {
      // The window is hidden rather than closed, so the same instance can be shown again, and
      // OnIsVisibleChanged resets it when that happens.
      Hide();
    }

    private void ResetWindow(bool clearUsernamePasswordErrorMessage)
    {
      Username.IsEnabled = _service.HasInternetConnection;
      Password.IsEnabled = _service.HasInternetConnection;
      RememberMe.IsEnabled = _service.HasInternetConnection;
      BtnForgot.IsEnabled = _service.HasInternetConnection;
      // Login also needs both fields filled: online with a username typed but an empty password,
      // the button stays disabled.
      BtnLogin.IsEnabled = _service.HasInternetConnection && !Password.IsPasswordNullOrEmpty && !Username.IsContentNullOrEmpty;
      BtnForgotOk.IsEnabled = _service.HasInternetConnection;
      ForgotEmailText.IsEnabled = _service.HasInternetConnection;

      // When true, this wipes both credentials, their error marks and RememberMe; after a login
      // attempt it is false so the user can correct what they typed.
      if (clearUsernamePasswordErrorMessage)
      {
        Username.HasError = false;
        Password.HasError = false;
        Username.ClearContent();
        Password.ClearContent();
        RememberMe.IsChecked = false;
      }

      if (_service.HasInternetConnection)
      {
        // Only the offline notice is collapsed here, so an email validation message set by
        // ForgotUsernameOrPassword stays visible after the connection returns.
        if (ForgotMessage.Text == Translations.Function_not_available_offline)
          ForgotMessage.Visibility = Visibility.Collapsed;
      }
      else if (!_service.HasInternetConnection && Visibility == Visibility.Visible)
      {
        ForgotMessage.Text = Translations.Function_not_available_offline;
        ForgotMessage.Visibility = Visibility.Visible;
      }
    }

    private void DisableWindow()
    {
      Username.IsEnabled = false;
      Password.IsEnabled = false;
      RememberMe.IsEnabled = false;
      BtnLogin.IsEnabled = false;
      BtnForgot.IsEnabled = false;
    }

    private void BtnLogin_Click(object sender, RoutedEventArgs e)
    {
      Login();
    }

    private void Login()
    {
      // The inputs are read on the UI thread before the task starts, because WPF controls cannot
      // be accessed from the worker thread.
      var username = Username.Content;
      var password = Password.Password;
      var remember = RememberMe.IsChecked ?? false;

      Username.HasError = false;
      Password.HasError = false;

      // The inputs stay disabled while the request is pending, which stops a second submission;
      // the ResetWindow call in either branch re-enables them.
      DisableWindow();

      Task.Factory.StartNew(() =>
      {
        try
        {
          if (_service.Login(username, password, remember))
          {
            Dispatcher.Invoke(new Action(() =>
            {
              ResetWindow(false);
            }));
          }
          else
          {
            // After a rejected login the service is asked about the username: if it reports the
            // name available, the username field is marked in error, otherwise the password field
            // is.
            var usernameAvailable = _service.UsernameAvailable(username);
            Dispatcher.Invoke(new Action(() =>
            {
              if (usernameAvailable)
                Username.HasError = true;
              else
                Password.HasError = true;
              ResetWindow(false);
            }));
          }
        }
        catch (Exception e)
        {
          // Every exception hides the window, but only exceptions that are neither
          // NoInternetConnectionException nor WebException raise LoginFailed. That event fires on
          // the worker thread, so its handlers run off the UI thread.
          Dispatcher.Invoke(new Action(() =>
          {
            Hide();
          }));

          if (!(e is NoInternetConnectionException) && !(e is System.Net.WebException))
            OnLoginFailed(e.Message);
        }
      });
    }

    private void ForgotUsernameOrPassword()
    {
      // The email is read on the UI thread and LoadingTab is shown while the service call runs on
      // a worker task.
      var email = ForgotEmailText.Content;
      ForgotTab.Visibility = Visibility.Collapsed;
      ForgotMessage.Visibility = Visibility.Collapsed;
      LoadingTab.Visibility = Visibility.Visible;

      Task.Factory.StartNew(() =>
        {
          try
          {
            _service.ForgotUsernameOrPassword(email, _service.ApplicationCulture);
            Dispatcher.Invoke(new Action(() =>
            {
              LoadingTab.Visibility = Visibility.Collapsed;
              ForgotTab.Visibility = Visibility.Visible;
              // On success the user sees a confirmation box, then the email is cleared and the
              // login tab returns.
              MessageBox.Show(this, Translations.ForgottenEmailText, Translations.Email_sent);
              ForgotEmailText.ClearContent();
              ForgotTab.Visibility = Visibility.Collapsed;
              LoginTab.Visibility = Visibility.Visible;
            }));
          }
          catch (Exception e)
          {
            Dispatcher.Invoke(new Action(() =>
            {
              LoadingTab.Visibility = Visibility.Collapsed;
              if (e is NoInternetConnectionException || e is System.Net.WebException)
              {
                ForgotTab.Visibility = Visibility.Collapsed;
                LoginTab.Visibility = Visibility.Visible;
                ForgotEmailText.ClearContent();
                // After a connectivity failure the window goes back to the login tab.
                // ResetWindow(true), with the connection flag now false, disables the inputs and
                // shows the offline notice.
                ResetWindow(true);
              }
              else
              {
                ForgotTab.Visibility = Visibility.Visible;
                ForgotMessage.Visibility = Visibility.Visible;

                // Server error codes arrive as the exception message. The three known codes map to
                // specific translated texts, and any other message shows Unexpected_error.
                if (e.Message == "USER_EMAIL_NOT_SET")
                  ForgotMessage.Text = Translations.You_must_enter_an_email_address;
                else if (e.Message == "USER_EMAIL_INVALID")
                  ForgotMessage.Text = Translations.The_email_address_is_invalid;
                else if (e.Message == "USER_EMAIL_UNKNOWN")
                  ForgotMessage.Text = Translations.The_email_does_not_exist_in_the_system;
                else
                  ForgotMessage.Text = Translations.Unexpected_error;
              }
            }));
          }
        });
    }

    private void SolleriaLoginWindow_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // This runs on both show and hide, so the window is always reset to a clean login tab; focus
      // moves to Username only when it becomes visible.
      ForgotEmailText.ClearContent();
      ForgotTab.Visibility = Visibility.Collapsed;
      LoginTab.Visibility = Visibility.Visible;
      ResetWindow(true);

      if ((bool)e.NewValue)
        Keyboard.Focus(Username);
    }

    private void SolleriaLoginWindow_OnActivated(object sender, EventArgs e)
    {
      // Activation moves focus to Username only when both fields are empty, so it does not pull
      // focus away from a field the user has started.
      if (!Username.IsContentNullOrEmpty || !Password.IsPasswordNullOrEmpty)
        return;

      // Set focus to the Username input.
      Keyboard.Focus(Username);
    }

    private void Username_ContentChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
      // This applies the same content rule as Password_ContentChanged, so typing in either field
      // updates the button.
      BtnLogin.IsEnabled = !Username.IsContentNullOrEmpty && !Password.IsPasswordNullOrEmpty;
    }

    private void Username_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter)
      {
        // Focus Password input if it's empty, otherwise Login, as the login button does only
        // with a username.
        if (Password.IsPasswordNullOrEmpty)
          Keyboard.Focus(Password);
        else if (!Username.IsContentNullOrEmpty)
          Login();
      }
    }

    private void Password_ContentChanged(object sender, RoutedEventArgs e)
    {
      BtnLogin.IsEnabled = !Password.IsPasswordNullOrEmpty && !Username.IsContentNullOrEmpty;
    }

    private void Password_KeyDown(object sender, KeyEventArgs e)
    {
      // Checking BtnLogin.IsEnabled makes Enter follow the same conditions as clicking the button.
      if (e.Key == Key.Enter && BtnLogin.IsEnabled)
        Login();
    }

    private void ForgotEmailText_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Enter)
        ForgotUsernameOrPassword();
    }

    private void ForgotOk_Click(object sender, RoutedEventArgs e)
    {
      ForgotUsernameOrPassword();
    }

    private void ForgotCancel_Click(object sender, RoutedEventArgs e)
    {
      ForgotEmailText.ClearContent();
      ForgotTab.Visibility = Visibility.Collapsed;
      LoginTab.Visibility = Visibility.Visible;
    }

    private void BtnForgot_Click(object sender, MouseButtonEventArgs e)
    {
      // Switching to the forgot panel clears both credentials, so returning to the login tab
      // starts empty.
      Username.ClearContent();
      Password.ClearContent();
      LoginTab.Visibility = Visibility.Collapsed;
      ForgotTab.Visibility = Visibility.Visible;
      ForgotMessage.Visibility = Visibility.Collapsed;
    }

    private void OnLoginFailed(string errorMsg)
    {
      (Events[EventLoginFailed] as EventHandler<LoginFaildedEventArgs>)?.Invoke(this, new LoginFaildedEventArgs(errorMsg));
    }
  }
}
