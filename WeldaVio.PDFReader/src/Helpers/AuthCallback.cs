/*
 * Records in HasPassword that the PDF library called AuthDoc to authenticate a document.
 */
using PDFXEdit;

namespace WeldaVio.PDFReader.Helpers
{
    public class AuthCallback : IPXC_DocAuthCallback
    {
        public bool HasPassword = false;

        public void AuthDoc(IPXC_Document pDoc, uint nFlags)
        {
            HasPassword = true;
        }
    }
}
