// Stand-in for the PDF-XChange Editor SDK (a native COM library and its ActiveX control), with
// only the types and members the PDF reader (003) uses. Engines and renderers are not rebuilt:
// the coclass PXV_InstClass starts no editor (its core extensions, which open and read documents,
// are in PXC_Documents.cs, with the main frame and view of each document an AxPXV_Control
// holds), and AxPXV_Control draws nothing. The interfaces are plain
// declarations; the SDK's indexed properties are declared as properties that return an
// indexable view.
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

namespace PDFXEdit
{
    public struct PXC_Rect { public double left; public double top; public double right; public double bottom; }
    public struct PXC_Point { public double x; public double y; }
    public struct PXC_Matrix { public double a; public double b; public double c; public double d; public double e; public double f; }
    public struct tagRECT { public int left; public int top; public int right; public int bottom; }
    public struct tagPOINT { public int x; public int y; }
    public struct UIX_EditTextPos { public int nPara; public int nChar; }
    public struct PXC_TextLineInfo { public uint nFirstCharIndex; public uint nCharsCount; public PXC_Matrix Matrix; public PXC_Rect rcBBox; }
    public struct PXV_PagesLayoutRegion { public uint nPage; public tagRECT rcVisibleRect; }

    public enum PXC_RequestObj { RequestObjDocContent, RequestObjDocPages, RequestObjDocComments }
    public enum PXC_RequestOper { RequestOperDocSave, RequestOperDocEditContent, RequestOperDocPrintHighQuality, RequestOperDocPrint, RequestOperDocCopySelection, RequestOperDocPagesEdit, RequestOperDocPagesRotate, RequestOperDocCommentsEdit }
    public enum PXC_PermStatus { PermDeny, PermAllow }
    public enum PXS_PDFVariantType { PDFVT_ARRAY, PDFVT_DICT, PDFVT_STRING, PDFVT_NAME, PDFVT_NUMBER, PDFVT_BOOL, PDFVT_STREAM }
    public enum CabDataTypeID { CTID_Invalid, CTID_Unknown, CTID_Array, CTID_Dictionary, CTID_Bool, CTID_Int, CTID_Int64, CTID_Double, CTID_String, CTID_Stream }
    public enum PXV_ZoomMode { }
    public enum PXV_AppPrefsChanges { }
    public enum PXC_BoxType { }
    public enum PXV_ActionTriggerClass { }
    public enum PXV_ActionTriggerSubclass { }
    public enum PXC_ContentAccessMode { PXC_CAM_Write }
    public enum PXC_CIType { PXC_CIType_MCBegin, PXC_CIType_MCEnd }

    /// <summary>An indexed property of the SDK: items by position (or key).</summary>
    public interface PXV_Indexed<TKey, TValue> { TValue this[TKey index] { get; } }

    public interface IPXV_Inst
    {
        void Init(object pReserved, string sKey, object pSettings, object pReserved2, object pReserved3, int nFlags, object pReserved4);
        object GetExtension(string sName);
        ICabNode Settings { get; }
        void FireAppPrefsChanged(PXV_AppPrefsChanges nChanges);
        void Shutdown(int nFlags);
        void SetCurrentUILang(string sLang);
        uint MainFrmCount { get; }
        IPXV_MainFrame get_MainFrm(uint nIndex);
        IPXV_MainFrame ActiveMainFrm { get; }
        IPXV_MainView GetMainViewFromUIObj(IUIX_Obj pObj);
        IPXV_PagesView ActivePagesView { get; }
        string ID2Str(int nID);
        int Str2ID(string sID, bool bCreate = false);
        void ShowCmdBar2(int nID, bool bShow);
        IOperation CreateOp(int nOpID);
        void AsyncDoAndWaitForFinish(IOperation pOp, uint nFlags);
        IPXV_CommentStylesManager CommentStylesManager { get; }
        void StartLoadingPlugins();
        void AddPluginFromFile(string sPath);
        void FinishLoadingPlugins();
        IString CreateString(string sValue);
        void ExecuteJS(IPXV_Document pDoc, string sScript, PXV_ActionTriggerClass nClass, PXV_ActionTriggerSubclass nSubclass, object pContext, IString pResult);
    }

