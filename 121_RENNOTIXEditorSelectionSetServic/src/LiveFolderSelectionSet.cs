/*
 * Models a selection set made of one root entity and all its current descendants, read live from
 * the scene tree. The root's ID is kept after the root leaves the scene. An entity with that ID
 * arriving later is attached again as root. A separate children list is copied in SetRoot and
 * updated by the scene notifications. Serialization stores only the root ID, and the name follows
 * the root.
 */
using System.Collections.Generic;
using System.Xml;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.SelectionSetServices
{
    public class LiveFolderSelectionSet : BasicSelectionSet
    {
        Entity rootEntity;
        /// <summary>
        /// Kept when the root is removed so OnEntitiesAddedToScene can recognise it returning.
        /// </summary>
        EntityID rootID;
        SelectionSetManager selectionSetManager;
        /// <summary>
        /// Copy of descendants taken in SetRoot and changed by notifications; Entities walks the
        /// live tree instead of this list.
        /// </summary>
        List<Entity> children = new List<Entity>();

        public LiveFolderSelectionSet()
        {
            this.rootEntity = null;
            selectionSetManager = null;
        }

        public LiveFolderSelectionSet(Entity root, SelectionSetManager manager)
        {
            // The root must belong to the manager's scene.
            G2Debug.Assert(root != null && root.Scene == manager.Scene);            
            SetRoot(root);

            this.selectionSetManager = manager;
        }

        public Entity RootEntity
        {
            get 
            {
                return rootEntity;
            }
        }

        public override string Name
        {
            get
            {
                if (rootEntity == null)
                {
                    return "(Deleted entity)";
                }
                return rootEntity.Name; 
            }
            set
            {
                G2Debug.Fail("Can not rename a LiveFolder");
            }
        }

        public override bool CanRename
        {
            get
            {
                return false;
            }
        }

        public override bool IsValid
        {
            get
            {
                return (rootEntity != null);
            }
        }
        
        /// <summary>
        /// Runs lazily, so each enumeration walks the tree as it is then, root first; with no root
        /// it yields nothing.
        /// </summary>
        public override IEnumerable<Entity> Entities
        {
            get 
            {
                if (rootEntity != null)
                {
                    yield return rootEntity;
                    foreach (Entity entity in rootEntity.ChildrenRecursive)
                    {
                        yield return entity;
                    }
                }                    
            }
        }

        /// <summary>
        /// Matches by ID and walks the whole tree, so cost grows with the folder's size.
        /// </summary>
        public override bool Contains(Entity entity)
        {
            foreach (Entity test in Entities)
            {
                if (test.ID == entity.ID)
                {
                    return true;
                }
            }
            return false;
        }

        public override bool OnEntitiesAddedToScene(IEnumerable<Entity> entities)
        {
            if (rootEntity != null)
            {
                bool changed = false;
                foreach (Entity entity in entities)
                {
                    // IsSelfOrDescendantOf also matches the root itself.
                    if (entity.IsSelfOrDescendantOf(rootEntity))
                    {
                        children.Add(entity);
                        changed = true;
                    }
                }
                return changed;
            }
            else
            {
                foreach (Entity entity in entities)
                {
                    // With no root, the first passed entity carrying the remembered ID becomes
                    // root, and SetRoot recopies its descendants.
                    if (entity.ID == rootID)
                    {
                        SetRoot(entity);
                        return true;
                    }                    
                }                
            }

            return false;
        }

        public override bool OnEntitiesRemovedFromScene(IEnumerable<Entity> entities)
        {
            if (rootEntity != null)
            {
                foreach (Entity entity in entities)
                {
                    if (entity == rootEntity)
                    {
                        // SetRoot(null) also clears rootID, so it is saved and restored. E.g. root
                        // R with id X is deleted: rootEntity becomes null, rootID stays X, IsValid
                        // is false and Name reads "(Deleted entity)" until R is added back.
                        EntityID idToKeep = rootID;
                        SetRoot(null);
                        rootID = idToKeep;
                        return true;
                    }
                }
                bool changed = false;
                // When the root itself survives, removed entities are only dropped from the
                // children list.
                foreach (Entity entity in entities)
                {
                    if (children.Remove(entity))
                    {
                        changed = true;
                    }
                }
                return changed;
            }
            return false;
        }

        #region serialization

        const string TagID = "RootEntityID";

        public override void SerializeContent(SelectionSetManager manager, XmlWriter writer)
        {
            // Precondition: a root exists; only its ID is written.
            G2Debug.Assert(rootEntity != null);

            writer.WriteStartElement(TagID);
            writer.WriteString(rootEntity.ID.ToString());
            writer.WriteEndElement();
        }

        public override void DeserializeContent(SelectionSetManager manager, XmlReader reader)
        {
            XmlDeserializationHelper helper = new XmlDeserializationHelper(reader);
            helper.ReadStartElement(TagID);
            EntityID id = new EntityID(helper.ReadString());
            helper.ReadEndElement(TagID);
            helper.Read();

            // If the ID is not found, SetRoot(null) leaves rootID null as well, so later additions
            // cannot reattach a root.
            Entity root = manager.Scene.FindEntity(id);
            this.SetRoot(root);
        }
        #endregion

        void SetRoot(Entity root)
        {
            rootEntity = root;
            if (rootEntity != null)
            {
                rootID = rootEntity.ID;                
                // Copies the current descendants at the moment the root is set.
                children = new List<Entity>(rootEntity.ChildrenRecursive);
            }
            else
            {
                rootID = (EntityID)null;
                children.Clear();
            }
        }
    }
}
