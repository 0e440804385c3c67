/*
 * Keeps a user-edited set of entities in an explicit list, changed directly through Add and
 * Remove. When members leave the scene their IDs move to deletedEntities. If the same entities
 * come back, the scene notification puts them back in the set. Serialization writes a count and
 * each member's ID. Loading resolves each ID in the manager's scene and drops any ID it cannot
 * find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.SelectionSetServices
{
    public class EditableSelectionSet : BasicSelectionSet, IEditableSelectionSet
    {
        const string TYPENAME = "EntityID";

        /// <summary>
        /// Preserves insertion order; Contains and Remove scan it linearly.
        /// </summary>
        readonly List<Entity> entities;

        // Contains the set of every member that has been deleted from the scene
        // in order that it can be correctly placed back into the set were it
        // to be undeleted as these entities are no longer part of the scene
        // graph.
        readonly List<EntityID> deletedEntities = new List<EntityID>();

        public EditableSelectionSet()
        {
            this.entities = new List<Entity>();
        }

        public EditableSelectionSet(IEnumerable<Entity> entities)
        {
            // Copies the input as given, including any repeated entities.
            this.entities = new List<Entity>(entities);
        }

        public override IEnumerable<Entity> Entities
        {
            get 
            { 
                return entities;
            }
        }

        public override bool Contains(Entity entity)
        {
            return entities.Contains(entity);
        }

        public override bool OnEntitiesAddedToScene(IEnumerable<Entity> entities)
        {
            bool changed = false;

            // This is overkill because in all usage instances (that I have seen)
            // once we add a set of entities, no parent of any entity can already
            // be in the set of entities.

            Dictionary<Entity, bool> allEntities = GetAllEntitiesUnder(entities);
            // Only entities whose IDs were recorded as deleted come back, appended at the end.
            // Other newly added entities are ignored, even descendants of returning ones.
            foreach (Entity entity in allEntities.Keys)
            {
                if (deletedEntities.Remove(entity.ID))
                {
                    this.entities.Add(entity);
                    changed = true;
                }
            }
            return changed;
        }

        public override bool OnEntitiesRemovedFromScene(IEnumerable<Entity> entities)
        {
            bool changed = false;
            
            Dictionary<Entity, bool> allEntities = GetAllEntitiesUnder(entities);
            foreach (Entity entity in allEntities.Keys)
            {
                // Descendants of each removed entity are checked too, and each one that was a
                // member has its ID recorded so a later re-add restores it.
                if (this.entities.Remove(entity))
                {
                    deletedEntities.Add(entity.ID);
                    changed = true;
                }
            }

            return changed;
        }

        public override void SerializeContent(SelectionSetManager manager, XmlWriter writer)
        {
            writer.WriteStartElement("Entities");
            // The Count attribute tells the reader how many EntityID elements to consume.
            writer.WriteAttributeString("Count", entities.Count.ToString());
            foreach (Entity entity in entities)
            {
                writer.WriteStartElement(TYPENAME);
                writer.WriteString(entity.ID.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        public override void DeserializeContent(SelectionSetManager manager, 
                                                XmlReader reader)
        {
            // Precondition: the set must still be empty when loading into it.
            G2Debug.Assert(entities.Count == 0);

            XmlDeserializationHelper helper = new XmlDeserializationHelper(reader);

            helper.ReadStartElement("Entities");
            int count = helper.GetAttributeAsInt("Count");
            for (int ii = 0; ii < count; ii++)
            {
                helper.ReadStartElement(TYPENAME);
                EntityID entityID = new EntityID(helper.ReadString());
                helper.ReadEndElement(TYPENAME);
                // An ID missing from the scene is skipped, but its element has already been read,
                // so the reader stays in step with the loop.
                Entity entity = manager.Scene.FindEntity(entityID);
                if (entity != null)
                {
                    entities.Add(entity);
                }
            }

            helper.ReadEndElement("Entities");
            helper.Read();
        }

        public bool Add(IEnumerable<Entity> entities)
        {
            bool changed = false;

            foreach (Entity entity in entities)
            {
                if (!this.entities.Contains(entity))
                {
                    this.entities.Add(entity);
                    // Clearing any pending deleted record stops a later re-add notification from
                    // appending the entity a second time.
                    deletedEntities.Remove(entity.ID);
                    changed = true;
                    
                }
            }

            return changed;
        }

        public bool Remove(IEnumerable<Entity> entities)
        {
            bool changed = false;

            foreach (Entity entity in entities)
            {
                // Changed is true when at least one passed entity was a member.
                if (this.entities.Remove(entity))
                {
                    changed = true;
                }
            }

            return changed;
        }
    }
}
