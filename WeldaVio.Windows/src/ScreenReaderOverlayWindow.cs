/*
 * Frames the element the screen reader is reading in green, using four borderless, transparent,
 * topmost windows owned by the given window, one per side. Each Reading event moves and resizes
 * the four windows around the element's bounding rectangle and shows them. Each ElementChanged
 * event hides them. Both handlers queue their work on the dispatcher of the constructing thread,
 * so the windows are only touched on that thread. Close closes all four.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WeldaVio.Helpers;

namespace WeldaVio.Windows
{
  public class ScreenReaderOverlayWindow
  {
    private readonly WeldaVioService _service;
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    private readonly Window _borderTop, _borderRight, _borderBottom, _borderLeft;

    /// <summary>
    /// Each side window is _windowMinSize (14) thick but paints only a _borderThickness (3) strip;
    /// the rest of the window is transparent.
    /// </summary>
    private readonly int _borderThickness = 3;
    private readonly int _windowMinSize = 14;

    public ScreenReaderOverlayWindow(WeldaVioService service, Window owner)
    {
      _service = service;
      _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

      // 4CF400 for screenreader
      var bc = new BrushConverter();
      // A single brush is shared by all four strips.
      var sbc = (SolidColorBrush)bc.ConvertFrom("#4CF400");

      // The top window's strip sits at its bottom, the right's at its left, the bottom's at its
      // top and the left's at its right, so each strip lies against the element.
      _borderTop = new Window
      {
        Owner = owner,
        ShowInTaskbar = false,
        Topmost = true,
        ShowActivated = false,
        WindowStyle = WindowStyle.None,
        AllowsTransparency = true,
        Background = Brushes.Transparent,
        Content = new Grid
        {
          Background = sbc,
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Bottom,
          Height = _borderThickness
        },
        Height = _windowMinSize
      };

      _borderRight = new Window
      {
        Owner = owner,
        ShowInTaskbar = false,
        Topmost = true,
        ShowActivated = false,
        WindowStyle = WindowStyle.None,
        AllowsTransparency = true,
        Background = Brushes.Transparent,
        Content = new Grid
        {
          Background = sbc,
          HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Stretch,
          Width = _borderThickness
        },
        Width = _windowMinSize
      };

      _borderBottom = new Window
      {
        Owner = owner,
        ShowInTaskbar = false,
        Topmost = true,
        ShowActivated = false,
        WindowStyle = WindowStyle.None,
        AllowsTransparency = true,
        Background = Brushes.Transparent,
        Content = new Grid
        {
          Background = sbc,
          HorizontalAlignment = HorizontalAlignment.Stretch,
          VerticalAlignment = VerticalAlignment.Top,
          Height = _borderThickness
        },
        Height = _windowMinSize
      };

      _borderLeft = new Window
      {
        Owner = owner,
        ShowInTaskbar = false,
        Topmost = true,
        ShowActivated = false,
        WindowStyle = WindowStyle.None,
        AllowsTransparency = true,
        Background = Brushes.Transparent,
        Content = new Grid
        {
          Background = sbc,
          HorizontalAlignment = HorizontalAlignment.Right,
          VerticalAlignment = VerticalAlignment.Stretch,
          Width = _borderThickness
        },
        Width = _windowMinSize
      };

      // These are static events on the service's screen reader, not events of this instance.
      WeldaVioService.ScreenReader.ElementChanged += ScreenReader_ElementChanged;
      WeldaVioService.ScreenReader.Reading += ScreenReader_Reading;
    }

    public void Close()
    {
      _borderTop.Close();
      _borderRight.Close();
      _borderBottom.Close();
      _borderLeft.Close();
    }

    private void ScreenReader_Reading(object sender, ReadingEventArgs e)
    {
      _dispatcher.BeginInvoke(new Action(() =>
        {
          // Any exception while positioning or showing is caught and dropped, leaving the frame
          // partly or wholly as it was.
          try
          {
            // Offset windows to match new size
            _borderTop.Left = e.ScreenReaderElement.BoundingRectangle.Left - _borderThickness;
            // Example: for an element at Left 100, Top 50, Width 200, Height 80, the top window
            // goes to (97, 36), so its strip covers y 47 to 50. The right window sits at x 300 and
            // the bottom at y 130. The left window goes to x 86, so its strip covers x 97 to 100.
            _borderTop.Top = e.ScreenReaderElement.BoundingRectangle.Top - _windowMinSize;

            _borderRight.Left = e.ScreenReaderElement.BoundingRectangle.Right;
            _borderRight.Top = e.ScreenReaderElement.BoundingRectangle.Top;

            _borderBottom.Left = e.ScreenReaderElement.BoundingRectangle.Left - _borderThickness;
            _borderBottom.Top = e.ScreenReaderElement.BoundingRectangle.Bottom;

            _borderLeft.Left = e.ScreenReaderElement.BoundingRectangle.Left - _windowMinSize;
            _borderLeft.Top = e.ScreenReaderElement.BoundingRectangle.Top;

            // Resize windows
            _borderTop.Width = _borderBottom.Width = e.ScreenReaderElement.BoundingRectangle.Width + 2 * _borderThickness;
            // The sides match the element's height (80 in the example). Top and bottom were just
            // set 2 × 3 wider (206), so they also cover the corners beside the side strips.
            _borderLeft.Height = _borderRight.Height = e.ScreenReaderElement.BoundingRectangle.Height;

            // Show windows
            _borderTop.Show();
            _borderRight.Show();
            _borderBottom.Show();
            _borderLeft.Show();
          }
          catch (Exception)
          {
            // Ignore
          }
        }));
    }

    private void ScreenReader_ElementChanged(object sender, ElementChangedEventArgs e)
    {
      _dispatcher.BeginInvoke(new Action(() =>
        {
          // Hiding rather than closing lets the same windows be shown again on the next Reading
          // event; only Close ends them.
          _borderTop.Hide();
          _borderRight.Hide();
          _borderBottom.Hide();
          _borderLeft.Hide();
        }));
    }
  }
}
