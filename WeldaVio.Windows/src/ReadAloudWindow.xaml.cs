/*
 * A partial WPF window that hides itself when its close button is clicked or Escape is pressed.
 * Once loaded, it adds the tool-window extended style to its native handle.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WeldaVio.Interop;

namespace WeldaVio.Windows
{
  public partial class ReadAloudWindow
  {
    private const int GwlExStyle = -20;
    private const int WsExToolWindow = 0x80;

    private readonly WeldaVioService _service;

    public Thickness BorderMargin { get { return ReadAloudBorder.Margin; } set { ReadAloudBorder.Margin = value; } }

    public ReadAloudWindow(WeldaVioService service)
    {
      InitializeComponent();
      _service = service;
    }

    private void BtnCloseReadAloud_Click(object sender, RoutedEventArgs e)
    {
      Hide();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      var handle = new WindowInteropHelper(this).Handle;
      // The native handle exists only once the window is loaded, so this runs in Loaded. The
      // current extended style is read and the tool-window bit is ORed in, so any extended styles
      // already set are kept.
      WinApi.SetWindowLong(handle, GwlExStyle, WinApi.GetWindowLong(handle, GwlExStyle) | WsExToolWindow);
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        Hide();
      }
    }
  }
}
