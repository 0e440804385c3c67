/*
 * Copies or cuts a set of editor entities to a clipboard string and later pastes them back into a
 * scene. Create gathers the data from the live entities, ToString writes it as a marker prefix
 * followed by XML, and FromString reads it back into a new instance. PasteInto then takes one of
 * two paths based on copyMethod. A copy is rebuilt from the serialized entity graph as proxies
 * that get fresh IDs, rewired references, unique names, new parents and restored world transforms.
 * A cut simply moves the still-existing entities under the paste target. After either paste,
 * subscribers to the static EntitiesPasted event are told about the pasted entities.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using Util = RENNOTIX.Tools.Editor.Model.Util;

namespace RENNOTIX.Editor.EntityCommands
{
    /// <summary>
    /// Holds one clipboard payload. Which fields are filled depends on copyMethod: Copy fills
    /// serializedEntityGraph and extraData, while Cut fills only cutEntities.
    /// </summary>
    public sealed class EntityCopyPasteData
    {
        /// <summary>
        /// The third argument maps each pasted entity's ID to a parent ID. For a copy paste this is
        /// the parent recorded at copy time. For a cut paste it is the entity's parent after the
        /// move.
        /// </summary>
        public delegate void EntityPastedEventHandler(IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> newEntities, CopyMethod copyMethod, Dictionary<EntityID, EntityID> newToOldParentIDMap);
        /// <summary>
        /// Static, so one subscription receives pastes from every instance. It is raised through
        /// RaiseEntitiesPasted, which does nothing when there are no subscribers.
        /// </summary>
        public static event EntityPastedEventHandler EntitiesPasted;

        /// <summary>
        /// Output layout is the marker constant immediately followed by a CopyData XML element with
        /// no declaration. FromString relies on this by cutting off exactly the marker's length
        /// before parsing the rest as XML.
        /// </summary>
        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();

            // use a GUID as a cheap way to determine if the clipboard data is meant for us
            buffer.Append(ENTITY_CLIPBOARD_GUID);

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            settings.OmitXmlDeclaration = true;
            settings.Encoding = Encoding.ASCII;
            // The writer appends straight into buffer after the marker, so the XML follows the
            // marker with no separator.
            XmlWriter xmlWriter = XmlWriter.Create(buffer, settings);

            xmlWriter.WriteStartElement("CopyData");
                // The process ID is written as plain text and read back with Int32.Parse, so it
                // must stay a decimal integer.
                xmlWriter.WriteElementString("ProcessID", processID.ToString());

            xmlWriter.WriteStartElement("CopyMethod");
                // The enum name is written so that FromString can recover it with Enum.Parse.
                // Renaming a CopyMethod member would break reading older clipboard strings.
                xmlWriter.WriteCData(copyMethod.ToString());
            xmlWriter.WriteEndElement();

            switch (copyMethod)
            {
                case CopyMethod.Copy:
                    xmlWriter.WriteStartElement("ExtraData");
                        // Nested serialized XML is wrapped in CDATA, so it travels as text inside
                        // the outer document. FromString reads it back with InnerText.
                        xmlWriter.WriteCData(G2XmlSerializer.DefaultInstance.SerializeToString(extraData));
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteStartElement("SerializedEntityGraph");
                        xmlWriter.WriteCData(serializedEntityGraph);
                    xmlWriter.WriteEndElement();
                    break;

                case CopyMethod.Cut:
                    xmlWriter.WriteStartElement("CutEntities");
                        xmlWriter.WriteCData(G2XmlSerializer.DefaultInstance.SerializeToString(cutEntities));
                    xmlWriter.WriteEndElement();
                    break;
            }

            xmlWriter.WriteEndElement();

            // Flush pushes any buffered output into the StringBuilder. Without it the returned
            // string could lack the closing elements.
            xmlWriter.Flush();

            return buffer.ToString();
        }

        /// <summary>
        /// A quick check that the text starts with the marker; it does not check whether the XML is
        /// well formed. FromString expects callers to check this first, because Substring throws on
        /// text shorter than the marker.
        /// </summary>
        public static bool IsValidCopyPasteData(string str)
        {
            return str != null && str.StartsWith(ENTITY_CLIPBOARD_GUID);
        }

        public static EntityCopyPasteData FromString(string str)
        {
            EntityCopyPasteData obj = new EntityCopyPasteData();
            string guidString = str.Substring(0, ENTITY_CLIPBOARD_GUID.Length);
            // Only a debug assertion. In other builds a mismatched prefix is not rejected here,
            // and parsing continues with whatever follows.
            G2Debug.Assert(guidString == ENTITY_CLIPBOARD_GUID);
            string dataString = str.Substring(ENTITY_CLIPBOARD_GUID.Length);

            XmlDocument doc = new XmlDocument();
            // With a null resolver, LoadXml does not fetch external DTDs or entities referenced by
            // the clipboard text.
            doc.XmlResolver = null;
            doc.LoadXml(dataString);
            XmlNode copyDataNode = doc.SelectSingleNode("CopyData");

            obj.processID = Int32.Parse(copyDataNode.SelectSingleNode("ProcessID").InnerText);
            string copyMethodString = copyDataNode.SelectSingleNode("CopyMethod").InnerText;
            // Enum.Parse throws ArgumentException on a name that is not a CopyMethod member. For a
            // method other than Copy or Cut, the switch below leaves the data fields at their
            // defaults.
            obj.copyMethod = (CopyMethod)Enum.Parse(typeof(CopyMethod), copyMethodString);

            switch (obj.copyMethod)
            {
                case CopyMethod.Copy:
                    string extraDataString = copyDataNode.SelectSingleNode("ExtraData").InnerText;
                    // Clipboard XML from a copy that had no references or transforms still
                    // deserializes into an EntityCopyExtraData, just with empty collections.
                    obj.extraData = G2XmlSerializer.DefaultInstance.DeserializeFromString<EntityCopyExtraData>(extraDataString);

                    obj.serializedEntityGraph = copyDataNode.SelectSingleNode("SerializedEntityGraph").InnerText;
                    break;

                case CopyMethod.Cut:
                    string cutEntitiesString = copyDataNode.SelectSingleNode("CutEntities").InnerText;
                    obj.cutEntities = G2XmlSerializer.DefaultInstance.DeserializeFromString<List<EntityID>>(cutEntitiesString);
                    break;
            }

            return obj;
        }
        
        /// <summary>
        /// Builds a payload from the selection. Both methods start from the disjoint root set, so
        /// selecting a parent and its child counts once. Copy serializes the entities and records
        /// the references, connections, transforms and parents that cross the selection boundary.
        /// Cut records only the root IDs and leaves the entities in place until paste.
        /// </summary>
        public static EntityCopyPasteData Create(IEnumerable<Entity> entities, CopyMethod copyMethod, bool copyChildren)
        {
            // pick the minimal set of non overlapping entities
            HashSet<Entity> originalEntityRoots = Util.CreateDisjointEntitySet(entities);

            // cache a set of entity IDs being copied for rewiring intra-entity connections
            HashSet<EntityID> entityIDsToPull = new HashSet<EntityID>(GetEntityIDsFromEntities(originalEntityRoots));

            var data = new EntityCopyPasteData();
            data.copyMethod = copyMethod;
            // Stored and round-tripped through the clipboard text; the paste paths shown here do
            // not read it.
            data.processID = Process.GetCurrentProcess().Id;

            switch (copyMethod)
            {
                case CopyMethod.Copy:
                    // Without copyChildren, the disjoint roots are serialized, so overlapping
                    // selections are written once.
                    IEnumerable<Entity> serializedEntities = copyChildren ? Util.GetEntitiesAndDescendants(originalEntityRoots) : originalEntityRoots;
                    // The graph is serialized as text now, so later edits to the scene do not
                    // change what gets pasted.
                    data.serializedEntityGraph = SerializeEntities(serializedEntities);

                    // pack entity references
                    foreach (Entity entityBeingSerialized in originalEntityRoots)
                    {
                        foreach (RENNOTIX.Tools.TypeSystem.PropertyInfo pi in entityBeingSerialized.PropertyInfos)
                        {
                            object propertyValue;
                            EntityData ed = entityBeingSerialized.EntityData;
                            // TryGetPropertyValue acts as a gate: a property with no value in the
                            // entity's data is skipped, even if GetPropertyValue below could
                            // return something for it.
                            if (ed.TryGetPropertyValue(pi.Name, out propertyValue))
                            {
                                Type propertyType = TypeInfoManager.GetType(pi.DataTypeID);
                                if (propertyType == typeof(EntityReference))
                                {
                                    EntityReference reference = entityBeingSerialized.GetPropertyValue(pi.Name) as EntityReference;
                                    if (reference != null)
                                    {
                                        data.extraData.EntityReferences.Add(new CopyDataEntityReference(entityBeingSerialized, pi.Name, reference));
                                    }
                                }
                                else if (propertyType == typeof(List<EntityReference>))
                                {
                                    List<EntityReference> referenceList = entityBeingSerialized.GetPropertyValue(pi.Name) as List<EntityReference>;
                                    // Empty lists are skipped. At paste time, every list that is
                                    // recorded gets rewritten through SetProperty, so skipping
                                    // empty ones avoids needless writes.
                                    if (referenceList != null && referenceList.Count > 0)
                                    {
                                        data.extraData.EntityReferenceLists.Add(new CopyDataEntityReferenceList(entityBeingSerialized, pi.Name, referenceList));
                                    }
                                }
                            }
                        }
                    }

                    // figure out which entity parents we'll need to track ID map for
                    Set<Entity> parentEntitySet = new Set<Entity>();
                    // The set removes duplicates, so when several roots share a parent, that
                    // parent's connections are scanned only once.
                    foreach (var entityRoot in originalEntityRoots)
                    {
                        parentEntitySet.Add(entityRoot.Parent);
                    }

                    // pack pin connections from parent entities
                    foreach (Entity sourceParent in parentEntitySet)
                    {
                        foreach (PinConnection pc in sourceParent.PinConnections)
                        {
                            // Keeps any connection on a root's parent where either end is a copied
                            // root. Both-ends-copied and one-end-copied connections are stored
                            // alike, and RemapExternalReferences later sorts out which ones to
                            // restore.
                            if (entityIDsToPull.Contains(pc.FromEntity) || entityIDsToPull.Contains(pc.ToEntity))
                            {
                                data.extraData.ExternalPinConnections.Add(new CopyDataPinConnection(pc));
                            }
                        }
                    }

                    // pack world transforms in absolute world coords (so that children of spatial parents retain their world positions accurately)
                    foreach (var entity in entities)
                    {
                        if (entity.IsSpatial)
                        {
                            data.extraData.ObjectToWorldTransforms[entity.ID] = entity.GetObjectToWorldMatrix();
                        }
                    }

                    // pack parents for all the root entities
                    foreach (var entity in originalEntityRoots)
                    {
                        // Dictionary.Add throws on a duplicate key, but the disjoint root set
                        // cannot contain the same entity twice. Paste looks these up by old ID
                        // both for fallback parents and for the event map.
                        data.extraData.ParentEntityIDs.Add(entity.ID, entity.Parent.ID);
                    }
                    break;

                case CopyMethod.Cut:
                    // Only IDs are stored. The entities are looked up again at paste time, and any
                    // that have since been deleted are silently dropped.
                    data.cutEntities = new List<EntityID>(entityIDsToPull);
                    break;
            }

            return data;
        }

        /// <summary>
        /// Writes only the EntityData of the given entities into one XML text.
        /// GetEntityDataForStoredEntities reads that text back as ASCII bytes.
        /// </summary>
        private static string SerializeEntities(IEnumerable<Entity> entitiesToWrite)
        {
            var entityXmlWriter = new EntityDataXMLWriter();
            entityXmlWriter.WriteEntities(entitiesToWrite.Select(e => e.EntityData));
            return entityXmlWriter.Text;
        }
        
        /// <summary>
        /// Accepts a reference only if its target ID currently resolves in the scene of the given
        /// entity.
        /// </summary>
        private static bool EntityReferenceValid(Entity e, EntityReference reference)
        {
            return e.Scene.FindEntity(reference.entityID) != null;
        }
        
        /// <summary>
        /// Returns 1 for an entity plus 1 for each transform ancestor reached before leaving
        /// relevantSet. For example, entity C whose transform parent P is in the set, while P's
        /// parent is not, gives 2. The walk stops at the first ancestor outside the set or at null.
        /// The paste loop sorts on this value so that shallower entities get their transforms set
        /// before their children.
        /// </summary>
        private static int GetTransformHierarchyDepth(Set<Entity> relevantSet, Entity entityToTest)
        {
            int hierarchyDepth = 0;
            while (entityToTest != null)
            {
                entityToTest = entityToTest.TransformParent;
                if (entityToTest != null && !relevantSet.Contains(entityToTest))
                {
                    entityToTest = null;
                }
                ++hierarchyDepth;
            }
            return hierarchyDepth;
        }
        #region Paste

        /// <summary>
        /// Returns the pasted entities, or null for a copy method it does not handle.
        /// </summary>
        public IEnumerable<Entity> PasteInto(Scene scene, Entity composite)
        {
            switch (copyMethod)
            {
                case CopyMethod.Copy:
                    return PasteCopyData(scene, composite);
                case CopyMethod.Cut:
                    return PasteCutData(scene, composite);
                default:
                    return null;
            }
        }

        /// <summary>
        /// For a cut, returns the disjoint roots among the cut IDs that still exist in the scene.
        /// For anything else, it returns an empty array rather than null.
        /// </summary>
        public IEnumerable<Entity> GetEntitiesToMove(Scene scene)
        {
            switch (copyMethod)
            {
                case CopyMethod.Cut:
                    IEnumerable<Entity> retrievedEntities = GetEntitiesFromEntityIDs(cutEntities, scene);
                    var entitiesToMove = Util.CreateDisjointEntitySet(retrievedEntities);
                    return entitiesToMove;
                default:
                    return new Entity[0];
            }
        }

        public CopyMethod CopyMethod
        {
            get
            {
                return copyMethod;
            }
        }

        /// <summary>
        /// Moves the live cut entities rather than duplicating them. With a null paste target
        /// nothing is moved and no event is raised, but the resolved entities are still returned.
        /// </summary>
        private IEnumerable<Entity> PasteCutData(Scene scene, Entity pasteTarget)
        {

            IEnumerable<Entity> retrievedEntities = GetEntitiesFromEntityIDs(cutEntities, scene);
            var entitiesToMove = Util.CreateDisjointEntitySet(retrievedEntities);

            // if any entities are being moved for (valid target nodes only)
            if (pasteTarget != null)
            {
                // move entities
                CoreEntityCommands.MoveEntities(scene, entitiesToMove, pasteTarget);

                // prepare map of entity IDs to their new parent IDs
                Dictionary<EntityID, EntityID> newEntitiesToParentIDMap = entitiesToMove.ToDictionary(entity => entity.ID, entity => entity.Parent.ID);

                // raise events so all interested parties have a chance to clean up after a cut/paste operation.
                RaiseEntitiesPasted (entitiesToMove, copyMethod, newEntitiesToParentIDMap);
            }

            return entitiesToMove;
        }

        /// <summary>
        /// Collects the distinct type resources of the top-level entries and all their recursive
        /// children, so every proxy that PasteCopyData creates has its type loaded. The Contains
        /// check is redundant with set semantics but harmless.
        /// </summary>
        private static Set<ResourceID> GetEntityTypeIds(IEnumerable<EntityData> entities)
        {
            Set<ResourceID> typeResources = new Set<ResourceID>();
            foreach (EntityData entity in entities)
            {
                if (!typeResources.Contains(entity.TypeResource))
                {
                    typeResources.Add(entity.TypeResource);
                }
                foreach (EntityData child in entity.ChildrenRecursive)
                {
                    if (!typeResources.Contains(child.TypeResource))
                    {
                        typeResources.Add(child.TypeResource);
                    }
                }
            }
            return typeResources;
        }

        /// <summary>
        /// For a copy, parses the stored graph text and returns the top-level entity data it
        /// contains. For a cut, returns the EntityData of the live disjoint roots. Any other method
        /// yields null.
        /// </summary>
        public IEnumerable<EntityData> GetEntityDataForStoredEntities(Scene scene)
        {
            switch (copyMethod)
            {
                case CopyMethod.Copy:
                {
                    try
                    {
                        // The graph is read back as ASCII bytes, matching how the clipboard text
                        // is treated; characters outside ASCII would not round-trip through this
                        // step.
                        var ms = new MemoryStream((new ASCIIEncoding()).GetBytes(serializedEntityGraph));
                        var readingContext = new ReadingContext();
                        EntityModelSerialization.ReadFromStream(ms, readingContext);
                        return readingContext.TopLevelEntities;
                    }
                    catch (XmlException e)
                    {
                        // A malformed graph surfaces as SerializationException, with the
                        // XmlException kept as the inner exception.
                        throw new SerializationException("Invalid entity data", e);
                    }
                }
                case CopyMethod.Cut:
                {
                    HashSet<Entity> originalEntityRoots = Util.CreateDisjointEntitySet(GetEntitiesFromEntityIDs(cutEntities, scene));
                    return originalEntityRoots.Select(e => e.EntityData).ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// The order of steps matters. IDs are remapped before internal fixups because those fixups
        /// look up old IDs in oldToNewIDMap. Entities are parented before external references and
        /// transforms are applied, because both of those need the new entities to be findable in
        /// the scene and to have their final parents.
        /// </summary>
        private IEnumerable<Entity> PasteCopyData(Scene scene, Entity pasteTargetEntity)
        {
            IEnumerable<EntityData> data = GetEntityDataForStoredEntities(scene);
            
            // load the entity types needed to create the proxies
            var entityTypes = EntityTypeManager.Instance.LoadEntityTypes(GetEntityTypeIds(data));

            // create a batch of proxy entities. (proxy entities are created but aren't added to the actual scene yet)
            List<Entity> createdEntities = new List<Entity>();
            foreach (var entityData in data)
            {
                // create entity proxies
                var proxy = Entity.CreateProxy(entityData, entityTypes[entityData.TypeResource]);
                createdEntities.Add(proxy);
                foreach (var childEntityData in entityData.ChildrenRecursive)
                {
                    // Proxies for nested children are created but not collected. Only the
                    // top-level proxies go into createdEntities, and their descendants are reached
                    // later through GetEntitiesAndDescendants.
                    Entity.CreateProxy(childEntityData, entityTypes[childEntityData.TypeResource]);
                }
            }

            // remap IDs
            Dictionary<EntityID, EntityID> oldToNewIDMap;
            Dictionary<EntityID, EntityID> newToOldIDMap;
            // Gives every created entity and each of its descendants a fresh ID. The two maps are
            // what every later fixup uses to translate between pre-paste and pasted IDs.
            RemapEntityIDs(createdEntities, out oldToNewIDMap, out newToOldIDMap);

            // fix up IDs
            RemapInternalReferences(createdEntities, oldToNewIDMap);

            // create entity dictionary
            Dictionary<EntityID, Entity> entityDictionary = new Dictionary<EntityID, Entity>();
            // Keyed by the new IDs, so this must come after the remap. Only top-level created
            // entities are included.
            foreach (var entity in createdEntities)
            {
                entityDictionary[entity.ID] = entity;
            }

            // determine parents of all entities being pasted.
            Dictionary<Entity, Set<Entity>> selectedParentsToChildren = new Dictionary<Entity, Set<Entity>>();
            if (pasteTargetEntity != null)
            {
                // if a target entity was specified then all the entities get added to it.
                selectedParentsToChildren.Add(pasteTargetEntity, new Set<Entity>(createdEntities));
            }
            else
            {
                // all entities being pasted are matched with their parent so that they can retain their original parents.
                foreach (Entity entity in createdEntities)
                {
                    // Without a paste target each entity returns to its original parent; if the
                    // original is no longer in the scene, the parent recorded at copy time is used.
                    EntityID oldEntityID = newToOldIDMap[entity.ID];
                    Entity oldEntity = scene.FindEntity (oldEntityID);
                    // The fallback indexer throws if the old ID has no recorded parent. FindEntity
                    // may still return null if that recorded parent no longer exists either.
                    Entity parentEntity = oldEntity != null ? oldEntity.Parent : scene.FindEntity(extraData.ParentEntityIDs[oldEntityID]);
                 
                    // group all the entities we're pasting into sets organized as child sets of their parents
                    selectedParentsToChildren.GetValueOrAddNew(parentEntity).Add(entity);
                }
            }

            // Commit runs only if every step in the try block succeeds, and the finally block
            // disposes the scope either way.
            CompositeCommandScope scope = new CompositeCommandScope ("Paste");
            try
            {
                // for each parent, ensure no entities have conflicting names
                foreach (var parentChildPair in selectedParentsToChildren)
                {
                    // ensure selected entities don't have name conflicts with entities in the destination composite.
                    var parentEntity = parentChildPair.Key;
                    var paddedEntitySet = parentChildPair.Value;
                    // Returns each entity paired with a name that does not collide under
                    // parentEntity. Only names that actually changed are assigned, which avoids
                    // issuing unnecessary name changes.
                    var entitiesToPositionedMapping = EntityNaming.GetUniqueEntityNames(paddedEntitySet, parentEntity);
                    foreach (var item in entitiesToPositionedMapping.Where(item => item.Key.Name != item.Value))
                    {
                        item.Key.Name = item.Value;
                    }

                    // add composite's entities to its parent composite.
                    CoreEntityCommands.AddChildrenToComposite (paddedEntitySet, parentEntity, scene.ActiveBrick);
                }

                // external references - fixup references from entities in the scene
                RemapExternalReferences(scene, oldToNewIDMap);
                
                // set world transforms for spatial entities from the original set now that the parents
                // are resolved, otherwise the pasted transforms will be parent relative and not as they were retrieved
                // We need to sort these so higher-level transforms get set first         

                foreach (var parentChildPair in selectedParentsToChildren)
                {
                    var relevantSet = parentChildPair.Value;
                    
                    // resolve mappings
                    var sortedSpatialChildrenAndMatrices = new List<KeyValuePair<Entity,Matrix43>>();
                    // Every recorded transform is considered in each parent group, but only
                    // entries whose old ID maps to a top-level created entity are kept.
                    foreach (var objectToWorldPair in extraData.ObjectToWorldTransforms) {
                        EntityID oldID = objectToWorldPair.Key;
                        EntityID newID;
                        Entity newlyCreatedEntity;
                        if (oldToNewIDMap.TryGetValue (oldID, out newID) && entityDictionary.TryGetValue(newID, out newlyCreatedEntity))
                        {
                            sortedSpatialChildrenAndMatrices.Add(new KeyValuePair<Entity, Matrix43> (newlyCreatedEntity, objectToWorldPair.Value));
                        }
                    }

                    // sort by transform hierarchy
                    sortedSpatialChildrenAndMatrices.Sort((k1, k2) => (GetTransformHierarchyDepth(relevantSet, k1.Key) - GetTransformHierarchyDepth(relevantSet, k2.Key)));
                    foreach(var spatialChildWorldMatrixPair in sortedSpatialChildrenAndMatrices)
                    {                    
                        var spatialChild = spatialChildWorldMatrixPair.Key;
                        var spatialChildWorldMatrix = spatialChildWorldMatrixPair.Value;

                        // compute the transform relative to the spatial parent transform, and set it explicitly to bypass
                        // clobbering the world with identity
                        Matrix43 parentRelativeMatrix = Entity.GetParentMatrixForWorldMatrix(spatialChild.TransformParent, spatialChildWorldMatrix);
                        // The matrix is written straight to the transform property, so the
                        // world-relative value is not first replaced with identity.
                        spatialChild.SetPropertyValue("m_mTransform", parentRelativeMatrix);
                    }
                }

                // create parent/child mapping
                var newEntityToOldParentMap = 
                    entityDictionary.Values.ToDictionary(entity => entity.ID, 
                                                         entity => extraData.ParentEntityIDs[newToOldIDMap[entity.ID]]);

                // raise command execution events
                scene.RaiseEntitiesCreated(createdEntities);
                RaiseEntitiesPasted(createdEntities, copyMethod, newEntityToOldParentMap);

                scope.Commit();
            }
            finally
            {
                scope.Dispose();
            }

            return createdEntities;
        }

        private static void RaiseEntitiesPasted(IEnumerable<Entity> targets, CopyMethod copyMethod, Dictionary<EntityID, EntityID> newToOldParentIDMap)
        {
            if (EntityCopyPasteData.EntitiesPasted != null)
            {
                EntityCopyPasteData.EntitiesPasted (targets, copyMethod, newToOldParentIDMap);
            }
        }

        /// <summary>
        /// Walks every root and each entity in its AllEntitiesRecursive, replacing the entity's ID
        /// as it goes. The maps therefore cover every pasted entity at every depth.
        /// </summary>
        private static void RemapEntityIDs(
            IEnumerable<Entity> entities, 
            out Dictionary<EntityID, EntityID> oldToNewIDMap, 
            out Dictionary<EntityID, EntityID> newToOldIDMap)
        {
            oldToNewIDMap = new Dictionary<EntityID, EntityID>();
            newToOldIDMap = new Dictionary<EntityID, EntityID>();
            foreach(Entity entity in GetEntitiesAndDescendants(entities))
            {
                entity.ID = MapNewEntityID(entity.ID, entity.Name, oldToNewIDMap, newToOldIDMap);
            }
        }

        /// <summary>
        /// Restores links between pasted entities and entities outside the copy, using only data
        /// recorded in extraData. Uncopied ends keep their original IDs, and those are resolved
        /// against the current scene.
        /// </summary>
        private void RemapExternalReferences(Scene scene, Dictionary<EntityID, EntityID> oldToNewIDMap)
        {
            // remap the external pin connections not entirely contained on the clipboard data
            foreach (CopyDataPinConnection connection in extraData.ExternalPinConnections)
            {
                EntityID fromEntityID;
                bool fromEntityValid = oldToNewIDMap.TryGetValue(connection.fromEntityID, out fromEntityID);
                if (!fromEntityValid)
                {
                    fromEntityID = connection.fromEntityID;
                }
                EntityID toEntityID;
                bool toEntityValid = oldToNewIDMap.TryGetValue(connection.toEntityID, out toEntityID);
                if (!toEntityValid)
                {
                    toEntityID = connection.toEntityID;
                }

                RENNOTIX.Tools.Editor.Model.Entity fromEntity = scene.FindEntity(fromEntityID);
                RENNOTIX.Tools.Editor.Model.Entity toEntity = scene.FindEntity(toEntityID);
                // A connection is restored only when both ends exist in the scene now. An uncopied
                // end that was deleted after the copy drops the connection.
                if (fromEntity != null && toEntity != null)
                {
                    // use the connection if it was remapped or if the entity it was attached to was copied
                    if (!fromEntityValid || !toEntityValid)
                    {
                        // Runs when at least one end was not copied. It picks the pasted end and
                        // checks that its parent matches the parent recorded for its original. For
                        // example, if A connected to B is copied and pasted back under A's
                        // original parent, the link to B is restored; if it is pasted elsewhere,
                        // the link is skipped.
                        EntityID originalEntityID = fromEntityValid ? connection.fromEntityID : connection.toEntityID;
                        RENNOTIX.Tools.Editor.Model.Entity newEntity = fromEntityValid ? fromEntity : toEntity;
                        if (newEntity.Parent.ID != extraData.ParentEntityIDs[originalEntityID])
                        {
                            continue;
                        }
                    }

                    // connect up the entities, but only formally connect them
                    if (CoreEntityCommands.IsConnectionValid(fromEntity, toEntity))
                    {
                        CoreEntityCommands.AddConnection(fromEntity, connection.fromPinName, toEntity, connection.toPinName);
                    }
                }
            }

            // remap the external entityreferences
            foreach (CopyDataEntityReference er in extraData.EntityReferences)
            {
                EntityID fromEntityID;
                // Only references owned by a pasted entity are rewritten. Their targets point to
                // the pasted copy if the target was copied too, and to the original entity
                // otherwise.
                if (!oldToNewIDMap.TryGetValue(er.fromEntityID, out fromEntityID))
                {
                    continue;
                }

                EntityID referenceID;
                if (!oldToNewIDMap.TryGetValue(er.reference.entityID, out referenceID))
                {
                    referenceID = er.reference.entityID;
                }
                EntityReference newReference = new EntityReference(referenceID, er.reference.exposedEntity);

                RENNOTIX.Tools.Editor.Model.Entity fromEntity = scene.FindEntity(fromEntityID);
                // The property is left as deserialized if the resolved target is not in the scene.
                if (EntityReferenceValid(fromEntity, newReference))
                {
                    CoreEntityCommands.SetProperty(fromEntity, er.propertyName, newReference);
                }
            }

            // remap the external entityreferencelists
            foreach (CopyDataEntityReferenceList erl in extraData.EntityReferenceLists)
            {
                EntityID fromEntityID;
                // The owner must have been pasted. Each entry is translated like a single
                // reference, and entries whose target cannot be found are removed from the list.
                if (!oldToNewIDMap.TryGetValue(erl.fromEntityID, out fromEntityID))
                {
                    continue;
                }
                
                RENNOTIX.Tools.Editor.Model.Entity fromEntity = scene.FindEntity(fromEntityID);
                
                List<EntityReference> existingReferences = erl.referenceList;
                List<EntityReference> newReferences = new List<EntityReference>(existingReferences.Count);
                foreach (var er in existingReferences)
                {
                    EntityID referenceID;
                    if (!oldToNewIDMap.TryGetValue(er.entityID, out referenceID))
                    {
                        referenceID = er.entityID;
                    }
                    EntityReference newEntityReference = new EntityReference(referenceID, er.exposedEntity);
                    if (EntityReferenceValid(fromEntity, newEntityReference))
                    {
                        newReferences.Add(newEntityReference);
                    }
                }
                // The rebuilt list is always written back, even if every entry was filtered out
                // and it ends up empty.
                CoreEntityCommands.SetProperty(fromEntity, erl.propertyName, newReferences);
            }
        }

        /// <summary>
        /// Translates old IDs to new ones inside the pasted entities themselves. It covers exposed
        /// entities, pin connections, property aliases, exposed interfaces and reference-valued
        /// properties. Each pass walks every pasted entity at every depth.
        /// </summary>
        private static void RemapInternalReferences(IEnumerable<Entity> entities, Dictionary<EntityID, EntityID> oldToNewIDMap)
        {
            // fixup exposed entities
            foreach (Entity entity in GetEntitiesAndDescendants(entities))
            {
                foreach (ExposedEntityInfo info in entity.ExposedEntityInfos)
                {
                    var exposedEntityName = info.Name;
                    var exposedEntity = entity.GetExposedEntity(exposedEntityName);

                    // An invalid ID means nothing is exposed, so it is left alone. Mapped IDs are
                    // rewritten, and unmapped ones keep pointing at the original entity.
                    if (!exposedEntity.entityID.IsInvalid)
                    {
                        EntityID mappedID;
                        var success = oldToNewIDMap.TryGetValue(exposedEntity.entityID, out mappedID);
                        
                        // only references whose ID was mapped are rewritten
                        if (success)
                        {
                            exposedEntity = new EntityReference(mappedID, exposedEntity.exposedEntity);
                            entity.SetExposedEntity(exposedEntityName, exposedEntity);
                        }
                    }
                }
            }

            // fixup pin connections
            foreach (Entity entity in GetEntitiesAndDescendants(entities))
            {
                // A copy of the list is iterated because the loop removes and re-adds connections
                // on the same entity.
                foreach (var connection in new List<PinConnection>(entity.PinConnections))
                {                   
                    entity.RemovePinConnection(connection);
                    EntityID fromEntityID;
                    EntityID toEntityID;
                    var success1 = oldToNewIDMap.TryGetValue(connection.FromEntity, out fromEntityID);
                    var success2 = oldToNewIDMap.TryGetValue(connection.ToEntity, out toEntityID);

                    // If both ends of the connection are valid, repair and reapply the connection.
                    // If they're not valid, the connection is either spanning a composite boundary, in which case
                    //  it is being copied separately, or one end was deleted and ignored for the copy
                    //  On the off chance it's an invalid connection we discard it entirely.
                    if (success1 && success2)
                    {                       
                        entity.AddPinConnection(fromEntityID, connection.FromPinName, toEntityID, connection.ToPinName);
                    }
                }
            }

            // fixup property aliases
            foreach (Entity entity in GetEntitiesAndDescendants(entities))
            {
                foreach (ExposedPropertyInfo info in entity.EntityData.ExposedPropertyInfos)
                {
                    string exposedPropertyName = info.Name;
                    // Aliases are removed first and re-added only when their target was copied, so
                    // an alias pointing outside the pasted set is dropped.
                    foreach (PropertyReference aliasedProperty in new List<PropertyReference>(entity.GetPropertyAliases(exposedPropertyName)))
                    {
                        entity.RemovePropertyAlias(exposedPropertyName, aliasedProperty);
                        EntityID mappedID;
                        var success = oldToNewIDMap.TryGetValue(aliasedProperty.EntityID, out mappedID);
                        if (success)
                        {
                            entity.AddPropertyAlias(exposedPropertyName, new PropertyReference(mappedID, aliasedProperty.PropertyName));
                        }
                    }
                }
            }

            // fixup exposed interfaces
            foreach (Entity entity in GetEntitiesAndDescendants(entities))
            {
                // Unlike exposed entities, an exposed interface whose target was not copied is
                // removed and not re-added.
                foreach (string exposedInterfaceName in new List<string>(entity.ExposedInterfaces))
                {
                    EntityReference entityReference = entity.GetExposedInterfaceEntity(exposedInterfaceName);
                    entity.RemoveExposedInterface(exposedInterfaceName);
                    EntityID mappedID;
                    var success = oldToNewIDMap.TryGetValue(entityReference.entityID, out mappedID);
                    if (success)
                    {
                        entity.AddExposedInterface(exposedInterfaceName, new EntityReference(mappedID, entityReference.exposedEntity));
                    }
                }
            }

            // fixup interal entityreference properties
            foreach (var entity in GetEntitiesAndDescendants(entities))
            {
                foreach (var pi in entity.PropertyInfos)
                {
                    RemapPropertyValue(entity, pi.Name, oldToNewIDMap);
                }
            } 
        }

        /// <summary>
        /// Handles both reference shapes a property value can hold. A single EntityReference is
        /// replaced only if its target was copied. A List&lt;EntityReference&gt; is rebuilt with
        /// copied targets translated and others kept as they are, and it is written back only if at
        /// least one entry changed.
        /// </summary>
        private static void RemapPropertyValue(Entity entity, string propertyName, Dictionary<EntityID, EntityID> oldToNewIDMap)
        {
            object value = entity.GetPropertyValue(propertyName);

            var entityRef = value as EntityReference;
            EntityID mappedID;
            if (entityRef != null && oldToNewIDMap.TryGetValue(entityRef.entityID, out mappedID))
            {
                var newEntityRef = new EntityReference(mappedID, entityRef.exposedEntity);
                entity.SetPropertyValue(propertyName, newEntityRef);
            }

            var entityRefList = value as List<EntityReference>;
            if (entityRefList != null)
            {
                bool wasRemapped = false;
                List<EntityReference> newEntityRefList = new List<EntityReference>();
                foreach (var e in entityRefList)
                {
                    EntityID newEntityID;
                    if (oldToNewIDMap.TryGetValue(e.entityID, out newEntityID))
                    {
                        var newEntityRef = new EntityReference(newEntityID, e.exposedEntity);
                        newEntityRefList.Add(newEntityRef);
                        wasRemapped = true;
                    }
                    else
                    {
                        newEntityRefList.Add(e);
                    }
                }
                if (wasRemapped)
                {
                    entity.SetPropertyValue(propertyName, newEntityRefList);
                }
            }
        }

        private static IEnumerable<Entity> GetEntitiesAndDescendants(IEnumerable<Entity> entities)
        {
            return entities.SelectMany(entity => entity.AllEntitiesRecursive);
        }

        /// <summary>
        /// Fails an assertion if an old ID is mapped twice. Otherwise it records the fresh ID in
        /// both directions, so later steps can translate either way. For example, old ID X given
        /// new ID Y adds X→Y and Y→X.
        /// </summary>
        private static EntityID MapNewEntityID(EntityID oldID, string entityName, IDictionary<EntityID, EntityID> oldToNewIDMap, IDictionary<EntityID, EntityID> newToOldIDMap)
        {
            // In builds where the assertion does not stop execution, Dictionary.Add on the next
            // line still throws for a repeated old ID.
            G2Debug.Assert(!oldToNewIDMap.ContainsKey(oldID), String.Format("The same entity ID '{0}' was attempted remapped twice.", oldID));
            var newID = EntityData.GetUniqueEntityID();
            oldToNewIDMap.Add (oldID, newID);
            newToOldIDMap.Add (newID, oldID);
            return newID;
        }

        private static IEnumerable<EntityID> GetEntityIDsFromEntities(IEnumerable<Entity> entities)
        {
            return entities.Select(entity => entity.ID);
        }

        /// <summary>
        /// IDs that no longer resolve in the scene are skipped silently. The query is lazy, so
        /// FindEntity runs each time the result is enumerated.
        /// </summary>
        private static IEnumerable<Entity> GetEntitiesFromEntityIDs(IEnumerable<EntityID> entityIDs, Scene scene)
        {
            return entityIDs.Select(entityID => scene.FindEntity(entityID)).Where(entity => entity != null);
        }

        /// <summary>
        /// Marker placed at the start of the clipboard text. IsValidCopyPasteData uses it to
        /// recognise the data, and FromString strips it.
        /// </summary>
        private const string ENTITY_CLIPBOARD_GUID = "33665CC4-4EA1-4a7b-8B4B-6E35C57C1DA9";

        private int processID;
        private CopyMethod copyMethod;
        private string serializedEntityGraph;
        private List<EntityID> cutEntities;
        /// <summary>
        /// Created up front so Create can add to its collections directly. For a cut it stays
        /// empty.
        /// </summary>
        private EntityCopyExtraData extraData = new EntityCopyExtraData();                
        #endregion
    }
}
