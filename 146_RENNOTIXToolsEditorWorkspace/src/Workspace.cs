using System.Collections.Generic;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Workspace
{
	/// <summary>
	/// The editor's workspace: holds the current document and the file recovery that saves it
	/// periodically.
	/// </summary>
	public sealed class Workspace : DisposableSingleton<Workspace>
	{
		public Workspace()
		{
			FileRecovery = new FileRecovery();
		}

		public EntityDocument CurrentDocument { get; private set; }

		public FileRecovery FileRecovery { get; private set; }

		/// <summary>
		/// The folder a scene was last opened from or saved to; scene file dialogs start there.
		/// </summary>
		public string LastSceneFolder { get; set; }

		/// <summary>
		/// Raised when a property of a file of the current document changes.
		/// </summary>
		public event EntityFileChangedHandler FileChanged;

		public delegate void DocumentSavedHandler(Scene scene, ResourceID resource, ResourceID originalResource, IEnumerable<ResourceID> filesSaved);

		/// <summary>
		/// Raised when another document becomes the current one.
		/// </summary>
		public event GenericDelegates.VoidFunc<EntityDocument> CurrentDocumentChanged;

		/// <summary>
		/// Raised when the content of a document changes.
		/// </summary>
		public event GenericDelegates.VoidFunc<EntityDocument> DocumentChanged;

		/// <summary>
		/// Raised after a document's scene was saved, with the files written.
		/// </summary>
		public event DocumentSavedHandler DocumentSaved;

		/// <summary>
		/// Whether two IDs name the same document; an empty ID names no document.
		/// </summary>
		public bool DocumentIDEquals(ResourceID a, ResourceID b)
		{
			return !ResourceID.IsNullOrEmpty(a) && a == b;
		}

		/// <summary>
		/// Writes the current document's modified files to the recovery folder; does nothing
		/// without a document or when nothing changed since the last recovery save.
		/// </summary>
		public void SaveDocumentToRecoveryIfModified()
		{
			if (CurrentDocument != null && CurrentDocument.IsModifiedSinceLastRecovery)
				CurrentDocument.SaveModifiedFilesToRecovery();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				FileRecovery.Dispose();
				FileRecovery = null;
			}
			base.Dispose(disposing);
		}
	}
}
