/*
 * Reads a document's permissions once, in the constructor, into read-only flags by asking the PDF
 * library through GetPermission. Editing needs both save and content editing. Printing needs
 * either high-quality or normal printing. Page editing, rotation and annotation editing are each
 * granted only when EditDocument is also true. Any exception from the library counts as denied.
 */
using System;
using PDFXEdit;
using WeldaVio.Helpers;

namespace WeldaVio.PDFReader.PDFXC
{
    public class Permissions
    {
        public readonly bool EditDocument;
        public readonly bool Print;
        public readonly bool CopySelection;
        public readonly bool EditPages;
        public readonly bool RotatePage;
        public readonly bool EditAnnotations;

        public Permissions(IPXC_Document doc)
        {
            // Both requests must be allowed, since saving without content editing, or the reverse,
            // does not count as editable.
            EditDocument = GetPermission(doc, PXC_RequestObj.RequestObjDocContent, PXC_RequestOper.RequestOperDocSave)
                && GetPermission(doc, PXC_RequestObj.RequestObjDocContent, PXC_RequestOper.RequestOperDocEditContent);

            // Either print quality is enough to enable printing.
            Print = GetPermission(doc, PXC_RequestObj.RequestObjDocContent, PXC_RequestOper.RequestOperDocPrintHighQuality)
                || GetPermission(doc, PXC_RequestObj.RequestObjDocContent, PXC_RequestOper.RequestOperDocPrint);
            CopySelection = GetPermission(doc, PXC_RequestObj.RequestObjDocContent, PXC_RequestOper.RequestOperDocCopySelection);
            // Do not allow to edit pages/annotations if we can not edit the document
            EditPages = EditDocument
                && GetPermission(doc, PXC_RequestObj.RequestObjDocPages, PXC_RequestOper.RequestOperDocPagesEdit);
            RotatePage = EditDocument
                && GetPermission(doc, PXC_RequestObj.RequestObjDocPages, PXC_RequestOper.RequestOperDocPagesRotate);
            EditAnnotations = EditDocument
                && GetPermission(doc, PXC_RequestObj.RequestObjDocComments, PXC_RequestOper.RequestOperDocCommentsEdit);
        }

        /// <summary>
        /// Request permission
        /// </summary>
        /// <param name="document">document to request permission for</param>
        /// <param name="obj">object of the request</param>
        /// <param name="operation">operation of the request</param>
        /// <returns>permissions</returns>
        public bool GetPermission(IPXC_Document document, PXC_RequestObj obj, PXC_RequestOper operation)
        {
            try
            {
                // Only PermAllow counts as granted; every other status returns false.
                return document.RequestPermission(obj, operation, IntPtr.Zero) == PXC_PermStatus.PermAllow;
            }
            catch (Exception ex)
            {
                // A failed request is logged and treated as denied, so the constructor never
                // throws from here.
                Logger.LogException(ex, ex.Message);
                return false;
            }
        }
    }
}
