// Stand-in for the PDF-XChange Editor SDK's core extensions that PXV_InstClass.GetExtension
// hands out ("PXC" documents, "AFS" file names, "AUX" error texts), and for the editor document
// that AxPXV_Control holds, with its main frame and view. A document is the real file opened over
// PdfPig: a wrong password is refused, the pages are the file's, each page's text is its words as
// lines and characters, and the permissions are those the file's encryption grants. Nothing is
// drawn or edited: the view keeps the current page, with page space shown 1:1 (y downwards), and
// saving writes the file as it was opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Exceptions;
using UglyToad.PdfPig.Tokens;

namespace PDFXEdit
{
    internal class PXC_InstClass : IPXC_Inst
    {
        public IPXC_Document OpenDocumentFromFile(string sPath, IPXC_DocAuthCallback pAuthCallback)
        {
            return new PXC_Document(sPath, pAuthCallback);
        }

        public IPXC_Document OpenDocumentFrom(object pSource, IPXC_DocAuthCallback pAuthCallback = null) { throw new NotSupportedException("The editor SDK is not available."); }

        public IPXC_GetPageTextOptions CreateGetPageTextOptions(uint nVersion) { return new GetPageTextOptions(); }

        private class GetPageTextOptions : IPXC_GetPageTextOptions { public uint Flags { get; set; } }
    }

    /// <summary>
    /// A PDF file. One that cannot be read without a password asks the callback, and opens once
    /// AuthorizeWithPassword is given its user password.
    /// </summary>
    internal class PXC_Document : IPXC_Document, IPXC_Pages, IPXC_DocSrcInfo
    {
        private readonly string _path;
        private readonly byte[] _file;
        private PdfDocument _pdf;

        /// <summary>The file's bytes as they were opened.</summary>
        internal byte[] Bytes { get { return _file; } }

        public PXC_Document(string path, IPXC_DocAuthCallback authCallback)
        {
            _path = path;
            _file = File.ReadAllBytes(path);
            try
            {
                _pdf = PdfDocument.Open(_file);
            }
            catch (PdfDocumentEncryptedException)
            {
                authCallback?.AuthDoc(this, 0);
            }
        }

        public void AuthorizeWithPassword(string sPassword)
        {
            _pdf = PdfDocument.Open(_file, new ParsingOptions { Password = sPassword ?? "" });
        }

        public IPXC_Pages Pages { get { return this; } }
        public uint Count { get { return (uint)_pdf.NumberOfPages; } }
        public IPXC_Page this[long index] { get { return new PXC_Page(_pdf.GetPage((int)index + 1)); } }
        public IPXC_DocSrcInfo SrcInfo { get { return this; } }
        public string ActualFileName { get { return _path; } }
        public IPXS_Document CosDocument { get { throw new NotSupportedException("The editor SDK is not available."); } }

        /// <summary>
        /// What the permission flags (P) of the file's encryption allow; an unencrypted file
        /// allows everything.
        /// </summary>
        public PXC_PermStatus RequestPermission(PXC_RequestObj nObj, PXC_RequestOper nOper, IntPtr pReserved)
        {
            var encryption = _pdf.Structure.Trailer.EncryptionToken;
            if (encryption == null)
                return PXC_PermStatus.PermAllow;
            var reference = encryption as IndirectReferenceToken;
            var dictionary = (DictionaryToken)(reference != null ? _pdf.Structure.GetObject(reference.Data).Data : encryption);
            long flags = dictionary.TryGet(NameToken.P, out NumericToken p) ? p.Long : 0;
            long needed;
            switch (nOper)
            {
                case PXC_RequestOper.RequestOperDocPrint: needed = 1 << 2; break;
                case PXC_RequestOper.RequestOperDocPrintHighQuality: needed = (1 << 2) | (1 << 11); break;
                case PXC_RequestOper.RequestOperDocCopySelection: needed = 1 << 4; break;
                case PXC_RequestOper.RequestOperDocCommentsEdit: needed = 1 << 5; break;
                case PXC_RequestOper.RequestOperDocPagesEdit:
                case PXC_RequestOper.RequestOperDocPagesRotate: needed = 1 << 10; break;
                default: needed = 1 << 3; break;
            }
            return (flags & needed) == needed ? PXC_PermStatus.PermAllow : PXC_PermStatus.PermDeny;
        }

