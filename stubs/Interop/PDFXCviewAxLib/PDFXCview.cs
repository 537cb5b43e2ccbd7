// Stand-in for the PDF-XChange Viewer ActiveX control (PDFXCviewAxLib and its WinForms host
// AxPDFXCviewAxLib), a Windows COM library. The stand-in has no open document.
namespace PDFXCviewAxLib
{
    public interface IPDFXCsmartp
    {
        void DoVerb(string path, string verb, object dataIn, out object dataOut, int flags);
        void GetProperty(string name, out object value, int flags);
        void GetSubPoint(string path, out IPDFXCsmartp point);
        void GetItemPointByIndex(int index, out IPDFXCsmartp point);
    }
}

namespace AxPDFXCviewAxLib
{
    public class AxCoPDFXCview : System.Windows.Forms.Control
    {
        /// <summary>
        /// The index of the active document, -1 when none is open.
        /// </summary>
        public void GetActiveDocument(out int documentId)
        {
            documentId = -1;
        }

        public void DoVerb(string path, string verb, object dataIn, out object dataOut, int flags = 0)
        {
            dataOut = null;
        }
    }
}
