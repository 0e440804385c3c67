/*
 * Fans every scene operation out to the scene controller of each engine in an
 * EngineControllerList, in the order the list's Engines yields them. Almost every method is a
 * plain loop over Scenes. The exception is the property-set batch: the active engine's copy is
 * filtered by the triples registered through IgnoreSetEntityPropertyForActiveEngine, while passive
 * engines still get it whole. The two events are not stored here but attached directly to the
 * scene of whichever engine is active when a handler is added or removed. The ignore list is the
 * only state this class keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.EngineInterface.BatchCalls;

namespace RENNOTIX.ToolsBase.Model.Engine
{
    /// <summary>
    /// Scene operations of the whole engine list: each call goes to the scene of every engine, the
    /// active one first. Events come from the active engine.
    /// </summary>
    public class EngineSceneControllerList : ManagedStrictDisposable, IEngineSceneControllerList
    {
        /// <summary>
        /// Source of the engines; its ActiveEngine and PassiveEngines are used directly by the
        /// events and by the filtered path of the property-set batch.
        /// </summary>
        private readonly EngineControllerList list;

        /// <summary>
        /// Property values the active engine reported itself; they are not sent back to it.
        /// </summary>
        private readonly List<KeyValuePair<EntityReference, KeyValuePair<string, object>>> ignoredForActiveEngine =
            new List<KeyValuePair<EntityReference, KeyValuePair<string, object>>>();

        internal EngineSceneControllerList(EngineControllerList list)
        {
            this.list = list;
        }

        /// <summary>
        /// A deferred query: each foreach reads list.Engines afresh, so every call reaches the
        /// engines present at that moment. An exception from one scene ends the loop, and the
        /// engines after it do not get that call.
        /// </summary>
        private IEnumerable<EngineSceneController> Scenes
        {
            get { return list.Engines.Select(engine => engine.Scene); }
        }

        public event EntityPropertyChangedEventHandler EntityPropertyChanged
        {
            // Add and remove both act on the engine active at that moment, so a handler has to be
            // removed while the same engine is active to be detached from the scene it was added
            // to.
            add { list.ActiveEngine.Scene.EntityPropertyChanged += value; }
            remove { list.ActiveEngine.Scene.EntityPropertyChanged -= value; }
        }

        public event TryMakeModifiableHandler TryMakeModifiable
        {
            // Same rule as EntityPropertyChanged: bound to the scene of the engine active at add
            // or remove time.
            add { list.ActiveEngine.Scene.TryMakeModifiable += value; }
            remove { list.ActiveEngine.Scene.TryMakeModifiable -= value; }
        }

        /// <summary>
        /// While the returned scope is open, setting this property of this entity to this value is not
        /// sent to the active engine (it is where the value came from); passive engines still get it.
        /// </summary>
        public IDisposable IgnoreSetEntityPropertyForActiveEngine(EntityReference entity, string propertyName, object value)
        {
            // The entity, property name and value are stored as one nested pair, so the list holds
            // triples without a dedicated type.
            var ignored = new KeyValuePair<EntityReference, KeyValuePair<string, object>>(entity, new KeyValuePair<string, object>(propertyName, value));
            // Each call adds its own entry and closing removes one equal entry, so two open scopes
            // for the same triple keep it ignored until both are closed.
            return CreateDisposable(() => ignoredForActiveEngine.Add(ignored), () => ignoredForActiveEngine.Remove(ignored));
        }

        private bool IsIgnoredForActiveEngine(EntityID entity, string propertyName, object value)
        {
            // Matches on the entity's ID only, on the property name by ordinal string equality and
            // on the value with static Equals, which also matches two nulls; a boxed int 1 does
            // not match a boxed long 1, so the value must arrive in the type it was registered
            // with. Each check scans the whole list.
            return ignoredForActiveEngine.Any(ignored =>
                ignored.Key.entityID == entity &&
                ignored.Value.Key == propertyName &&
                Equals(ignored.Value.Value, value));
        }

        public void CommitBatch(CreateEntityBatch batch)
        {
            // Creation and every other batch below go unchanged to all scenes; only property-set
            // batches are filtered.
            foreach (var scene in Scenes) scene.CommitBatch(batch);
        }

        public void CommitBatch(SetEntityPropertyBatch batch)
        {
            // With nothing ignored, every scene, the active one included, gets the caller's batch
            // object itself.
            if (ignoredForActiveEngine.Count == 0)
            {
                foreach (var scene in Scenes) scene.CommitBatch(batch);
                return;
            }

            // The active engine gets the batch without the ignored values.
            var activeBatch = new SetEntityPropertyBatch(batch.scopePath);
            // The batch is flat: EntityPropertyCounts[i] says how many consecutive entries of
            // PropertyNames and PropertyValues belong to Entities[i], and valueIndex walks those
            // arrays across all entities. For example, entities A and B with counts 2 and 1 and
            // names x, y, z give A the values at 0 and 1 and B the value at 2.
            int valueIndex = 0;
            for (int i = 0; i < batch.Entities.Count; i++)
            {
                var properties = new List<KeyValuePair<string, object>>();
                // valueIndex advances in the loop header for kept and skipped values alike;
                // advancing it only on kept values would pair later names with the wrong entities.
                for (uint n = 0; n < batch.EntityPropertyCounts[i]; n++, valueIndex++)
                {
                    if (!IsIgnoredForActiveEngine(batch.Entities[i], batch.PropertyNames[valueIndex], batch.PropertyValues[valueIndex]))
                    {
                        properties.Add(new KeyValuePair<string, object>(batch.PropertyNames[valueIndex], batch.PropertyValues[valueIndex]));
                    }
                }
                // An entity whose values were all ignored is left out of the active batch instead
                // of being sent with an empty property list.
                if (properties.Count > 0)
                {
                    activeBatch.SetEntityProperties(batch.Entities[i], properties);
                }
            }
            // The active engine gets its filtered batch even when every value was filtered out,
            // and gets it before the passive engines.
            list.ActiveEngine.Scene.CommitBatch(activeBatch);
            // Passive engines get the original batch, ignored values included, so they receive
            // values only the active engine already has.
            foreach (var passiveEngine in list.PassiveEngines) passiveEngine.Scene.CommitBatch(batch);
        }

        public void CommitBatch(CreateConnectionBatch batch, bool intercept)
        {
            // The intercept flag is passed unchanged to every scene.
            foreach (var scene in Scenes) scene.CommitBatch(batch, intercept);
        }

        public void CommitBatch(SetConnectionInterceptedBatch batch, bool intercept)
        {
            foreach (var scene in Scenes) scene.CommitBatch(batch, intercept);
        }

        public void CommitBatch(RemoveConnectionBatch batch)
        {
            foreach (var scene in Scenes) scene.CommitBatch(batch);
        }

        public void CommitBatch(AddExposedEntityBatch batch)
        {
            foreach (var scene in Scenes) scene.CommitBatch(batch);
        }

        public void CommitBatch(AddExposedInterfaceBatch batch)
        {
            foreach (var scene in Scenes) scene.CommitBatch(batch);
        }

        public void CommitBatch(AddPropertyAliasBatch batch)
        {
            foreach (var scene in Scenes) scene.CommitBatch(batch);
        }

        public void CommitBatch(AddInputPinForwardBatch batch)
        {
            foreach (var scene in Scenes) scene.CommitBatch(batch);
        }

        public void CommitBatch(AddOutputPinForwardBatch batch)
        {
            foreach (var scene in Scenes) scene.CommitBatch(batch);
        }

        public void CommitBatch(RemoveOutputPinForwardBatch batch)
        {
            foreach (var scene in Scenes) scene.CommitBatch(batch);
        }

        public void CommitBatch(AddToEntitySubsetBatch batch)
        {
            foreach (var scene in Scenes) scene.CommitBatch(batch);
        }

        public void CommitBatch(SetEntitySubsetFlagsBatch batch)
        {
            foreach (var scene in Scenes) scene.CommitBatch(batch);
        }

        public void SetEntityParents(List<ulong> scopePath, ICollection<EntityID> entities, ICollection<EntityID> parents)
        {
            // Every scene gets the same collection objects; nothing is copied per engine.
            foreach (var scene in Scenes) scene.SetEntityParents(scopePath, entities, parents);
        }

        public void ClearEntityParents(List<ulong> scopePath, ICollection<EntityID> entities)
        {
            foreach (var scene in Scenes) scene.ClearEntityParents(scopePath, entities);
        }

        /// <summary>
        /// Lock and unlock reach the scenes in separate loops, so callers must pair them; an
        /// exception partway through leaves only the earlier scenes locked.
        /// </summary>
        public void LockEntityInitialization(List<ulong> scopePath)
        {
            foreach (var scene in Scenes) scene.LockEntityInitialization(scopePath);
        }

        public void UnlockEntityInitialization(List<ulong> scopePath)
        {
            foreach (var scene in Scenes) scene.UnlockEntityInitialization(scopePath);
        }

        public void InitEntities(List<ulong> scopePath, ICollection<EntityID> ids)
        {
            foreach (var scene in Scenes) scene.InitEntities(scopePath, ids);
        }

        public void PostInitAndActivateEntity(List<ulong> scopePath, ICollection<EntityID> ids)
        {
            foreach (var scene in Scenes) scene.PostInitAndActivateEntity(scopePath, ids);
        }

        public void DeleteEntities(List<ulong> scopePath, IEnumerable<EntityID> entities)
        {
            // The same enumerable is handed to each scene, so a deferred query is evaluated again
            // by every scene that enumerates it.
            foreach (var scene in Scenes) scene.DeleteEntities(scopePath, entities);
        }

        public void SetEntityDebugName(List<ulong> scopePath, EntityID entity, string newName)
        {
            foreach (var scene in Scenes) scene.SetEntityDebugName(scopePath, entity, newName);
        }

        public void SetEditorHidden(List<ulong> scopePath, IEnumerable<EntityID> entities, IEnumerable<bool> hiddenState)
        {
            foreach (var scene in Scenes) scene.SetEditorHidden(scopePath, entities, hiddenState);
        }

        public void SetEntityReadOnlyFlag(List<ulong> scopePath, EntityID entity, bool val)
        {
            foreach (var scene in Scenes) scene.SetEntityReadOnlyFlag(scopePath, entity, val);
        }

        public void RemoveEntityReadOnlyFlag(List<ulong> scopePath, EntityID entity)
        {
            foreach (var scene in Scenes) scene.RemoveEntityReadOnlyFlag(scopePath, entity);
        }

        public void SignalInputPin(List<ulong> scopePath, string pinName, EntityID s)
        {
            foreach (var scene in Scenes) scene.SignalInputPin(scopePath, pinName, s);
        }

        public void SignalInputPin(List<ulong> scopePath, string pinName, EntityID s, object data)
        {
            foreach (var scene in Scenes) scene.SignalInputPin(scopePath, pinName, s, data);
        }

        public void SignalOutputPin(List<ulong> scopePath, string pinName, EntityID s)
        {
            foreach (var scene in Scenes) scene.SignalOutputPin(scopePath, pinName, s);
        }

        public void SignalOutputPin(List<ulong> scopePath, string pinName, EntityID s, object data)
        {
            foreach (var scene in Scenes) scene.SignalOutputPin(scopePath, pinName, s, data);
        }

        public void ExpandScope(List<ulong> scopePath)
        {
            foreach (var scene in Scenes) scene.ExpandScope(scopePath);
        }

        public void CloseScope(List<ulong> scopePath)
        {
            foreach (var scene in Scenes) scene.CloseScope(scopePath);
        }

        public void SetCurrentScope(List<ulong> scopePath)
        {
            foreach (var scene in Scenes) scene.SetCurrentScope(scopePath);
        }

        public void RequestSceneResetComplete()
        {
            foreach (var scene in Scenes) scene.RequestSceneResetComplete();
        }

        public void SequenceEnablePreview(EntityID sequenceEntity, bool enable)
        {
            foreach (var scene in Scenes) scene.SequenceEnablePreview(sequenceEntity, enable);
        }

        public void SequenceSetPreviewTime(EntityID sequenceEntity, GameTime newTime, bool dueToLoop)
        {
            foreach (var scene in Scenes) scene.SequenceSetPreviewTime(sequenceEntity, newTime, dueToLoop);
        }

        public void SequenceSetForce2DSounds(EntityID sequenceEntity, bool enable)
        {
            foreach (var scene in Scenes) scene.SequenceSetForce2DSounds(sequenceEntity, enable);
        }

        public void SequenceSetPreviewPlayState(EntityID sequenceEntity, RENNOTIX.Editor.Services.SequencePreviewState state)
        {
            foreach (var scene in Scenes) scene.SequenceSetPreviewPlayState(sequenceEntity, state);
        }

        public void SetProgressUnlock(EntityReference s, bool bOnlineOverride, bool bUnlocked)
        {
            foreach (var scene in Scenes) scene.SetProgressUnlock(s, bOnlineOverride, bUnlocked);
        }

        /// <summary>
        /// BeginReload and EndReload reach the scenes in two separate passes; the caller brackets
        /// the reload between them.
        /// </summary>
        public void BeginReload()
        {
            foreach (var scene in Scenes) scene.BeginReload();
        }

        public void EndReload()
        {
            foreach (var scene in Scenes) scene.EndReload();
        }

        public void EndSceneLoad()
        {
            foreach (var scene in Scenes) scene.EndSceneLoad();
        }

        /// <summary>
        /// Nothing is released here: the engine list and the scenes it enumerates are not disposed
        /// by this class, and the ignore list is left as is.
        /// </summary>
        protected override void DisposeManagedResources()
        {
        }
    }
}
