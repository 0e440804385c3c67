using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.ToolsBase.Model.Engine;

namespace RENNOTIX.Tools.Editor.Workspace
{
	/// <summary>
	/// The editor's workspace: holds the current document and the file recovery that saves it
	/// periodically; opens, creates, saves and closes documents, and keeps the engine in sync with
	/// the current document through its resync manager.
	/// </summary>
	public sealed class Workspace : DisposableSingleton<Workspace>
	{
		private const string SCENE_FILTER = "Scenes (*.entity)|*.entity";
		private const string TEMPLATE_FILTER = "Templates (*.template)|*.template";
		private const string LOG_CHANNEL = "Workspace";

		private readonly EngineControllerList engines;
		private ResyncManager resyncManager;

		public Workspace()
		{
			FileRecovery = new FileRecovery();
			UserOptions = new WorkspaceUserOptions();
		}

		/// <summary>
		/// With engines, the current document's scene is synchronized to them.
		/// </summary>
		public Workspace(EngineControllerList engines)
			: this()
		{
			this.engines = engines;
		}

		public EntityDocument CurrentDocument { get; private set; }

		public FileRecovery FileRecovery { get; private set; }

		public WorkspaceUserOptions UserOptions { get; private set; }

		/// <summary>
		/// Owner of the file dialogs.
		/// </summary>
		public Form OwnerForm { get; set; }

		public ISourceControlService SourceControlService { get; set; }

		/// <summary>
		/// The folder a scene was last opened from or saved to; scene file dialogs start there.
		/// </summary>
		public string LastSceneFolder { get; set; }

		/// <summary>
		/// The folder a template was last opened from or saved to; template file dialogs start there.
		/// </summary>
		public string LastTemplateFolder { get; set; }

		/// <summary>
		/// The resync manager of the current document; null without engines or document.
		/// </summary>
		public ResyncManager CurrentResyncManager
		{
			get { return resyncManager; }
		}

		public IEnumerable<ResyncManager> AllResyncManagers
		{
			get { return ResyncManager.AllResyncManagers; }
		}

		/// <summary>
		/// The engine scope the current document is shown in; empty for the main scene.
		/// </summary>
		public List<ulong> CurrentScopePath
		{
			get { return resyncManager != null ? resyncManager.ScopePath : new List<ulong>(); }
		}

		/// <summary>
		/// Raised when a property of a file of the current document changes.
		/// </summary>
		public event EntityFileChangedHandler FileChanged;

		public delegate void DocumentSavedHandler(Scene scene, ResourceID resource, ResourceID originalResource, IEnumerable<ResourceID> filesSaved);

		public delegate void DocumentSavedToRecoveryHandler(Scene scene, ResourceID resource);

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

		public event DocumentSavedToRecoveryHandler DocumentSavedToRecovery;

		public event GenericDelegates.VoidFunc NewDocumentCreated;

		/// <summary>
		/// Raised before the current document is closed, while it is still current.
		/// </summary>
		public event GenericDelegates.VoidFunc CurrentDocumentClosing;

		/// <summary>
		/// Raised after a scene file became the current document (recoveryMode: it was restored
		/// from the recovery folder).
		/// </summary>
		public event DocumentLoadedHandler MainSceneLoaded;

		/// <summary>
		/// Whether two IDs name the same document; an empty ID names no document.
		/// </summary>
		public bool DocumentIDEquals(ResourceID a, ResourceID b)
		{
			return !ResourceID.IsNullOrEmpty(a) && a == b;
		}

		public void SetInitialDirectories(string sceneFolder, string templateFolder)
		{
			LastSceneFolder = sceneFolder;
			LastTemplateFolder = templateFolder;
		}

		/// <summary>
		/// Writes the current document's modified files to the recovery folder; does nothing
		/// without a document or when nothing changed since the last recovery save.
		/// </summary>
		public void SaveDocumentToRecoveryIfModified()
		{
			if (CurrentDocument != null && CurrentDocument.IsModifiedSinceLastRecovery)
			{
				CurrentDocument.SaveModifiedFilesToRecovery();
				var handler = DocumentSavedToRecovery;
				if (handler != null)
					handler(CurrentDocument.SceneEntity, CurrentDocument.MainResource);
			}
		}

