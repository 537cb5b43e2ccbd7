using System;
using WeldaVio.PDFReader.Stamping;

namespace WeldaVio.PDFReader.PDFXC
{
	/// <summary>
	/// The events of the reader's documents, shared by the window, its tabs and stamp views:
	/// each On method raises its event.
	/// </summary>
	public class PdfCallbacks
	{
		public event EventHandler<DocumentSelectedEventArgs> DocumentSelected;
		public event EventHandler<DocumentUnSelectedEventArgs> DocumentUnSelected;
		public event EventHandler<DocumentModifiedEventArgs> DocumentModified;
		public event EventHandler<StampViewUpdatedEventArgs> StampViewUpdated;
		public event EventHandler<StampViewDeactivatedEventArgs> StampViewDeactivated;
		public event EventHandler<DocumentKeyDownEventArgs> DocumentKeyDown;

		public void OnDocumentSelected(DocumentSelectedEventArgs e)
		{
			DocumentSelected?.Invoke(this, e);
		}

		public void OnDocumentUnSelected(DocumentUnSelectedEventArgs e)
		{
			DocumentUnSelected?.Invoke(this, e);
		}

		public void OnDocumentModified(DocumentModifiedEventArgs e)
		{
			DocumentModified?.Invoke(this, e);
		}

		public void OnStampViewUpdated(StampViewUpdatedEventArgs e)
		{
			StampViewUpdated?.Invoke(this, e);
		}

		/// <summary>The stamp view that lost the focus is the sender.</summary>
		public void OnStampViewDeactivated(StampView stampView)
		{
			StampViewDeactivated?.Invoke(stampView, new StampViewDeactivatedEventArgs());
		}

		public void OnDocumentKeyDown(DocumentKeyDownEventArgs e)
		{
			DocumentKeyDown?.Invoke(this, e);
		}
	}
}
