/*
 * Acts as the hub between the sign-in buttons and five separate login windows, one Solleria window
 * and four third-party ones. Each button checks the service's connection state, then hides this
 * window and shows the chosen login window. When that window is hidden without a logged-in user,
 * or reports a failure, this window is shown again, and failure codes are mapped to translated
 * messages. Service events hide any open login window on login, and on connectivity changes they
 * return to this window and enable or disable the buttons. Paths that both show this window and
 * report an error call Show first, because becoming visible clears the error text.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using WeldaVio.Windows.LoginWindows;
using WeldaVio.Resources;

namespace WeldaVio.Windows {
    public partial class LoginWindow {
        private readonly WeldaVioService _service;

        private readonly SolleriaLoginWindow _solleriaLoginWindow;
        private readonly ThirdPartyLoginWindow _uniCLoginWindow, _googleLoginWindow, _feideLoginWindow,
            _office365LoginWindow;
        /// <summary>
        /// Tooltip with a pale yellow background that carries the offline text, built once in the
        /// constructor.
        /// </summary>
        private ToolTip _checkInternetConnectionToolTip;

        public LoginWindow(WeldaVioService service, SolleriaLoginWindow solleriaLoginWindow,
            ThirdPartyLoginWindow uniCLoginWindow, ThirdPartyLoginWindow googleLoginWindow,
            ThirdPartyLoginWindow feideLoginWindow, ThirdPartyLoginWindow office365LoginWindow) {
            // Set before InitializeComponent, so anything the markup resolves by UI culture uses
            // the service's culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(service.ApplicationCulture);

            InitializeComponent();

            _service = service;
            _solleriaLoginWindow = solleriaLoginWindow;
            _uniCLoginWindow = uniCLoginWindow;
            _googleLoginWindow = googleLoginWindow;
            _feideLoginWindow = feideLoginWindow;
            _office365LoginWindow = office365LoginWindow;

            // Appends the version after whatever label text the markup supplies.
            Version.Content += " " + WeldaVioService.Version;

            _service.LoggedIn += _service_LoggedIn;
            _service.InternetConnectionStatusChanged += _service_InternetConnectionStatusChanged;

            // One shared handler serves all five windows; it reads only the error code, not which
            // window failed.
            _solleriaLoginWindow.LoginFailed += ThirdPartyLoginWindow_LoginFailed;
            _uniCLoginWindow.LoginFailed += ThirdPartyLoginWindow_LoginFailed;
            _googleLoginWindow.LoginFailed += ThirdPartyLoginWindow_LoginFailed;
            _feideLoginWindow.LoginFailed += ThirdPartyLoginWindow_LoginFailed;
            _office365LoginWindow.LoginFailed += ThirdPartyLoginWindow_LoginFailed;

            // The same shared handler brings this window back when any of the login windows is
            // hidden.
            _solleriaLoginWindow.IsVisibleChanged += ThirdPartyLoginWindow_IsVisibleChanged;
            _uniCLoginWindow.IsVisibleChanged += ThirdPartyLoginWindow_IsVisibleChanged;
            _googleLoginWindow.IsVisibleChanged += ThirdPartyLoginWindow_IsVisibleChanged;
            _feideLoginWindow.IsVisibleChanged += ThirdPartyLoginWindow_IsVisibleChanged;
            _office365LoginWindow.IsVisibleChanged += ThirdPartyLoginWindow_IsVisibleChanged;

            _checkInternetConnectionToolTip = new ToolTip {
                Background = new SolidColorBrush(Color.FromArgb(255, 0xFF, 0xFF, 0xE1)),
                Content = Translations.Function_not_available_offline
            };
        }

        void _service_LoggedIn(object sender, UserEventArgs e) {
            // Invoke runs on this window's UI thread and blocks the raising thread until each open
            // login window is hidden. Each Hide raises IsVisibleChanged, and that handler reopens
            // this window only if the service does not report a logged-in user.
            Dispatcher.Invoke(() => {
                if (_uniCLoginWindow.IsVisible) {
                    _uniCLoginWindow.Hide();
                }
                if (_googleLoginWindow.IsVisible) {
                    _googleLoginWindow.Hide();
                }
                if (_feideLoginWindow.IsVisible) {
                    _feideLoginWindow.Hide();
                }
                if (_office365LoginWindow.IsVisible) {
                    _office365LoginWindow.Hide();
                }
                if (_solleriaLoginWindow.IsVisible) {
                    _solleriaLoginWindow.Hide();
                }
            });
        }

        /// <summary>
        /// The message stays until it is cleared, which happens at the latest when this window next
        /// becomes visible.
        /// </summary>
        public void SetErrorMessage(string message) {
            ThirdPartyErrorMsg.Visibility = Visibility.Visible;
            ThirdPartyErrorMsg.Text = message;
        }
        private void ClearThirdPartyErrorMessage() {
            // Hidden rather than Collapsed, so the layout keeps the message's space.
            ThirdPartyErrorMsg.Visibility = Visibility.Hidden;
            ThirdPartyErrorMsg.Text = "";
        }

        private void MouseDownWindow(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // The native handle exists once the window is loaded, so it is registered with the
            // service's ignore list here.
            WeldaVioService.AddWindowToIgnoreList(new WindowInteropHelper(this).Handle);
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            // Acts only when the window becomes visible; hiding leaves the message and cookies as
            // they are.
            if (!((bool) e.NewValue)) {
                return;
            }

            ClearThirdPartyErrorMessage();

            // Runs on every return to this window, so the next login in the embedded browser
            // starts without cookies from an earlier attempt.
            _service.ClearEmbeddedBrowserCookies();
        }

        private void BtnSolleriaLogin_OnClick(object sender, RoutedEventArgs e) {
            // When offline, shows the message and stays on this window without opening the login
            // window. The four buttons below follow the same pattern.
            if (!_service.HasInternetConnection) {
                SetErrorMessage(Translations.Error_cannot_login_without_internet_connection);
                return;
            }
            ClearThirdPartyErrorMessage();
            Hide();
            _solleriaLoginWindow.Show();
        }

        private void UniLogin_Click(object sender, RoutedEventArgs e) {
            if (!_service.HasInternetConnection) {
                SetErrorMessage(Translations.Error_cannot_login_without_internet_connection);
                return;
            }

            ClearThirdPartyErrorMessage();
            Hide();
            _uniCLoginWindow.Show();
        }

        private void BtnGoogleLogin_OnClick(object sender, RoutedEventArgs e) {
            if (!_service.HasInternetConnection) {
                SetErrorMessage(Translations.Error_cannot_login_without_internet_connection);
                return;
            }
            ClearThirdPartyErrorMessage();
            Hide();
            _googleLoginWindow.Show();
        }

        private void BtnOffice365Login_OnClick(object sender, RoutedEventArgs e) {
            if (!_service.HasInternetConnection) {
                SetErrorMessage(Translations.Error_cannot_login_without_internet_connection);
                return;
            }
            ClearThirdPartyErrorMessage();
            Hide();
            _office365LoginWindow.Show();
        }

        private void BtnFeideLogin_OnClick(object sender, RoutedEventArgs e) {
            if (!_service.HasInternetConnection) {
                SetErrorMessage(Translations.Error_cannot_login_without_internet_connection);
                return;
            }
            ClearThirdPartyErrorMessage();
            Hide();
            _feideLoginWindow.Show();
        }

        void ThirdPartyLoginWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            Dispatcher.Invoke(() => {
                var loginWindow = (Window) sender;
                // Shows this window when the sender is no longer visible and no user is logged in.
                // This covers the user closing a login window as well as the hides done by the
                // service event handlers.
                if ((loginWindow == null || loginWindow.Visibility != Visibility.Visible) && !_service.IsLoggedIn) {
                    Show();
                }
            });
        }

        void ThirdPartyLoginWindow_LoginFailed(object sender, LoginFaildedEventArgs e) {
            Dispatcher.Invoke(() => {
                // Shown before the message is set, because becoming visible clears the error text;
                // setting it afterwards keeps it on screen.
                Show();

                string errorMessage;

                // Any code not listed, null included, falls to the default generic message.
                // USER_FEIDE_ORGANIZATION_ERROR maps to that same text.
                switch (e.ErrorMessage) {
                    case "USER_LOGIN_PASSWORD_EXPIRED":
                        errorMessage = Translations.Password_expired;
                        break;
                    case "USER_UNIC_SOAP_ERROR":
                        errorMessage = Translations.UNIC_could_not_connect;
                        break;
                    case "USER_UNIC_NO_INSTITUTION":
                        errorMessage = Translations.UNIC_could_not_get_institution;
                        break;
                    case "LICENSE_NO_LICENSE_AVAILABLE":
                        errorMessage = Translations.UNIC_your_institution_has_no_license;
                        break;
                    case "USER_OPENID_APPROVE_CANCELLED":
                        errorMessage = Translations.Canceled_by_user;
                        break;
                    case "LICENSE_NO_LICENSE_FOR_DOMAIN":
                        errorMessage = Translations.License_no_license_for_domain;
                        break;
                    case "USER_FEIDE_ORGANIZATION_ERROR":
                        errorMessage = Translations.Unexpected_error;
                        break;
                    case "LICENSE_NO_LICENSE_FOR_FEIDE_ORGANIZATION":
                        errorMessage = Translations.License_no_feide_license;
                        break;
                    case "LICENSE_MAX_USERS_REACHED":
                        errorMessage = Translations.License_max_users_reached;
                        break;
                    default:
                        errorMessage = Translations.Unexpected_error;
                        break;
                }

                SetErrorMessage(errorMessage);
            });
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            // Ends the whole application, not just this window.
            Application.Current.Shutdown();
        }

        private void _service_InternetConnectionStatusChanged(object sender, EventArgs e) {
            // BeginInvoke queues the update on the UI thread without blocking the thread that
            // raised the event.
            Dispatcher.BeginInvoke((Action) (() => {
                // The else-if chain hides only the first visible login window in the order UniC,
                // Google, Feide, Office 365, Solleria, then shows this window.
                if (_uniCLoginWindow.IsVisible) {
                    _uniCLoginWindow.Hide();
                    Show();
                }
                else if (_googleLoginWindow.IsVisible) {
                    _googleLoginWindow.Hide();
                    Show();
                }
                else if (_feideLoginWindow.IsVisible) {
                    _feideLoginWindow.Hide();
                    Show();
                }
                else if (_office365LoginWindow.IsVisible) {
                    _office365LoginWindow.Hide();
                    Show();
                }
                else if (_solleriaLoginWindow.IsVisible) {
                    _solleriaLoginWindow.Hide();
                    Show();
                }
                // Runs on every status change, whether or not a login window was open, so the
                // buttons always match the current connection state.
                BtnUniCLogin.IsEnabled = _service.HasInternetConnection;
                BtnGoogleLogin.IsEnabled = _service.HasInternetConnection;
                BtnFeideLogin.IsEnabled = _service.HasInternetConnection;
                BtnOffice365Login.IsEnabled = _service.HasInternetConnection;
                BtnSolleriaLogin.IsEnabled = _service.HasInternetConnection;

                // Runs after any Show above, so the visibility handler's clearing does not wipe
                // the message set here.
                if (!_service.HasInternetConnection) {
                    SetErrorMessage(Translations.Error_cannot_login_without_internet_connection);
                }
                else {
                    ClearThirdPartyErrorMessage();
                }
            }));
        }
    }
}