		/// <summary>
		/// Asks whether to save a modified current document. False when the user cancels or the
		/// save fails; hasCurrentDocument tells whether there is a document at all.
		/// </summary>
		public bool CanCloseDocument(ref bool hasCurrentDocument)
		{
			hasCurrentDocument = CurrentDocument != null;
			if (CurrentDocument == null || !CurrentDocument.IsModified)
				return true;

			var question = new DialogQuestion("Save changes",
			                                  string.Format("Do you want to save the changes to '{0}'?", CurrentDocument.Name),
			                                  DialogQuestion.YesNoCancel,
			                                  DialogQuestion.Yes);
			string answer = question.Buttons[Dialog.Ask(question)];
			if (answer == DialogQuestion.Yes)
				return SaveDocument();
			return answer == DialogQuestion.No;
		}

		/// <summary>
		/// Closes the current document (after asking to save it) and makes a new, empty scene
		/// current.
		/// </summary>
		public bool TryCreateNewDocument()
		{
			bool hasCurrentDocument = false;
			if (!CanCloseDocument(ref hasCurrentDocument))
				return false;

			CloseCurrentDocument();
			EntityDocument document = EntityDocument.CreateNewDocument();
			document.DocumentType = G2DocumentType.Scene;
			SetCurrentDocument(document);

			var handler = NewDocumentCreated;
			if (handler != null)
				handler();
			return true;
		}

		/// <summary>
		/// Lets the user choose a scene or template file and opens it.
		/// </summary>
		public bool OpenDocument()
		{
			using (var dialog = new OpenFileDialog())
			{
				dialog.Filter = SCENE_FILTER + "|" + TEMPLATE_FILTER + "|All files (*.*)|*.*";
				dialog.InitialDirectory = LastSceneFolder;
				if (dialog.ShowDialog(OwnerForm) != DialogResult.OK)
					return false;
				return OpenDocument(dialog.FileName, false);
			}
		}

		/// <summary>
		/// Opens the file as the current document. With discardCurrentDocument the current
		/// document is closed without asking to save it (e.g. to reload it from disk).
		/// </summary>
		public bool OpenDocument(string filePath, bool discardCurrentDocument)
		{
			bool hasCurrentDocument = false;
			if (!discardCurrentDocument && !CanCloseDocument(ref hasCurrentDocument))
				return false;

			ResourceID resourceID = ResourceDatabase.Instance.ConvertFilePathToResourceID(Path.GetFullPath(filePath));
			if (!LoadDocument(resourceID, null))
				return false;

			CurrentDocument.DocumentType = GetDocumentType(filePath);
			RememberFolder(CurrentDocument.DocumentType, filePath);
			RaiseMainSceneLoaded(filePath, false);
			return true;
		}

		/// <summary>
		/// Opens the file as the current document and shows any failure to the user instead of
		/// throwing.
		/// </summary>
		public bool OpenDocumentSafely(string filePath)
		{
			try
			{
				return OpenDocument(filePath, false);
			}
			catch (Exception e)
			{
				TraceSink.TraceError(LOG_CHANNEL, "Failed to open '{0}': {1}", filePath, e);
				Dialog.ShowError(string.Format("Failed to open '{0}'.\n\n{1}", filePath, e.Message));
				return false;
			}
		}

		/// <summary>
		/// Looks for work a crashed editor left in the recovery folder and offers to restore it.
		/// True when a recovered document was opened.
		/// </summary>
		public bool ScanAndAskToLoadRecoveryFiles()
		{
			RecoveryInformation recoveryInformation = FileRecovery.FindRecoveryData();
			if (recoveryInformation == null)
				return false;

			var question = new DialogQuestion("Recover unsaved work",
			                                  string.Format("The editor was not closed properly. Do you want to recover your unsaved changes to '{0}'?", recoveryInformation.MainFile),
			                                  DialogQuestion.YesNo,
			                                  DialogQuestion.Yes);
			bool recover = question.Buttons[Dialog.Ask(question)] == DialogQuestion.Yes;
			bool loaded = recover && LoadDocument(recoveryInformation.MainFile, recoveryInformation);
			if (loaded)
			{
				string filePath = recoveryInformation.MainFile.ToString();
				CurrentDocument.DocumentType = GetDocumentType(filePath);
				RaiseMainSceneLoaded(filePath, true);
			}
			FileRecovery.CleanupRecoveryData(recoveryInformation);
			return loaded;
		}

		/// <summary>
		/// Saves the current document to its file, or asks for one if it was never saved.
		/// </summary>
		public bool SaveDocument()
		{
			if (CurrentDocument == null)
				return false;
			if (CurrentDocument.IsUnsaved)
				return RequestDocumentSaveAs(CurrentDocument.DocumentType == G2DocumentType.Template ? G2DocumentType.Template : G2DocumentType.Scene);
			return SaveDocumentTo(CurrentDocument.MainResource, CurrentDocument.DocumentType);
		}

