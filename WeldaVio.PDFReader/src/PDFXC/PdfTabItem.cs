/*
 * A WPF tab that hosts the WinForms PDF renderer for one document. The constructor subscribes to
 * the shared DocumentModified event, opens the document in a new renderer and wraps it in a
 * WindowsFormsHost. Close must be called to unsubscribe; otherwise the shared callbacks object
 * keeps this tab alive and keeps updating it.
 */
using WeldaVio.Xaml.Elements;

namespace WeldaVio.PDFReader.PDFXC
{
	public class PdfTabItem : PdfTabItemControl
	{
		public readonly AxPXVUserControl DocumentRenderer;
		private readonly PdfCallbacks _callbacks;

		protected override void OnSelected()
		{
			// Focus is taken before the selection event is raised, so handlers run with this tab
			// already focused.
			Focus();
			_callbacks.OnDocumentSelected(new DocumentSelectedEventArgs(DocumentPath));
		}

		protected override void OnUnselected()
		{
			_callbacks.OnDocumentUnSelected(new DocumentUnSelectedEventArgs(DocumentPath));
		}

		public PdfTabItem(PdfDocumentInformation documentInformation, PdfCallbacks callbacks)
		{
			_callbacks = callbacks;
			_callbacks.DocumentModified += _callbacks_DocumentModified;
			DocumentPath = documentInformation.FilePath;
			DocumentRenderer = new AxPXVUserControl(callbacks);
			DocumentRenderer.OpenDocument(documentInformation);
			Content = new System.Windows.Forms.Integration.WindowsFormsHost() { Child = DocumentRenderer };
			Header = documentInformation.Name + documentInformation.Extension;
		}

		private void _callbacks_DocumentModified(object sender, DocumentModifiedEventArgs e)
		{
			// string.Equals is ordinal and case-sensitive, so paths that differ only in letter
			// case are treated as different documents.
			if (DocumentPath.Equals(e.FilePath))
			{
				IsModified = e.Modified;
			}
		}

		public override void Close()
		{
			_callbacks.DocumentModified -= _callbacks_DocumentModified;
			DocumentRenderer.Close();
		}
	}
}