    public interface IString { string Value { get; set; } }
    public interface IPXV_CommentStylesManager { ICabNode GetCurrentStyle(int nToolID); }
    public interface IOperation { ICab Params { get; } void Do(); }
    public interface ICab { ICabNode Root { get; } }

    public interface ICabNode
    {
        [System.Runtime.CompilerServices.IndexerName("Node")]
        ICabNode this[string sPath] { get; }
        ICabNode Add();
        object v { get; set; }
        int Int { get; set; }
        bool Bool { get; set; }
        string String { get; set; }
        double Double { get; set; }
        long Int64 { get; set; }
        uint Count { get; }
        CabDataTypeID Type { get; }
        PXV_Indexed<long, ICabNode> SubNode { get; }
        PXV_Indexed<long, ICabNode> Item { get; }
        PXV_Indexed<long, string> ItemKey { get; }
    }

    public interface IPXV_MainFrame { IPXV_MainView View { get; } }
    public interface IPXV_MainView { IPXV_CmdPane CmdPaneTop { get; } IPXV_DocViewsArea DocViewsArea { get; } }
    public interface IPXV_DocViewsArea { IPXV_DocumentView ActiveDocView { get; } }
    public interface IPXV_CmdPane { void Hide(); }

    public interface IPXV_View
    {
        int ID { get; }
        IUIX_Obj Obj { get; }
        IPXV_CmdPane CmdPaneTop { get; }
        IPXV_CmdPane CmdPaneRight { get; }
        IPXV_CmdPane CmdPaneBottom { get; }
        IPXV_CmdPane CmdPaneLeft { get; }
    }

    public interface IPXV_DocumentView
    {
        IPXV_Document Doc { get; }
        IUIX_Obj Obj { get; }
        IPXV_PagesView PagesView { get; }
        IPXV_View PageThumbsView { get; }
        IPXV_View BookmarksView { get; }
        IPXV_Panes Panes { get; }
    }

    public interface IPXV_Panes : IEnumerable
    {
        void Show(IPXV_View pView);
        void Hide(IPXV_View pView);
        PXV_Indexed<IPXV_View, bool> IsVisible { get; }
        IPXV_PanesLayout Layout { get; }
    }

    public interface IPXV_PanesLayout { IUIX_Obj Obj { get; } }

    public interface IPXV_PagesView
    {
        IPXV_PagesLayoutManager Layout { get; }
        IUIX_Obj Obj { get; }
        void ZoomInOut(bool bZoomIn);
    }

    public interface IPXV_PagesLayoutManager
    {
        uint CurrentPage { get; set; }
        void SetZoom(PXV_ZoomMode nMode, double nLevel);
        PXC_Point DevicePointToPagePoint(uint nPage, ref tagPOINT pt, bool bClip);
        tagRECT PageRectToDeviceRect(uint nPage, ref PXC_Rect rc, bool bClip);
        PXC_Rect DeviceRectToPageRect(uint nPage, ref tagRECT rc, bool bClip);
        IPXV_LayoutRegions LayoutRegions { get; }
        void EnsureVisible(uint nPage, ref PXC_Rect rc, bool bCenter);
    }

    public interface IPXV_LayoutRegions : PXV_Indexed<long, PXV_PagesLayoutRegion> { uint Count { get; } }

    public interface IPXV_Document
    {
        IPXV_TextEditor ActiveTextEditor { get; }
        IPXC_Document CoreDoc { get; }
        IPXV_DocumentView ActiveView { get; }
        IPXV_DocSelection ActiveSel { get; set; }
        bool Modified { get; }
        void Close(int nFlags);
        IPXV_DocSelection CreateStdSel(uint nType);
        void InvalidatePages(object pPages, bool bNow);
        void Save(IAFS_Name pDest, int nFlags);
        void ActivateTool(int nToolID);
    }

    public interface IPXV_TextEditor { IUIX_EditCtl EditCtl { get; } }