		/// <summary>
		/// Lets the user choose a new file and saves the current document there as the given type.
		/// </summary>
		public bool RequestDocumentSaveAs(G2DocumentType documentType)
		{
			if (CurrentDocument == null)
				return false;

			using (var dialog = new SaveFileDialog())
			{
				bool template = documentType == G2DocumentType.Template;
				dialog.Filter = template ? TEMPLATE_FILTER : SCENE_FILTER;
				dialog.InitialDirectory = template ? LastTemplateFolder : LastSceneFolder;
				dialog.FileName = CurrentDocument.Name;
				if (dialog.ShowDialog(OwnerForm) != DialogResult.OK)
					return false;

				ResourceID resourceID = ResourceDatabase.Instance.ConvertFilePathToResourceID(dialog.FileName);
				if (!SaveDocumentTo(resourceID, documentType))
					return false;
				RememberFolder(documentType, dialog.FileName);
				return true;
			}
		}

		/// <summary>
		/// Sends the current document's scene to the engines again from scratch.
		/// </summary>
		public void ResetAllDocuments()
		{
			if (resyncManager != null)
				resyncManager.ResetAndReload(false);
		}

		/// <summary>
		/// Closes the current document without asking, and removes this session's recovery data.
		/// </summary>
		public void CloseAllDocuments()
		{
			CloseCurrentDocument();
			FileRecovery.CleanupCurrentRecoveryFolder();
		}

		private bool LoadDocument(ResourceID resourceID, RecoveryInformation recoveryInformation)
		{
			using (var operation = new LoadEntityDocumentOperation(recoveryInformation))
			{
				if (!operation.Prepare(resourceID))
					return false;
				CloseCurrentDocument();
				EntityDocument document = operation.Execute();
				if (document == null)
					return false;
				SetCurrentDocument(document);
				return true;
			}
		}

		private bool SaveDocumentTo(ResourceID resourceID, G2DocumentType documentType)
		{
			EntityDocument document = CurrentDocument;
			ResourceID originalResource = document.IsUnsaved ? null : document.MainResource;
			Result<IEnumerable<ResourceID>> result = document.SaveToResource(resourceID);
			if (result.HasFailed)
			{
				Dialog.ShowError(string.Format("Failed to save '{0}'.\n\n{1}", resourceID, result.Information));
				return false;
			}
			document.DocumentType = documentType;

			var handler = DocumentSaved;
			if (handler != null)
				handler(document.SceneEntity, resourceID, originalResource, result.Payload);
			return true;
		}

		private void SetCurrentDocument(EntityDocument document)
		{
			CurrentDocument = document;
			document.EntityFileChanged += Document_EntityFileChanged;
			document.PropertyChanged += Document_PropertyChanged;
			document.Activate();
			if (engines != null)
				resyncManager = new ResyncManager(engines, document.MainResource, document.SceneEntity, new List<ulong>(), null);

			var handler = CurrentDocumentChanged;
			if (handler != null)
				handler(document);
		}

		private void CloseCurrentDocument()
		{
			if (CurrentDocument == null)
				return;

			var handler = CurrentDocumentClosing;
			if (handler != null)
				handler();

			DisposableUtil.DisposeAndNull(ref resyncManager);
			EntityDocument document = CurrentDocument;
			document.EntityFileChanged -= Document_EntityFileChanged;
			document.PropertyChanged -= Document_PropertyChanged;
			CurrentDocument = null;
			document.Dispose();
		}

		private void Document_EntityFileChanged(EntityDocument sender, EntityFile file, string propertyName)
		{
			var handler = FileChanged;
			if (handler != null)
				handler(sender, file, propertyName);
		}

		private void Document_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var handler = DocumentChanged;
			if (handler != null)
				handler((EntityDocument)sender);
		}

		private void RaiseMainSceneLoaded(string filePath, bool recoveryMode)
		{
			var handler = MainSceneLoaded;
			if (handler != null)
				handler(filePath, recoveryMode);
		}

		private void RememberFolder(G2DocumentType documentType, string filePath)
		{
			string folder = Path.GetDirectoryName(filePath);
			if (documentType == G2DocumentType.Template)
				LastTemplateFolder = folder;
			else
				LastSceneFolder = folder;
		}

		private static G2DocumentType GetDocumentType(string filePath)
		{
			switch (Path.GetExtension(filePath).ToLowerInvariant())
			{
				case ".template":
					return G2DocumentType.Template;
				case ".brick":
					return G2DocumentType.Brick;
				default:
					return G2DocumentType.Scene;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				CloseCurrentDocument();
				FileRecovery.Dispose();
				FileRecovery = null;
			}
			base.Dispose(disposing);
		}
	}
}
