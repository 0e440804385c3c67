/*
 * Keeps one property wrapper per editable property shared by a set of target entities, plus a
 * fixed set of special wrappers, and publishes them through an observable list. Targets follow the
 * main entity selection unless Frozen is set, in which case TargetEntities is assigned directly.
 * Selection, play-mode, scene, file read-only, editor-type, active-brick and soft-constraint
 * events mostly lead to UpdateWrappersFromTargetEntities, which reuses matching wrappers, creates
 * or drops others and pushes only the difference to the list. Scene and play-mode events arrive
 * only while Scene is set; global subscriptions are made in the constructor and removed on
 * dispose. Targets removed from the hierarchy are remembered by ID so that they rejoin the targets
 * when added back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using static RENNOTIX.Tools.G2Utility.GenericDelegates;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.ToolsBase.Model.EntityPropertyGrid
{
    /// <summary>
    /// A collection of property wrappers for a collection of entities.
    /// </summary>
    public sealed class EntityPropertyWrapperManager : ManagedStrictDisposable
    {
        // Constants
        private const string TARRAY_RESOURCEID = @"[modules:/base.moduleinfo?tarray.class].pc_typeinfo";

        // Events
        public event EventHandler TargetEntitiesChanged;

        /// <summary>
        /// Scene whose events are currently subscribed; null means no scene events are received.
        /// </summary>
        private Scene scene;
        /// <summary>
        /// When true, selection changes are ignored and TargetEntities may be assigned directly.
        /// </summary>
        private bool selectionFrozen;
        /// <summary>
        /// Set from play-mode changes; while true, properties marked IsConstAfterStart are reported
        /// as PropertyReadOnly.
        /// </summary>
        private bool playing;

        // Indexers
        public EntityPropertyWrapper this[string name]
        {
            // Keys are property names and special wrapper names; an unknown name throws
            // KeyNotFoundException from the dictionary.
            get { return wrappers[name]; }
        }

        // Properties
        /// <summary>
        /// Tells whether the set of wrappers managed by this manager is frozen.
        /// While frozen, <see cref="TargetEntities"/> can be explicitly set. While not frozen, the target
        /// entities are buffered from the application's current selection state.
        /// </summary>
        public bool Frozen
        {
            get { return selectionFrozen; }
            set
            {
                // Only a real change acts. Freezing keeps the current targets, while unfreezing
                // resyncs them to the current main selection and forgets removed target IDs.
                if (selectionFrozen != value)
                {
                    selectionFrozen = value;
                    if (!selectionFrozen)
                    {
                        this.SetTargetEntities(SelectionManager.Instance.GetMainSelection<Entity>(), true);
                    }
                }
            }
        }
        public static bool IsSpecialWrapper(IEntityPropertyWrapper wrapper)
        {
            // Matches the exact runtime type against specialWrapperTypes, so a subclass of a
            // special wrapper type is not counted.
            return Array.IndexOf(specialWrapperTypes, wrapper.GetType()) >= 0;
        }

        public Scene Scene
        {
            get
            {
                return this.scene;
            }
            set
            {
                // Handlers are detached from the old scene first, so assigning the same scene
                // again does not subscribe twice, and null only detaches.
                if (this.scene != null)
                {
                    scene.EntityPropertyValueChanged -= scene_EntityPropertyValueChanged;
                    scene.HierarchyChanged -= scene_HierarchyChanged;
                    scene.EntityRenamed -= scene_EntityRenamed;
                    // Reference changes share the value-changed handler, so wrapper values and
                    // alias read-only states refresh the same way.
                    scene.EntityReferenceChanged -= scene_EntityPropertyValueChanged;
                    scene.ExposedPropertyAdded -= scene_ExposedPropertyAdded;
                    scene.ExposedPropertyRemoved -= scene_ExposedPropertyRemoved;
                    scene.EntityInterfaceChanged -= scene_EntityInterfaceChanged;
                    scene.PropertyChanged -= scene_PropertyChanged;
                    scene.PropertyOverrideChanged -= scene_PropertyOverrideChanged;
                    scene.PropertyEditorTypeChanged -= scene_PropertyEditorTypeChanged;
                    scene.ActiveBrickChanged -= scene_ActiveBrickChanged;

                    // The play-mode subscription is tied to having a scene, so playing is only
                    // tracked while Scene is non-null.
                    IEngineService engine = ServiceManager.Instance.GetServiceInstance<IEngineService>();
                    engine.PlayModeChanged -= engine_PlayModeChanged;
                }

                this.scene = value;

                if (this.scene != null)
                {
                    scene.EntityPropertyValueChanged += scene_EntityPropertyValueChanged;
                    scene.HierarchyChanged += scene_HierarchyChanged;
                    scene.EntityRenamed += scene_EntityRenamed;
                    scene.EntityReferenceChanged += scene_EntityPropertyValueChanged;
                    scene.ExposedPropertyAdded += scene_ExposedPropertyAdded;
                    scene.ExposedPropertyRemoved += scene_ExposedPropertyRemoved;
                    scene.EntityInterfaceChanged += scene_EntityInterfaceChanged;
                    scene.PropertyChanged += scene_PropertyChanged;
                    scene.PropertyOverrideChanged += scene_PropertyOverrideChanged;
                    scene.PropertyEditorTypeChanged += scene_PropertyEditorTypeChanged;
                    scene.ActiveBrickChanged += scene_ActiveBrickChanged;

                    IEngineService engine = ServiceManager.Instance.GetServiceInstance<IEngineService>();
                    engine.PlayModeChanged += engine_PlayModeChanged;
                }
            }
        }
        /// <summary>
        /// Current targets; SetTargetEntities clears and refills this set rather than replacing it.
        /// </summary>
        private readonly Set<Entity> targetEntities = new Set<Entity>();
        /// <summary>
        /// IDs of targets dropped because their entity left the hierarchy; used to restore them on
        /// re-add and cleared on every reset.
        /// </summary>
        private readonly Set<EntityID> removedTargetEntities = new Set<EntityID>();

        /// <summary>
        /// Created once on the first non-empty update and kept until the targets become empty.
        /// </summary>
        private readonly List<EntityPropertyWrapper> specialWrappers = new List<EntityPropertyWrapper>();
        /// <summary>
        /// All live wrappers by name, special and per-property alike; the observable list mirrors
        /// its values.
        /// </summary>
        private readonly Dictionary<string, EntityPropertyWrapper> wrappers = new Dictionary<string, EntityPropertyWrapper>();

        public event Action AfterWrapperCollectionChanged
        {
            // Forwards to the list event that is raised after the base collection-changed
            // handling.
            add { observableWrapperList.AfterCollectionChanged += value; }
            remove { observableWrapperList.AfterCollectionChanged -= value; }
        }
        public bool IsEmpty
        {
            // Reads the observable list, which is updated together with wrappers at the end of
            // each rebuild.
            get { return observableWrapperList.Count == 0; }
        }

        private readonly TwoPhaseObservableList<EntityPropertyWrapper> observableWrapperList = new TwoPhaseObservableList<EntityPropertyWrapper>();

        public IEnumerable<EntityPropertyWrapper> Wrappers
        {
            get { return observableWrapperList; }
        }

        public ICollection<Entity> TargetEntities
        {
            get
            {
                // Returns the internal set itself, so it reflects later target changes.
                return targetEntities;
            }
            set
            {
                // Expects Frozen to be true; unfrozen targets come from the selection instead.
                G2Debug.Assert(selectionFrozen);
                this.SetTargetEntities(value, true);
            }
        }

        public EntityPropertyWrapperManager()
        {
            // These global subscriptions are undone in DisposeManagedResources; scene
            // subscriptions are made only when Scene is set.
            Workspace.Instance.FileChanged += OnFileChanged;
            SelectionManager.Instance.GetMainSelectionContext().SelectionChanged += OnSelectionChanged;
            ConstraintResult.DisableSoftConstraintsChanged += OnDisableSoftConstraintsChanged;
        }

        /// <summary>
        /// Tells whether the given wrapper is currently managed by this manager.
        /// </summary>
        /// <param name="wrapper">The wrapper to query.</param>
        /// <returns>True if the wrapper is currently managed by this manager, false otherwise.</returns>
        public bool Contains(IEntityPropertyWrapper wrapper)
        {
            EntityPropertyWrapper thisWrapper;
            // Looks up by name and then compares references, so a different wrapper with the same
            // name yields false.
            if (!wrappers.TryGetValue(wrapper.Name, out thisWrapper))
                return false;

            return thisWrapper == wrapper;
        }

        protected override void DisposeManagedResources()
        {
            Workspace.Instance.FileChanged -= OnFileChanged;
            SelectionManager.Instance.GetMainSelectionContext().SelectionChanged -= OnSelectionChanged;
            ConstraintResult.DisableSoftConstraintsChanged -= OnDisableSoftConstraintsChanged;

            // Setting Scene to null also detaches all scene handlers and the play-mode handler.
            this.Scene = null;
        }

        [DebuggerStepThrough]
        private void OnFileChanged(EntityDocument sender, Tools.Editor.Model.Files.EntityFile file, string propertyName)
        {
            // Reacts only to read-only changes of a file that overrides the single target or holds
            // a target under one of its roots.
            if (propertyName == "IsReadOnly" && targetEntities != null && file != null)
            {
                if (IsBrickOverridingTargetEntity(file) || DoesFileContainTargetEntities(file))
                {
                    UpdateWrappersFromTargetEntities();
                }
            }
        }

        private bool IsBrickOverridingTargetEntity(Tools.Editor.Model.Files.EntityFile file)
        {
            // Only checked for exactly one target; the brick's overrides are keyed by that
            // target's ID.
            if (TargetEntities.Count == 1)
            {
                Tools.Editor.Model.Files.BrickFile brickFile = file as Tools.Editor.Model.Files.BrickFile;
                if (brickFile != null)
                {
                    var singleTargetID = TargetEntities.Single().ID;
                    return brickFile.PropertyOverrides.Contains(singleTargetID);
                }
            }
            return false;
        }

        private bool DoesFileContainTargetEntities(Tools.Editor.Model.Files.EntityFile file)
        {
            // True when any target is one of the file's root entities or lies beneath one of them.
            return file.RootEntities.Any(root => TargetEntities.Any(root.IsSelfOrAncestorOf));
        }

        private void scene_ExposedPropertyAdded(Entity entity, string name)
        {
            OnEntityPropertyCollectionChanged(entity);
        }

        private void scene_ExposedPropertyRemoved(Entity entity, string name)
        {
            OnEntityPropertyCollectionChanged(entity);
        }

        private void OnEntityPropertyCollectionChanged(Entity entity)
        {
            // Changes to non-target entities cannot alter the shared property set, so they skip
            // the rebuild.
            if (targetEntities.Contains(entity))
            {
                UpdateWrappersFromTargetEntities();
            }
        }

        private void RaiseTargetEntitiesChanged()
        {
            if (TargetEntitiesChanged != null)
                TargetEntitiesChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Callers pass a separate collection, since the target set is cleared before AddRange
        /// reads newTargetEntities. reset false keeps removedTargetEntities so hierarchy re-adds
        /// can still restore targets.
        /// </summary>
        private void SetTargetEntities(IEnumerable<Entity> newTargetEntities, Boolean reset)
        {
            if (reset)
                removedTargetEntities.Clear();

            this.targetEntities.Clear();
            this.targetEntities.AddRange(newTargetEntities);
            UpdateWrappersFromTargetEntities();

            // Raised after the rebuild, so handlers see wrappers that match the new targets.
            RaiseTargetEntitiesChanged();
        }

        private void UpdateWrappersFromTargetEntities()
        {
            // With no targets, everything is dropped, including special wrappers, so the next
            // non-empty update recreates them.
            if (targetEntities.IsNullOrEmpty())
            {
                wrappers.Clear();
                specialWrappers.Clear();
                observableWrapperList.Clear();
                return;
            }

            // Collects added and removed wrappers so the observable list changes only by the
            // difference.
            DiffList<EntityPropertyWrapper> wrappersDiff = new DiffList<EntityPropertyWrapper>();

            // One read-only target is enough to mark every special wrapper EntityReadOnly.
            bool entityReadOnly = GetAggregateEntityReadonly(targetEntities);

            // Special wrappers are created in specialWrapperTypes order the first time and only
            // refreshed afterwards.
            if (specialWrappers.Count == 0)
            {
                EntityPropertyWrapper wrapper;
                foreach (Type t in specialWrapperTypes)
                {
                    wrapper = CreateSpecialWrapper(t);
                    wrapper.UpdateTargetEntities();
                    wrapper.ReadOnlyState =
                        entityReadOnly ? ReadOnlyState.EntityReadOnly : ReadOnlyState.NotReadOnly;
                    specialWrappers.Add(wrapper);
                    wrappers.Add(wrapper.Name, wrapper);
                    wrappersDiff.Add(wrapper);
                }
            }
            else
            {
                foreach (EntityPropertyWrapper wrapper in specialWrappers)
                {
                    wrapper.UpdateTargetEntities();
                    wrapper.ReadOnlyState =
                        entityReadOnly ? ReadOnlyState.EntityReadOnly : ReadOnlyState.NotReadOnly;
                }
            }

            // Every non-special wrapper starts as a deletion candidate; matched properties are
            // taken off these sets below.
            HashSet<EntityPropertyWrapper> wrappersToDelete = new HashSet<EntityPropertyWrapper>(wrappers.Values);
            HashSet<string> wrapperNamesToDelete = new HashSet<string>(wrappers.Keys);
            foreach (var wrapper in specialWrappers)
            {
                wrappersToDelete.Remove(wrapper);
                wrapperNamesToDelete.Remove(wrapper.Name);
            }

            // Properties shared compatibly by all targets; hidden ones are also skipped by the
            // filter below.
            IEnumerable<PropertyInfo> propertySetIntersection = GetPropertySetIntersection(targetEntities);
            foreach (PropertyInfo pi in propertySetIntersection.Where(pi => !pi.IsEditorHidden))
            {
                wrapperNamesToDelete.Remove(pi.Name);

                // A wrapper is reused only when its PropertyInfo equals pi by ==, it is not a
                // type-override wrapper, and the first target has no editor type for the property.
                // Example: once "Speed" gets an editor type on the first target, its old wrapper
                // stays marked for removal and a new one replaces it under the same key.
                EntityPropertyWrapper old = wrappersToDelete.FirstOrDefault(wrapper => pi == wrapper.PropertyInfo);
                if (old != null && !(old is EntityTypeOverridePropertyWrapper) &&
                    targetEntities.First().GetPropertyEditorType(pi.Name) == null)
                {
                    wrappersToDelete.Remove(old);

                    old.UpdateTargetEntities();
                    old.ReadOnlyState = GetAggregateReadOnlyStateForPropertyOnMultipleEntities(targetEntities, pi);
                }
                else
                {
                    EntityPropertyWrapper newWrapper = CreateWrapperForProperty(pi, null);

                    newWrapper.UpdateTargetEntities();
                    newWrapper.ReadOnlyState = GetAggregateReadOnlyStateForPropertyOnMultipleEntities(targetEntities, pi);

                    // Overwrites any same-named entry; the name was taken off
                    // wrapperNamesToDelete, so the key survives while the old object goes out
                    // through the diff.
                    wrappers[pi.Name] = newWrapper;
                    wrappersDiff.Add(newWrapper);
                }
            }

            // Names absent from the new intersection are dropped; same-named replacements were
            // already overwritten above.
            wrappers.RemoveRange(wrapperNamesToDelete);
            wrappersDiff.RemoveRange(wrappersToDelete);

            // The list is touched only when something was added or removed, passing both sets in
            // one call.
            if (!wrappersDiff.IsEmpty)
            {
                observableWrapperList.ReplaceRangeUnordered(wrappersDiff.Added.ToList(), wrappersDiff.Removed);
            }
        }

        /// <summary>
        /// Two declarations are compatible only if name, display name, category, hidden flag and
        /// reference constraint match, types agree, default values are equal under a's data type,
        /// and parsed constraint texts hold the same items in any order.
        /// </summary>
        private static bool IsCompatible(PropertyInfo a, PropertyInfo b)
        {
            if (a.Name != b.Name)
                return false;
            if (a.DisplayName != b.DisplayName)
                return false;
            if (a.Category != b.Category)
                return false;
            if (a.IsEditorHidden != b.IsEditorHidden)
                return false;
            if (a.ReferenceConstraint != b.ReferenceConstraint)
                return false;
            if (!PropertyValueUtil.IsSameType(a.DataTypeID, b.DataTypeID, TypeInfoManager.GetDynamicType))
                return false;
            if (!PropertyValueUtil.PropertyValueEquals(a.GetDefaultValue(), b.GetDefaultValue(), a.DataTypeID, TypeInfoManager.GetDynamicType))
                return false;
            if (!a.ParsedConstraintText.IsPermutationOf(b.ParsedConstraintText))
                return false;

            return true;
        }

        /// <summary>
        /// Picks the wrapper kind from the property's data type: structure or variable-size array
        /// for SerializedValue, list wrapper for List&lt;T&gt; with a supported element type,
        /// otherwise a plain wrapper that may become a type-override wrapper. parent lets nested
        /// wrappers be built under an existing one.
        /// </summary>
        internal EntityPropertyWrapper CreateWrapperForProperty(
            PropertyInfo pi,
            EntityPropertyWrapper parent)
        {
            // Wrapper for structure property.
            Type systemTypeID = TypeInfoManager.GetType(pi.DataTypeID);
            // A SerializedValue of any other dynamic type falls through to the later checks.
            if (systemTypeID == typeof(SerializedValue))
            {
                DynamicType dt = TypeInfoManager.GetDynamicType(pi.DataTypeID);
                StructureType structType = dt as StructureType;
                if (structType != null)
                    return new EntityStructPropertyWrapper(this, pi, parent);
                VariableSizeArrayType varType = dt as VariableSizeArrayType;
                if (varType != null)
                    return EntityArrayPropertyWrapper.CreateInstanceWithDynamicArray(this, pi, varType, parent);
            }

            if (systemTypeID.IsGenericType &&
                systemTypeID.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type[] genericArgs = systemTypeID.GetGenericArguments();
                if (genericArgs.Length == 1 &&
                    EntityArrayPropertyWrapper.IsElementTypeSupported(genericArgs[0]))
                {
                    return EntityArrayPropertyWrapper.CreateInstance(this, pi, parent);
                }
            }

            EntityPropertyWrapper baseWrapper = new EntityPropertyWrapper(this, pi, parent);
            // The type override is decided from the first target only; TryCreate returning null
            // keeps the plain wrapper.
            EntityPropertyWrapper wrapper = EntityTypeOverridePropertyWrapper.TryCreate(baseWrapper, targetEntities.First());

            return wrapper ?? baseWrapper;
        }

        private EntityPropertyWrapper CreateSpecialWrapper(Type type)
        {
            // Each special type needs a public constructor taking only the manager; GetConstructor
            // finds public instance constructors.
            var ctor = type.GetConstructor(new Type[] { typeof(EntityPropertyWrapperManager) });
            G2Debug.Assert(ctor != null);
            EntityPropertyWrapper wrapper = ctor.Invoke(new object[] { this }) as EntityPropertyWrapper;
            G2Debug.Assert(wrapper != null);
            return wrapper;
        }

        private static bool GetAggregateEntityReadonly(IEnumerable<Entity> entities)
        {
            // True as soon as any entity is read-only in the property grid.
            return entities.Any(EntityConstraints.IsReadOnlyInPropertyGrid);
        }

        /// <summary>
        /// Checks run in order: non-writable, then const-after-start while playing, then each
        /// entity, where the first state other than NotReadOnly wins. Example: with A
        /// entity-read-only and B overwritten in that order, the result is EntityReadOnly.
        /// </summary>
        private ReadOnlyState GetAggregateReadOnlyStateForPropertyOnMultipleEntities(IEnumerable<Entity> entities, PropertyInfo pi)
        {
            if (!pi.IsWriteable)
                return ReadOnlyState.PropertyReadOnly;

            if (playing && pi.IsConstAfterStart)
                return ReadOnlyState.PropertyReadOnly;

            foreach (Entity entity in entities)
            {
                var readOnlyState = GetReadOnlyStateForPropertyOnEntity(entity, pi);
                if (readOnlyState != ReadOnlyState.NotReadOnly)
                    return readOnlyState;
            }

            return ReadOnlyState.NotReadOnly;
        }

        private static ReadOnlyState GetReadOnlyStateForPropertyOnEntity(Entity entity, PropertyInfo pi)
        {
            // A failed writability constraint outranks the overwritten check and returns
            // EntityReadOnly.
            if (!EntityConstraints.CheckPropertyGridWritableConstraint(new[] { entity }, new[] { pi.Name }, null).IsAllowed)
                return ReadOnlyState.EntityReadOnly;

            bool isOverwritten;
            bool otherFlag;
            // Only the overwritten flag is used; the other out value is ignored.
            entity.GetInitialPropertyValue(pi.Name, out otherFlag, out isOverwritten);
            return isOverwritten ? ReadOnlyState.PropertyOverwritten : ReadOnlyState.NotReadOnly;
        }

        /// <summary>
        /// Starts from the first entity's visible properties and keeps those that every entity has
        /// and whose declarations agree under IsCompatible, so the kept PropertyInfo objects are
        /// the first entity's. An empty input returns null.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetPropertySetIntersection(IEnumerable<Entity> selectedEntities)
        {
            List<Entity> selectedList = new List<Entity>(selectedEntities);

            Set<PropertyInfo> resultProperties = null;
            if (selectedList.Count > 0)
            {
                Entity firstEntity = selectedList[0];
                resultProperties = new Set<PropertyInfo>();
                foreach (PropertyInfo pi in firstEntity.PropertyInfos.Where(pi => !pi.IsEditorHidden))
                {
                    string propertyName = pi.Name;
                    if (!EntityPropertyGridUtility.AllEntitiesHaveProperty(selectedList, propertyName))
                        continue;

                    if (!EntityPropertyGridUtility.AllEntitiesAgree(selectedList, delegate(Entity a, Entity b)
                        {
                            return IsCompatible(a.GetPropertyInfo(propertyName), b.GetPropertyInfo(propertyName));
                        }))
                        continue;

                    resultProperties.Add(pi);
                }
            }

            return resultProperties;
        }

        private void engine_PlayModeChanged(EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode)
        {
            // Any mode other than Playing clears the flag; the full rebuild reapplies
            // const-after-start read-only states.
            playing = currentPlayMode == EditorPlayMode.Playing;
            this.UpdateWrappersFromTargetEntities();
        }

        private void scene_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsReadOnly recomputes read-only states, for every wrapper in place, without
            // rebuilding the set.
            if (e.PropertyName == "IsReadOnly")
            {
                foreach (EntityPropertyWrapper wrapper in wrappers.Values)
                {
                    wrapper.ReadOnlyState = GetAggregateReadOnlyStateForPropertyOnMultipleEntities(targetEntities, wrapper.PropertyInfo);
                }
            }
        }

        void scene_PropertyOverrideChanged(Scene.PropertyOverrideChange change, Tools.Editor.Model.Files.BrickFile brickFile, PropertyOverride propertyOverride)
        {
            EntityPropertyWrapper wrapper;
            // Only the wrapper named by the override is touched, using that single entity's state
            // rather than an aggregate over all targets.
            if (wrappers.TryGetValue(propertyOverride.PropertyName, out wrapper))
            {
                // Uses the entity named by the override only when it is a current target, and
                // skips overrides whose entity is not in the scene.
                Entity entity = scene.FindEntity(propertyOverride.EntityId);
                if (entity != null && targetEntities.Contains(entity))
                    wrapper.ReadOnlyState = GetReadOnlyStateForPropertyOnEntity(entity, wrapper.PropertyInfo);
            }
        }

        void scene_PropertyEditorTypeChanged(Entity entity)
        {
            // The first target's editor type decides reuse and type-override wrappers, so a full
            // rebuild follows.
            UpdateWrappersFromTargetEntities();
        }

        void scene_ActiveBrickChanged(Tools.Editor.Model.Files.BrickFile oldActiveBrick, Tools.Editor.Model.Files.BrickFile newActiveBrick)
        {
            // A full rebuild is done on every active brick change.
            UpdateWrappersFromTargetEntities();
        }

        private void OnSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            // Selection changes that do not include entities leave the targets alone.
            if (!changedSelectionTypes.Contains(typeof(Entity)))
            {
                // Do not update selection if unrelated selection context changed
                return;
            }

            // While frozen, explicitly set targets are kept.
            if (!selectionFrozen)
                SetTargetEntities(SelectionManager.Instance.GetMainSelection<Entity>(), true);
        }

        private void OnDisableSoftConstraintsChanged(bool disabled)
        {
            // The value passed is ignored; every change leads to a full rebuild.
            UpdateWrappersFromTargetEntities();
        }

        void scene_HierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
        {
            // Remove drops targets and records their IDs; Add restores entities whose IDs were
            // recorded. Other change types are ignored, and both paths pass reset false so the
            // recorded IDs survive.
            switch (changeType)
            {
                case EntitySceneData.HierarchyChangeType.Remove:
                {
                    List<Entity> removedEntities = new List<Entity>();
                    foreach (Entity entity in entities)
                    {
                        if (targetEntities.Contains(entity))
                        {
                            // Recorded by ID so the same entity can be recognised when it is added
                            // back.
                            removedTargetEntities.Add(entity.ID);
                            removedEntities.Add(entity);
                        }
                    }

                    if (removedEntities.Count > 0)
                    {
                        // Make sure not to modify "targetEntities" because the selection normally tells
                        // who's selected.
                        var newTargetEntities = new Set<Entity>(targetEntities);
                        newTargetEntities.RemoveRange(removedEntities);

                        SetTargetEntities(newTargetEntities, false);
                    }
                    break;
                }

                case EntitySceneData.HierarchyChangeType.Add:
                {
                    // The filter is evaluated once into a list, so each re-added entity is removed
                    // from removedTargetEntities exactly once and is kept for AddRange.
                    var targetsToAdd = entities.Where(entity => removedTargetEntities.Remove(entity.ID)).ToList();
                    if (targetsToAdd.Any())
                    {
                        // Make sure not to modify "targetEntities" because the selection normally tells
                        // who's selected.
                        var newTargetEntities = new Set<Entity>(targetEntities);
                        newTargetEntities.AddRange(targetsToAdd);

                        SetTargetEntities(newTargetEntities, false);
                    }
                    break;
                }
            }
        }

        void scene_EntityRenamed(Entity entity, string name, string oldName)
        {
            // Only the name special wrapper is refreshed, and only for a renamed target.
            if (targetEntities.Contains(entity))
            {
                foreach (EntityPropertyWrapper wrapper in specialWrappers)
                {
                    if (
                        wrapper is EntityNamePropertyWrapper)
                    {
                        wrapper.UpdateValue(ListUtil.GetSingleElementList(entity));
                    }
                }
            }
        }

        void scene_EntityInterfaceChanged(Entity entity)
        {
            // The rebuild runs first, so the attribute wrappers refreshed below are the current
            // ones.
            OnEntityPropertyCollectionChanged(entity);

            if (targetEntities.Contains(entity))
            {
                foreach (EntityAttributesPropertyWrapper wrapper in specialWrappers.OfType<EntityAttributesPropertyWrapper>())
                {
                    wrapper.UpdateValue(new Entity[] { entity });
                }
            }
        }

        /// <summary>
        /// Refreshes the changed property's wrapper for a target, then walks aliases breadth-first
        /// and updates the read-only state of wrappers for aliasing properties on targets.
        /// </summary>
        void scene_EntityPropertyValueChanged(Entity entity, string propertyName, object previousValue)
        {
            // Changes to properties the entity has no info for are ignored entirely, including
            // their aliases.
            if (!entity.HasPropertyInfo(propertyName)) return;

            EntityPropertyWrapper wrapper;
            if (wrappers.TryGetValue(propertyName, out wrapper) && targetEntities.Contains(entity))
            {
                wrapper.UpdateValue(ListUtil.GetSingleElementList(entity));
            }

            IEnumerable<PropertyReference> aliases = entity.GetPropertyAliases(propertyName);
            Queue<PropertyReference> propertiesToUpdate = new Queue<PropertyReference>(aliases);
            while (propertiesToUpdate.Count > 0)
            {
                PropertyReference observer = propertiesToUpdate.Dequeue();
                // Each alias entry is resolved to its entity in the current scene by ID.
                Entity observerEntity = scene.FindEntity(observer.EntityID);

                // Update the wrapper that represents the property
                if (targetEntities.Contains(observerEntity) && observerEntity.HasPropertyInfo(observer.PropertyName) && wrappers.TryGetValue(observer.PropertyName, out wrapper))
                {
                    wrapper.ReadOnlyState = GetReadOnlyStateForPropertyOnEntity(observerEntity, wrapper.PropertyInfo);
                }

                // Enqueue all aliases for the changed observer to be the next to be updated, to take care of transitive aliases
                IEnumerable<PropertyReference> observerAliases = observerEntity.GetPropertyAliases(observer.PropertyName);
                foreach (PropertyReference observerAlias in observerAliases)
                {
                    propertiesToUpdate.Enqueue(observerAlias);
                }
            }
        }
        /// <summary>
        /// Order here is the creation order of special wrappers; IsSpecialWrapper matches these
        /// exact types.
        /// </summary>
        private static readonly Type[] specialWrapperTypes = { typeof(EntityNamePropertyWrapper), typeof(EntityTypePropertyWrapper), typeof(EntityAspectsPropertyWrapper), typeof(EntityAttributesPropertyWrapper), typeof(EntityFilePropertyWrapper) };

        /// <summary>
        /// Observable list that raises AfterCollectionChanged after the base collection-changed
        /// handling, so its subscribers run after the base notification.
        /// </summary>
        private sealed class TwoPhaseObservableList<T>
            : ObservableList<T>
        {
            public event Action AfterCollectionChanged;

            protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                base.OnCollectionChanged(e);
                if (AfterCollectionChanged != null)
                    AfterCollectionChanged();
            }
        }
    }
}