        public void WriteToFile(string sPath) { throw new NotSupportedException("The editor SDK is not available."); }
        public void Close() { _pdf?.Dispose(); }
    }

    internal class PXC_Page : IPXC_Page
    {
        private readonly UglyToad.PdfPig.Content.Page _page;

        public PXC_Page(UglyToad.PdfPig.Content.Page page)
        {
            _page = page;
        }

        /// <summary>The page's text; ligatures are kept only when the options' flag 2 asks for them.</summary>
        public IPXC_PageText GetText(IPXC_GetPageTextOptions pOptions = null, bool bUseCache = true)
        {
            return new PXC_PageText(_page, pOptions != null && (pOptions.Flags & 2) != 0);
        }

        public PXC_Rect get_Box(PXC_BoxType nBox) { throw new NotSupportedException("The editor SDK is not available."); }
        public uint GetAnnotsCount() { throw new NotSupportedException("The editor SDK is not available."); }
        public IPXC_Annotation GetAnnot(uint nIndex) { throw new NotSupportedException("The editor SDK is not available."); }
        public IPXC_Content GetContent(PXC_ContentAccessMode nMode) { throw new NotSupportedException("The editor SDK is not available."); }
        public void PlaceContent(IPXC_Content pContent, uint nFlags) { throw new NotSupportedException("The editor SDK is not available."); }
    }

    /// <summary>
    /// A page's words as lines, top to bottom, each line's words left to right with one space
    /// between; the characters are the lines one after another.
    /// </summary>
    internal class PXC_PageText : IPXC_PageText, PXV_Indexed<long, PXC_TextLineInfo>
    {
        private readonly StringBuilder _chars = new StringBuilder();
        private readonly List<PXC_TextLineInfo> _lines = new List<PXC_TextLineInfo>();

        public PXC_PageText(UglyToad.PdfPig.Content.Page page, bool keepLigatures)
        {
            foreach (var line in page.GetWords().GroupBy(w => Math.Round(w.BoundingBox.Bottom)).OrderByDescending(l => l.Key))
            {
                var words = line.OrderBy(w => w.BoundingBox.Left).ToList();
                string text = string.Join(" ", words.Select(w => w.Text));
                if (!keepLigatures)
                    text = string.Concat(text.Select(c => c >= '\uFB00' && c <= '\uFB06' ? c.ToString().Normalize(NormalizationForm.FormKC) : c.ToString()));
                _lines.Add(new PXC_TextLineInfo
                {
                    nFirstCharIndex = (uint)_chars.Length,
                    nCharsCount = (uint)text.Length,
                    Matrix = new PXC_Matrix { a = 1, d = 1 },
                    rcBBox = new PXC_Rect { left = words.Min(w => w.BoundingBox.Left), top = words.Max(w => w.BoundingBox.Top), right = words.Max(w => w.BoundingBox.Right), bottom = words.Min(w => w.BoundingBox.Bottom) }
                });
                _chars.Append(text);
            }
        }

        public uint CharCount { get { return (uint)_chars.Length; } }
        public uint LinesCount { get { return (uint)_lines.Count; } }
        public PXV_Indexed<long, PXC_TextLineInfo> LineInfo { get { return this; } }
        public PXC_TextLineInfo this[long index] { get { return _lines[(int)index]; } }
        public string GetChars(uint nFirst, uint nCount) { return _chars.ToString((int)nFirst, (int)nCount); }
        public uint get_CharLineIndex(uint nCharIndex) { return (uint)_lines.FindLastIndex(l => l.nFirstCharIndex <= nCharIndex); }
    }

    internal class AFS_InstClass : IAFS_Inst, IAFS_FileSys
    {
        public IAFS_FileSys DefaultFileSys { get { return this; } }
        public IAFS_Name StringToName(string sName, int nFlags) { return new AFS_Name { Path = sName }; }
    }

    internal class AFS_Name : IAFS_Name { public string Path; }

    /// <summary>The SDK's error texts are not here: every HRESULT is an unknown error.</summary>
    internal class AUX_InstClass : IAUX_Inst
    {
        public string FormatHRESULT(int hr, int nFlags) { return "Unknown error 0x" + hr.ToString("X8"); }
    }

    /// <summary>
    /// The editor's document in AxPXV_Control, listed as the editor's main frame while it is
    /// open: the core document it shows and one view, no tools or selection. Closing it closes
    /// the core document.
    /// </summary>
    internal class PXV_Document : IPXV_Document, IPXV_MainFrame, IPXV_MainView, IPXV_DocViewsArea
    {
        /// <summary>The documents the controls hold, one main frame each.</summary>
        internal static readonly List<PXV_Document> InControls = new List<PXV_Document>();