    public interface IUIX_EditCtl
    {
        bool HasSel { get; }
        string Text { get; }
        int TextLength { get; }
        int ParaCount { get; }
        UIX_EditTextPos CaretPos { get; }
        int get_ParaTextLen(int nPara);
        void GetPlainSel(out int nStart, out int nEnd);
        void SetPlainSel(int nStart, int nEnd);
        void SetSel(ref UIX_EditTextPos start, ref UIX_EditTextPos end);
        void SetCaretPos(ref UIX_EditTextPos pos, bool bExtendSel);
        string GetSelBSTR();
        void ClearSel();
        void DeleteSel();
        void InsertText(string sText, int nLength);
    }

    public interface IPXV_DocSelection { bool IsEmpty { get; } void Clear(); }

    public interface IPXV_TextSelection : IPXV_DocSelection, PXV_Indexed<long, IPXV_PageTextSelection>
    {
        uint Count { get; }
        void GetCaretPos(out uint nPage, out uint nLine, out uint nChar);
        void SetCaretPos(uint nPage, uint nLine, uint nChar);
        IPXV_PageTextSelection GetSel(uint nPage, bool bCreate = false);
        void OnAdd(IPXV_Document pDoc);
        void Show(bool bShow = true, bool bScroll = true);
    }

    public interface IPXV_PageTextSelection
    {
        uint PageIndex { get; }
        uint RangesCount { get; }
        void GetRange(uint nIndex, out uint nFirst, out uint nCount);
        void SelectChars(uint nFirst, uint nCount, bool bAdd = false, bool bUpdate = true);
    }

    public interface IPXC_Document
    {
        IPXC_Pages Pages { get; }
        IPXS_Document CosDocument { get; }
        IPXC_DocSrcInfo SrcInfo { get; }
        PXC_PermStatus RequestPermission(PXC_RequestObj nObj, PXC_RequestOper nOper, IntPtr pReserved);
        void AuthorizeWithPassword(string sPassword);
        void WriteToFile(string sPath);
        void Close();
    }

    public interface IPXC_DocSrcInfo { string ActualFileName { get; } }
    public interface IPXS_Document { void LockDocument(bool bWrite); void UnlockDocument(); }
    public interface IPXC_Pages : PXV_Indexed<long, IPXC_Page> { uint Count { get; } }

    public interface IPXC_Page
    {
        IPXC_PageText GetText(IPXC_GetPageTextOptions pOptions = null, bool bUseCache = true);
        PXC_Rect get_Box(PXC_BoxType nBox);
        uint GetAnnotsCount();
        IPXC_Annotation GetAnnot(uint nIndex);
        IPXC_Content GetContent(PXC_ContentAccessMode nMode);
        void PlaceContent(IPXC_Content pContent, uint nFlags);
    }

    public interface IPXC_PageText
    {
        uint CharCount { get; }
        uint LinesCount { get; }
        PXV_Indexed<long, PXC_TextLineInfo> LineInfo { get; }
        string GetChars(uint nFirst, uint nCount);
        uint get_CharLineIndex(uint nCharIndex);
    }

    public interface IPXC_Content { IPXC_ContentItems Items { get; } }
    public interface IPXC_ContentItems : PXV_Indexed<long, IPXC_ContentItem> { uint Count { get; } void DeleteItems(uint nFirst, uint nCount); }

    public interface IPXC_ContentItem
    {
        PXC_CIType Type { get; }
        string MC_Tag { get; }
        IPXS_PDFVariant MC_GetDict(out bool bInline);
    }

    public interface IPXS_PDFVariant : PXV_Indexed<long, IPXS_PDFVariant>
    {
        PXS_PDFVariantType Type { get; }
        uint Count { get; }
        string Dict_GetKey(uint nIndex);
        string Dict_GetName(string sKey);
        string Dict_GetString(string sKey);
        string GetString();
        string GetName();
        int GetInt();
        double GetDouble();
    }

    public interface IPXC_Inst
    {
        IPXC_Document OpenDocumentFromFile(string sPath, IPXC_DocAuthCallback pAuthCallback);
        IPXC_Document OpenDocumentFrom(object pSource, IPXC_DocAuthCallback pAuthCallback = null);
        IPXC_GetPageTextOptions CreateGetPageTextOptions(uint nVersion);
    }

