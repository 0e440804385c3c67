using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Controls;
using Aga.Controls.Tree;
using RENNOTIX.Tools.ActionSystem;

namespace RENNOTIX.Editor.SelectionSetServices
{
	/// <summary>
	/// This class keeps track of all current selection sets, it uses the selection set serializer
	/// to persist selection sets across sessions.
	/// </summary>
	public sealed class SelectionSetManager
	{
		/// <summary>
		/// Occurs whenever a selection set is added, removed, or changed (e.g. hiding/unhiding its entities)
		/// </summary>
		public event SelectionSetsChangeHandler SelectionSetsChanged;

		/// <summary>
		/// Occurs whenever the entity selection in the current scene changes.
		/// </summary>
		public event EventHandler SceneSelectionChanged;

		/// <summary>
		/// Occurs when a selection set was created.
		/// </summary>
		public event SelectionSetEventHandler SelectionSetCreated;

		public RENNOTIX.Tools.Editor.Model.Scene Scene
		{
			get { return currentScene; }
		}

		/// <summary>
		/// The number of selection sets
		/// </summary>
		public int Count
		{
			get { return selectionSets.Count; }
		}

		/// <summary>
		/// The selection set with index 'index'.
		/// </summary>
		/// <param name="index">the index of the selection set to get</param>
		/// <returns></returns>
		public ISelectionSet this[int index]
		{
			get { return selectionSets[index]; }
		}

		/// <summary>
		/// The selection sets.
		/// </summary>
		public IEnumerable<ISelectionSet> Sets
		{
			get { return selectionSets; }
		}

		/// <summary>
		/// Adds the specified selection set.
		/// </summary>
		/// <param name="newSet">The set.</param>
		public void AddSelectionSet(ISelectionSet newSet)
		{
			// While settings are being read, names are kept as stored and no change event is
			// raised; a single event follows once loading ends.
			if (!deserializing) {
				if (newSet.CanRename) {
					// Only renameable sets get a new name, so a set with a fixed name can share a
					// name with another set.
					newSet.Name = GenerateUniqueName(newSet.Name);
				}
				selectionSets.Add(newSet);
				OnSelectionSetsChanged(true);
			} else {
				selectionSets.Add(newSet);
			}
		}

		/// <summary>
		/// Removes a selection set from the specified set.
		/// </summary>
		/// <param name="set">The set.</param>
		public void RemoveSelectionSet(ISelectionSet set)
		{
			// Remove returns false when the set is not in the list; the assert only fires in debug
			// builds, and the change event is raised either way.
			bool success = selectionSets.Remove(set);
			G2Debug.Assert(success);
			OnSelectionSetsChanged(true);
		}

		/// <summary>
		/// Create a new selection set containing a list of entities.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="entities">The entities.</param>
		/// <returns></returns>
		public ISelectionSet CreateEditableSelectionSet(string name, IEnumerable<Entity> entities)
		{
			// Name is set before AddSelectionSet, so a taken name gets a numeric suffix, and the
			// created event carries the final name.
			var set = new EditableSelectionSet(entities);
			set.Name = name;
			AddSelectionSet(set);
			RaiseSelectionSetCreated(set);
			return set;
		}

		/// <summary>
		/// Creates an automated selection set based on the item of a certain type.
		/// </summary>
		/// <param name="entityTypeResourceID">The resource ID of the entity type.</param>
		/// <returns>The new selection set.</returns>
		public ISelectionSet CreateAutomatedSelectionSet(ResourceID entityTypeResourceID)
		{
			// Automated sets raise only the change event, not SelectionSetCreated.
			var set = new AutomatedSelectionSet(entityTypeResourceID, this, true);
			AddSelectionSet(set);
			return set;
		}

		/// <summary>
		/// Create a new Live Folder selection set based on a root entity
		/// </summary>
		/// <param name="rootEntity">The root entity.</param>
		/// <returns>The new selection set.</returns>
		public ISelectionSet CreateLiveFolder(Entity rootEntity)
		{
			var set = new LiveFolderSelectionSet(rootEntity, this);
			AddSelectionSet(set);
			RaiseSelectionSetCreated(set);
			return set;
		}

		/// <summary>
		/// Deletes the specified sets from the manager.
		/// </summary>
		/// <param name="sets">The sets.</param>
		public void DeleteSets(IEnumerable<ISelectionSet> sets)
		{
			// This becomes true for any non-empty input, even when none of the sets was in the
			// list, so the event fires then too.
			bool somethingRemoved = false;
			foreach (var set in sets) {
				selectionSets.Remove(set);
				somethingRemoved = true;
			}

			if (somethingRemoved) {
				OnSelectionSetsChanged(true);
			}
		}

