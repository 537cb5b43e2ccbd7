/*
 * Takes a license key and activates it through the service, enabling input only while there is a
 * connection. Activation runs on a background task, which activates the key, then logs in and
 * turns any failure into a message. It hands the result back to the UI thread, where the window
 * either shows the error or clears the key and hides. ResetWindow sets the enabled state and the
 * offline error from the connection status, and runs on every visibility or connection change.
 * Closing shuts down the whole application.
 */
using WeldaVio.Exceptions;
using WeldaVio.Properties;
using System;
using System.Net;
using System.Threading;
using System.Windows;
using WeldaVio.Resources;
using WeldaVio.Xaml.Elements;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading.Tasks;

namespace WeldaVio.Windows
{
	/// <summary>
	/// Interaction logic for SolmerixActivationWindow.xaml
	/// </summary>
	public partial class SolmerixActivationWindow : Window
	{
		private readonly WeldaVioService _service;

		public SolmerixActivationWindow(WeldaVioService service)
		{
			Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(service.ApplicationCulture);

			InitializeComponent();
			_service = service;
			_service.InternetConnectionStatusChanged += _service_InternetConnectionStatusChanged;
			Version.Content = Version.Content + " " + WeldaVioService.Version;
			
		}

		/// <summary>
		/// When online, only the offline error is cleared and any other error stays shown; when
		/// offline, the offline error replaces whatever message was there. The flag decides whether
		/// the entered key is cleared.
		/// </summary>
		private void ResetWindow(bool clearErrorMessage)
		{
			LicenseKey.IsEnabled = _service.HasInternetConnection;
			BtnActivate.IsEnabled = _service.HasInternetConnection;

			if (clearErrorMessage)
			{
				LicenseKey.ClearContent();
			}

			if (_service.HasInternetConnection)
			{
				if (LicenseKey.ErrorMessage == Translations.Function_not_available_offline)
				{
					LicenseKey.HasError = false;
				}
			}
			else
			{
				LicenseKey.ErrorMessage = Translations.Function_not_available_offline;
				LicenseKey.HasError = true;
			}
		}

		public void SetErrorMessage(string errorMessage)
		{
			// Invoke runs the update on the UI thread and waits for it, so this can be called from
			// any thread.
			Dispatcher.Invoke(new Action(() =>
			{
				LicenseKey.HasError = true;
				LicenseKey.ErrorMessage = errorMessage;
			}));
		}

		public void SetErrorMessageFromCode(string errorCode)
		{
			// Unknown codes fall through to the default and are shown inside the unexpected-error
			// text along with the code.
			switch (errorCode)
			{
				case "API_KEY_INVALID":
					// This case uses a fixed literal rather than a translation resource.
					SetErrorMessage("Der er sket en opdatering af din licensnøgle. Genstart WeldaVio for indtaste din licensnøgle igen.");
					break;
				case "USER_LICENSE_NOT_ACTIVATED":
					SetErrorMessage(Translations.LicenseDisabled);
					break;
				case "USER_LICENSE_EXPIRED":
					SetErrorMessage(Translations.LicenseExpired);
					break;
				default:
					SetErrorMessage(string.Format(Translations.Unexpected_error_with_code, errorCode));
					break;
			}
		}

		private void DisableWindow()
		{
			LicenseKey.IsEnabled = false;
			BtnActivate.IsEnabled = false;
		}

		private void SolmerixActivate()
		{
			// Input stays disabled until the task reports back, so neither Enter nor the button
			// can start a second activation in the meantime.
			DisableWindow();

			LicenseKey.HasError = false;

			// The key is read on the UI thread before the task starts, since the task must not
			// touch the control.
			var licenseKey = LicenseKey.Content;
			var activationTask = Task.Factory.StartNew(() =>
			{
				string errorMessage = null;

				try
				{
					_service.ActivateSolmerixLicense(licenseKey);
					// Login runs only if activation did not throw.
					_service.SolmerixLogin();
				}
				catch (Exception e)
				{
					// Without a connection the window says so and takes input again.
					if (e is NoInternetConnectionException || e is WebException)
					{
						errorMessage = Translations.Function_not_available_offline;
					}
					else switch (e.Message)
					{
						case "LICENSE_LICENSE_KEY_INVALID":
						case "LICENSE_APPLICATION_INVALID":
							errorMessage = "Ugyldig licensnøgle. Kontakt support for hjælp.";
							break;
						case "LICENSE_LICENSE_EXPIRED":
							errorMessage = "Din licensnøgle er udløbet. Kontakt support for hjælp.";
							break;
						case "LICENSE_MAX_ACTIVATIONS_REACHED":
							errorMessage = "Licensnøglen er allerede blevet anvendt. Kontakt support for hjælp.";
							break;
						default:
							// Any unrecognized failure deactivates the license before the generic
							// error is shown.
							_service.DeactivateSolmerixLicense();
							errorMessage = Translations.Unexpected_error;
							break;
					}
				}

				Dispatcher.Invoke(new Action(() =>
				{
					if (errorMessage != null)
					{
						LicenseKey.HasError = true;
						LicenseKey.ErrorMessage = errorMessage;
						// The entered key is kept so it can be corrected; on success it is cleared
						// before the window hides.
						ResetWindow(false);
					}
					else
					{
						ResetWindow(true);
						Hide();
					}
				}));
			});
		}

		#region Eventhandlers

		private void Window_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			// Runs on both show and hide, and keeps any entered key.
			ResetWindow(false);
		}

		private void Window_OnActivated(object sender, EventArgs e)
		{
			Keyboard.Focus(LicenseKey);
		}

		private void Window_OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}

		private void _service_InternetConnectionStatusChanged(object sender, EventArgs e)
		{
			var hasInternetConnection = _service.HasInternetConnection;

			Dispatcher.Invoke(new Action(() =>
			{
				// Any change in connection status clears the entered key.
				ResetWindow(true);
			}));
		}

		private void BtnClose_Click(object sender, RoutedEventArgs e)
		{
			// Closing ends the application rather than hiding this window.
			System.Windows.Application.Current.Shutdown();
		}

		private void LicenseKey_ContentChanged(object sender, TextChangedEventArgs e)
		{
			// The activate button follows the key text and is enabled only while the text is
			// non-empty.
			BtnActivate.IsEnabled = !LicenseKey.IsContentNullOrEmpty;
		}

		private void LicenseKey_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				SolmerixActivate();
			}
		}

		private void BtnActivate_Click(object sender, RoutedEventArgs e)
		{
			SolmerixActivate();
		}
		#endregion
	}
}
