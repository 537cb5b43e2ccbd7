/*
 * Shows a modal message window that replaces the standard WPF message box. Each static Show
 * overload builds a dialog, fills the message and caption text blocks, and may also set an owner
 * and a button set. It then blocks on ShowDialog. The button click handlers store a result and
 * close the window, and Show returns that stored result once ShowDialog comes back. The button set
 * is applied through a write-only property that hides all four buttons, then shows the ones the
 * chosen MessageBoxButton calls for.
 */
using System.Windows;
using System.Windows.Input;

namespace WeldaVio.PDFReader.Dialogs
{
    public partial class MessageBox
    {
        /// <summary>
        /// Stays at its default, MessageBoxResult.None, when the window closes without a button
        /// click.
        /// </summary>
        private MessageBoxResult _messageBoxResult;

        #region [ Methods ]

        public static MessageBoxResult Show(string messageBoxText)
        {
            // Without a caption argument the caption is set to an empty string, and without a
            // button argument the OK-only set chosen in the constructor stays.
            MessageBox dialog = new MessageBox { Message = { Text = messageBoxText } , Caption = { Text = ""} };
            // ShowDialog blocks until a click handler or any other close ends the dialog, so the
            // result read next is final.
            dialog.ShowDialog();
            return dialog._messageBoxResult;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            MessageBox dialog = new MessageBox { Message = { Text = messageBoxText }, Caption = { Text = caption } };
            dialog.ShowDialog();
            return dialog._messageBoxResult;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            MessageBox dialog = new MessageBox { Owner = owner, Message = { Text = messageBoxText }, Caption = { Text = "" } };
            dialog.ShowDialog();
            return dialog._messageBoxResult;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // Object initializers run after the constructor, so this button choice replaces the OK
            // default set there.
            MessageBox dialog = new MessageBox { Message = { Text = messageBoxText }, Caption = { Text = caption }, _messageBoxButton = button };
            dialog.ShowDialog();
            return dialog._messageBoxResult;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            MessageBox dialog = new MessageBox { Owner = owner, Message = { Text = messageBoxText }, Caption = { Text = caption } };
            dialog.ShowDialog();
            return dialog._messageBoxResult;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBox dialog = new MessageBox { Owner = owner, Message = { Text = messageBoxText }, Caption = { Text = caption }, _messageBoxButton = button };
            dialog.ShowDialog();
            return dialog._messageBoxResult;
        }

        /// <summary>
        /// Private, so dialogs are created only through the Show overloads.
        /// </summary>
        MessageBox()
        {
            InitializeComponent();
            // Default set: only OK is visible unless a Show overload assigns another.
            _messageBoxButton = MessageBoxButton.OK;

            // Upper-cases whatever label the markup gave each button; for example, a label Cancel
            // becomes CANCEL.
            OkButton.Content = OkButton.Content.ToString().ToUpper();
            YesButton.Content = YesButton.Content.ToString().ToUpper();
            NoButton.Content = NoButton.Content.ToString().ToUpper();
            CancelButton.Content = CancelButton.Content.ToString().ToUpper();
        }
        #endregion

        #region [ ControlEvents ]

        void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so other buttons are ignored; this lets
            // the window be moved by dragging anywhere on it.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so that Show can read it after ShowDialog returns.
            _messageBoxResult = MessageBoxResult.OK;
            Close();
        }

        void YesButton_Click(object sender, RoutedEventArgs e)
        {
            _messageBoxResult = MessageBoxResult.Yes;
            Close();
        }

        void NoButton_Click(object sender, RoutedEventArgs e)
        {
            _messageBoxResult = MessageBoxResult.No;
            Close();
        }

        void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _messageBoxResult = MessageBoxResult.Cancel;
            Close();
        }

        #endregion

        #region [ Internal ]

        MessageBoxButton _messageBoxButton
        {
            set
            {
                // Collapsing all four first means each assignment starts clean, so a later
                // assignment from an initializer replaces the constructor's OK default rather than
                // adding to it.
                OkButton.Visibility = Visibility.Collapsed;
                YesButton.Visibility = Visibility.Collapsed;
                NoButton.Visibility = Visibility.Collapsed;
                CancelButton.Visibility = Visibility.Collapsed;

                // A value that matches none of these four cases leaves every button collapsed.
                switch (value)
                {
                    case MessageBoxButton.OK:

                        OkButton.Visibility = Visibility.Visible;
                        break;

                    case MessageBoxButton.OKCancel:

                        OkButton.Visibility = Visibility.Visible;
                        CancelButton.Visibility = Visibility.Visible;
                        break;

                    case MessageBoxButton.YesNo:

                        YesButton.Visibility = Visibility.Visible;
                        NoButton.Visibility = Visibility.Visible;
                        break;

                    case MessageBoxButton.YesNoCancel:

                        YesButton.Visibility = Visibility.Visible;
                        NoButton.Visibility = Visibility.Visible;
                        CancelButton.Visibility = Visibility.Visible;
                        break;

                }
            }
        }

        #endregion
    }
}
