/*
 * Hosts the embedded PDF editor control in a WinForms user control. The constructor hooks the
 * control's event stream and enables listening for a range of event ids. Modified-state changes go
 * to the callbacks. OpenDocument opens the document, sets the select tool, adjusts the pane layout
 * and hides the command panes. It then attaches a CustomEventTarget, which reports mouse press and
 * release points back through MouseXYDown and MouseXYUp. Close stops listening, closes the
 * document and disposes the control, logging any error.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using WeldaVio.Helpers;
using WeldaVio.PDFReader.Helpers;
using WeldaVio.PDFReader.Resources;
using PDFXEdit;

namespace WeldaVio.PDFReader.PDFXC
{
  public partial class AxPXVUserControl : UserControl
  {
    private readonly PdfCallbacks _callbacks;
    /// <summary>
    /// This table, taken from SDKWrapper and indexed by the IDS value, gives the runtime event ids
    /// that listening and OnEvent use.
    /// </summary>
    private readonly int[]        _nIds;

    /// <summary>
    /// These hold the last press and release points in page coordinates.
    /// </summary>
    private double _mouseXDown;
    private double _mouseYDown;

    private double _mouseXUp;
    private double _mouseYUp;

    /// <summary>
    /// Keeps the target attached in OpenDocument. Close drops it before the document closes.
    /// </summary>
    private CustomEventTarget _target;
    public IPXV_Document Document
    {
      get { return PdfControl.Doc; }
    }
    public AxPXVUserControl(PdfCallbacks callbacks)
    {
      InitializeComponent();

      _callbacks = callbacks;
      // The handler is attached before listening is enabled, so no enabled event is missed.
      PdfControl.OnEvent += OnEvent;

      _nIds = SDKWrapper.nIDS;

      RegisterEvents(true);
    }

    public void Close()
    {
      try
      {
        if (Document == null)
        {
          return;
        }

        // The SDKWrapper flag is set while listening is turned off and the document closes, and
        // cleared afterwards.
        SDKWrapper.IsWorking = true;
       RegisterEvents(false);

        _target = null;

        // The no-force mask is passed to the document's close call.
        Document.Close((int)DocCloseMask.e_docCloseNoForce);
        SDKWrapper.IsWorking = false;

        if (PdfControl != null)
        {
          if (!PdfControl.IsDisposed)
          {
            PdfControl.Dispose();
          }
        }
      }
      catch (Exception e)
      {
        Logger.LogException(e,e.Message);
        Console.WriteLine(SDKWrapper.FormatError(e));
      }
    }
    private void RegisterEvents(bool bRegister)
    {
      // The loop covers every IDS value from e_activeDocChanged up to, but not including, 376, so
      // _nIds needs at least 376 entries.
      const IDS startEvents = IDS.e_activeDocChanged;
      const int stopEvents = 376;

      for (IDS k = startEvents; (int)k < stopEvents; k++)
      {
        PdfControl.EnableEventListening2(_nIds[(int)k], bRegister);
      }
    }
    public void OpenDocument(PdfDocumentInformation docInfo)
    {
      try
      {
        PdfControl.OpenDocFrom(docInfo.CoreDocument);

        SDKWrapper.ActivateTool(Document, Tools.Select);
        SDKWrapper.ClearSelection(Document);

        // Passing each style as both mask and value turns that flag on in the pages layout.
        IUIX_Obj obj = PdfControl.Doc.ActiveView.Panes.Layout.Obj;

        obj.SetStyle((long) PaneMask.kpaneHasBottomCmdBar, (long) PaneMask.kpaneHasBottomCmdBar);
        obj.SetStyle((long) PaneMask.kpaneHasLeftCmdBar, (long)PaneMask.kpaneHasLeftCmdBar);
        obj.SetStyle((long) PaneMask.kpaneBottomMinimalHeight, (long)PaneMask.kpaneBottomMinimalHeight);
        obj.SetStyle((long) PaneMask.kpaneLeftMinimalWidth, (long) PaneMask.kpaneLeftMinimalWidth);
        obj.SetStyle((long)PaneMask.kpaneRightMinimalWidth, (long)PaneMask.kpaneRightMinimalWidth);


        // The four command panes around the thumbnails and the bookmarks are hidden.
        PdfControl.Doc.ActiveView.PageThumbsView.CmdPaneTop.Hide();
        PdfControl.Doc.ActiveView.PageThumbsView.CmdPaneRight.Hide();
        PdfControl.Doc.ActiveView.PageThumbsView.CmdPaneBottom.Hide();
        PdfControl.Doc.ActiveView.PageThumbsView.CmdPaneLeft.Hide();

        PdfControl.Doc.ActiveView.BookmarksView.CmdPaneTop.Hide();
        PdfControl.Doc.ActiveView.BookmarksView.CmdPaneRight.Hide();
        PdfControl.Doc.ActiveView.BookmarksView.CmdPaneBottom.Hide();
        PdfControl.Doc.ActiveView.BookmarksView.CmdPaneLeft.Hide();

      // The target is attached last, so if an earlier step throws, none is attached and only the
      // log records it.
      _target = new CustomEventTarget(Document.ActiveView.PagesView.Obj, this);
      }
      catch (Exception e)
      {
        Logger.LogException(e,e.Message);
        Console.WriteLine(SDKWrapper.FormatError(e));
      }
    }

    /// <summary>
    /// Converts using the page from SDKWrapper.CurrentPageNumber, which may differ from the page
    /// under the cursor.
    /// </summary>
    /// <summary>
    /// The editor's events: a change of the document's modified state is passed on, so that its
    /// tab shows it.
    /// </summary>
    private void OnEvent(object sender, AxPDFXEdit.PXV_ControlEventArgs e)
    {
      // The raw event id is compared with the runtime id for a modified-state change. The file
      // name and current Modified flag are passed on.
      if (Document != null && e.EventID == _nIds[(int)IDS.e_document_modStateChanged])
      {
        _callbacks.OnDocumentModified(new DocumentModifiedEventArgs(Document.CoreDoc.SrcInfo.ActualFileName, Document.Modified));
      }
    }

    /// <summary>
    /// Called by CustomEventTarget with the point unpacked from the event parameter.
    /// </summary>
    public void MouseXYDown(tagPOINT pt)
    {
      IPXV_PagesLayoutManager manager = Document.ActiveView.PagesView.Layout;
      uint pageNumber = SDKWrapper.CurrentPageNumber(Document);

      PXC_Point pdfPt = manager.DevicePointToPagePoint(pageNumber, ref pt, true);

      _mouseXDown = pdfPt.x;
      _mouseYDown = pdfPt.y;
    }

    /// <summary>
    /// Works the same way as MouseXYDown but stores the release point.
    /// </summary>
    public void MouseXYUp(tagPOINT pt)
    {
      IPXV_PagesLayoutManager manager = Document.ActiveView.PagesView.Layout;
      uint pageNumber = SDKWrapper.CurrentPageNumber(Document);

      PXC_Point pdfPt = manager.DevicePointToPagePoint(pageNumber, ref pt, true);

      _mouseXUp = pdfPt.x;
      _mouseYUp = pdfPt.y;
    }

  }
}
