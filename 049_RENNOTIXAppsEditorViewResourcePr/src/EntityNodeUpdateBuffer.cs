/*
 * Buffers streaming-state and template-root updates per entity and forwards them to an inner
 * IEntityNodeUpdateBinding only when Flush is called. Both binding interfaces write into one Entry
 * per entity, so a single inner call per entity carries both kinds of change. DiscardChanges drops
 * an entity's pending entry before a flush.
 */
using System.Collections.Generic;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.ResourceProfiler
{
    internal sealed class EntityNodeUpdateBuffer : IStreamingStateBinding, ITemplateRootBinding
    {
        /// <summary>
        /// Collects the pending changes for one entity. The two flags let the receiver tell a root
        /// set to null apart from a root that was never touched.
        /// </summary>
        private sealed class Entry
        {
            private readonly DiffList<Entity> states = new DiffList<Entity>();
            private bool streamingRootChanged;
            private Entity streamingRoot;
            
            private bool templateRootChanged;
            private Entity templateRoot;

            public void UpdateStreamingStateReferences(DiffList<Entity> newStates, Entity newRoot)
            {
                // A null newStates leaves the collected states as they are, but the streaming root
                // is still replaced and marked as changed.
                if (newStates != null)
                    states.Update(newStates);

                // Later calls overwrite the root, so the last value before Flush wins. The flag
                // stays set until the entry is cleared.
                streamingRoot = newRoot;
                streamingRootChanged = true;
            }

            public void UpdateTemplateRoot(Entity newTemplateRoot)
            {
                templateRoot = newTemplateRoot;
                templateRootChanged = true;
            }

            public DiffList<Entity> States { get { return states; } }
            public Entity StreamingRoot { get { return streamingRoot; } }
            public bool StreamingRootChanged { get { return streamingRootChanged; } }
            public Entity TemplateRoot { get { return templateRoot; } }
            public bool TemplateRootChanged { get { return templateRootChanged; } }
        }

        private readonly IEntityNodeUpdateBinding innerBinding;
        private readonly Dictionary<Entity, Entry> changes = new Dictionary<Entity,Entry>();

        public EntityNodeUpdateBuffer(IEntityNodeUpdateBinding innerBinding)
        {
            this.innerBinding = innerBinding;
        }

        public void DiscardChanges(Entity entity)
        {
            changes.Remove(entity);
        }

        /// <summary>
        /// Makes one inner call per buffered entity, passing both roots with their changed flags,
        /// then clears every entry.
        /// </summary>
        public void Flush()
        {
            foreach (var pair in changes)
            {
                innerBinding.UpdateStreamingStateAndTemplateRootReferences(
                    pair.Key,
                    pair.Value.States,
                    pair.Value.StreamingRoot, pair.Value.StreamingRootChanged,
                    pair.Value.TemplateRoot,  pair.Value.TemplateRootChanged);
            }

            changes.Clear();
        }

        /// <summary>
        /// Uses GetValueOrAddNew to add the change to this entity's Entry, so repeated calls before
        /// Flush collect into the same entry.
        /// </summary>
        public void UpdateStreamingStateReferences(Entity entity, DiffList<Entity> states, Entity root)
        {
            changes.GetValueOrAddNew(entity).UpdateStreamingStateReferences(states, root);
        }

        public void UpdateTemplateRootReferences(Entity entity, Entity templateRoot)
        {
            changes.GetValueOrAddNew(entity).UpdateTemplateRoot(templateRoot);
        }
    }
}
