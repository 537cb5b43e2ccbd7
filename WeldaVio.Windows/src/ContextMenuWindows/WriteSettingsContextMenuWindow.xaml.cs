/*
 * A WPF context-menu window of writing settings: word prediction, user dictionary,
 * context-independent prediction, reading of words and sentences, and reading letters by name or
 * by sound. Each click handler sets its item to Loading, runs the matching service or
 * configuration change through ProfileWorkHandler.PerformProfileWork, and in a finally block goes
 * back through the Dispatcher to set the tick from the value now stored. UpdateWindow rebuilds
 * every item's enabled, visible and ticked state from the service and the configured profile name.
 * It runs when the window becomes visible and after the internet connection status changes, but is
 * skipped or delayed while ProfileWorkHandler.profileWorkRunning is set, so it does not overwrite
 * a pending Loading icon.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using WeldaVio.Helpers;
using WeldaVio.Xaml.Elements;

namespace WeldaVio.Windows.ContextMenuWindows
{
	public partial class WriteSettingsContextMenuWindow : Window
	{
		// Variables
		private WeldaVioService _service;

		/// <summary>
		/// Passes straight through to the Margin of the element named Border in the XAML.
		/// </summary>
		public Thickness BorderMargin
		{
			get { return Border.Margin; }
			set { Border.Margin = value; }
		}

		public WriteSettingsContextMenuWindow(WeldaVioService service)
		{
			// The thread's UI culture is set before InitializeComponent, so culture-dependent
			// lookups made while the XAML loads use the service's application culture.
			System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(service.ApplicationCulture);
			InitializeComponent();
			_service = service;

			// ApplyTemplate builds each item's visual tree now instead of at its first layout
			// pass.
			WordPrediction.ApplyTemplate();
			UserDictionary.ApplyTemplate();
			ContextIndependent.ApplyTemplate();
			ReadWords.ApplyTemplate();
			ReadSentences.ApplyTemplate();
			ReadLetterName.ApplyTemplate();
			ReadLetterSound.ApplyTemplate();

			_service.InternetConnectionStatusChanged += _service_InternetConnectionStatusChanged;
		}

		private void _service_InternetConnectionStatusChanged(object sender, EventArgs e)
		{
			// A background task polls every 50 ms until running profile work ends, then queues
			// UpdateWindow on the UI thread. The thread that raised the event is not blocked while
			// it waits.
			System.Threading.Tasks.Task.Factory.StartNew(() =>
			{
				while (ProfileWorkHandler.profileWorkRunning)
					System.Threading.Thread.Sleep(50);
				Dispatcher.BeginInvoke(new Action(() =>
				{
					UpdateWindow();
				}));
			});
		}

		private void UpdateWindow()
		{
			// When not logged in, the items keep whatever state they already have.
			if (!_service.IsLoggedIn)
				return;
			// profileAvailable is combined into every enabled and ticked value below, so an
			// unavailable profile disables and unticks all the items. A profile name listed in
			// NoWordPredictionLanguages only disables WordPrediction and ContextIndependent; their
			// ticks still follow the profile.
			bool profileAvailable = _service.IsProfileAvailable(Core.ConfigurationManager.Configuration.ProfileName);
			bool readLetterAvailable = _service.ReadLetterLanguages.Contains(Core.ConfigurationManager.Configuration.ProfileName);
			WordPrediction.IsEnabled = !_service.NoWordPredictionLanguages.Contains(Core.ConfigurationManager.Configuration.ProfileName) & profileAvailable;
			WordPrediction.IconState = _service.Profile.WordPredictions & profileAvailable ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
			// This reads the IconState set on the line above, so the two lines must stay in this
			// order: UserDictionary is enabled only while WordPrediction is ticked.
			UserDictionary.IsEnabled = WordPrediction.IconState == ContextMenuItemIconStates.Ticked & profileAvailable;
			// Because & binds tighter than &&, this reads as IsEnabled &&
			// (DictionaryPredictionsVisible & profileAvailable).
			UserDictionary.IconState = UserDictionary.IsEnabled && Core.ConfigurationManager.Configuration.DictionaryPredictionsVisible & profileAvailable ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
			ContextIndependent.IsEnabled = !_service.NoWordPredictionLanguages.Contains(Core.ConfigurationManager.Configuration.ProfileName) & profileAvailable;
			// The tick shows WordPredictionsContextIndependent, the same mapping as its click
			// handler uses.
			ContextIndependent.IconState = _service.Profile.WordPredictionsContextIndependent & profileAvailable ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
			ReadWords.IsEnabled = profileAvailable;
			ReadWords.IconState = _service.Profile.ReadWords & profileAvailable ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
			ReadSentences.IsEnabled = profileAvailable;
			ReadSentences.IconState = _service.Profile.ReadSentences & profileAvailable ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
			ReadLetterName.IsEnabled = profileAvailable;
			// Letter-reading items are hidden entirely, not just disabled, when the profile name
			// is not in ReadLetterLanguages.
			ReadLetterName.Visibility = readLetterAvailable ? Visibility.Visible : Visibility.Collapsed;
			// ReadLetters is compared after ToLower. "Name" ticks this item, "sound" ticks
			// ReadLetterSound, and any other value, such as "off", leaves both unticked, so at
			// most one of the pair is ticked.
			ReadLetterName.IconState = readLetterAvailable && (_service.Profile.ReadLetters.ToLower() == "name") & profileAvailable ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
			ReadLetterSound.IsEnabled = profileAvailable;
			ReadLetterSound.Visibility = readLetterAvailable ? Visibility.Visible : Visibility.Collapsed;
			ReadLetterSound.IconState = readLetterAvailable && (_service.Profile.ReadLetters.ToLower() == "sound") & profileAvailable ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// The native window handle is passed to the service's ignore list once the window has
			// loaded.
			WeldaVioService.AddWindowToIgnoreList(new WindowInteropHelper(this).Handle);
		}

		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Only a change to visible triggers a refresh. While profile work runs, the refresh is
			// skipped, so Loading icons stay until that work's finally block sets them.
			if ((bool)e.NewValue)
				Dispatcher.Invoke(new Action(() =>
				{
					if(ProfileWorkHandler.profileWorkRunning)
						return;
					UpdateWindow();
				}));
		}

		private void WordPrediction_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ContextMenuItem caller = (ContextMenuItem)sender;
			// The Loading icon is shown at once, before the work is handed to ProfileWorkHandler.
			caller.IconState = ContextMenuItemIconStates.Loading;
			ProfileWorkHandler.PerformProfileWork(new Action(() =>
			{
				// Code

				try
				{
					// Because the tick is set in finally, the icon leaves Loading even if this
					// toggle throws.
					_service.ToggleWordPrediction();
				}
				finally
				{
					Dispatcher.Invoke(new Action(() =>
					{
						// The tick is read back from the profile instead of being flipped locally,
						// so a toggle that failed shows the unchanged value.
						caller.IconState = _service.Profile.WordPredictions ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
						// This repeats UpdateWindow's rule that UserDictionary depends on
						// WordPrediction, but without the profileAvailable check.
						UserDictionary.IsEnabled = caller.IconState == ContextMenuItemIconStates.Ticked;
						UserDictionary.IconState = Core.ConfigurationManager.Configuration.DictionaryPredictionsVisible && caller.IconState == ContextMenuItemIconStates.Ticked ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
					}));
				}
			}), this);
		}

		private void UserDictionary_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ContextMenuItem caller = (ContextMenuItem)sender;
			caller.IconState = ContextMenuItemIconStates.Loading;
			ProfileWorkHandler.PerformProfileWork(new Action(() =>
			{
				// Code

				try
				{
					// Only the configuration flag is flipped here; no service call is made.
					Core.ConfigurationManager.Configuration.DictionaryPredictionsVisible = !Core.ConfigurationManager.Configuration.DictionaryPredictionsVisible;
				}
				finally
				{
					Dispatcher.Invoke(new Action(() =>
					{
						caller.IconState = Core.ConfigurationManager.Configuration.DictionaryPredictionsVisible ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
					}));
				}
			}), this);
		}

		private void ContextIndependent_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ContextMenuItem caller = (ContextMenuItem)sender;
			caller.IconState = ContextMenuItemIconStates.Loading;
			ProfileWorkHandler.PerformProfileWork(new Action(() =>
			{
				// Code

				try
				{
					_service.ToggleWordPredictionContextIndependent();
				}
				finally
				{
					Dispatcher.Invoke(new Action(() =>
					{
						caller.IconState = _service.Profile.WordPredictionsContextIndependent ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
					}));
				}
			}), this);
		}

		private void ReadWords_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ContextMenuItem caller = (ContextMenuItem)sender;
			caller.IconState = ContextMenuItemIconStates.Loading;
			ProfileWorkHandler.PerformProfileWork(new Action(() =>
			{
				// Code

				try
				{
					_service.ToggleReadWords();
				}
				finally
				{
					Dispatcher.Invoke(new Action(() =>
					{
						caller.IconState = _service.Profile.ReadWords ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
					}));
				}
			}), this);
		}

		private void ReadSentences_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ContextMenuItem caller = (ContextMenuItem)sender;
			caller.IconState = ContextMenuItemIconStates.Loading;
			ProfileWorkHandler.PerformProfileWork(new Action(() =>
			{
				// Code

				try
				{
					_service.ToggleReadSentences();
				}
				finally
				{
					Dispatcher.Invoke(new Action(() =>
					{
						caller.IconState = _service.Profile.ReadSentences ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
					}));
				}
			}), this);
		}

		private void ReadLetterSound_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ContextMenuItem caller = (ContextMenuItem)sender;
			// Sound and name are exclusive, so the sibling's icon is cleared to None while the
			// change is pending. It stays at None until UpdateWindow runs again.
			ReadLetterName.IconState = ContextMenuItemIconStates.None;
			caller.IconState = ContextMenuItemIconStates.Loading;
			ProfileWorkHandler.PerformProfileWork(new Action(() =>
			{
				// Code

				try
				{
					// A second click turns the option off. "Sound" becomes "off", while "name" or
					// "off" becomes "sound".
					_service.SetReadLetters(_service.Profile.ReadLetters.ToLower().Equals("sound") ? "off" : "sound");
				}
				finally
				{
					Dispatcher.Invoke(new Action(() =>
					{
						caller.IconState = _service.Profile.ReadLetters.ToLower().Equals("sound") ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
					}));
				}
			}), this);
		}

		private void ReadLetterName_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			ContextMenuItem caller = (ContextMenuItem)sender;
			ReadLetterSound.IconState = ContextMenuItemIconStates.None;
			caller.IconState = ContextMenuItemIconStates.Loading;
			ProfileWorkHandler.PerformProfileWork(new Action(() =>
			{
				// Code

				try
				{
					// "Name" becomes "off", while "sound" or "off" becomes "name", replacing any
					// sound setting.
					_service.SetReadLetters(_service.Profile.ReadLetters.ToLower().Equals("name") ? "off" : "name");
				}
				finally
				{
					Dispatcher.Invoke(new Action(() =>
					{
						caller.IconState = _service.Profile.ReadLetters.ToLower().Equals("name") ? ContextMenuItemIconStates.Ticked : ContextMenuItemIconStates.Unticked;
					}));
				}
			}), this);
		}
	}
}