		/// <summary>
		/// Removes the specified entities from all sets.
		/// </summary>
		/// <param name="entities">The entities.</param>
		public void RemoveEntitiesFromSets(IEnumerable<Entity> entities)
		{
			bool somethingRemoved = false;

			// Live folders are gathered here and removed after the loop, because removing from
			// selectionSets while enumerating it would throw.
			var liveFolders = new List<ISelectionSet>();
			foreach (var set in selectionSets) {
				var editableSelectionSet = set as EditableSelectionSet;
				if (editableSelectionSet != null) {
					if(editableSelectionSet.Remove(entities)){
						somethingRemoved = true;
					}
				} else {
					var liveFolderSelectionSet = set as LiveFolderSelectionSet;
					// A live folder whose root entity is removed is dropped entirely, not just
					// emptied.
					if (liveFolderSelectionSet != null && entities.Contains(liveFolderSelectionSet.RootEntity))
					{
						liveFolders.Add(liveFolderSelectionSet);
						somethingRemoved = true;
					}
				}
			}

			foreach (var liveFolder in liveFolders)
				selectionSets.Remove(liveFolder);

			if (somethingRemoved) {
				OnSelectionSetsChanged(true);
			}
		}

		#region Internal Interface
		/// <summary>
		/// To be used by EditableSelectionSet when its contents structurally changes.
		/// </summary>
		/// <param name="structural">if set to <c>true</c> [structural].</param>
		internal void Update(bool structural)
		{
			if (structural) {
				OnSelectionSetsChanged(true);
			}
		}

		/// <summary>
		/// Sorting raises no change event; callers that need the view refreshed must raise one
		/// themselves.
		/// </summary>
		internal void SortSelectionSetsByName()
		{
			selectionSets.Sort((a, b) => a.Name.CompareTo(b.Name));
		}
		#endregion

		#region Private Members

		private RENNOTIX.Tools.Editor.Model.Scene currentScene;

		private readonly List<ISelectionSet> selectionSets = new List<ISelectionSet>();

		private readonly IDOMService domService;
		private readonly IUserSettingsService userSettingsService;
		private readonly SelectionSetService service;
		/// <summary>
		/// While this flag is set, additions skip renaming and change events are held back.
		/// </summary>
		private readonly ScopeFlag deserializing = new ScopeFlag();

		/// <summary>
		/// Initializes a new instance of the <see cref="SelectionSetManager"/> class.
		/// </summary>
		/// <param name="service">The service.</param>
		public SelectionSetManager(SelectionSetService service)
		{
			this.service = service;

			userSettingsService = RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();
			userSettingsService.SceneSettingsLoaded += userSettingsService_SceneSettingsLoaded;
			userSettingsService.SceneSettingsSaving += userSettingsService_SceneSettingsSaving;

			domService = RENNOTIX.ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<IDOMService>();
			domService.CurrentDocumentChanged += domService_CurrentDocumentChanged;

			Singleton<SelectionManager>.Instance.GetMainSelectionContext().SelectionChanged += OnSelectionChanged;

			// currentScene is still null here, so this call returns at once; the scene is attached
			// later by the document change or settings load handlers.
			SetScene(currentScene);
			ReadUserSettings();
		}

		private void OnSelectionSetsChanged(bool structural)
		{
			// Events raised during deserialization are dropped, not queued; ReadUserSettings
			// raises one when it finishes.
			if (!deserializing) {
				RaiseSelectionSetsChanged(structural);
			}
		}

		private void RaiseSelectionSetsChanged(bool structural)
		{
			if (SelectionSetsChanged != null) {
				SelectionSetsChanged(this, structural);
			}
		}

		private void RaiseSelectionSetCreated(ISelectionSet set)
		{
			if (SelectionSetCreated != null) {
				SelectionSetCreated(this, set);
			}
		}

		/// <summary>
			/// Make sure the new selection set doesn't have the same name as an existing selection set.
			/// </summary>
		private string GenerateUniqueName(string name)
		{
			if (string.IsNullOrEmpty(name)) {
				// An empty or null name falls back to "Set", so the first unnamed set is called
				// "Set", then "Set01", "Set02", and so on.
				name = "Set";
			}
			string newName = name;
			bool uniqueNameFound = false;
			int index = 1;
			while (!uniqueNameFound) {
				uniqueNameFound = true;
				for (int i = 0; uniqueNameFound && i < selectionSets.Count; ++i) {
					if (newName == selectionSets[i].Name) {
						uniqueNameFound = false;
					}
				}

				// Make sure it gets re-tested in case it was a duplicate
				if (!uniqueNameFound) {
					// The suffix is always added to the base name, never to the last try, so a
					// clash on "Set01" gives "Set02", not "Set0101".
					newName = string.Format("{0}{1:D02}", name, index++);
				}
			}

			return newName;
		}

		private void domService_CurrentDocumentChanged(IEntityDocument newCurrentDocument)
		{
			var scene = newCurrentDocument != null ? newCurrentDocument.SceneEntity : null;
			SetScene(scene);
		}

		private void userSettingsService_SceneSettingsLoaded()
		{
			SetScene(domService.CurrentScene);
			ReadUserSettings();
		}

