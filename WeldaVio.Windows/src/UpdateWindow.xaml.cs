/*
 * An update prompt that hides itself and leaves the user's choice in public fields for the caller
 * to read. Result stays Cancel after Escape or close, becomes Yes for update, and becomes No for
 * postpone, which also sets PostponeTime.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Globalization;

namespace WeldaVio.Windows
{
  public partial class UpdateWindow : Window
  {
    public MessageBoxResult Result = MessageBoxResult.Cancel;
    public DateTime PostponeTime = DateTime.Now;

    public UpdateWindow(WeldaVioService service)
    {
      Thread.CurrentThread.CurrentUICulture = new CultureInfo(service.ApplicationCulture);
      InitializeComponent();
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape) Hide();
    }

    private void BtnClose_Click(object sender, RoutedEventArgs e)
    {
      Hide();
    }

    private void UpdateButton_Click(object sender, RoutedEventArgs e)
    {
      Result = MessageBoxResult.Yes;
      Hide();
    }

    private void PostponeButton_Click(object sender, RoutedEventArgs e)
    {
      Result = MessageBoxResult.No;
      // Clicking at any time on a given day sets PostponeTime to midnight seven days later, for
      // example 15:40 on day N becomes 00:00 on day N+7.
      PostponeTime = DateTime.Now.Date.AddDays(7);
      Hide();
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
      DragMove();
    }
  }
}
