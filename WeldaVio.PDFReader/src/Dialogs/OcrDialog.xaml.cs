/*
 * Collects the OCR settings (language and page range) before a run starts. The constructor fills
 * in the document name and picks the language whose tag matches the configured profile name,
 * falling back to the first item. It also shows only the languages listed in the user's license.
 * Each edit of the range boxes is parsed into the from and to fields and revalidated, and the
 * Start button is enabled only while the range is valid. The caller reads OcrLanguage,
 * PageRangeType, FromPage and ToPage after DialogResult is true, while Escape and Cancel close
 * without setting it.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WeldaVio.Core;
using WeldaVio.PDFReader.Helpers;
using WeldaVio.PDFReader.Resources;
using WeldaVio.Xaml.Elements;
using WeldaVio.Xaml.Elements.Translation;

namespace WeldaVio.PDFReader.Dialogs
{
    /// <summary>
    /// Interaction logic for OcrDialog.xaml
    /// </summary>
    public partial class OcrDialog : Window
    {
        #region Fields

        /// <summary>
        /// Used only to read the licensed language list in UpdateLanguages.
        /// </summary>
        private WeldaVioService _service;

        /// <summary>
        /// Upper bound for both page boxes in ValidatePageRange.
        /// </summary>
        private int _maxPages;
        /// <summary>
        /// Starts at 0, and int.TryParse also writes 0 into it whenever the From box holds no
        /// number.
        /// </summary>
        private int _fromPage;
        private int _toPage;

        #endregion

        #region Properties

        public string OcrLanguage { get; private set; }
        public PageRangeType PageRangeType { get; private set; }

        public int FromPage => _fromPage;
        public int ToPage => _toPage;

        #endregion

        #region Constructor

        public OcrDialog(WeldaVioService service, string documentFileName, int maxPages)
        {
            InitializeComponent();

            _service = service;
            DocumentNameTextBox.Text = documentFileName;
            _maxPages = maxPages;
            // The To bound defaults to the last page, while the From bound stays 0 until the user
            // types.
            _toPage = maxPages;

            // The item texts change with the culture, so the sort is redone on the UI thread
            // through the dispatcher queue.
            TranslationManager.Current.CultureChanged += (sender, e) =>
            {
                Dispatcher.BeginInvoke(new Action(UpdateLanguages));
            };
            UpdateLanguages();

            // Both sides are lowercased, so the match ignores case; every item needs a non-null
            // Tag.
            string profileName = ConfigurationManager.Configuration.ProfileName.ToLower();
            foreach (ComboBoxItem item in SelectLanguageCombobox.Items)
            {
                if (item.Tag.ToString().ToLower() == profileName)
                {
                    SelectLanguageCombobox.SelectedItem = item;
                    break;
                }
            }

            // Needs at least one item; the first item is taken even if UpdateLanguages collapsed
            // it.
            if (SelectLanguageCombobox.SelectedItem == null)
            {
                SelectLanguageCombobox.SelectedItem = SelectLanguageCombobox.Items[0];
            }
        }

        #endregion

        #region Methods

        public void UpdateLanguages()
        {
            // The selected tag is kept before Items.Clear drops the selection, and it is restored
            // by tag in the loop below.
            string selectedLanguage = (string)((ComboBoxItem)SelectLanguageCombobox.SelectedItem)?.Tag;
            var languages = SelectLanguageCombobox.Items.OfType<ComboBoxItem>().ToList();

            // Sorts by the text of the second child of each item's StackPanel content; items with
            // any other layout make the casts throw.
            languages.Sort((a, b) =>
            {
                return ((TextBlock)((StackPanel)a.Content).Children[1]).Text.CompareTo(((TextBlock)((StackPanel)b.Content).Children[1]).Text);
            });

            SelectLanguageCombobox.Items.Clear();
            foreach (var language in languages)
            {
                SelectLanguageCombobox.Items.Add(language);
                // Unlicensed languages stay in the list but are collapsed, not removed.
                language.Visibility = _service.UserInfo.AWLicenseInfo.Settings.Languages.Contains(language.Tag.ToString())
                    ? Visibility.Visible
                    : Visibility.Collapsed;

                if ((string)language.Tag == selectedLanguage)
                {
                    SelectLanguageCombobox.SelectedItem = language;
                }
            }
        }

        /// <summary>
        /// Both boxes are first marked as errors, and only a passing branch clears the mark. An
        /// empty box shows no error but still counts as invalid. With 10 pages, From "3" and To
        /// "2", From gets "less than 2" and To gets "greater than 3", so the method returns false.
        /// </summary>
        private bool ValidatePageRange()
        {
            bool fromPageValid = false;
            bool toPageValid = false;

            FromPageTextBox.HasError = true;
            ToPageTextBox.HasError = true;

            // Both boxes are parsed first so that each one's cross-check can use the other's
            // number; the cross-check is skipped when the other box is not numeric.
            bool fromPageNumber = int.TryParse(FromPageTextBox.Content, out int fromPage);
            bool toPageNumber = int.TryParse(ToPageTextBox.Content, out int toPage);
            if (FromPageTextBox.Content == "")
            {
                FromPageTextBox.HasError = false;
            }
            else if (!fromPageNumber)
            {
                FromPageTextBox.ErrorMessage = Translations.OCR_write_a_page_number;
            }
            else if (fromPage < 1 || fromPage > _maxPages)
            {
                FromPageTextBox.ErrorMessage = Translations.OCR_write_a_page_number_within_document;
            }
            else if (toPageNumber && fromPage > toPage)
            {
                FromPageTextBox.ErrorMessage = string.Format(Translations.OCR_write_a_page_number_less_than, toPage);
            }
            else
            {
                fromPageValid = true;
                FromPageTextBox.HasError = false;
            }


            if (ToPageTextBox.Content == "")
            {
                ToPageTextBox.HasError = false;
            }
            else if (!toPageNumber)
            {
                ToPageTextBox.ErrorMessage = Translations.OCR_write_a_page_number;
            }
            else if (toPage < 1 || toPage > _maxPages)
            {
                ToPageTextBox.ErrorMessage = Translations.OCR_write_a_page_number_within_document;
            }
            else if (fromPageNumber && toPage < fromPage)
            {
                ToPageTextBox.ErrorMessage = string.Format(Translations.OCR_write_a_page_number_greater_than, fromPage);
            }
            else
            {
                toPageValid = true;
                ToPageTextBox.HasError = false;
            }

            return fromPageValid && toPageValid;
        }

        private void SelectLanguageCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = SelectLanguageCombobox.SelectedItem as ComboBoxItem;
            if (item != null)
            {
                OcrLanguage = (string)item.Tag;
            }
        }

        private void PageSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips selection changes raised before the window is shown, so PageRangeType keeps
            // its value until the user picks.
            if (!IsVisible)
                return;

            if (((ComboBoxItem)PageSelection.SelectedItem) == PageSelectionAllPages)
            {
                PageRangeType = PageRangeType.All;
                StartButton.IsEnabled = true;
                PageRangePanel.Visibility = Visibility.Collapsed;
            }
            else if (((ComboBoxItem)PageSelection.SelectedItem) == PageSelectionCurrentPage)
            {
                PageRangeType = PageRangeType.Current;
                StartButton.IsEnabled = true;
                PageRangePanel.Visibility = Visibility.Collapsed;
            }
            else if (((ComboBoxItem)PageSelection.SelectedItem) == PageSelectionRange)
            {
                PageRangeType = PageRangeType.Range;
                // A range enables Start only if the current boxes validate; all and current pages
                // need no check.
                StartButton.IsEnabled = ValidatePageRange();
                PageRangePanel.Visibility = Visibility.Visible;
            }
        }

        private void FromPage_ContentChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // On non-numeric text the field becomes 0, which ValidatePageRange rejects, so Start
            // stays disabled.
            int.TryParse(FromPageTextBox.Content, out _fromPage);
            StartButton.IsEnabled = ValidatePageRange();
        }

        private void ToPage_ContentChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            int.TryParse(ToPageTextBox.Content, out _toPage);
            StartButton.IsEnabled = ValidatePageRange();
        }

        private void Any_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else if (e.Key == Key.Return)
            {
                // Enter accepts like Start, but for a range it revalidates first, because the
                // Start button's state is not consulted here.
                if (PageRangeType != PageRangeType.Range || ValidatePageRange())
                {
                    DialogResult = true;
                    Close();
                }
            }
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets the user drag the window by pressing anywhere on it.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        #endregion
    }
}
