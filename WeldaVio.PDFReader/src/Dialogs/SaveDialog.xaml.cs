/*
 * A prompt that asks whether to save a document, offering Save, Don't Save and an optional Cancel.
 * Each button records its choice in SaveState and sets DialogResult, which ends a ShowDialog call.
 * DocumentName and AllowCancel are read only as the window shows and loads, so set them before
 * showing it.
 */
using WeldaVio.PDFReader.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WeldaVio.PDFReader.Dialogs
{
    /// <summary>
    /// Interaction logic for SaveDialog.xaml
    /// </summary>
    public partial class SaveDialog : Window
    {
        /// <summary>
        /// Read this rather than DialogResult, since Don't Save and Cancel both give false.
        /// </summary>
        public SaveStates SaveState { get; private set; }

        public string DocumentName { private get; set; }

        public bool AllowCancel { private get; set; }

        /// <summary>
        /// Hides Window.Title and reads or writes the DialogTitle text instead of the window
        /// caption.
        /// </summary>
        public string Title
        {
            get
            {
                return DialogTitle.Text;
            }
            set
            {
                DialogTitle.Text = value;
            }
        }

        public SaveDialog()
        {
            InitializeComponent();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            SaveState = SaveStates.Save;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            SaveState = SaveStates.Cancel;
        }

        private void DontSave_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            SaveState = SaveStates.DoNotSave;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be down.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is true only when the window is becoming visible.
            if ((bool)e.NewValue)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
                DocName.Text = DocumentName;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            CancelButton.Visibility = AllowCancel ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