    public interface IPXC_GetPageTextOptions { uint Flags { get; set; } }
    public interface IPXC_DocAuthCallback { void AuthDoc(IPXC_Document pDoc, uint nFlags); }
    public interface IPXC_Annotation { uint Type { get; } }
    public interface IPXS_Inst { uint StrToAtom(string sName); string AtomToStr(uint nAtom); }
    public interface IAFS_Inst { IAFS_FileSys DefaultFileSys { get; } }
    public interface IAFS_FileSys { IAFS_Name StringToName(string sName, int nFlags); }
    public interface IAFS_Name { }
    public interface IAUX_Inst { string FormatHRESULT(int hr, int nFlags); }
    public interface IUIX_Inst { IUIX_CmdManager CmdManager { get; } }
    public interface IUIX_CmdManager { void ExecCmd2(int nCmdID, IUIX_Obj pTarget); }

    public interface IUIX_Obj
    {
        void SetStyle(long nStyle, long nMask);
        void PushImpl(IUIX_ObjImpl pImpl, bool bFirst);
        void PopImpl(IUIX_ObjImpl pImpl);
        void ClientRectToScreen(ref tagRECT rc, out tagRECT rcScreen);
        void ScreenRectToClient(ref tagRECT rc, out tagRECT rcClient);
    }

    public interface IUIX_ObjImpl
    {
        void OnEvent(IUIX_Obj pSender, IUIX_Event pEvent);
        void OnPostEvent(IUIX_Obj pSender, IUIX_Event pEvent);
        void OnPreEvent(IUIX_Obj pSender, IUIX_Event pEvent);
    }

    public interface IUIX_Event { bool Handled { get; set; } uint Code { get; } uint Param2 { get; } }

    /// <summary>
    /// The editor instance. The stand-in starts no editor: its main frames are the documents held
    /// by the controls, it names IDs by their own strings and fails on what needs a running
    /// editor; its core extensions open and read documents.
    /// </summary>
    public class PXV_InstClass : IPXV_Inst
    {
        private readonly List<string> _ids = new List<string> { "" };
        private readonly Dictionary<string, object> _extensions = new Dictionary<string, object>
        {
            { "PXC", new PXC_InstClass() }, { "AFS", new AFS_InstClass() }, { "AUX", new AUX_InstClass() }
        };

        /// <summary>
        /// Ignores the key and settings here, whereas the SDK initializes the editor instance.
        /// </summary>
        public void Init(object pReserved, string sKey, object pSettings, object pReserved2, object pReserved3, int nFlags, object pReserved4) { }

        public object GetExtension(string sName)
        {
            object extension;
            return _extensions.TryGetValue(sName, out extension) ? extension : null;
        }
        /// <summary>
        /// Each call returns a new empty node, so values set through Settings are lost; the SDK
        /// returns its one persistent settings tree.
        /// </summary>
        public ICabNode Settings { get { return new CabNode(); } }
        public void FireAppPrefsChanged(PXV_AppPrefsChanges nChanges) { }
        public void Shutdown(int nFlags) { }
        public void SetCurrentUILang(string sLang) { }
        public uint MainFrmCount { get { return (uint)PXV_Document.InControls.Count; } }
        public IPXV_MainFrame get_MainFrm(uint nIndex) { return PXV_Document.InControls[(int)nIndex]; }
        public IPXV_MainFrame ActiveMainFrm { get { return null; } }
        public IPXV_MainView GetMainViewFromUIObj(IUIX_Obj pObj) { return null; }
        public IPXV_PagesView ActivePagesView { get { return null; } }
        public string ID2Str(int nID) { return nID > 0 && nID < _ids.Count ? _ids[nID] : ""; }

        public int Str2ID(string sID, bool bCreate = false)
        {
            int id = _ids.IndexOf(sID);
            if (id > 0)
                return id;
            _ids.Add(sID);
            return _ids.Count - 1;
        }

