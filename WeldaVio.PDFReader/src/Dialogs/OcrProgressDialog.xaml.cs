/*
 * Shows the progress of an OCR run on one file. The constructor sets the file name label, and the
 * owner pushes status text and bar position through UpdateProgress. The cancel button and Escape
 * only close the window, and Minimize minimizes it.
 */
using System.Windows;
using System.Windows.Input;

namespace WeldaVio.PDFReader.Dialogs
{
    /// <summary>
    /// Interaction logic for OcrProgressDialog.xaml
    /// </summary>
    public partial class OcrProgressDialog : Window
    {
        #region Constructor

        public OcrProgressDialog(string fileName)
        {
            InitializeComponent();

            FileNameLabel.Content = fileName;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The value goes straight to the bar, so its meaningful range is the bar's Minimum to
        /// Maximum as set in XAML.
        /// </summary>
        public void UpdateProgress(string progressText, double progressValue)
        {
            OcrProgressLabel.Content = progressText;
            Progressbar.Value = progressValue;
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void CancelOCRButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        #endregion
    }
}
