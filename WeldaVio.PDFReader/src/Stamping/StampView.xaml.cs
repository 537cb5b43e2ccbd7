/*
 * Shows a stamp's text in an editable box inside a WPF window that floats over a PDF pages view,
 * and keeps the window and the stamp's page rectangle in step. UpdateRendering maps the stamp's
 * page coordinates to screen pixels through the view's layout and places the window, sizing the
 * popup, resize thumb and font by Scale. UpdateStampGeometry works the other way: it maps the text
 * box's screen rectangle back to page coordinates, writes them into Stamp and reports the change
 * through the callbacks. The _preventStampUpdates flag blocks that reverse path while the window
 * is being laid out, dragged or resized, so only settled geometry is reported. Screen pixels and
 * window units differ by the Windows zoom factor, which is divided out or multiplied in at each
 * crossing.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using WeldaVio.Interop;
using WeldaVio.PDFReader.PDFXC;
using PDFXEdit;

namespace WeldaVio.PDFReader.Stamping
{
    /// <summary>
    /// A window to edit a text stamp on top of a pdf page.
    /// </summary>
    public partial class StampView : Window
    {
        /// <summary>
        /// This and the next three properties hide the Window members with private setters, so code
        /// holding a StampView reference can only read them; this class sets them from
        /// UpdateRendering and the drag and size handlers.
        /// </summary>
        public new double Left
        {
            get
            {
                return base.Left;
            }
            private set
            {
                base.Left = value;
            }
        }

        public new double Top
        {
            get
            {
                return base.Top;
            }
            private set
            {
                base.Top = value;
            }
        }
        public new double Width
        {
            get
            {
                return base.Width;
            }
            private set
            {
                base.Width = value;
            }
        }
        public new double Height
        {
            get
            {
                return base.Height;
            }
            private set
            {
                base.Height = value;
            }
        }

        /// <summary>
        /// Set by Window_Closed and never reset.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// Screen-pixel rectangle that dragging and content growth keep the window inside. It is
        /// assigned from outside; until then it is a zero-sized rectangle at the origin.
        /// </summary>
        public Rect Bounds;
        public readonly string FilePath;
        public readonly Stamp Stamp;
        
        private readonly PdfCallbacks _callbacks;
        private readonly IPXV_PagesView _pagesView;
        private double _originalMinWidth;

        /// <summary>
        /// While true, UpdateStampGeometry returns at once, so geometry events caused by this
        /// class's own layout changes are not written back into Stamp.
        /// </summary>
        private bool _preventStampUpdates;

        private double _scale = 1.0;
        private double _popupOriginalWidth;
        private double _popupOriginalHeight;
        /// <summary>
        /// The popup scale is clamped to 0.5–2.0 and the resize thumb width to 4–8, whatever Scale
        /// is.
        /// </summary>
        private double _popupMinScale = 0.5;
        private double _popupMaxScale = 2.0;
        private double _resizeThumbOriginalWidth;
        private double _resizeThumbMinWidth = 4;
        private double _resizeThumbMaxWidth = 8;

        /// <summary>
        /// Ratio of screen pixels to window units, read once when the window is created.
        /// </summary>
        private double _windowsZoom = WinApi.GetWindowsZoom();
        
        /// <summary>
        /// Stamp scale relative to focused stamp.
        /// </summary>
        public double Scale
        {
            get
            {
                return _scale;
            }
            set
            {
                // Zero or negative values are rejected because the font size and thumb width are
                // multiplied by this value.
                if (value <= 0) { throw new ArgumentException("Scale must be greater than zero."); }
                _scale = value;
            }
        }

        /// <summary>
        /// The design-time MinWidth, popup size and thumb width are captured before UpdateRendering
        /// runs, because UpdateRendering overwrites them and later scaling must start from the
        /// originals.
        /// </summary>
        public StampView(string filePath, PdfCallbacks callbacks, Stamp stamp, IPXV_PagesView pagesView)
        {
            InitializeComponent();
            
            FilePath = filePath;
            _callbacks = callbacks;
            Stamp = stamp;
            _pagesView = pagesView;
            
            StampViewContent.Text = stamp.Text;

            PageRectToScreen(new PXC_Rect { left = Stamp.X, top = Stamp.Y + Stamp.Height, right = Stamp.X + Stamp.Width, bottom = Stamp.Y });
            
            _originalMinWidth = MinWidth;
            _popupOriginalWidth = Popup.Width;
            _popupOriginalHeight = Popup.Height;
            _resizeThumbOriginalWidth = ResizeThumb.Width;
            
            UpdateRendering();
        }

        /// <summary>
        /// Converts in two steps: page coordinates to a device rectangle in the viewer's client
        /// area, then client to screen. Stamp.Page is used as 1-based, while the layout takes a
        /// 0-based index; a Page of 0 wraps to uint.MaxValue in the cast.
        /// </summary>
        private Rect PageRectToScreen(PXC_Rect pageRect)
        {
            var layout = _pagesView.Layout;
            var obj = _pagesView.Obj;

            // Convert sub-pixel rect to screen coordinates.
            var pageIndex = Stamp.Page - 1;
            var tagRect = layout.PageRectToDeviceRect((uint)pageIndex, ref pageRect, true);
            
            // Convert device rect to Window coordinates. 
            var clientRect = tagRect;
            obj.ClientRectToScreen(ref clientRect, out tagRect);
            
            // The integer edges become a size, e.g. left 100 and right 250 give a width of 150.
            return new Rect(tagRect.left, tagRect.top, tagRect.right - tagRect.left, tagRect.bottom - tagRect.top);
        }

        /// <summary>
        /// Reverses PageRectToScreen. Edges are rounded to whole pixels for the integer tagRECT,
        /// using Math.Round's default to-even rule, so 10.5 becomes 10 and 11.5 becomes 12.
        /// </summary>
        private PXC_Rect ScreenRectToPage(Rect screenRect)
        {
            var layout = _pagesView.Layout;
            var obj = _pagesView.Obj;
            
            // Convert device/actual screen rect to client/PDFViewer Window coordinates.
            var tagRect = new tagRECT
            {
                left = (int)Math.Round(screenRect.Left), 
                top = (int)Math.Round(screenRect.Top), 
                right = (int)Math.Round(screenRect.Right), 
                bottom = (int)Math.Round(screenRect.Bottom)
            };
            obj.ScreenRectToClient(ref tagRect, out var clientRect);

            // Convert Window rect to sub-pixel coordinates.
            var pageIndex = Stamp.Page - 1;
            var pageRect = layout.DeviceRectToPageRect((uint)pageIndex, ref clientRect, true);

            return pageRect;
        }

        public void FocusContent()
        {
            // Getting keyboard focus raises Content_KeyboardGotFocus, which re-renders the box in
            // its editable style.
            Keyboard.Focus(StampViewContent);
        }

        public void UpdateRendering()
        {
            _preventStampUpdates = true;

            // For example, a Scale of 3 is clamped to 2, so a popup designed 200 wide becomes 400.
            var scale = Math.Min(Math.Max(_scale, _popupMinScale), _popupMaxScale);

            Popup.Width = _popupOriginalWidth * scale;
            Popup.Height = _popupOriginalHeight * scale;

            // The thumb grows half as fast as the unclamped Scale. With an original width of 6,
            // Scale 3 gives 6 + 6 × 0.5 × 2 = 12, clamped to 8; Scale 0.2 gives 3.6, raised to 4.
            var unboundResizeThumbWidth = _resizeThumbOriginalWidth + (_resizeThumbOriginalWidth * 0.5 * (_scale - 1));
            ResizeThumb.Width = Math.Min(Math.Max(unboundResizeThumbWidth, _resizeThumbMinWidth), _resizeThumbMaxWidth);
            
            // At Scale 1, a 12 pt stamp font becomes 16 px.
            StampViewContent.FontSize = Stamp.FontSize * _scale * (4.0 / 3.0); //Convert from pt to px.
            
            // Page space has y pointing up, so the top edge is Y + Height and the bottom edge is
            // Y.
            PXC_Rect stampPageRect = new PXC_Rect { left = Stamp.X, top = Stamp.Y + Stamp.Height, right = Stamp.X + Stamp.Width, bottom = Stamp.Y };
            Rect rect = PageRectToScreen(stampPageRect);
            
            // The screen rectangle is in pixels; at a zoom of 1.5, a left edge at 300 px becomes
            // 200 window units.
            Left = rect.Left / _windowsZoom;
            Top = rect.Top / _windowsZoom;
            StampViewContent.Width = rect.Width / _windowsZoom;
            
            
            
            // A focused box gets the editable style, an open popup and a visible thumb; an
            // unfocused one gets the read-only style. A hidden window only closes the popup and
            // hides the thumb, leaving the style as it is.
            if (IsVisible)
            {
                if (StampViewContent.IsKeyboardFocused)
                {
                    ContentBorder.Style = Resources["EditableStyle"] as Style;
                    Popup.IsOpen = true;
                    ResizeThumb.Visibility = Visibility.Visible;
                    StampViewContent.CaretBrush = null;
                }
                else
                {
                    ContentBorder.Style = Resources["ReadonlyStyle"] as Style;
                    Popup.IsOpen = false;
                    ResizeThumb.Visibility = Visibility.Collapsed;
                    StampViewContent.CaretBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
                }
            }
            else
            {
                Popup.IsOpen = false;
                ResizeThumb.Visibility = Visibility.Collapsed;
            }
            
            // The flag is cleared at ContextIdle priority, after the layout work queued by the
            // changes above has run, so the size and location events those changes raise don't
            // write back into Stamp.
            Dispatcher.BeginInvoke(new Action(() => _preventStampUpdates = false), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// PointToScreen already returns device pixels, but ActualWidth and ActualHeight are in
        /// window units, so only the size is multiplied by the zoom. Because page y points up, the
        /// height is top minus bottom. Every Stamp coordinate is overwritten before the update
        /// callback fires.
        /// </summary>
        private void UpdateStampGeometry()
        {
            if (_preventStampUpdates) { return; }
            var topLeft = StampViewContent.PointToScreen(new Point(0, 0));
            var screenRect = new Rect(topLeft.X, topLeft.Y, StampViewContent.ActualWidth*_windowsZoom, StampViewContent.ActualHeight*_windowsZoom);

            var rect = ScreenRectToPage(screenRect);
            Stamp.X = rect.left;
            Stamp.Y = rect.bottom;
            Stamp.Width = rect.right - rect.left;
            Stamp.Height = rect.top - rect.bottom;
            
            _callbacks.OnStampViewUpdated(new StampViewUpdatedEventArgs(FilePath, this));
        }

        #region Window event handlers

        private void Window_Closed(object sender, EventArgs e)
        {
            IsClosed = true;
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only becoming visible triggers a re-render; hiding does nothing here.
            if (!(bool)e.NewValue) { return; }
            
            UpdateRendering();
        }
        
        private void Window_Deactivated(object sender, EventArgs e)
        {
            _callbacks.OnStampViewDeactivated(this);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Geometry is reported only while the window is shown.
            if (!IsVisible) { return; }
            
            UpdateStampGeometry();
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            if (!IsVisible) { return; }
            
            //Nudge popup to force the popup to follow the owner window's movement.
            Popup.HorizontalOffset++;
            Popup.HorizontalOffset--;
            
            UpdateStampGeometry();
        }
        
        #endregion
        
        #region Custom event handlers

        /// <summary>
        /// Blocks reporting for the whole drag, so each LocationChanged during the drag skips
        /// UpdateStampGeometry; DragArea_DragCompleted clears the flag and reports once.
        /// </summary>
        private void DragArea_DragStarted(object sender, DragStartedEventArgs e)
        {
            _preventStampUpdates = true;
        }

        /// <summary>
        /// Computes the screen rectangle the window would have after this step and clamps it to
        /// Bounds. For example, with Bounds from 0 to 1000 and a window 300 wide, a proposed left
        /// edge of 800 gives a right edge of 1100, so X becomes 700.
        /// </summary>
        private void DragArea_DragDelta(object sender, DragDeltaEventArgs e)
        {
            //Use window coordinates to compare against potentially-negative screen coordinates.
            var p1 = PointToScreen(new Point(e.HorizontalChange, e.VerticalChange));
            var p2 = PointToScreen(new Point(e.HorizontalChange + ActualWidth, e.VerticalChange + ActualHeight));
            var screenRect = new Rect(p1, p2);

            if (screenRect.Left < Bounds.Left)
            {
                // left coordinate is out of bounds
                screenRect.X = Math.Round(Bounds.Left);
            }
            else if (screenRect.Right > Bounds.Right)
            {
                // right coordinate is out of bounds
                screenRect.X = Bounds.Right - screenRect.Width;
            }

            if (screenRect.Top < Bounds.Top)
            {
                // top coordinate is out of bounds
                screenRect.Y = Bounds.Top;
            }
            else if (screenRect.Bottom > Bounds.Bottom)
            {
                // bottom coordinate is out of bounds
                screenRect.Y = Bounds.Bottom - screenRect.Height;
            }

            // Converts the clamped screen pixels back to window units before moving the window.
            Left = screenRect.Left / _windowsZoom;
            Top = screenRect.Top / _windowsZoom;
        }

        private void DragArea_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _preventStampUpdates = false;
            UpdateStampGeometry();
        }
        
        private void ThumbResize_DragDelta(object sender, DragDeltaEventArgs e)
        {
            _preventStampUpdates = true; // Don't send intermediate states.
            // Each step widens the box from its current ActualWidth, never below MinWidth. The
            // flag stays set until the drag completes.
            StampViewContent.Width = Math.Max(MinWidth, StampViewContent.ActualWidth + e.HorizontalChange);
        }

        private void ThumbResize_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _preventStampUpdates = false;
            // Reports the final width once the resize ends.
            UpdateStampGeometry();
        }

        private void Content_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            _ = Bounds;
            // MinWidth becomes the larger of 110% of the popup width and the design-time MinWidth
            // times Scale. For example, a popup of 200 gives 220, while an original 150 at Scale 2
            // gives 300, so 300 is used. If Popup.Width is NaN, Math.Max returns NaN and MinWidth
            // is left unchanged.
            var popupWidth = Math.Max(Popup.Width*1.1, _originalMinWidth*_scale);
            if (!Double.IsNaN(popupWidth))
            {
                MinWidth = popupWidth;
            }

            // Pulls the window back inside Bounds when it grows past the right or bottom edge.
            // This happens only when the window fits, so an oversized window keeps its position.
            // Bounds is in screen pixels, so it is divided by the zoom to compare with window
            // units.
            if (Left + ActualWidth > Bounds.Right / _windowsZoom && ActualWidth <= Bounds.Width / _windowsZoom)
            {
                Left = Bounds.Right / _windowsZoom - ActualWidth;
            }

            if (Top + ActualHeight > Bounds.Bottom / _windowsZoom && ActualHeight <= Bounds.Height / _windowsZoom)
            {
                Top = Bounds.Bottom / _windowsZoom - ActualHeight;
            }
        }

        private void Content_KeyboardGotFocus(object sender, RoutedEventArgs e)
        {
            UpdateRendering();
        }

        private void Content_KeyboardLostFocus(object sender, RoutedEventArgs e)
        {
            // Re-renders in the read-only style, then reports that editing has ended.
            UpdateRendering();
            _callbacks.OnStampViewDeactivated(this);
        }
        
        private void Content_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key is forwarded as a Windows Forms virtual-key value. Escape also clears
            // focus, which leads to Content_KeyboardLostFocus.
            _callbacks.OnDocumentKeyDown(new DocumentKeyDownEventArgs(FilePath, (System.Windows.Forms.Keys)KeyInterop.VirtualKeyFromKey(e.Key)));
            if (e.Key == Key.Escape)
            {
                Keyboard.ClearFocus();
            }
        }

        private void Content_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only typing while focused reaches Stamp, so the text set in the constructor and
            // other programmatic changes are not echoed back.
            if (!StampViewContent.IsKeyboardFocused) { return; }
            
            Stamp.Text = StampViewContent.Text;
            _callbacks.OnStampViewUpdated(new StampViewUpdatedEventArgs(FilePath, this));
        }

        #endregion
        
        #region Context menu event handlers

        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            // Each menu item is enabled only when its action has something to act on: text to
            // select, a selection to copy, or text on the clipboard.
            SelectAll.IsEnabled = !String.IsNullOrEmpty(StampViewContent.Text);
            Copy.IsEnabled = !String.IsNullOrEmpty(StampViewContent.SelectedText);
            Paste.IsEnabled = Clipboard.ContainsText();
        }

        private void Copy_OnClick(object sender, RoutedEventArgs e)
        {
            StampViewContent.Copy();
        }

        private void Paste_OnClick(object sender, RoutedEventArgs e)
        {
            StampViewContent.Paste();
        }

        private void SelectAll_OnClick(object sender, RoutedEventArgs e)
        {
            StampViewContent.SelectAll();
        }

        #endregion
    }
}
