/*
 * Loads a scene resource into a new document in two steps. The load can be guided by recovery
 * information. Prepare creates the document and loads the scene; on a load failure it shows an
 * error dialog and returns false. Execute inserts the scene and hands the document to the caller.
 * Disposal frees the document unless Execute returned it.
 */
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;

using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.UserDialog;


namespace RENNOTIX.Tools.Editor.Workspace
{
	public sealed class LoadEntityDocumentOperation : ManagedStrictDisposable
	{
		public LoadEntityDocumentOperation(RecoveryInformation recoveryInfo)
		{
			this.recoveryInfo = recoveryInfo;
		}

		public EntitySceneData Scene { get; private set; }

		public bool Prepare(ResourceID documentResource)
		{
			document = new EntityDocument();
			documentOwned = true;

			// The recovery information is visible globally only during the load, and the finally
			// block resets it even when the load throws.
			RecoveryInformation.Global = this.recoveryInfo;
			try
			{
				EntitySceneData sceneData;
				this.readingContext = EntityDataSerialization.LoadEntitySceneData(documentResource, this.document.FileManager, out sceneData, out dummyReadingContext);
				Scene = sceneData;
			}
			catch (EntityFileLoadException e)
			{
				Dialog.ShowError("Failed to load document.\n\n" + e.Message);
				return false;
			}
			finally
			{
				RecoveryInformation.Global = null;
			}

			return true;
		}

		public EntityDocument Execute()
		{
			document.InsertScene(this.readingContext, this.dummyReadingContext);
			// When recovering, files matching recovered resource IDs must be marked modified. If
			// that fails, null is returned and the document stays owned, so disposal frees it.
			if(recoveryInfo != null && !document.TryEnsureFilesModified(recoveryInfo.ContainsFileMatchingResourceID))
			{
				return null;
			}
			documentOwned = false;
			return document;
		}

		protected override void DisposeManagedResources()
		{
			if (documentOwned)
			{
				DisposableUtil.DisposeAndNull(ref document);
			}
			else
			{
				document = null;
			}
		}

		private bool documentOwned;
		private EntityDocument document;
		private ReadingContext readingContext;
		private SceneReadingContext dummyReadingContext;
		private readonly RecoveryInformation recoveryInfo;
	}
}
