/*
 * Keeps a live set of the scene's entities whose type resource contains one given type, keyed by
 * EntityID. The set is rebuilt from the manager's scene when it is constructed and again after
 * deserialization. Scene add and remove notifications then keep it current by rescanning the
 * scene. Only the type id is written to XML, and members are always recomputed on load. The scene
 * notification methods read the manager's Scene, so the parameterless constructor must be followed
 * by DeserializeContent before they run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.Services;

namespace RENNOTIX.Editor.SelectionSetServices
{
    public sealed class AutomatedSelectionSet : BasicSelectionSet
    {
        /// <summary>
        /// The type that membership is tested against with AspectUtil.ContainsType; it is null only
        /// between the parameterless constructor and DeserializeContent.
        /// </summary>
        ResourceID entityTypeResourceID;
        SelectionSetManager selectionSetManager;

        /// <summary>
        /// Keying by EntityID lets each entity appear at most once, and lookups by ID stay constant
        /// time.
        /// </summary>
        Dictionary<EntityID, Entity> setDictionary = new Dictionary<EntityID, Entity>();

        /// <summary>
        /// Reported through ShouldSerialize; the parameterless constructor keeps the default of
        /// true.
        /// </summary>
        bool serialize = true;

        public AutomatedSelectionSet(ResourceID id, SelectionSetManager manager,bool shouldSerialize)
        {
            G2Debug.Assert(id != (ResourceID)null);
            entityTypeResourceID = id;
            serialize = shouldSerialize;
            selectionSetManager = manager;
            // ConstructSet reads the manager's Scene, so the manager must be assigned before this
            // call.
            ConstructSet();
        }

        /// <summary>
        /// Used when loading; DeserializeContent later supplies the type id and the manager, and
        /// until then Name reports an invalid set.
        /// </summary>
        public AutomatedSelectionSet()
        {
            entityTypeResourceID = null;
            selectionSetManager = null;
        }

        public override bool CanRename
        {
            get
            {
                return false;
            }
        }

        public override bool ShouldSerialize
        {
            get
            {
                return serialize;
            }
        }

        public override IEnumerable<Entity> Entities
        {
            get
            {
                return setDictionary.Values;
            }
        }

        public override string Name
        {
            get
            {
                if (entityTypeResourceID != (ResourceID)null)
                {
                    // The name carries the live member count, e.g. the type's initial name, two
                    // spaces and "(3)" for three members; Count() enumerates the values on each
                    // read.
                    return EntityNaming.GetInitialEntityName(entityTypeResourceID)+"  ("+Entities.Count().ToString()+")";
                }
                
                return "Invalid Live Type Set";
            }
        }

        public override bool Contains(Entity entity)
        {
            return setDictionary.ContainsKey(entity.ID); 
        }

        public override bool OnEntitiesAddedToScene(IEnumerable<Entity> entities)
        {
            // The whole scene is rescanned as well as the new entities, so matching entities not
            // yet in the set join too; with no scene only the passed entities are checked.
            IEnumerable<Entity> sceneEntities = selectionSetManager.Scene != null ? selectionSetManager.Scene.AllEntitiesRecursive : Enumerable.Empty<Entity>();
            // ToList fixes the result before the dictionary changes. The ContainsKey filter only
            // sees the state before the loop, so an entity passed in and also found in the scene
            // appears twice here.
            IEnumerable<Entity> matchingEntities = entities.Concat(sceneEntities).Where(entity => ShouldBeInSet(entity) && !setDictionary.ContainsKey(entity.ID)).ToList();
            if (matchingEntities.IsEmpty())
            {
                return false;
            }

            foreach (Entity entity in matchingEntities)
            {
                // This repeat check stops the second copy of such an entity from reaching
                // Dictionary.Add, which throws on a repeated key.
                if (!setDictionary.ContainsKey(entity.ID))
                {
                    setDictionary.Add(entity.ID, entity);
                }
            }

            return true;
        
        }

        public override bool OnEntitiesRemovedFromScene(IEnumerable<Entity> entities)
        {
            // Evaluated lazily and used only for the emptiness test below.
            IEnumerable<Entity> matchingEntities = entities.Where(entity => ShouldBeInSet(entity));
            IEnumerable<Entity> sceneEntities = selectionSetManager.Scene != null ? selectionSetManager.Scene.AllEntitiesRecursive : Enumerable.Empty<Entity>();
            HashSet<EntityID> sceneIDs = new HashSet<EntityID>(sceneEntities.Select(entity => entity.ID));
            // Members whose IDs no longer occur anywhere in the scene are pruned as well, even
            // when they were not in the passed list.
            List<EntityID> staleIDs = setDictionary.Keys.Where(id => !sceneIDs.Contains(id)).ToList();
            // False only when no removed entity is of the type and nothing is stale.
            if (matchingEntities.IsEmpty() && staleIDs.Count == 0)
            {
                return false;
            }

            foreach (Entity e in entities)
            {
                // Every passed ID is removed whether it matched or not; Dictionary.Remove returns
                // false for an absent key instead of failing.
                setDictionary.Remove(e.ID);
            }

            foreach (EntityID staleID in staleIDs)
            {
                setDictionary.Remove(staleID);
            }

            return true;
        }


        bool ShouldBeInSet(Entity entity)
        {
            return AspectUtil.ContainsType(entity.TypeResource, entityTypeResourceID);
        }

        void ConstructSet()
        {
            // Clearing first lets the set be rebuilt more than once. Add relies on each ID
            // appearing once in AllEntitiesRecursive.
            setDictionary.Clear();
            if (selectionSetManager.Scene != null)
            {
                foreach (Entity entity in selectionSetManager.Scene.AllEntitiesRecursive.Where(entity => ShouldBeInSet(entity)))
                {
                    setDictionary.Add(entity.ID, entity);
                }
            }
        }


        const string TagID = "LiveTypeID";

        public override void SerializeContent(SelectionSetManager manager, XmlWriter writer)
        {
            G2Debug.Assert(entityTypeResourceID != (ResourceID)null);

            // Only the type id is written, inside one LiveTypeID element; members are not stored.
            writer.WriteStartElement(TagID);
            writer.WriteString(entityTypeResourceID.ToString());
            writer.WriteEndElement();
        }

        public override void DeserializeContent(SelectionSetManager manager, XmlReader reader)
        {
            XmlDeserializationHelper helper = new XmlDeserializationHelper(reader);
            helper.ReadStartElement(TagID);
            entityTypeResourceID = new ResourceID(helper.ReadString());
            helper.ReadEndElement(TagID);
            helper.Read();
            
            // The manager is assigned before ConstructSet because the rebuild reads its Scene.
            selectionSetManager = manager;
            ConstructSet();
        }
    }

}
