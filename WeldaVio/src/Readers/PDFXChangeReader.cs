/*
 * Reads text from a PDF-XChange viewer ActiveX control and exposes it through the Reader base
 * class for reading aloud and selection. The constructor checks the hosting form and, by walking
 * its child windows, sets the static flag that TryParse reports. setPDFXChangeApp must be called
 * before any read or select member, because InitVariables creates the per-page dictionaries and
 * fills the page count and per-page character counts. Reading a selection goes page by page
 * through getSelTextFunction and GetRangeInfo, which record each page's selection start and
 * length. SelectText later uses those recorded offsets, together with the character counts, to
 * turn an index in the combined text back into a page and an offset within it.
 */
namespace WeldaVio.Readers
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Automation;
    using System.Windows.Forms;

    using WeldaVio.Interop;

    using AxPDFXCviewAxLib;

    using PDFXCviewAxLib;

    public class PDFXChangeReader : Reader
    {
        /// <summary>
        /// Static, so it is shared by every instance. EnumChildProc sets it to true, and the
        /// constructor sets it to false when a text box is focused; otherwise it keeps whatever
        /// value an earlier instance left.
        /// </summary>
        private static bool _tryParsePDFPossible;

        /// <summary>
        /// Last index passed to SetCursorPosition; the constructor sets it to 0 on the paths that
        /// enumerate child windows.
        /// </summary>
        private int m_LastCursorPos;

        /// <summary>
        /// The viewer control that every document query and verb goes through; it is null until
        /// setPDFXChangeApp is called.
        /// </summary>
        private AxPDFXCviewAxLib.AxCoPDFXCview _pdfXChangeApp;

        /// <summary>
        /// Start of the first selected range from the latest GetRangeInfo call that returned
        /// ranges; a call that finds no ranges leaves it unchanged.
        /// </summary>
        internal int m_LastSelectionStartIndex;

        internal int m_LastSelectionLength;

        /// <summary>
        /// Number of pages in the active document, as last read by GetAllText or
        /// GetAllTextInformation; it bounds every page loop.
        /// </summary>
        internal int m_LastPagesCount;

        /// <summary>
        /// Index of the first page on which stringGetAllPagesSelection found selected text;
        /// SelectText counts its indexes from the selection start on this page.
        /// </summary>
        internal int m_LastSelectionStartPage;

        /// <summary>
        /// How many pages past m_LastSelectionStartPage the target of SelectText falls: 0, 1 or 2.
        /// </summary>
        internal int m_PageLoopOffset;

        internal int m_ActiveDocumentNBR;
        
        internal bool m_indexSelected;

        /// <summary>
        /// Selection start per zero-based page index. GetAllTextInformation fills it with zeros,
        /// and stringGetAllPagesSelection overwrites it for each page it visits.
        /// </summary>
        internal Dictionary<int, int> m_DictLastSelectionStartIndex;

        internal Dictionary<int, int> m_DictLastSelectionLength;

        /// <summary>
        /// Character count per page index, rebuilt whenever GetAllText or GetAllTextInformation
        /// runs.
        /// </summary>
        internal Dictionary<int, int> m_DictPagesChars;

        /// <summary>
        /// Calls the callback once for each child window of hWndParent, and stops early as soon as
        /// the callback returns false.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool EnumChildWindows(
            IntPtr hWndParent,
            EnumChildCallback lpEnumFunc,
            ref IntPtr lParam);

        /// <summary>
        /// Reports a fixed 0, because this reader tracks no caret position.
        /// </summary>
        public override int SelectionStart
        {
            get
            {
                try
                {
                    return 0;

                }
                catch
                {
                }

                return -1;
            }
        }

        public override int SelectionEnd
        {
            get
            {
                try
                {
                    return 0;
                }
                catch (Exception)
                {
                    return -1;
                }
            }
        }

        public PDFXChangeReader(IntPtr hWnd)
            : base(hWnd)
        {
            // PDF Reader never have cursor
            _hasCursor = false;
            // Control.FromHandle gives null when the handle is not a Windows Forms control, and in
            // that case the constructor does nothing more.
            Control activeForm = Control.FromHandle(hWnd);

            if (activeForm != null)
            {
                if (activeForm.Name.Contains("FormPDFReader"))
                {
                    // dynamic lets ActiveControl, a member of container controls, be read at run
                    // time from the value typed as Control.
                    dynamic pdfReaderForm = activeForm;
                    if (pdfReaderForm.ActiveControl != null)
                    {
                        string activeControl = pdfReaderForm.ActiveControl.ToString();
                        // A control's ToString includes its type name, so focus in a text box
                        // turns PDF parsing off.
                        if (activeControl.Contains("TextBox"))
                        {
                            _tryParsePDFPossible = false;
                        }
                        else
                        {
                            IntPtr childWindow = IntPtr.Zero;

                            var childProc = new EnumChildCallback(EnumChildProc);
                            // EnumChildProc sets _tryParsePDFPossible to true if a pages-view
                            // child exists; childWindow then receives that child's handle.
                            EnumChildWindows(_hWnd, childProc, ref childWindow);
                            m_LastCursorPos = 0;                 
                        }
                    }
                    else
                    {
                        // With no focused control, the same child-window search decides whether
                        // parsing is possible.
                        IntPtr childWindow = IntPtr.Zero;

                        var childProc = new EnumChildCallback(EnumChildProc);
                        EnumChildWindows(_hWnd, childProc, ref childWindow);
                        m_LastCursorPos = 0;                        
                    }
                }
            }
        }

        /// <summary>
        /// Resets all selection state and creates fresh dictionaries before GetAllTextInformation
        /// runs, since that method writes into the start and length dictionaries and would fail on
        /// null ones.
        /// </summary>
        private void InitVariables()
        {
            m_indexSelected = false;
            m_PageLoopOffset = 0;
            m_LastSelectionStartIndex = 0;
            m_LastSelectionLength = 0;
            m_LastPagesCount = 0;
            m_LastSelectionStartPage = 0;
            m_ActiveDocumentNBR = 0;
            m_DictPagesChars = new Dictionary<int, int>();
            m_DictLastSelectionLength = new Dictionary<int, int>();
            m_DictLastSelectionStartIndex = new Dictionary<int, int>();
            GetAllTextInformation();
        }

        /// <summary>
        /// Reads up to 128 characters of the child's window class name. On a match it records the
        /// handle and returns false to stop the enumeration; otherwise it returns true to continue.
        /// </summary>
        private static bool EnumChildProc(IntPtr hWndChild, ref IntPtr lParam)
        {
            StringBuilder lpClassName = new StringBuilder(128);
            WinApi.GetClassName(hWndChild, lpClassName, 128);
            if (lpClassName.ToString() == "DSUI:PagesView")
            {
                _tryParsePDFPossible = true;
                lParam = hWndChild;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the shared static flag, which the constructor's window check leaves behind.
        /// </summary>
        public override bool TryParse()
        {
            return _tryParsePDFPossible;
        }

        /// <summary>
        /// Must run before any reading or selecting, because it is the only path that sets the
        /// control and builds the page tables.
        /// </summary>
        public void setPDFXChangeApp(AxPDFXCviewAxLib.AxCoPDFXCview pdfXChangeApp)
        {
            _pdfXChangeApp = pdfXChangeApp;
            InitVariables();
        }

        private object GetRange()
        {
            return null;
        }

        public override int CharactersToWordDelimiter()
        {
            return 0;
        }

        public override string ReadLastSentence()
        {
            return null;
        }

        /// <summary>
        /// Has no caret to read up to, so it returns the current selection, normalised by FixText
        /// just like ReadSelection.
        /// </summary>
        public override string ReadToCaret()
        {
            string sPDFToCaret = stringGetAllPagesSelection();
            sPDFToCaret = FixText(sPDFToCaret);
            return sPDFToCaret;
        }

        public override string ReadFromCaret()
        {
            return "";
        }

        public override string ReadSelection()
        {
            string sPDFSelection = stringGetAllPagesSelection();
            sPDFSelection = FixText(sPDFSelection);
            return sPDFSelection;
        }

        /// <summary>
        /// GetAllText also rebuilds m_DictPagesChars and m_LastPagesCount as a side effect.
        /// </summary>
        public override string ReadAll()
        {
            string sPDFAll = GetAllText();
            sPDFAll = FixText(sPDFAll);
            return sPDFAll;
        }

        public override int GetCursorPosition()
        {
            return 0;
        }

        /// <summary>
        /// Moves the cursor by selecting one character at the given position.
        /// </summary>
        /// <param name="index">Index to set cursor to</param>
        public override void SetCursorPosition(int index)
        {
            // Stands in for a caret by selecting the one character at index.
            try
            {
                m_LastCursorPos = index;
                SelectText(index, 1);
            }
            catch (Exception)
            {

            }
        }

        public override bool HasSelection()
        {
            bool result = PDFHasSelection();

            return result;
        }

        /// <summary>
        /// Selects the text in the PDF document from the specified index of length in the active
        /// tab. Slight deviating issue with PDF documents starting past first page.
        /// </summary>
        /// <param name="startIndex">
        /// Start index in PDF document(s). Should be zero, except when the user has active selection in
        /// the document.
        /// </param>
        /// <param name="length">
        /// Length of the selection
        /// </param>
        public override void SelectText(int startIndex, int length)
        {
            // Any missing dictionary key, for example when the start page plus m_PageLoopOffset is
            // past the last page, throws and is only logged by the outer catch.
            try
            {
                int nbr; 
                // A negative document number means no document is open, so there is nothing to
                // select.
                _pdfXChangeApp.GetActiveDocument(out nbr);
                if (nbr < 0)
                {
                    return;
                }

                // If the start plus the index runs past the characters of the start page, the
                // position lies on the next page; otherwise it is on the start page.
                m_PageLoopOffset = 0;
                // Example: start page 2 begins its selection at 10 and holds 100 characters, and
                // page 3 holds 80. With startIndex 50, 10+50=60 is at most 100, so the target
                // stays on page 2. With startIndex 95, 105 exceeds 100, so the offset is 1.
                if (m_DictLastSelectionStartIndex[m_LastSelectionStartPage] + startIndex
                    > m_DictPagesChars[m_LastSelectionStartPage])
                {
                    m_PageLoopOffset = 1;
                }

                // The Count test keeps the lookup of the following page inside the table.
                // Continuing the example, startIndex 175 gives 185, which exceeds 100+80, so the
                // offset becomes 2.
                if (m_DictPagesChars.Count > m_LastSelectionStartPage + 1 && m_DictLastSelectionStartIndex[m_LastSelectionStartPage] + startIndex >
                    m_DictPagesChars[m_LastSelectionStartPage] + m_DictPagesChars[m_LastSelectionStartPage + 1])
                {
                    m_PageLoopOffset = 2;
                }

                // PDF Start page must be smaller than pages count.
                // Check GetActiveDocument that we have an active document.             
                IPDFXCsmartp iPDF = GetTextPointer(nbr, Math.Max(0, m_LastSelectionStartPage + m_PageLoopOffset));

                // GetTextPointer returns null when the page text cannot be reached, and the
                // selection is then skipped.
                if (iPDF == null)
                {
                    return;
                }

                var inputparam = new object[3];
                object outputparam = null;
                try
                {
                    int selectionStartIndex = startIndex;

                    // Takes off the full lengths of the pages skipped and one extra character per
                    // page, which matches the single space stringGetAllPagesSelection appends
                    // after each page. Example: 175+10-100-80-2=3, plus the selection start
                    // recorded for page 4.
                    if (m_PageLoopOffset > 1)
                    {
                        selectionStartIndex = startIndex + m_DictLastSelectionStartIndex[m_LastSelectionStartPage]
                                              - m_DictPagesChars[m_LastSelectionStartPage]
                                              - m_DictPagesChars[m_LastSelectionStartPage + 1]
                                              - m_PageLoopOffset;
                        inputparam[0] = selectionStartIndex
                                        + m_DictLastSelectionStartIndex[m_LastSelectionStartPage + m_PageLoopOffset];
                    }
                    else if (m_PageLoopOffset == 1)
                    {
                        // Example: startIndex 95 gives 95+10-100-1=4 on page 3, plus that page's
                        // recorded selection start.
                        selectionStartIndex = startIndex + m_DictLastSelectionStartIndex[m_LastSelectionStartPage]
                                              - m_DictPagesChars[m_LastSelectionStartPage] - m_PageLoopOffset;
                        inputparam[0] = selectionStartIndex
                                        + m_DictLastSelectionStartIndex[m_LastSelectionStartPage + m_PageLoopOffset];
                    }
                    else
                    {
                        // On the start page itself the index only needs shifting by where that
                        // page's selection began: 50+10=60 in the example.
                        inputparam[0] = startIndex + m_DictLastSelectionStartIndex[m_LastSelectionStartPage];
                    }

                    inputparam[1] = length;
                    inputparam[2] = 1;
                    // The Select verb receives the page-relative start, the length and a trailing
                    // 1.
                    iPDF.DoVerb(null, "Select", inputparam, out outputparam, 0);
                }
                catch (Exception exc)
                {
                    Console.WriteLine(
                        "PDF select from specified and length forward is not possible" + Environment.NewLine
                        + exc.Message);
                }

                // The inner catch makes sure this release still happens when the Select verb
                // fails.
                Marshal.ReleaseComObject(iPDF);
            }
            catch (Exception exc)
            {
                Console.WriteLine("PDF Select text exception: " + exc.Message);
            }
        }

        public override void ClearSelection(SelectionBoundary selectionBoundary)
        {
            // The boundary argument is ignored; the whole selection is cleared.
            DeselectAllText();
        }

        public override void InsertText(int index, string text)
        {
        }

        public override void ReplaceText(int startIndex, int length, string replacement)
        {
        }

        private string FixText(string text)
        {
            // First collapses each CRLF to CR, then expands every CR to CRLF, so lone CRs and
            // CRLFs both end up as CRLF while lone LFs are kept. Example: "a\r\nb\rc" becomes
            // "a\rb\rc", then "a\r\nb\r\nc".
            text = text.Replace("\r\n", "\r").Replace("\r", "\r\n");
            text = text.Replace('\x07'.ToString(), "");
            // Form feeds become plain LF. This runs after the line-ending pass, so these LFs are
            // not paired with a CR.
            text = text.Replace('\x0C'.ToString(), "\n");            
            return text;
        }

        /// <summary>
        /// String combine selection through PDFPages and makes it easy to get
        /// an overall result
        /// </summary>
        /// <returns>String of all selection in Pages</returns>
        private string stringGetAllPagesSelection()
        {
            // After this is set, later pages are not added; the loop only looks for one more page
            // with text so it can warn the user and stop.
            bool contentSplitOverMorethanThreePages = false;

            int firstPageWithText = -1;
                
            string stringForPage = "";

            string selectedString = "";

            m_PageLoopOffset = 0;
            for (int i = 0; i < m_LastPagesCount; i++)
            {
                if (contentSplitOverMorethanThreePages)
                {

                    // The dialog appears only if text turns up on a page after the flag is set.
                    // The flag is set by a third selected page, or by an empty page after the
                    // first one with text.
                    stringForPage = getSelTextFunction(i);
                    if (stringForPage.Length > 0)
                    {                        
                        // Show message box with possibility to select
                        MessageBoxCustom.OK = "Læs";
                        // The button caption is set through MessageBoxCustom around the dialog.
                        // Show blocks until the user closes it, and break then stops the loop.
                        MessageBoxCustom.Register();
                        var messageBoxText = "Vent venligst. \r\n" +
                                              "Du har valgt at få oplæst mere end tre sider. \r\n" +
                                              "På nuværende tidspunkt er det kun muligt at få oplæst tre sider sammenhængende.";

                        MessageBox.Show(
                                        messageBoxText,
                                        "Mere end tre sider markeret",
                                        MessageBoxButtons.OK);
                        MessageBoxCustom.Unregister();
                        break;
                    }
                    continue;
                }

                stringForPage = getSelTextFunction(i);

                // Stores whatever the last GetRangeInfo call left behind. On a page with no ranges
                // those values are the ones carried over from an earlier page.
                m_DictLastSelectionStartIndex[i] = m_LastSelectionStartIndex;
                m_DictLastSelectionLength[i] = m_LastSelectionLength;

                if (stringForPage.Length > 0)
                {
                    // Each page's text is followed by one space, which SelectText relies on when
                    // it maps indexes across pages.
                    selectedString += stringForPage + " ";

                    if (firstPageWithText < 0)
                    {
                        firstPageWithText = i;
                        m_LastSelectionStartPage = i;
                    }
                    else if (i - 1 > firstPageWithText)
                    {
                        //Multiple pages contents selected
                        contentSplitOverMorethanThreePages = true;
                    }
                }
                else if (firstPageWithText >= 0)
                {
                    //Selection split over pages
                    contentSplitOverMorethanThreePages = true;
                }
            }

            return selectedString;
        }

        private bool PDFHasSelection()
        {
            string stringForPage = "";
            bool selected = false;
            
            // Stops at the first page with selected text, though each page checked costs several
            // COM calls.
            for (int i = 0; i < m_LastPagesCount; i++)
            {
                stringForPage = getSelTextFunction(i);

                if (stringForPage.Length > 0)
                {
                    return true;
                }
            }

            return selected;
        }

        /// <summary>
        /// Gets selected text from the active document and page number
        /// </summary>
        /// <param name="pageNBR">
        /// The page number in PDF object. Starting from 0
        /// </param>
        /// <returns>
        /// String within selection, empty if there is no selection
        /// </returns>
        private string getSelTextFunction(int pageNBR)
        {
            string selectedText = "";

            int nbr;
            IPDFXCsmartp iPDF=null ;
            try
            {
                _pdfXChangeApp.GetActiveDocument(out nbr);
                if (nbr < 0)
                {
                    return selectedText;
                }

                iPDF = GetTextPointer(nbr, pageNBR);

                if (iPDF == null)
                {
                    return selectedText;
                }

                // The ranges come as a flat array of start and length pairs.
                int[] selectedIndex = GetRangeInfo(nbr, pageNBR);

                object outputParam = null;
                if (selectedIndex != null)
                {                    
                    var inputParam = new int[4];
                    // Each pair is sent to the Get verb with the flags 0 and 1. outputParam ends
                    // up holding the output of the last call only.
                    for (var index = 0; index < selectedIndex.Length; index += 2)
                    {
                        int start = selectedIndex[index];
                        int length = selectedIndex[index + 1];
                        inputParam[0] = start;
                        inputParam[1] = length;
                        inputParam[2] = 0;
                        inputParam[3] = 1;
                        iPDF.DoVerb(null, "Get", inputParam, out outputParam, 0);
                    }
                }

                // With no ranges, outputParam stays null, and the method returns an empty string.
                selectedText = (string)outputParam;
                if (selectedText == null)
                {
                    selectedText = "";
                }

                // Every CRLF is removed, so the lines of one page run together with no separator.
                selectedText = System.Text.RegularExpressions.Regex.Replace(selectedText, "\r\n", "");

                Marshal.ReleaseComObject(iPDF);
            }
            catch (Exception exp)
            {
                // Only the HRESULT of the failure is logged; the text gathered so far, often
                // empty, is returned.
                Console.WriteLine(Marshal.GetHRForException(exp));
            }
            return selectedText;
        }

        /// <summary>
        /// Get range information of selection on DocID and pageNBR of active PDF tab(s)
        /// </summary>
        /// <param name="DocID">
        /// The identification nbr of the document (tab) expected
        /// </param>
        /// <param name="pageNBR">
        /// Page nbr within document expected
        /// </param>
        /// <returns>
        /// Integer array of start (index 0) and length (index 1) within page nbr (pageNBR) selection
        /// in document (DocID). If null, no selection in document is available
        /// </returns>
        private int[] GetRangeInfo(int DocID, int pageNBR)
        {
            object inputParam = null;
            object outputParam = null;
            try
            {               
                // The "#" form addresses the document by the number GetActiveDocument returned,
                // and the path ends at the page's Text object.
                _pdfXChangeApp.DoVerb(
                    "Documents[#" + DocID + "].Pages[" + pageNBR + "].Text", "GetSelectedRanges", inputParam, out outputParam);

                if (outputParam != null)
                {
                    // An output of any other type makes this cast throw. An empty array makes the
                    // index reads throw. In both cases the catch returns null.
                    var selStartLength =
                        (int[])outputParam;
                    m_LastSelectionStartIndex = selStartLength[0];
                    m_LastSelectionLength = selStartLength[1];
                    return selStartLength;
                }
                return null;
            }
            catch (Exception exc)
            {
                Console.WriteLine("PDF Get Range Exception : " + exc.Message);
                return null;
            }
        }

        /// <summary>
        /// Gets all text in document
        /// </summary>
        /// <returns>
        /// Returns all text in PDF 
        /// </returns>
        private string GetAllText()
        {
            string outText = "";

            int nbr;
            _pdfXChangeApp.GetActiveDocument(out nbr);

            // Initialize PDFChange Reader Page Chars Dictionary
            m_DictPagesChars = new Dictionary<int, int>();

            if (nbr < 0)
            {
                return outText;
            }

            string outputStr = "";

            IPDFXCsmartp iPDF;
            object inputParam = null;
            object outputParam = null;
            try
            {               
                // The .SP verb on the document path returns the smart pointer used for all the
                // property reads that follow.
                _pdfXChangeApp.DoVerb("Documents[#" + nbr + "]", ".SP", inputParam, out outputParam, 0);
            }
            catch (Exception exp)
            {
                Console.WriteLine(Marshal.GetHRForException(exp));
            }

            iPDF = (IPDFXCsmartp ) outputParam;
            outputParam = 0;
            try
            {
                iPDF.GetProperty("Pages.Count", out outputParam, 0);
            }
            catch (Exception exp)
            {
                Console.WriteLine(Marshal.GetHRForException(exp));
            }

            // If reading Pages.Count failed, outputParam is still 0, so the page loop does
            // nothing.
            m_LastPagesCount = (int)outputParam;
            for (int pageIndex = 0; pageIndex < m_LastPagesCount; pageIndex++)
            {
                IPDFXCsmartp point;
                iPDF.GetSubPoint("Pages[" + pageIndex + "].Text.Chars", out point);

                outputParam = 0;
                point.GetProperty("Count", out outputParam, 0);
                int pageChars = (int)outputParam;

                m_DictPagesChars[pageIndex] = pageChars;

                outputParam = 0;
                for (int charIndex = 0; charIndex < pageChars; charIndex++)
                {
                    IPDFXCsmartp pointer;
                    // Each character is read one at a time from its Code property and turned into
                    // a char. Characters from all pages are joined with nothing in between.
                    point.GetItemPointByIndex(charIndex, out pointer);
                    if (pointer != null)
                    {
                        pointer.GetProperty("Code", out outputParam, 0);
                        char outputChar = (char)(int)outputParam;
                        outputStr += outputChar;
                        Marshal.ReleaseComObject(pointer);
                    }
                }

                // outputStr keeps growing across pages, so after the last page outText holds the
                // whole document.
                outText = outputStr;

                Marshal.ReleaseComObject(point);
            }            

            Marshal.ReleaseComObject(iPDF);

            return outText;                    
        }

        /// <summary>
        /// Selects all text in document
        /// </summary>
        private void SelectAllText()
        {            
            object inputParam = null;
            object outputParam = null;
            try
            {
                // Uses the fixed path Documents[0], not the "#" active-document number the reading
                // methods use.
                _pdfXChangeApp.DoVerb("Documents[0]", "SelectAllText", inputParam, out outputParam, 0);
            }
            catch (Exception exc)
            {
                Console.WriteLine("No PDF Select all text:  possible!" + Environment.NewLine + exc.Message);
            }
        }

        /// <summary>
        /// Clears selection in document
        /// </summary>
        private void DeselectAllText()
        {            
            object inputParam = null;
            object outputParam = null;
            try
            {
                // Like SelectAllText, this targets the fixed path Documents[0]. Its failure
                // message repeats the select-all wording.
                _pdfXChangeApp.DoVerb("Documents[0]", "ClearSelection", inputParam, out outputParam, 0);
            }
            catch (Exception exc)
            {
                Console.WriteLine("No PDF Select all text:  possible!" + Environment.NewLine + exc.Message);
            }
        }


        /// <summary>
        /// Gets number of pages, chars per pages before estimated cursor position etc.
        /// </summary>
        private void GetAllTextInformation()
        {
            int nbr;
            _pdfXChangeApp.GetActiveDocument(out nbr);

            // Initialize PDFChange Reader Page Chars Dictionary
            m_DictPagesChars = new Dictionary<int, int>();

            if (nbr < 0)
            {
                return;
            }

            // Kept so the number of the document these tables describe is known.
            m_ActiveDocumentNBR = nbr;

            IPDFXCsmartp iPDF;
            object inputParam = null;
            object outputParam = null;
            try
            {               
                _pdfXChangeApp.DoVerb("Documents[#" + nbr + "]", ".SP", inputParam, out outputParam, 0);
            }
            catch (Exception exp)
            {
                Console.WriteLine(Marshal.GetHRForException(exp));
            }

            iPDF = (IPDFXCsmartp)outputParam;
            outputParam = 0;
            try
            {
                iPDF.GetProperty("Pages.Count", out outputParam, 0);
            }
            catch (Exception exp)
            {
                Console.WriteLine(Marshal.GetHRForException(exp));
            }

            m_LastPagesCount = (int)outputParam;
            for (int pageIndex = 0; pageIndex < m_LastPagesCount; pageIndex++)
            {
                IPDFXCsmartp point;
                iPDF.GetSubPoint("Pages[" + pageIndex + "].Text.Chars", out point);

                outputParam = 0;
                point.GetProperty("Count", out outputParam, 0);
                int pageChars = (int)outputParam;

                m_DictPagesChars[pageIndex] = pageChars;
                // These writes need the dictionaries InitVariables creates just before it calls
                // this method.
                m_DictLastSelectionLength[pageIndex] = 0;
                m_DictLastSelectionStartIndex[pageIndex] = 0;

                Marshal.ReleaseComObject(point);
            }

            Marshal.ReleaseComObject(iPDF);
        }

        /// <summary>
        /// Returns a smart pointer to one page's text, or null if the verb or the cast fails. The
        /// caller must release a non-null result with ReleaseComObject.
        /// </summary>
        private IPDFXCsmartp GetTextPointer(int DocID, int pageNBR)
        {
            IPDFXCsmartp iPDF;
            object inputParam = null;
            object outputParam = null;
            try
            {   
                _pdfXChangeApp.DoVerb(
                    "Documents[#" + DocID + "].Pages[" + pageNBR + "].Text", ".SP", inputParam, out outputParam);
                iPDF = (IPDFXCsmartp)outputParam;
            }
            catch (Exception exc)
            {
                Console.WriteLine("Exception in PDF Get Text Pointer: " + exc.Message);
                iPDF = null;
            }

            return iPDF;
        }

        private int getLatestCursorPosition()
        {
            int latestCursorPosition;

            // Throws KeyNotFoundException when the start page has no entry, which happens before
            // setPDFXChangeApp has filled the table.
            latestCursorPosition = m_DictLastSelectionStartIndex[m_LastSelectionStartPage];

            return latestCursorPosition;
        }

        /// <summary>
        /// Matches the EnumChildWindows callback shape. Returning true continues the enumeration
        /// and false stops it.
        /// </summary>
        public delegate bool EnumChildCallback(IntPtr hWnd, ref IntPtr lParam);
    }
}
