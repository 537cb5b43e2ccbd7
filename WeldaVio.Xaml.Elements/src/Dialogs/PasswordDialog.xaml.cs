/*
 * Shows a password prompt for one file path and reports success through DialogResult; the caller
 * then reads Password and can set HasError to mark a rejected entry on the box. The OK button is
 * enabled only while the box holds a non-empty password. The OK click and the Return key both
 * close with DialogResult true, under that same check. The close button closes without setting
 * DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace WeldaVio.Xaml.Elements.Dialogs;

public partial class PasswordDialog
{
    public string Password => FloatingHintPasswordBox.Password;
    public bool HasError
    {
        get => FloatingHintPasswordBox.HasError;
        set => FloatingHintPasswordBox.HasError = value;
    }
    
    public PasswordDialog(string filePath)
    {
        InitializeComponent();
        // Centering on the owner depends on the caller setting Owner before the dialog is shown.
        WindowStartupLocation = WindowStartupLocation.CenterOwner;

        FilePathLabel.Text = filePath;
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // With WindowStyle None there is no title bar, so the window drags from anywhere, with
        // the left button, which DragMove needs held.
        if (e.ChangedButton == MouseButton.Left)
            DragMove();
    }

    private void Window_Activated(object sender, EventArgs e)
    {
        // Focusing on every activation puts the caret back in the box after the user switches
        // windows, and the GotFocus handler then refreshes the OK button.
        FloatingHintPasswordBox.Focus();
    }

    private void Minimize_Click(object sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }
    
    private void CloseBtn_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
    
    private void OkBtn_Click(object sender, RoutedEventArgs e)
    {
        if (!FloatingHintPasswordBox.IsPasswordNullOrEmpty)
        {
            DialogResult = true;
            Close();   
        }
    }

    private void FloatingHintPasswordBox_GotFocus(object sender, RoutedEventArgs e)
    {
        // Runs on focus as well as on change, so the OK button is already in the right state when
        // the dialog first appears and nothing has been typed.
        OkBtn.IsEnabled = !FloatingHintPasswordBox.IsPasswordNullOrEmpty;
    }

    private void FloatingHintPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
    {
        OkBtn.IsEnabled = !FloatingHintPasswordBox.IsPasswordNullOrEmpty;
    }

    private void FloatingHintPasswordBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Return is ignored while the box is empty, matching the disabled OK button.
        if (e.Key == Key.Return && !FloatingHintPasswordBox.IsPasswordNullOrEmpty)
        {
            DialogResult = true;
            Close();
        }
    }
}
