/*
 * Get-only payload classes for the PDF viewer's events. Most of them carry the FilePath of the
 * document the event is about, so a handler shared by several open documents can drop events for
 * other files. PdfTabItem does this by comparing e.FilePath with its own DocumentPath. Each value
 * is set once in the constructor and is never changed afterwards.
 */
using System;

namespace WeldaVio.PDFReader.PDFXC
{
	/// <summary>
	/// The deactivation event carries no data, so subscribers learn only that it happened.
	/// </summary>
	public class StampViewDeactivatedEventArgs : EventArgs
	{
		public StampViewDeactivatedEventArgs()
		{
		}
	}

	public class DocumentSelectedEventArgs : EventArgs
	{
		public string FilePath { get; }

		public DocumentSelectedEventArgs(string filePath)
		{
			this.FilePath = filePath;
		}
	}

	public class DocumentUnSelectedEventArgs : EventArgs
	{
		public string FilePath { get; }

		public DocumentUnSelectedEventArgs(string filePath)
		{
			FilePath = filePath;
		}
	}

	public class ScrollPositionChangedEventArgs : EventArgs
	{
		public string FilePath { get; }

		public ScrollPositionChangedEventArgs(string filePath)
		{
			this.FilePath = filePath;
		}
	}

	public class StampViewUpdatedEventArgs : EventArgs
	{
		public string FilePath { get; }
		/// <summary>
		/// The StampView is stored as the reference the sender passed in, so a subscriber sees the
		/// same object the sender holds.
		/// </summary>
		public Stamping.StampView StampView { get; }

		public StampViewUpdatedEventArgs(string filePath, Stamping.StampView sv)
		{
			this.FilePath = filePath;
			this.StampView = sv;
		}
	}

	public class NewStampViewEventArgs : EventArgs
	{
		public string FilePath { get; }
		/// <summary>
		/// Page, Text and Rect describe the requested stamp, with Rect in the PDF-XChange rectangle
		/// type.
		/// </summary>
		public int Page { get; }
		public string Text { get;  }
		public PDFXEdit.PXC_Rect Rect { get;  }

		public NewStampViewEventArgs(string filePath, int page, string text, PDFXEdit.PXC_Rect rect)
		{
			this.FilePath = filePath;
			this.Page = page;
			this.Text = text;
			this.Rect = rect;
		}
	}

	public class ContextMenuOpenedEventArgs : EventArgs
	{
		public string FilePath { get; }

		public ContextMenuOpenedEventArgs(string filePath)
		{
			this.FilePath = filePath;
		}
	}

	public class DocumentZoomChangedEventArgs : EventArgs
	{
		public string FilePath { get; }

		public DocumentZoomChangedEventArgs(string filePath)
		{
			this.FilePath = filePath;
		}
	}

	public class DocumentPageChangedEventArgs : EventArgs
	{
		public string FilePath { get; }
		/// <summary>
		/// PageNumber and TotalPages are passed through exactly as the sender computed them, and
		/// nothing here checks that PageNumber is within TotalPages.
		/// </summary>
		public int PageNumber { get; }
		public int TotalPages { get; }

		public DocumentPageChangedEventArgs(string filePath, int pageNumber, int totalPages)
		{
			this.FilePath = filePath;
			this.PageNumber = pageNumber;
			this.TotalPages = totalPages;
		}
	}

	/// <summary>
	/// This class derives from the WinForms KeyEventArgs rather than EventArgs, so handlers get
	/// Key, Modifiers and Handled from the key passed to base(key).
	/// </summary>
	public class DocumentKeyDownEventArgs : System.Windows.Forms.KeyEventArgs
	{
		public string FilePath { get; }

		public DocumentKeyDownEventArgs(string filePath, System.Windows.Forms.Keys key) : base(key)
		{
			this.FilePath = filePath;
		}
	}

	public class OpeningDragAndDropDocumentEventArgs : EventArgs
	{
		public string FilePath { get; }

		public OpeningDragAndDropDocumentEventArgs(string filePath)
		{
			this.FilePath = filePath;
		}
	}

	public class DocumentModifiedEventArgs : EventArgs
	{
		public string FilePath { get; }
		/// <summary>
		/// PdfTabItem copies Modified into its IsModified flag when FilePath matches.
		/// </summary>
		public bool Modified { get; }

		public DocumentModifiedEventArgs(string filePath, bool modified)
		{
			this.FilePath = filePath;
			this.Modified = modified;
		}
	}

	public class OcrProgressChangedEventArgs : EventArgs
	{
		public Helpers.OcrStatus OcrStatus { get; }
		/// <summary>
		/// ProgressValue is a double whose scale is decided by the sender.
		/// </summary>
		public double ProgressValue { get; }

		public OcrProgressChangedEventArgs(Helpers.OcrStatus ocrStatus, double progressValue)
		{
			OcrStatus = ocrStatus;
			ProgressValue = progressValue;
		}
	}

	public class DocumentHistoryChangedEventArgs : EventArgs
	{
		public string FilePath { get; }
		public bool CanRedo { get; }
		public bool CanUndo { get; }

		/// <summary>
		/// The constructor takes canRedo before canUndo, the reverse of the usual undo/redo order,
		/// so callers must keep the argument order straight.
		/// </summary>
		public DocumentHistoryChangedEventArgs(string filePath, bool canRedo, bool canUndo)
		{
			this.FilePath = filePath;
			this.CanRedo = canRedo;
			this.CanUndo = canUndo;
		}
	}
}
