/*
 * Holds the state of one open PDF. Fixed facts are captured when the document opens: path parts,
 * read-only flag, password, permissions and optional-content validity. Mutable editing state sits
 * in public fields that other code updates: the modified flag, undo/redo availability, tools and
 * stamp views. The constructor checks the window handle, then the path, before it touches the file
 * system.
 */
using PDFXEdit;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace WeldaVio.PDFReader.PDFXC
{
	public class PdfDocumentInformation
	{
		public readonly string FilePath;
		public readonly string Name;
		public readonly string Extension;
		public readonly bool IsReadOnly;

		/// <summary>
		/// The pdfxc document.
		/// </summary>
		public readonly IPXC_Document CoreDocument;
		public readonly bool HasPassword;
		public readonly string Password;
		public readonly Permissions Permissions;
		/// <summary>
		/// IsModified, CanRedo and CanUndo are plain public fields, and nothing in this class keeps
		/// them in step with the document.
		/// </summary>
		public bool IsModified;
		public bool CanRedo;
		public bool CanUndo;
		public Helpers.Tools ActiveTool;
		public Helpers.Tools PreviousTool;
		public readonly List<Stamping.StampView> DocumentStampViews;
		/// <summary>
		/// A set of page numbers, so marking the same page twice records it once.
		/// </summary>
		public readonly HashSet<int> ModifiedStampPages = new HashSet<int>();
		public ReadOnlyCollection<Stamping.StampView> LastSaveStateDocumentStampViews;
		public string OriginalFilePath;
		public readonly bool IsOcgValid;
		private readonly PdfCallbacks _callbacks;
		public readonly IntPtr Window;

		public PdfDocumentInformation(PdfCallbacks callbacks, string filepath, IPXC_Document doc, bool hasPassword, string password, IntPtr windowHandle)
		{
			this._callbacks = callbacks;
			// The handle is checked first, so when both the handle and the path are bad, the
			// exception names windowHandle.
			if (windowHandle == IntPtr.Zero)
			{
				throw new ArgumentException(nameof(windowHandle));
			}

			if (string.IsNullOrEmpty(filepath))
			{
				throw new ArgumentException(nameof(filepath));
			}

			this.FilePath = filepath;
			this.Name = Path.GetFileNameWithoutExtension(this.FilePath);
			this.Extension = Path.GetExtension(this.FilePath);
			this.IsReadOnly = new FileInfo(filepath).IsReadOnly;
			this.CoreDocument = doc;
			this.HasPassword = hasPassword;
			this.Password = password;
			// Permissions is built from doc, which is not null-checked here.
			this.Permissions = new Permissions(doc);
			this.DocumentStampViews = new List<Stamping.StampView>();
			// AsReadOnly returns a live wrapper over DocumentStampViews, not a copy. Until this
			// field is reassigned, it shows every later change to the list rather than a saved
			// snapshot.
			this.LastSaveStateDocumentStampViews = this.DocumentStampViews.AsReadOnly();
			this.IsModified = false;
			this.Window = windowHandle;

			try
			{
				// The password overload is used only when the document was opened with a password.
				this.IsOcgValid = this.HasPassword ? Helpers.iTextHelper.IsOCGValid(this.FilePath, this.Password) : Helpers.iTextHelper.IsOCGValid(this.FilePath);
			}
			catch (Exception ex)
			{
				WeldaVio.Helpers.Logger.LogException(ex, ex.Message);
				// Any failure of the layer check is logged and treated as valid, so a check that
				// cannot run never marks the document as having invalid layers.
				this.IsOcgValid = true;
			}
		}
	}
}