        public PXV_Document(IPXC_Document coreDoc)
        {
            CoreDoc = coreDoc;
            ActiveView = new PXV_DocumentView(this);
            InControls.Add(this);
        }

        public IPXC_Document CoreDoc { get; private set; }
        public IPXV_TextEditor ActiveTextEditor { get { return null; } }
        public IPXV_DocumentView ActiveView { get; private set; }
        public IPXV_DocSelection ActiveSel { get; set; }
        public bool Modified { get { return false; } }

        public void Close(int nFlags)
        {
            InControls.Remove(this);
            CoreDoc.Close();
        }

        public IPXV_DocSelection CreateStdSel(uint nType) { throw new NotSupportedException("The editor SDK is not available."); }
        public void InvalidatePages(object pPages, bool bNow) { }
        public void Save(IAFS_Name pDest, int nFlags) { File.WriteAllBytes(((AFS_Name)pDest).Path, ((PXC_Document)CoreDoc).Bytes); }
        public void ActivateTool(int nToolID) { }

        public IPXV_MainView View { get { return this; } }
        public IPXV_CmdPane CmdPaneTop { get { return null; } }
        public IPXV_DocViewsArea DocViewsArea { get { return this; } }
        public IPXV_DocumentView ActiveDocView { get { return ActiveView; } }
    }

    /// <summary>
    /// A document's view: its pages view and layout keep the current page, zooming does nothing
    /// and no page is laid out on screen. Page points map 1:1 to device pixels, y downwards, and
    /// the view's client area is the screen.
    /// </summary>
    internal class PXV_DocumentView : IPXV_DocumentView, IPXV_PagesView, IPXV_PagesLayoutManager, IPXV_LayoutRegions, IUIX_Obj
    {
        private uint _currentPage;

        public PXV_DocumentView(IPXV_Document doc)
        {
            Doc = doc;
        }

        public IPXV_Document Doc { get; private set; }
        public IUIX_Obj Obj { get { return this; } }
        public IPXV_PagesView PagesView { get { return this; } }
        public IPXV_View PageThumbsView { get { return null; } }
        public IPXV_View BookmarksView { get { return null; } }
        public IPXV_Panes Panes { get { return null; } }

        public IPXV_PagesLayoutManager Layout { get { return this; } }
        public void ZoomInOut(bool bZoomIn) { }

        /// <summary>Moves only to a page of the document.</summary>
        public uint CurrentPage
        {
            get { return _currentPage; }
            set { if (value < Doc.CoreDoc.Pages.Count) _currentPage = value; }
        }

        public void SetZoom(PXV_ZoomMode nMode, double nLevel) { }
        public PXC_Point DevicePointToPagePoint(uint nPage, ref tagPOINT pt, bool bClip) { return new PXC_Point { x = pt.x, y = -pt.y }; }

        public tagRECT PageRectToDeviceRect(uint nPage, ref PXC_Rect rc, bool bClip)
        {
            return new tagRECT { left = (int)Math.Round(rc.left), top = (int)Math.Round(-rc.top), right = (int)Math.Round(rc.right), bottom = (int)Math.Round(-rc.bottom) };
        }

        public PXC_Rect DeviceRectToPageRect(uint nPage, ref tagRECT rc, bool bClip)
        {
            return new PXC_Rect { left = rc.left, top = -rc.top, right = rc.right, bottom = -rc.bottom };
        }

        public IPXV_LayoutRegions LayoutRegions { get { return this; } }
        public uint Count { get { return 0; } }
        public PXV_PagesLayoutRegion this[long index] { get { throw new ArgumentOutOfRangeException(nameof(index)); } }
        public void EnsureVisible(uint nPage, ref PXC_Rect rc, bool bCenter) { }

        public void SetStyle(long nStyle, long nMask) { }
        public void PushImpl(IUIX_ObjImpl pImpl, bool bFirst) { }
        public void PopImpl(IUIX_ObjImpl pImpl) { }
        public void ClientRectToScreen(ref tagRECT rc, out tagRECT rcScreen) { rcScreen = rc; }
        public void ScreenRectToClient(ref tagRECT rc, out tagRECT rcClient) { rcClient = rc; }
    }
}
