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
