/*
 * Loads brick resources and inserts them into a document in two steps. Prepare loads each
 * requested brick that is not already among the document's files, collects load errors, then
 * checks the new entities for duplicate IDs, returning false on any problem. Execute, meant to run
 * only after a successful Prepare, registers the bricks with the scene, hands their files to the
 * file manager and inserts them. Until Execute finishes, the operation owns the loaded files, and
 * disposing it disposes them.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.Editor.Model;
using Entity = RENNOTIX.Tools.Editor.Model.Entity;
using RENNOTIX.Tools.Editor.Model.Files;
using FileNotFoundException = System.IO.FileNotFoundException;


namespace RENNOTIX.Tools.Editor.Workspace
{
	public sealed class InsertBrickFilesOperation : ManagedStrictDisposable
	{
		internal InsertBrickFilesOperation(EntityDocument document, DocumentFileManager fileManager)
		{
			this.document = document;
			this.fileManager = fileManager;
		}

		public IEnumerable<ReadingContext> LoadedBrickContexts
		{
			get
			{
				// The contexts can be read only while the operation does not own them, which means
				// before Prepare or after Execute.
				G2Debug.Require(loadedContextsOwned == false);
				return loadedBrickContexts;
			}
		}

		public IEnumerable<string> Errors
		{
			get { return this.errors; }
		}

		public bool Prepare(IEnumerable<ResourceID> brickResourceIds)
		{
			// Ownership is taken first so that disposal cleans up files loaded by a Prepare that
			// fails partway.
			loadedContextsOwned = true;

			// The map is keyed by resource ID and passed to LoadFile. It grows after each brick,
			// so later bricks see the files loaded by earlier ones.
			Dictionary<ResourceID, EntityFile> allLoadedDocumentFiles = fileManager.Files.
				ToDictionary(f => f.ResourceID);

			// Collect all BrickReadingContexts needed to be loaded. This set includes all BrickReadingContexts
			// collected in LoadedBrickContexts() plus all new BrickReadingContexts needed to load any referenced
			// torques.
			foreach (ResourceID brickResourceId in brickResourceIds)
			{
				// A brick whose resource is already in the map is not loaded again.
				if (!allLoadedDocumentFiles.ContainsKey(brickResourceId))
				{
					BrickReadingContext brickReadingContext;
					try
					{
						brickReadingContext = (BrickReadingContext)EntityFile.LoadFile(
							brickResourceId, allLoadedDocumentFiles, true);
						G2Debug.Ensure(brickReadingContext.GetBrickFile() != null);
					}
					catch (EntityFileLoadException e)
					{
						// The loop goes on after a failure, so every failing brick is reported in
						// one Prepare call.
						errors.Add(string.Format("Error loading resource '{0}': {1}", brickResourceId, e.Message));
						continue;
					}
					loadedBrickContexts.Add(brickReadingContext);

					// Add all EntityFiles of brickReadingContext to our tracking list.
					allLoadedDocumentFiles.AddRange(brickReadingContext.AllEntityFiles().ToDictionary(f => f.ResourceID));
				}
			}

			// Contexts that loaded before an error stay owned, and they are disposed with the
			// operation.
			if (errors.Any())
			{
				return false;
			}

			DuplicateEntitiesHelper duplicateIdChecker = GetDuplicateEntities(loadedBrickContexts);
			if (duplicateIdChecker.Duplicates.Any())
			{
				errors.Add(string.Format("Error loading bricks: Duplicate ids were found.\n\n{0}", duplicateIdChecker.Description));
				return false;
			}

			return true;
		}


		public bool Execute()
		{
			// These are debug checks only, so nothing stops Execute from running without them.
			G2Debug.Assert(loadedContextsOwned, "The Prepare() method should always be called before calling the Execute() method.");
			G2Debug.Assert(errors.IsEmpty(), "The Execute() method should not be called if any errors were encountered by the Prepare() method.");

			// Notify all new files have been loaded and add each individually cooked entity to our entity
			// dictionary. loadedBrickContexts should not contain any ReadingContexts besides BrickReadingContexts.
			foreach (BrickReadingContext brickContext in loadedBrickContexts)
			{
				G2Debug.Require(brickContext.GetBrickFile() != null);
				document.SceneEntity.RegisterBricks(brickContext.AllBrickFiles());
				fileManager.Add(brickContext.AllEntityFiles());
				document.InsertBrick(brickContext);
			}

			// The files now belong to the document, so disposal no longer disposes them.
			loadedContextsOwned = false;
			return true;
		}

		protected override void DisposeManagedResources()
		{
			if (loadedContextsOwned)
			{
				IEnumerable<EntityFile> entityFilesToDispose =
					loadedBrickContexts.SelectMany(brickContext => brickContext.AllEntityFiles());
				foreach (EntityFile entityFile in entityFilesToDispose)
				{
					entityFile.Dispose();
				}
			}
			// The set is cleared in both cases, so disposing twice cannot dispose the same files
			// again.
			loadedBrickContexts.Clear();

			// Just clear the references. The owning object is responsible for disposing.
			fileManager = null;
			document = null;
		}

		/// <summary>
		/// Builds a map from each incoming entity ID to the resources holding it. If ID 7 appears
		/// in brick A and the scene already has entity 7 stored in S, the list is [A, S]. If it
		/// appears in contexts B and C, the list is [B, C].
		/// </summary>
		private DuplicateEntitiesHelper GetDuplicateEntities(IEnumerable<BrickReadingContext> loadedBrickContexts_)
		{
			Scene sceneEntity = document.SceneEntity;
			IEnumerable<ReadingContext> allReadingContexts =
				loadedBrickContexts_.SelectMany(brickReadingContext => brickReadingContext.AllReadingContexts);
			Dictionary<EntityID, List<ResourceID>> idToResourceDictionary = new Dictionary<EntityID, List<ResourceID>>();

			foreach (ReadingContext brickReadingContext in allReadingContexts)
			{
				foreach (EntityData entityReadingData in brickReadingContext.EntitySoup)
				{
					// This gets the list for the ID, creating an empty one the first time the ID
					// is seen.
					List<ResourceID> resourcesHoldingId = idToResourceDictionary.GetValueOrAddNew(entityReadingData.ID);
					resourcesHoldingId.Add(brickReadingContext.Resource);
					Entity existingEntity = sceneEntity.FindEntity(entityReadingData.ID);
					if (existingEntity != null)
					{
						resourcesHoldingId.Add(existingEntity.StoredInResource);
					}
				}
			}

			return new DuplicateEntitiesHelper(idToResourceDictionary);
		}

		private bool loadedContextsOwned;
		private EntityDocument document;
		private DocumentFileManager fileManager;

		private readonly HashSet<BrickReadingContext> loadedBrickContexts = new HashSet<BrickReadingContext>();
		private readonly List<string> errors = new List<string>();
	}
}