		private void SetScene(RENNOTIX.Tools.Editor.Model.Scene scene)
		{
			// Returning early on the same scene keeps handlers from being attached twice.
			if (currentScene == scene) return;

			// Handlers are detached from the old scene first so that its events no longer reach
			// this manager.
			if (currentScene != null) {
				currentScene.HierarchyChanged -= currentScene_HierarchyChanged;
				currentScene.EntityRenamed -= currentScene_EntityRenamed;
				currentScene.EntityEditorHiddenStateChanged -= currentScene_EntityEditorHiddenStateChanged;
				currentScene.EntityEditorFrozenStateChanged -= currentScene_EntityEditorFrozenStateChanged;
			}

			currentScene = scene;

			if (currentScene != null) {
				currentScene.HierarchyChanged += currentScene_HierarchyChanged;
				currentScene.EntityRenamed += currentScene_EntityRenamed;
				currentScene.EntityEditorHiddenStateChanged += currentScene_EntityEditorHiddenStateChanged;
				currentScene.EntityEditorFrozenStateChanged += currentScene_EntityEditorFrozenStateChanged;
			}
		}

		private void userSettingsService_SceneSettingsSaving()
		{
			UpdateUserSettings();
		}

		private void ReadUserSettings()
		{
			// Sets are cleared before loading, so the stored list replaces the in-memory one
			// instead of adding to it.
			using (deserializing.Set()) {
				selectionSets.Clear();
				// The serializer finds its manager through this static field, which must be set
				// before TryGetSetting and cleared in finally even if reading throws.
				SelectionSetsSerializer.SelectionSetManager = this;
				try {
					SelectionSetsSerializer serializer;
					// The returned serializer is not used; the sets are added to this manager
					// while the setting is read.
					userSettingsService.UserSettings.TryGetSetting("SelectionSets", out serializer);
				} finally {
					SelectionSetsSerializer.SelectionSetManager = null;
				}
			}
			// This runs outside the using block, after the flag is cleared, so it raises the event
			// even if no sets were loaded.
			OnSelectionSetsChanged(true);
		}

		private void UpdateUserSettings()
		{
			// The serializer reads the sets through the static manager reference while the setting
			// is saved, so it must be set first.
			SelectionSetsSerializer.SelectionSetManager = this;
			try {
				var serializer = new SelectionSetsSerializer();
				userSettingsService.UserSettings.SetSceneSetting("SelectionSets", serializer);
			} finally {
				SelectionSetsSerializer.SelectionSetManager = null;
			}
		}

		private void currentScene_HierarchyChanged(RENNOTIX.Tools.EntityModel.EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
		{
			switch (changeType) {
				default:
					return;
				case EntitySceneData.HierarchyChangeType.Add:
					bool changed = false;
					foreach (ISelectionSet set in selectionSets) {
						if (set.OnEntitiesAddedToScene(entities)) {
							changed = true;
						}
					}
					if (changed) {
						OnSelectionSetsChanged(true);
					}
					break;
				case EntitySceneData.HierarchyChangeType.Remove:
					bool removed = false;
					foreach (ISelectionSet set in selectionSets) {
						if (set.OnEntitiesRemovedFromScene(entities)) {
							removed = true;
						}
					}
					if (removed) {
						OnSelectionSetsChanged(true);
					}
					break;
				case EntitySceneData.HierarchyChangeType.Move:
					// A reparent is handled as a detach from the old parent then an attach to the
					// new one, so sets that follow a hierarchy can drop and pick up entities.
					currentScene_HierarchyChanged(EntitySceneData.HierarchyChangeType.Remove, oldParent, null, entities);
					currentScene_HierarchyChanged(EntitySceneData.HierarchyChangeType.Add, null, newParent, entities);
					break;
			}
		}

		private void currentScene_EntityRenamed(Entity entity, string name, string oldName)
		{
			bool changed = false;
			foreach (ISelectionSet set in selectionSets) {
				// The loop goes on after a match; it only needs to know whether any set holds the
				// renamed entity.
				if (set.Contains(entity)) {
					changed = true;
				}
			}
			if (changed) {
				// Renames, hiding and freezing are reported as non-structural, so views can
				// refresh names and states without rebuilding.
				OnSelectionSetsChanged(false);
			}
		}

		private void currentScene_EntityEditorFrozenStateChanged(IEnumerable<Entity> entities)
		{
			OnSelectionSetsChanged(false);
		}

		private void currentScene_EntityEditorHiddenStateChanged(IEnumerable<Entity> entities)
		{
			OnSelectionSetsChanged(false);
		}

		private void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
		{
			// Selection changes that do not involve entities are ignored.
			if (!changedSelectionTypes.Contains(typeof(Entity))) return;
			if (SceneSelectionChanged != null) {
				SceneSelectionChanged(this, null);
			}
		}

		#endregion
	}
}
