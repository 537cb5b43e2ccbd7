/*
 * Lists one row per offline language, lets the user download, cancel or remove each one, and shows
 * each row's current state. The constructor clones a template row from the XAML once per language,
 * fills in its flag and name, sorts the rows by translated name and replaces the template with
 * them. UpdateWindow shows only rows for languages in the user's license and turns on the controls
 * that match the status reported by the offline content manager. Row buttons act through a
 * press/release pair, and the target row is found by walking up to the list. The window refreshes
 * when shown or when offline content changes, and hides when the connection drops.
 */
using WeldaVio.Core;
using WeldaVio.Exceptions;
using WeldaVio.Extensions;
using WeldaVio.OfflineContent;
using WeldaVio.Resources;
using WeldaVio.Xaml.Elements;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Xml;

namespace WeldaVio.Windows
{
	/// <summary>
	/// Interaction logic for DownloadWindow.xaml
	/// </summary>
	public partial class DownloadWindow : Window
	{
		private WeldaVioService _service;
		private object _mouseSender;
		private OfflineContentManager _offlineContentManager;
		/// <summary>
		/// Maps culture codes to vector image resource keys; every code in
		/// OfflineContentManager.Languages needs an entry here, or the constructor's lookup throws.
		/// </summary>
		public Dictionary<string, string> _languagesFlags = new Dictionary<string, string>
		{
			{ "cy-WA", "wales" },
			{ "da-DK", "denmark" },
			{ "de-DE", "germany" },
			{ "en-AU", "australia" },
			{ "en-GB", "united-kingdom" },
			{ "en-US", "united-states" },
			{ "en-WA", "englishwelsh" },
			{ "es-ES", "spain" },
			{ "es-US", "spainamerican" },
			{ "fr-FR", "france" },
			{ "fr-CA", "frenchcanada" },
			{ "it-IT", "italy" },
			{ "nb-NO", "norway" },
			{ "nl-NL", "netherlands" },
			{ "sv-SE", "sweden" }
		};

		public DownloadWindow(WeldaVioService service)
		{
			InitializeComponent();
			_service = service;
			// The handlers for both events queue their work on the window's dispatcher before
			// touching any control.
			_service.InternetConnectionStatusChanged += _service_InternetConnectionStatusChanged;
			_offlineContentManager = WeldaVioService.OfflineContentManager;
			_offlineContentManager.OnOfflineContentUpdated += _offlineContentManager_OnOfflineContentUpdated;

			var translationsManager = new ResourceManager("WeldaVio.Resources.Translations", Assembly.GetExecutingAssembly());
			var vectorImageResources = new ResourceDictionary() { Source = new Uri("/WeldaVio.Xaml.Elements;component/Themes/Resources/VectorImages.xaml", UriKind.Relative) };

			var languageElements = new List<FrameworkElement>();
			// The first child of LanguageList serves as the row template; it is serialized to XAML
			// text once, before any row is built.
			string oldLanguageItemXaml = XamlWriter.Save(LanguageList.Children[0]);

			foreach (string cultureCode in OfflineContentManager.Languages.Keys)
			{
				// We need to reload the xaml element for each language to make sure that they all have unique references
				using (StringReader stringReader = new StringReader(oldLanguageItemXaml))
				using (XmlReader xmlReader = XmlReader.Create(stringReader))
				{
					FrameworkElement languageItem = (FrameworkElement)XamlReader.Load(xmlReader);
					languageItem.Tag = cultureCode;
					languageElements.Add(languageItem);

					// Each lookup takes the first descendant with the given tag, so the template
					// must contain an element for every tag used here.
					TextBlock cancelElement = (TextBlock)(languageItem.FindDescendantsByTag("CancelTextBlock")[0]);
					VectorImage flagElement = (VectorImage)(languageItem.FindDescendantsByTag("FlagVectorImage")[0]);
					TextBlock languageTextElement = (TextBlock)(languageItem.FindDescendantsByTag("LanguageTextBlock")[0]);
					Button downloadElement = (Button)(languageItem.FindDescendantsByTag("DownloadButton")[0]);
					Button removeElement = (Button)(languageItem.FindDescendantsByTag("TrashButton")[0]);

					// The flag key comes from _languagesFlags, e.g. en-GB gives united-kingdom;
					// the name resource key swaps '-' for '_', so en-GB is looked up as en_GB.
					flagElement.Source = (Viewbox)vectorImageResources[_languagesFlags[cultureCode]];
					languageTextElement.Text = translationsManager.GetString(cultureCode.Replace("-", "_"));
					// Only the cancel text, download button and trash button get the press/release
					// handlers; the rest of the row stays passive.
					cancelElement.PreviewMouseLeftButtonDown += Button_PreviewMouseLeftButtonDown;
					cancelElement.PreviewMouseLeftButtonUp += Button_PreviewMouseLeftButtonUp;
					downloadElement.PreviewMouseLeftButtonDown += Button_PreviewMouseLeftButtonDown;
					downloadElement.PreviewMouseLeftButtonUp += Button_PreviewMouseLeftButtonUp;
					removeElement.PreviewMouseLeftButtonDown += Button_PreviewMouseLeftButtonDown;
					removeElement.PreviewMouseLeftButtonUp += Button_PreviewMouseLeftButtonUp;
				}
			}

			// Rows are ordered by translated display name using string.CompareTo, which compares
			// by the current culture.
			languageElements.Sort((FrameworkElement a, FrameworkElement b) =>
			{
				string textA = translationsManager.GetString(a.Tag.ToString().Replace("-", "_"));
				string textB = translationsManager.GetString(b.Tag.ToString().Replace("-", "_"));

				return textA.CompareTo(textB);
			});

			// The template is removed only after every clone exists, so the list ends up holding
			// just the generated rows.
			LanguageList.Children.RemoveAt(0);

			foreach (FrameworkElement element in languageElements)
			{
				LanguageList.Children.Add(element);
			}
		}