        public void ShowCmdBar2(int nID, bool bShow) { }
        /// <summary>
        /// This always throws here, whereas the SDK creates the operation for the ID.
        /// </summary>
        public IOperation CreateOp(int nOpID) { throw new NotSupportedException("The editor SDK is not available."); }
        public void AsyncDoAndWaitForFinish(IOperation pOp, uint nFlags) { pOp.Do(); }
        public IPXV_CommentStylesManager CommentStylesManager { get { return null; } }
        public void StartLoadingPlugins() { }
        public void AddPluginFromFile(string sPath) { }
        public void FinishLoadingPlugins() { }
        public IString CreateString(string sValue) { return new StringValue { Value = sValue }; }
        /// <summary>
        /// Runs nothing and leaves pResult unchanged, whereas the SDK executes the script.
        /// </summary>
        public void ExecuteJS(IPXV_Document pDoc, string sScript, PXV_ActionTriggerClass nClass, PXV_ActionTriggerSubclass nSubclass, object pContext, IString pResult) { }

        private class StringValue : IString { public string Value { get; set; } }

        /// <summary>A settings node that keeps the values set on it.</summary>
        private class CabNode : ICabNode
        {
            private readonly Dictionary<string, ICabNode> _children = new Dictionary<string, ICabNode>();

            [System.Runtime.CompilerServices.IndexerName("Node")]
            public ICabNode this[string sPath]
            {
                get
                {
                    ICabNode child;
                    if (!_children.TryGetValue(sPath, out child))
                        _children[sPath] = child = new CabNode();
                    return child;
                }
            }

            public ICabNode Add() { return this[_children.Count.ToString()]; }
            public object v { get; set; }
            public int Int { get { return Convert.ToInt32(v); } set { v = value; } }
            public bool Bool { get { return Convert.ToBoolean(v); } set { v = value; } }
            public string String { get { return Convert.ToString(v); } set { v = value; } }
            public double Double { get { return Convert.ToDouble(v); } set { v = value; } }
            public long Int64 { get { return Convert.ToInt64(v); } set { v = value; } }
            public uint Count { get { return (uint)_children.Count; } }
            /// <summary>
            /// Gives dictionary when the node has children and unknown otherwise, never the type of
            /// a stored value; the SDK reports the node's actual data type.
            /// </summary>
            public CabDataTypeID Type { get { return _children.Count > 0 ? CabDataTypeID.CTID_Dictionary : CabDataTypeID.CTID_Unknown; } }
            /// <summary>
            /// These three return null here, whereas the SDK gives indexed access to sub-nodes,
            /// items and item keys.
            /// </summary>
            public PXV_Indexed<long, ICabNode> SubNode { get { return null; } }
            public PXV_Indexed<long, ICabNode> Item { get { return null; } }
            public PXV_Indexed<long, string> ItemKey { get { return null; } }
        }
    }
}

namespace AxPDFXEdit
{
    /// <summary>The event the control raises for each editor event it listens to.</summary>
    public class PXV_ControlEventArgs : EventArgs
    {
        public int EventID { get; private set; }

        public PXV_ControlEventArgs(int eventID)
        {
            EventID = eventID;
        }
    }

    /// <summary>
    /// The editor's WinForms control. The stand-in hosts no editor and draws nothing; it holds
    /// the document it was given.
    /// </summary>
    public class AxPXV_Control : System.Windows.Forms.Control, ISupportInitialize
    {
        public System.Windows.Forms.AxHost.State OcxState { get; set; }
        public PDFXEdit.IPXV_Document Doc { get; private set; }
        public event EventHandler<PXV_ControlEventArgs> OnEvent;

        /// <summary>
        /// Does nothing, and this control never raises OnEvent by itself; the SDK control raises it
        /// for each event enabled here.
        /// </summary>
        public void EnableEventListening2(int nEventID, bool bEnable) { }
        public void OpenDocFrom(PDFXEdit.IPXC_Document pDoc) { Doc = new PDFXEdit.PXV_Document(pDoc); }
        public void BeginInit() { }
        public void EndInit() { }

        protected void RaiseOnEvent(int eventID)
        {
            OnEvent?.Invoke(this, new PXV_ControlEventArgs(eventID));
        }
    }
}
