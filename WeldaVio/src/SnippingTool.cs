using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace WeldaVio {
  /// <summary>
  /// One borderless, topmost overlay per monitor, each showing a frozen capture of that monitor.
  /// Finishing or cancelling on any overlay closes all of them.
  /// </summary>
  public sealed class SnippingTool : Form {
    /// <summary>
    /// Holds every overlay opened by the last Snip, so a single selection or cancel can dispose
    /// them all.
    /// </summary>
    private static SnippingTool[] _forms;

    private Rectangle _rectSelection;

    private Point _pointStart;

    private IContainer components;

    /// <summary>
    /// Both events are static, so they are raised with a null sender.
    /// </summary>
    public static event EventHandler Canceled;

    public static event EventHandler<AreaSelectedEventArgs> AreaSelected;

    private SnippingTool(Image screenShot, int x, int y, int width, int height) {
      InitializeComponent();

      BackgroundImage = screenShot;
      SetBounds(x, y, width, height);
    }

    private static void OnCanceled(EventArgs e)
    {
      if (Canceled != null) { Canceled(null, e); }
    }

    private static void OnAreaSelected(AreaSelectedEventArgs e)
    {
      if (AreaSelected != null) { AreaSelected(null, e); }
    }

    private static void CloseForms() {
      if (_forms != null) { for (int i = 0; i < _forms.Length; i++) { _forms[i].Dispose(); } }
    }

    /// <summary>
    /// Each monitor is captured before its own overlay is shown, so that capture never contains the
    /// overlay.
    /// </summary>
    public static void Snip() {
      var monInfo = ScreenHelper.GetMonitorsInfo();
      _forms = new SnippingTool[monInfo.Count];
      for (int i = 0; i < monInfo.Count; i++) {

        var screenWidth = monInfo[i].HorizontalResolution;
        var screenHeight = monInfo[i].VerticalResolution;
        var screenTop = monInfo[i].MonitorArea.Top;
        var screenLeft = monInfo[i].MonitorArea.Left;
        // The bitmap takes the monitor's resolution. Copying starts at the monitor area's top-left
        // corner in virtual-screen coordinates.
        var screenShot = new Bitmap(screenWidth, screenHeight, PixelFormat.Format32bppPArgb);
        using (var graphics = Graphics.FromImage(screenShot)) { graphics.CopyFromScreen(screenLeft, screenTop, 0, 0, screenShot.Size); }
        _forms[i] = new SnippingTool(screenShot, screenLeft, screenTop, screenWidth, screenHeight);
        _forms[i].Show();
      }
    }

    public static void Cancel()
    {
      CloseForms();
      OnCanceled(new EventArgs());
    }

    protected override void OnMouseDown(MouseEventArgs e) {
      if (e.Button != MouseButtons.Left) { return; }
      _pointStart = e.Location;
      _rectSelection = new Rectangle(e.Location, new Size(0, 0));
      Invalidate();
    }

    protected override void OnMouseMove(MouseEventArgs e) {
      if (e.Button != MouseButtons.Left) { return; }
      // Min and max normalise the rectangle, so dragging up or left still gives a positive size.
      // Here width and height first hold the right and bottom edges.
      int x = Math.Min(e.X, _pointStart.X);
      int y = Math.Min(e.Y, _pointStart.Y);

      int width = Math.Max(e.X, _pointStart.X);
      int height = Math.Max(e.Y, _pointStart.Y);
      _rectSelection = new Rectangle(x, y, width - x, height - y);

      Invalidate();
    }

    protected override void OnMouseUp(MouseEventArgs e) {
      // A click without a drag leaves a zero size and counts as a cancel.
      if (_rectSelection.Width <= 0 || _rectSelection.Height <= 0)
      {
        Cancel();
        return;
      }

      var resultImage = new Bitmap(_rectSelection.Width, _rectSelection.Height);

      // The factors map form coordinates to screenshot pixels when the stretched image and the
      // form differ in size. For example, a 3840-wide image on a 1920-wide form gives 2.0, so a
      // selection at X 100 reads from pixel 200.
      double xFactor = (double)this.BackgroundImage.Width / this.Width;
      double yFactor = (double)this.BackgroundImage.Height / this.Height;

      using (var graphics = Graphics.FromImage(resultImage)) {
        graphics.DrawImage(BackgroundImage, new Rectangle(0, 0, resultImage.Width, resultImage.Height),
          new Rectangle((int)(_rectSelection.X * xFactor), (int)(_rectSelection.Y * yFactor), (int)(_rectSelection.Width * xFactor), (int)(_rectSelection.Height * yFactor)), GraphicsUnit.Pixel);
      }
      // The crop is already copied into resultImage, so closing the overlays here does not affect
      // what is handed out.
      CloseForms();
      OnAreaSelected(new AreaSelectedEventArgs(resultImage));
    }

    protected override void OnPaint(PaintEventArgs e) {
      // Alpha 38 of 255 dims everything outside the selection. The four bands around it leave the
      // selected area undimmed.
      using (var defaultSelectionBrush = new SolidBrush(Color.FromArgb(38, Color.Black))) {
        int selectionLeft = _rectSelection.X;
        int selectionRight = _rectSelection.X + _rectSelection.Width;
        int selectionTop = _rectSelection.Y;
        int selectionBottom = _rectSelection.Y + _rectSelection.Height;

        e.Graphics.FillRectangle(defaultSelectionBrush, new Rectangle(0, 0, selectionLeft, Height));
        e.Graphics.FillRectangle(defaultSelectionBrush, new Rectangle(selectionRight, 0, Width - selectionRight, Height));
        e.Graphics.FillRectangle(defaultSelectionBrush, new Rectangle(selectionLeft, 0, selectionRight - selectionLeft, selectionTop));
        e.Graphics.FillRectangle(defaultSelectionBrush, new Rectangle(selectionLeft, selectionBottom, selectionRight - selectionLeft, Height - selectionBottom));
      }

      using (var selectionBorderPen = new Pen(Color.FromArgb(189, 189, 189), 1)) { e.Graphics.DrawRectangle(selectionBorderPen, _rectSelection); }
    }

    /// <summary>
    /// Escape does the same as Cancel.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e) {
      if (e.KeyData == Keys.Escape)
      {
        CloseForms();
        OnCanceled(new EventArgs());
      }
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) { components.Dispose(); }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent() {
      SuspendLayout();
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      BackgroundImageLayout = ImageLayout.Stretch;
      ClientSize = new Size(284, 261);
      Cursor = Cursors.Cross;
      DoubleBuffered = true;
      FormBorderStyle = FormBorderStyle.None;
      Name = "SnippingTool";
      ShowIcon = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.Manual;
      Text = "SnippingTool";
      TopMost = true;
      WindowState = FormWindowState.Maximized;
      ResumeLayout(false);
    }

    #endregion
  }
}