		public void UpdateWindow()
		{
			// Nothing changes while logged out, since the licensed language list comes from
			// UserInfo.
			if (!_service.IsLoggedIn)
			{
				return;
			}

			// Each child is cast to Border, so the template row's root element must be a Border.
			foreach (Border languageItem in LanguageList.Children)
			{
				string cultureCode = languageItem.Tag.ToString();

				if (_service.UserInfo.AWLicenseInfo.Settings.Languages.Contains(cultureCode))
				{
					languageItem.Visibility = Visibility.Visible;

					TextBlock messageText = (TextBlock)(languageItem.FindDescendantsByTag("MessageTextBlock")[0]);
					TextBlock cancelText = (TextBlock)(languageItem.FindDescendantsByTag("CancelTextBlock")[0]);
					Border progressBarContainer = (Border)(languageItem.FindDescendantsByTag("DownloadProgressBarBorder")[0]);
					ProgressBar progressBar = (ProgressBar)(languageItem.FindDescendantsByTag("DownloadProgressBar")[0]);
					Button downloadButton = (Button)(languageItem.FindDescendantsByTag("DownloadButton")[0]);
					Button removeButton = (Button)(languageItem.FindDescendantsByTag("TrashButton")[0]);

					// Every status part is collapsed first, so each branch below only turns on
					// what its status needs.
					messageText.Visibility = Visibility.Collapsed;
					cancelText.Visibility = Visibility.Collapsed;
					progressBarContainer.Visibility = Visibility.Collapsed;
					downloadButton.Visibility = Visibility.Collapsed;
					removeButton.Visibility = Visibility.Collapsed;

					OfflineContentManager.LanguageItemStatus languageStatus = _offlineContentManager.GetLanguageStatus(cultureCode);

					if (languageStatus == OfflineContentManager.LanguageItemStatus.NotInProgress)
					{
						downloadButton.Visibility = Visibility.Visible;
					}
					else if (languageStatus == OfflineContentManager.LanguageItemStatus.Downloading)
					{
						cancelText.Visibility = Visibility.Visible;
						progressBarContainer.Visibility = Visibility.Visible;
						progressBar.Value = _offlineContentManager.GetLanguageDownloadProgress(cultureCode);
					} else if (languageStatus == OfflineContentManager.LanguageItemStatus.Unzipping)
					{
						messageText.Visibility = Visibility.Visible;
						messageText.Text = Translations.Unzipping;
					}
					else
					{
						// Any status other than the three checked above is shown as downloaded.
						messageText.Visibility = Visibility.Visible;
						messageText.Text = Translations.Downloaded;

						//We don't want the texts to be removed in SolmeRix
						if (!_service.IS_SOLMERIX || (cultureCode != "da-DK" && cultureCode != "de-DE" && cultureCode != "en-GB"))
						{

							// When IS_SOLMERIX is set, da-DK, de-DE and en-GB never get a remove
							// button; every other downloaded language does.
							removeButton.Visibility = Visibility.Visible;
						}
					}
				}
				else
				{
					languageItem.Visibility = Visibility.Collapsed;
				}
			}
		}
		private void DownloadLanguage(string cultureCode)
		{
			// Invalid codes are ignored without any message, as in CancelDownload and
			// RemoveLanguage.
			if (!OfflineContentManager.IsValidLanguage(cultureCode))
			{
				return;
			}

			// A language is queued as its general dictionary, its dictionary and every voice for
			// the locale.
			_offlineContentManager.AddGeneralDictionaryDownload(cultureCode);
			_offlineContentManager.AddDictionaryDownload(cultureCode);

			var voices = OfflineContentManager.GetVoicesByLocale(cultureCode);
			foreach (string voice in voices)
			{
				_offlineContentManager.AddVoiceDownload(voice);
			}
			// Refreshing here shows the new status at once, without waiting for an update event.
			this.UpdateWindow();
		}

