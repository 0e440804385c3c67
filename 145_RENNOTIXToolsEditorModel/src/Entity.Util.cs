/*
 * Storage-file bookkeeping helpers used when children are added or removed, plus event raising and
 * a debug view of the entity graph.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Tools.Editor.Model
{
    partial class Entity
    {
        public static ILookup<EntityFile, Entity> GetStorageManagerRootEntitiesLookup(IEnumerable<Entity> entities)
        {
            // Walks every descendant of each input entity and keeps only file roots, meaning
            // entities with their own StorageManagerLocal.
            var descendants = entities.SelectMany(e => e.AllEntitiesRecursive);
            var rootDescendants = descendants.Where(e => e.IsFileRoot);
            // Groups those roots by the file that owns them, so callers can update each file once.
            var rootDescendantsByStorageManager = rootDescendants.ToLookup(e => e.StorageManagerLocal, e => e);
            return rootDescendantsByStorageManager;
        }

        public static void DetachEntitiesFromParents(IEnumerable<Entity> entities)
        {
            foreach (var entity in entities)
            {
                entity.Parent.DetachChild(entity);
            }
        }


        /// <summary>
        /// A null manager, or one equal to this entity's containing brick, adds nothing; the
        /// children then resolve their storage manager through their parent.
        /// </summary>
        private void InitializeStorageManagers(IEnumerable<Entity> children, EntityFile newStorageManager)
        {
            // We do not explicitly set the new storage manager into the child entity,
            // but just ensure that a storage manager is reachable afterwards.

            if (newStorageManager != null &&
                ContainingBrickFile != newStorageManager)
            {
                newStorageManager.AddRootEntities(children);
            }
        }

        /// <summary>
        /// Removes every file-root descendant of the given entities from the file that lists it as
        /// a root.
        /// </summary>
        private static void RemoveStorageManagersRecursive(IEnumerable<Entity> entities)
        {
            foreach (var group in GetStorageManagerRootEntitiesLookup(entities))
            {
                var storageManager = group.Key;

                // The key cannot be null because only entities with a non-null StorageManagerLocal
                // were grouped.
                G2Debug.Ensure(storageManager != null);

                storageManager.RemoveRootEntities(@group);
            }
        }


        private void RaiseEntityExtraDataChanged(string key)
        {
            // Raised only when a handler is attached, since the event has no default handler.
            if (ExtraDataChanged != null)
            {
                ExtraDataChanged(this, key);
            }
        }


        public void ShowGraphInDebugger()
        {
            string dgmlFilename;
            // The using block closes the DGML file before it is opened, so the written graph is
            // complete.
            using (var file = RENNOTIX.Tools.G2Utility.Dgml.CreateTemporaryFile(out dgmlFilename))
                EntityGraph.SerializeGraphDgml(this, file, false);

            RENNOTIX.Tools.Base.VisualStudioInteraction.OpenFile(dgmlFilename);
            RENNOTIX.Tools.Base.VisualStudioInteraction.BringDebuggerToFront();
        }
    }
}
