/*
 * Holds the editor's item repository in memory and tracks which entities of the current scene
 * carry repository ids. The repository is read from its file at startup, and it is read again when
 * a check-out finds that the file changed on disk. Saving records the file's write time so that
 * later check-outs can tell. The service follows the DOM service's current scene and moves its
 * hierarchy and property handlers to each new scene; after each change it rebuilds the entity set
 * and the per-id counts. Listeners get duplicate-id requests that carry a lookup into those
 * counts, and a separate event whenever an entity's id property changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using RENNOTIX.Editor.Services.Repository;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.Services.Repository.Implementation {
	/// <summary>
	/// The editor's item repository (assembly:/Repository/Pro.repo, read and written through the
	/// repository core's Storage) and the entities of the current scene that carry repository ids.
	/// </summary>
	[PluginService(Description = "Repository", Version = "1.0.0.0")]
	[PluginDependency(typeof(IDOMService))]
	[PluginDependency(typeof(ISourceControlService))]
	public sealed class RepositoryService : IRepositoryService {
		public static readonly ResourceID REPOSITORY_RESOURCE_ID = new ResourceID("assembly:/Repository/Pro.repo");

		private readonly IDOMService domService;
		private readonly ISourceControlService sourceControlService;
		private readonly ObservableSet<Entity> repositoryEntitiesOnCurrentScene = new ObservableSet<Entity>();
		/// <summary>
		/// Maps each repository id to the number of current-scene entities that yield it from
		/// FindUniqueRepositoryIds. CountIds rebuilds it from scratch.
		/// </summary>
		private readonly Dictionary<Guid, int> numEntitiesPerId = new Dictionary<Guid, int>();

		private Tools.Repository.Core.Repository repository;
		private VoidResult loadStatus;
		/// <summary>
		/// UTC write time of the file as last read or saved. EnsureSaveable compares it with the
		/// file on disk.
		/// </summary>
		private DateTime loadedWriteTime;
		private Scene currentScene;

		public event PropertyChangedEventHandler PropertyChanged;
		public event Action<Func<Guid, int>> DuplicateIdEvaluationRequired;
		public event Action<Entity, string, Guid, Guid> RepositoryEntityIdPropertyChanged;
		public event Action RepositoryReloaded;

		[PluginStartup]
		public RepositoryService(IServiceManager manager) {
			domService = manager.GetServiceInstance<IDOMService>();
			sourceControlService = manager.GetServiceInstance<ISourceControlService>();
			// The repository is loaded before the scene is tracked. The repository field is still
			// null here, so LoadRepository raises no change events and does not recount.
			LoadRepository();
			domService.CurrentDocumentChanged += OnCurrentDocumentChanged;
			domService.MainSceneLoaded += OnMainSceneLoaded;
			// Picks up a document that was already open before this service subscribed.
			OnCurrentDocumentChanged(domService.CurrentDocument);
		}

		[PluginShutdown]
		public void Shutdown() {
			domService.MainSceneLoaded -= OnMainSceneLoaded;
			domService.CurrentDocumentChanged -= OnCurrentDocumentChanged;
			// A null scene detaches the handlers of the last scene and empties the entity set and
			// the counts.
			SetCurrentScene(null);
		}

		public ObservableSet<Record> Records {
			get { return repository.Records; }
		}

		public ObservableSet<MasterRecord> MasterRecords {
			get { return repository.MasterRecords; }
		}

		public VoidResult LoadStatus {
			get { return loadStatus; }
		}

		public ObservableSet<Entity> RepositoryEntitiesOnCurrentScene {
			get { return repositoryEntitiesOnCurrentScene; }
		}

		public IEnumerable<PropertyAssignment> FindRequiredAssignments(IEnumerable<Entity> entities, ExistingValueHandling existingValueHandling) {
			return RepositoryUtil.FindRequiredAssignments(entities, existingValueHandling);
		}

		public VoidResult PerformAssignments(IEnumerable<PropertyAssignment> properties) {
			return RepositoryUtil.PerformAssignments((EntityDocument)domService.CurrentDocument, properties);
		}

		public IEnumerable<Record> FindRecords(IEnumerable<string> tags) {
			return repository.FindRecords(tags);
		}

		public IEnumerable<Record> FindRecords(IEnumerable<Guid> ids) {
			// Unknown ids are dropped instead of giving nulls. ToList runs the lookups now, so the
			// result reflects the repository at the time of the call.
			return ids.Select(FindRecord).Where(record => record != null).ToList();
		}

		public Record FindRecord(Guid id) {
			return repository.FindRecord(id);
		}

		public bool DoesRecordExist(Guid id) {
			return FindRecord(id) != null;
		}

#pragma warning disable 618 // The repository resolves first-order deferees only, as the interface asks.
		public IEnumerable<Record> FindRecords(MasterRecord masterRecord) {
			return repository.FindRecords(masterRecord);
		}
#pragma warning restore 618

		public MasterRecord FindTemplate(string templateName) {
			return repository.FindMasterRecord(templateName);
		}

		/// <summary>
		/// Returns the records that were not added because the repository holds one with their id.
		/// </summary>
		public IEnumerable<Record> Add(IEnumerable<Record> recordsToAdd) {
			return repository.Add(recordsToAdd);
		}

		public IEnumerable<Record> Remove(IEnumerable<Record> recordsToRemove) {
			return repository.Remove(recordsToRemove);
		}

		/// <summary>
		/// Gets the latest repository file and checks it out; when that brought a newer file, the
		/// repository is read again.
		/// </summary>
		public VoidResult EnsureSaveable() {
			CheckoutState state = sourceControlService.TryGetLatestEnsureResourcesCheckedOut(new[] { REPOSITORY_RESOURCE_ID }, "Check out the repository");
			if (state != CheckoutState.CheckedOut) {
				return Result.Failure("Could not check out '{0}' ({1}).", REPOSITORY_RESOURCE_ID, state);
			}
			// Getting the latest version may have replaced the file. Reading it again here keeps a
			// later save from writing the older in-memory records over it.
			if (GetWriteTime() != loadedWriteTime) {
				LoadRepository();
			}
			return Result.VoidSuccess();
		}

		public VoidResult SaveRepository() {
			VoidResult result = Storage.WriteRepository(RepositoryFilePath, repository, Storage.SerializationSettings.STORAGE);
			if (result.HasSucceeded) {
				// The write time is taken after this service's own write, so the next
				// EnsureSaveable does not reload the file it just saved.
				loadedWriteTime = GetWriteTime();
			}
			return result;
		}

		public int NumEntitiesPerIdOnCurrentScene(Guid repositoryId) {
			int count;
			// An id that no scene entity carries gives 0. CountIds relies on this to start new
			// entries at 1.
			return numEntitiesPerId.TryGetValue(repositoryId, out count) ? count : 0;
		}

		public IEnumerable<Entity> FindEntitiesWithRepositoryIdProperty(IEnumerable<Entity> entities) {
			return RepositoryUtil.FindEntitiesWithRepositoryIdProperty(entities);
		}

		public IEnumerable<Guid> FindRepositoryIds(Entity entity) {
			return RepositoryUtil.FindRepositoryIds(entity);
		}

		public IEnumerable<Guid> FindUniqueRepositoryIds(Entity entity) {
			return RepositoryUtil.FindUniqueRepositoryIds(entity);
		}

		private static string RepositoryFilePath {
			get { return Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(REPOSITORY_RESOURCE_ID); }
		}

		private static DateTime GetWriteTime() {
			return File.GetLastWriteTimeUtc(RepositoryFilePath);
		}

		/// <summary>
		/// A repository that cannot be read leaves an empty one in its place; LoadStatus tells why.
		/// </summary>
		private void LoadRepository() {
			bool reload = repository != null;
			Result<Tools.Repository.Core.Repository> result = Storage.ReadRepository(RepositoryFilePath);
			// The write time is taken even when reading failed, so the empty fallback is also
			// measured against the file's later state.
			loadedWriteTime = GetWriteTime();
			if (result.HasSucceeded) {
				repository = result.Payload;
				loadStatus = Result.VoidSuccess();
			}
			else {
				// The empty fallback keeps Records, FindRecord and the other members usable while
				// LoadStatus holds the failure.
				repository = new Tools.Repository.Core.Repository("Pro", string.Empty);
				loadStatus = result.ConvertFailure();
			}
			// Only a reload notifies anyone. Bindings refresh the three properties, listeners hear
			// RepositoryReloaded, then the ids are recounted and a duplicate-id evaluation is
			// requested.
			if (!reload) {
				return;
			}
			RaisePropertyChanged("Records");
			RaisePropertyChanged("MasterRecords");
			RaisePropertyChanged("LoadStatus");
			RepositoryReloaded?.Invoke();
			UpdateIdCounts();
		}

		private void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument) {
			// The document argument is not used; the scene always comes from the DOM service.
			SetCurrentScene(domService.CurrentScene);
		}

		/// <summary>
		/// The views that follow the current document (092) take a new one in their own handlers of
		/// the document change, after this service's; they are asked to evaluate the ids once the
		/// loaded scene is current everywhere.
		/// </summary>
		private void OnMainSceneLoaded(string fileName, bool inRecoveryMode) {
			RaiseDuplicateIdEvaluationRequired();
		}

		private void SetCurrentScene(Scene scene) {
			// Handlers leave the old scene before the new one is attached, so a replaced scene no
			// longer drives updates of this service.
			if (currentScene != null) {
				currentScene.HierarchyChanged -= OnHierarchyChanged;
				currentScene.EntityPropertyValueChanged -= OnEntityPropertyValueChanged;
			}
			currentScene = scene;
			if (currentScene != null) {
				currentScene.HierarchyChanged += OnHierarchyChanged;
				currentScene.EntityPropertyValueChanged += OnEntityPropertyValueChanged;
			}
			// Rebuilding here also recounts but requests no duplicate evaluation. That request
			// comes from OnMainSceneLoaded or from a later hierarchy change.
			UpdateRepositoryEntities();
		}

		private void OnHierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities) {
			UpdateRepositoryEntities();
			RaiseDuplicateIdEvaluationRequired();
		}

		private void OnEntityPropertyValueChanged(Entity entity, string propertyName, object previousValue) {
			// Only changes of repository id properties can alter the counts; all other property
			// edits return here.
			if (!RepositoryIdPropertyNames.IsIdProperty(propertyName)) {
				return;
			}
			UpdateIdCounts();
			// Values that are not Guids, including null, are reported as Guid.Empty, for both the
			// old and the new value.
			RepositoryEntityIdPropertyChanged?.Invoke(entity, propertyName, previousValue as Guid? ?? Guid.Empty, entity.GetPropertyValue(propertyName) as Guid? ?? Guid.Empty);
		}

		/// <summary>
		/// Brings the set in line with the scene, adding and removing only what changed.
		/// </summary>
		private void UpdateRepositoryEntities() {
			// Without a scene the target list is empty, so every tracked entity is removed below.
			List<Entity> entities = currentScene == null
				? new List<Entity>()
				: FindEntitiesWithRepositoryIdProperty(currentScene.FindEntities(entity => true)).ToList();
			// Except runs lazily over the set itself. ToList takes a snapshot first, so removing
			// from the set does not disturb the enumeration.
			foreach (Entity entity in repositoryEntitiesOnCurrentScene.Except(entities).ToList()) {
				repositoryEntitiesOnCurrentScene.Remove(entity);
			}
			// Only entities not yet in the set are added, so an entity that stays in the scene
			// raises no new notification.
			foreach (Entity entity in entities.Where(entity => !repositoryEntitiesOnCurrentScene.Contains(entity))) {
				repositoryEntitiesOnCurrentScene.Add(entity);
			}
			CountIds();
		}

		private void UpdateIdCounts() {
			CountIds();
			RaiseDuplicateIdEvaluationRequired();
		}

		private void CountIds() {
			numEntitiesPerId.Clear();
			// Example: if entities A and B each yield id g, the loop stores 0+1 for A and then 1+1
			// for B, so g maps to 2.
			foreach (Guid id in repositoryEntitiesOnCurrentScene.SelectMany(FindUniqueRepositoryIds)) {
				numEntitiesPerId[id] = NumEntitiesPerIdOnCurrentScene(id) + 1;
			}
		}

		private void RaiseDuplicateIdEvaluationRequired() {
			// The count method is passed as a delegate, so handlers read the live dictionary and
			// also see later recounts.
			DuplicateIdEvaluationRequired?.Invoke(NumEntitiesPerIdOnCurrentScene);
		}

		private void RaisePropertyChanged(string propertyName) {
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