		private void CancelDownload(string cultureCode)
		{
			if (!OfflineContentManager.IsValidLanguage(cultureCode))
			{
				return;
			}

			_offlineContentManager.CancelGeneralDictionaryDownload(cultureCode);
			_offlineContentManager.CancelDictionaryDownload(cultureCode);

			var voices = OfflineContentManager.GetVoicesByLocale(cultureCode);
			foreach (string voice in voices)
			{
				_offlineContentManager.CancelVoiceDownload(voice);
			}
			// After the downloads are cancelled, the language's offline content is removed too,
			// and RemoveLanguage refreshes the window.
			RemoveLanguage(cultureCode);
		}

		private void RemoveLanguage(string cultureCode)
		{
			if (!OfflineContentManager.IsValidLanguage(cultureCode))
			{
				return;
			}
			
			_offlineContentManager.RemoveOfflineGeneralDictionary(cultureCode);
			_offlineContentManager.RemoveOfflineDictionary(cultureCode);

			var voices = OfflineContentManager.GetVoicesByLocale(cultureCode);
			foreach (string voice in voices)
			{
				_offlineContentManager.RemoveOfflineVoice(voice);
			}
			this.UpdateWindow();
		}

		private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Marking the press handled keeps the Button's own click from firing; the element is
			// remembered so the release can be matched to it.
			e.Handled = true;
			_mouseSender = sender;
		}

		private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;

			// A release counts only on the element that got the press, so pressing on one button
			// and releasing on another does nothing.
			if (_mouseSender != sender)
			{
				return;
			}

			FrameworkElement languageItem = (FrameworkElement)((FrameworkElement)sender).Parent;
			// Walks up the tree until the parent is LanguageList; that element is the row whose
			// Tag holds the culture code.
			while (languageItem.Parent != null && languageItem.Parent != LanguageList)
			{
				languageItem = (FrameworkElement)languageItem.Parent;
			}

			string cultureCode = languageItem.Tag.ToString();
			// The element's own Tag selects the action, using the same tags the constructor looked
			// up.
			var buttonTag = ((FrameworkElement)sender).Tag.ToString();

			if (buttonTag == "CancelTextBlock")
			{
				CancelDownload(cultureCode);
			}
			else if (buttonTag == "DownloadButton")
			{
				DownloadLanguage(cultureCode);
			}
			else if (buttonTag == "TrashButton")
			{
				// Removal needs Yes in the confirmation box, while cancel and download act at
				// once.
				if (MessageBox.Show(Translations.Remove_offline_language_info, Translations.Remove_offline_language, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					RemoveLanguage(cultureCode);
				}
			}
		}

		private void BtnOk_Click(object sender, RoutedEventArgs e)
		{
			Hide();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Uses the native window handle, which is available once the window has loaded.
			WeldaVioService.AddWindowToIgnoreList(new WindowInteropHelper(this).Handle);
		}

		private void Window_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}

		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				// The offline content state is refreshed before the rows are redrawn, so each show
				// reflects the manager's latest status.
				_offlineContentManager.UpdateOfflineContent();
				UpdateWindow();
			}
		}

		private void _service_InternetConnectionStatusChanged(object sender, EventArgs e)
		{
			// BeginInvoke queues the check on the UI thread; the window hides only if it is
			// showing and the connection is gone.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				if (IsVisible)
				{
					if (!_service.HasInternetConnection)
					{
						Hide();
					}
				}
			}));
		}
		private void _offlineContentManager_OnOfflineContentUpdated(object sender, EventArgs e)
		{
			Dispatcher.BeginInvoke(new Action(() =>
			{
				// Skips the update until the window has loaded.
				if (IsLoaded)
				{
					UpdateWindow();
				}
			}));
		}	
	}
}
