/*
 * Loads a template resource in expanded form into a new document, then inserts it as a single root
 * with the given name. Prepare shows an error dialog and returns false when the load fails. The
 * document is disposed with the operation unless Execute has handed it to the caller.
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
	public sealed class LoadExpandedTemplateOperation : ManagedStrictDisposable
	{
		public LoadExpandedTemplateOperation(string rootEntityName)
		{
			this.rootEntityName = rootEntityName;
		}

		public EntitySceneData Scene { get; private set; }

		public bool Prepare(ResourceID documentResource)
		{
			document = new EntityDocument();
			documentOwned = true;

			// Any global recovery information is cleared before loading, since this load supplies
			// none of its own.
			RecoveryInformation.Global = null;
			try
			{
				EntitySceneData sceneData;
				this.readingContext = EntityDataSerialization.LoadExpandedTemplate(documentResource, this.document.FileManager, out sceneData);
				Scene = sceneData;
			}
			catch (EntityFileLoadException e)
			{
				Dialog.ShowError("Failed to load document.\n\n" + e.Message);
				return false;
			}

			return true;
		}

		public EntityDocument Execute()
		{
			document.InsertSingleRoot(this.readingContext, this.rootEntityName);

			// Ownership passes to the caller, so disposal only drops the reference.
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

		private string rootEntityName;
		private bool documentOwned;
		private EntityDocument document;
		private ReadingContext readingContext;
	}
}
