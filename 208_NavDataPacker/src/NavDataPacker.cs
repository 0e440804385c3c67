/*
 * Packs navigation data for a scene or entity template into a JSON resource with a header. The
 * outer packer creates a fresh instance for each run. That instance loads the source entity tree,
 * resolves property exposings and transforms, and collects static collision geometry, pathfinder
 * boxes, seed points and a navmesh configuration in world space. Nested template instances are not
 * walked for this data; their already packed navdata resources are loaded asynchronously and
 * merged in, re-based onto each instance's transform and with that instance's exposed values
 * applied. The source, type-info and template resources read along the way are registered as
 * dynamic dependencies of the output.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Linq;

using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.Base;

namespace NavDataPacker
{
	public class NavDataPacker : IResourcePacker
	{
        /// <summary>
        /// Each call builds a new NavDataPackerInstance because that class keeps the collected nav
        /// data, dependency sets and template map in fields, and reusing one would carry results
        /// from an earlier pack into the next.
        /// </summary>
        public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
        {
            try
            {
                var navPacker = new NavDataPackerInstance();
                return navPacker.PackResource(context, source, target, options);
            }
            catch (ApplicationException e)
            {
                // An ApplicationException becomes a reported error prefixed with the source ID and
                // a false result; other exception types pass through to the caller.
                context.ReportError(string.Format("{0} : {1}", source, e.Message));
                return false;
            }
        }
	}

	/// <summary>
	/// Holds the state of a single packing run. PackResource is meant to be called once per
	/// instance: it fills m_navdata and the dependency sets, waits for referenced template navdata
	/// to merge in, and then writes the result.
	/// </summary>
	public class NavDataPackerInstance : IResourcePacker
	{
        /// <summary>
        /// Entity type resources passed to GetEntitiesOfType to find pathfinder boxes, seed points
        /// and the pathfinder configuration entity in the resolved tree.
        /// </summary>
        private static ResourceID boxEntityType = new ResourceID("[modules:/runtime.pathfinder.moduleinfo?ZPFBoxEntity.class].entitytype");
        private static ResourceID seedPointType = new ResourceID("[modules:/runtime.pathfinder.moduleinfo?ZPFSeedPoint.class].entitytype");
        private static ResourceID pfConfigurationType = new ResourceID("[modules:/runtime.pathfinder.moduleinfo?ZPathfinderConfiguration.class].entitytype");

        /// <summary>
        /// One static collision mesh: the source of its collision resource, its world transform and
        /// whether physics is removed for it. DataMember field names become JSON keys, so renaming
        /// a field changes the packed format that OnTemplateNavdataResourceLoaded reads back when
        /// this output is referenced by another pack.
        /// </summary>
        [DataContract]
        class NavPrimitive
        {
            [DataMember]
            public ResourceID wl2resource;
            [DataMember]
            public Matrix43 transform;
            [DataMember]
            public bool disablePhysics;

            public NavPrimitive(ResourceID res, Matrix43 trans, bool removeFromPhysics)
            {
                wl2resource = res;
                transform = trans;
                disablePhysics = removeFromPhysics;
            }
        }

        /// <summary>
        /// A seed point entity reduced to its world transform.
        /// </summary>
        [DataContract]
        class NavSeedpoint
        {
            [DataMember]
            public Matrix43 transform;

            public NavSeedpoint(Matrix43 trans)
            {
                transform = trans;
            }
        }

        /// <summary>
        /// A pathfinder box holding its world transform, its extent from m_vGlobalSize, and its
        /// type and region mask as the string form of their serialized enum content.
        /// </summary>
        [DataContract]
        class NavPFBox
        {
            [DataMember]
            public Matrix43 transform;
            [DataMember]
            public string boxType;
            [DataMember]
            public Vector3 size;
            [DataMember]
            public string regionMask;

            public NavPFBox(Matrix43 trans, string bxtp, Vector3 sze, string rgnmsk)
            {
                transform = trans;
                boxType = bxtp;
                size = sze;
                regionMask = rgnmsk;
            }
        }

        /// <summary>
        /// Navmesh configuration, left with a default navmeshResource unless a configuration entity
        /// with a valid m_NavmeshResourceID is found. The private field is still serialized because
        /// it carries DataMember.
        /// </summary>
        [DataContract]
        class NavConfig
        {
            [DataMember]
            private ResourceID navmeshResource;

            public NavConfig()
            {
            }

            public NavConfig(ResourceID res)
            {
                navmeshResource = res;
            }
        }

        /// <summary>
        /// Records that an exposed template property drives a field of one packed object.
        /// referencedObjectType holds the full type name from typeof(...).ToString(), which for
        /// these nested classes includes the enclosing class names, so renaming or moving NavPFBox
        /// or NavPrimitive stops stored entries from matching in Merge. referencedObjectIndex is a
        /// position in staticGeometry or pfBoxes of the TemplateNavData it belongs to.
        /// </summary>
        [DataContract]
        class NavExposedProperty
        {
            [DataMember]
            public string exposedName;
            [DataMember]
            public string referencedObjectType;
            [DataMember]
            public int referencedObjectIndex;
            [DataMember]
            public string originalName;

            public NavExposedProperty(string exposedPropertyName, string type, int index, string origPropertyName)
            {
                exposedName = exposedPropertyName;
                referencedObjectType = type;
                referencedObjectIndex = index;
                originalName = origPropertyName;
            }
        }

        /// <summary>
        /// The packed result for one scene or template, and also the shape read back when this
        /// template is referenced by another pack. rootTransform is the template root's
        /// object-to-parent pivot, whose inverse Merge uses to re-base the referenced contents.
        /// </summary>
        [DataContract]
        class TemplateNavData
        {
            [DataMember]
            public Matrix43 rootTransform;
            [DataMember]
            public List<NavPrimitive> staticGeometry;
            [DataMember]
            public List<NavSeedpoint> seedpoints;
            [DataMember]
            public List<NavPFBox> pfBoxes;
            [DataMember]
            public NavConfig config;
            [DataMember]
            public List<NavExposedProperty> exposedProperties;

            public TemplateNavData()
            {
                rootTransform = new Matrix43();
                staticGeometry = new List<NavPrimitive>();
                seedpoints = new List<NavSeedpoint>();
                pfBoxes = new List<NavPFBox>();
                config = new NavConfig();
                exposedProperties = new List<NavExposedProperty>();
            }

            /// <summary>
            /// Appends a referenced template's data as placed by one instance. The exposed-value
            /// overrides are applied only to the elements appended by this same call, so it runs
            /// once per instance.
            /// </summary>
            public void Merge(TemplateNavData refNavData, ReferencedTemplateData templateData)
            {
                // Counts are taken before appending because referencedObjectIndex values in
                // refNavData are relative to refNavData's own lists and must be shifted by these
                // offsets. Example: with 3 boxes already here and 2 in refNavData, an entry with
                // index 1 targets pfBoxes[4].
                int origSize = staticGeometry.Count;
                int pfBoxCount = pfBoxes.Count;

                foreach(var geom in refNavData.staticGeometry)
                {
                    // Removes the referenced template's root pivot and then applies the instance's
                    // world transform, in that multiplication order; seed points and boxes below
                    // use the same chain.
                    var transform = geom.transform * refNavData.rootTransform.Inverse * templateData.m_transform;
                    staticGeometry.Add(new NavPrimitive(geom.wl2resource, transform, geom.disablePhysics));
                }
                
                foreach(var seed in refNavData.seedpoints)
                {
                    var transform = seed.transform * refNavData.rootTransform.Inverse * templateData.m_transform;
                    seedpoints.Add(new NavSeedpoint(transform));
                }

                foreach (var box in refNavData.pfBoxes)
                {
                    var transform = box.transform * refNavData.rootTransform.Inverse * templateData.m_transform;
                    pfBoxes.Add(new NavPFBox(transform, box.boxType, box.size, box.regionMask));
                }

                // Overrides run after copying, so values set on the referencing entity replace the
                // template defaults, while an exposing with no value on the instance leaves the
                // copied value. Enum values are stored through their serialized content string,
                // the size is read as Vector3 and physics removal as bool.
                foreach(var entry in refNavData.exposedProperties)
                {
                    if(entry.referencedObjectType == typeof(NavPFBox).ToString())
                    {
                        // Only these three box fields can be overridden; any other original name
                        // recorded for a box is ignored here.
                        if(entry.originalName == "m_eType")
                        {
                            object value = null;
                            if (templateData.m_entityData.TryGetPropertyValue(entry.exposedName, out value))
                                pfBoxes[pfBoxCount + entry.referencedObjectIndex].boxType = ((SerializedValue)value).Content.ToString();
                        }
                        else if (entry.originalName == "m_eRegionMask")
                        {
                            object value = null;
                            if (templateData.m_entityData.TryGetPropertyValue(entry.exposedName, out value))
                                pfBoxes[pfBoxCount + entry.referencedObjectIndex].regionMask = ((SerializedValue)value).Content.ToString();
                        }
                        else if (entry.originalName == "m_vGlobalSize")
                        {
                            object value = null;
                            if (templateData.m_entityData.TryGetPropertyValue(entry.exposedName, out value))
                                pfBoxes[pfBoxCount + entry.referencedObjectIndex].size = (Vector3)value;
                        }
                    }
                    else if(entry.referencedObjectType == typeof(NavPrimitive).ToString())
                    {
                        object value = null;
                        if (templateData.m_entityData.TryGetPropertyValue(entry.exposedName, out value))
                            staticGeometry[origSize + entry.referencedObjectIndex].disablePhysics = (bool) value;
                    }
                }

                //add the template exposed properties
                foreach(var property in templateData.m_exposedProperties)
                {
                    // The outer template can re-expose a property that the referenced template
                    // already exposed. Matching on the inner exposed name carries the entry up
                    // under the outer name, with an index into this object's lists, so a pack that
                    // references this output can apply overrides to it in turn.
                    foreach(var exposedProperty in refNavData.exposedProperties)
                    {
                        if(property.originalName == exposedProperty.exposedName)
                        {
                            // Stays -1 only when the stored type name matches neither the
                            // primitive nor the box type.
                            int index = -1;
                            //check this indicates to types
                            if (exposedProperty.referencedObjectType == typeof(NavPrimitive).ToString())
                                index = origSize + exposedProperty.referencedObjectIndex;
                            else if (exposedProperty.referencedObjectType == typeof(NavPFBox).ToString())
                                index = pfBoxCount + exposedProperty.referencedObjectIndex;

                            exposedProperties.Add(new NavExposedProperty(property.exposedName, exposedProperty.referencedObjectType, index, exposedProperty.originalName));
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Links an outer exposed property name to the name of the entity property it resolves to.
        /// </summary>
        private class ExposedPropertyMapping
        {
            public string exposedName;
            public string originalName;

            public ExposedPropertyMapping(string exposedName, string originalName)
            {
                this.exposedName = exposedName;
                this.originalName = originalName;
            }
        }

        /// <summary>
        /// One placement of a referenced template: the referencing entity, which supplies
        /// overridden values, its world transform, and the exposings that point at it.
        /// </summary>
        private class ReferencedTemplateData
        {
            public EntityData m_entityData;
            public Matrix43 m_transform;
            /// <summary>
            /// maps exposed property names in the entity data to the exposed template NavData properties
            /// </summary>
            public List<ExposedPropertyMapping> m_exposedProperties;

            public ReferencedTemplateData(EntityData entityData, Matrix43 transform, List<ExposedPropertyMapping> exposedProperties)
            {
                m_entityData = entityData;
                m_transform = transform;
                m_exposedProperties = exposedProperties;
            }
        }

        /// <summary>
        /// Accumulated output; while templates are loading it is only changed inside
        /// lock(lockObject).
        /// </summary>
        private TemplateNavData m_navdata = new TemplateNavData();

        /// <summary>
        /// Both sets are registered with the written resource. The missing set holds type-info
        /// resources for types that could not be loaded, so those still appear as dependencies.
        /// </summary>
        private Set<ResourceID> dynamicDependencies = new Set<ResourceID>();
        private Set<ResourceID> missingDynamicDependencies = new Set<ResourceID>();
        /// <summary>
        /// Keyed by the derived pc_navdata resource of each referenced template, so a template used
        /// several times is loaded once and merged once per list entry.
        /// </summary>
        private Dictionary<ResourceID, List<ReferencedTemplateData>> referencedTemplates = new Dictionary<ResourceID, List<ReferencedTemplateData>>();

        private object lockObject = new object();

        /// <summary>
        /// Fills m_navdata from the entity tree, records exposings, and builds referencedTemplates
        /// for ProcessReferencedTemplates. Entities with missing types are removed first, so later
        /// lookups only see types that loaded.
        /// </summary>
        private void ProcessEntityRoot(IErrorContext context, EntityData templateRoot)
        {
            //find out, what types are referenced in the tree and remove all entities we don't have
            Set<ResourceID> usedTypeResources = templateRoot.CollectUsedTypeResources();
            var entityTypes = PackerUtility.LoadEntityTypes(usedTypeResources, context);
            Set<ResourceID> missingEntityTypes = EntityTemplateUtil.GetMissingEntityTypes(templateRoot, entityTypes);
            EntityTemplateUtil.RemoveEntitiesWithMissingType(templateRoot, entityTypes, context);

            //apply all property exposings to the entity tree
            var propertyInfoHelper = new PropertyInfoHelper(dynamicDependencies);
            EntityTemplateUtil util = new EntityTemplateUtil(templateRoot, entityTypes, propertyInfoHelper, context, false);
            // Exposings and transform parent properties are applied before any value or transform
            // is read below, so the collected data reflects the resolved tree.
            util.RecursivelyApplyPropertyExposings(templateRoot);
            util.RecursivelyResolveTransformParentPropertiesOnChildren(templateRoot);

            //get the template root pivot matrix
            m_navdata.rootTransform = util.GetObjectToParentTransform(templateRoot); 

            //add all referenced entity types to our dynamic dependencies
            foreach (ResourceID usedTypeResource in usedTypeResources.Except(missingEntityTypes))
                dynamicDependencies.Add(usedTypeResource.ReplaceExtension("pc_entitytypeinfo"));

            foreach (ResourceID unknownTypeResource in missingEntityTypes)
                missingDynamicDependencies.Add(unknownTypeResource.ReplaceExtension("pc_entitytypeinfo"));

            // Keyed by the entity an exposing finally resolves to. It is used below to record
            // exposings on physics entities and boxes, and to hand each sub-template instance the
            // exposings that target it.
            Dictionary<EntityID, List<ExposedPropertyMapping>> exposedReferenceMapping = new Dictionary<EntityID, List<ExposedPropertyMapping>>();
            //handle property exposings referencing a box
            foreach (ExposedPropertyInfo propertyExposing in templateRoot.ExposedPropertyInfos)
            {
                var references = templateRoot.ResolveExposedPropertyReferences(propertyExposing.Name, delegate (EntityData entityData)
                {
                    return entityTypes.GetValueOrDefault(entityData.TypeResource);
                });

                if (!references.IsEmpty())
                {
                    // The last resolved reference is the one recorded; an exposing that resolves
                    // to nothing only produces a message.
                    var selected = references[references.Count - 1];

                    if (!exposedReferenceMapping.ContainsKey(selected.entityID))
                    {
                        exposedReferenceMapping.Add(selected.entityID, new List<ExposedPropertyMapping>());
                    }
                    exposedReferenceMapping[selected.entityID].Add(new ExposedPropertyMapping(propertyExposing.Name, selected.propertyName));
                }
                else
                {
                    context.ReportMessage("Empty resolved entity info for exposed property: " + propertyExposing.Name);
                }
            }

           

            //find all entities that have physics (and are not templates)
            var physicsEntityList = util.FindEntitiesSupportingType("ZStaticPhysicsAspect");

            // Entities whose type is itself a template are skipped, because their geometry arrives
            // through that template's own navdata in Merge.
            foreach (var physicsEntity in physicsEntityList)
            {
                if(physicsEntity.TypeResource.InnermostSourceResourceID.Extension == "entitytemplate")
                    continue;
                
                ResourceID wl2resource = new ResourceID();
                if(util.TryGetPropertyValue<ResourceID>(physicsEntity, "m_CollisionResourceID", out wl2resource))
                {
                    bool disableNavMeshExport = false;
                    util.TryGetPropertyValue<bool>(physicsEntity, "m_bDisableNavmeshExport", out disableNavMeshExport);

                    if(!disableNavMeshExport)
                    {
                        bool disablePhysics = false;
                        util.TryGetPropertyValue<bool>(physicsEntity, "m_bRemovePhysics", out disablePhysics);

                        Matrix43 trans = util.GetWorldTransformDirect(physicsEntity);

                        // Only a non-empty derived collision resource is stored, and it is stored
                        // as its SourceResourceID. If m_bDisableNavmeshExport is true or no
                        // collision ID is found, nothing is added for the entity.
                        bool primitiveAdded = !wl2resource.IsEmpty && wl2resource.IsDerived;
                        if(primitiveAdded)
                        {
                            m_navdata.staticGeometry.Add(new NavPrimitive(wl2resource.SourceResourceID, trans, disablePhysics));
                        }

                        // The exposing is recorded only when a primitive was added just above, so
                        // Count - 1 always points at that primitive.
                        if(primitiveAdded && exposedReferenceMapping.ContainsKey(physicsEntity.ID))
                        {
                            foreach (var exposing in exposedReferenceMapping[physicsEntity.ID])
                            {
                                // Only m_bRemovePhysics exposings are kept for primitives, which
                                // matches the single override Merge applies to geometry.
                                if(exposing.originalName == "m_bRemovePhysics")
                                {
                                    m_navdata.exposedProperties.Add(new NavExposedProperty(exposing.exposedName, typeof(NavPrimitive).ToString(), m_navdata.staticGeometry.Count - 1, exposing.originalName));
                                }
                            }
                        }

                    }
                }
            }
            

            //find all box entities
            var boxEntityList = util.GetEntitiesOfType(boxEntityType);
            foreach (var boxEntity in boxEntityList)
            {
                Vector3 size = default(Vector3);

                // A box without m_vGlobalSize is skipped entirely; a missing type or region mask
                // falls back to the defaults built below.
                if (util.TryGetPropertyValue<Vector3>(boxEntity, "m_vGlobalSize", out size))
                {
                    //get box type
                    SerializedValue regionMask = default(SerializedValue), boxType = default(SerializedValue);
                    if (!util.TryGetPropertyValue<SerializedValue>(boxEntity, "m_eType", out boxType))
                        boxType = new SerializedValue("EPathFinderBoxType", "PFBT_EXCLUDE_MESH_COLLISION");

                    if (!util.TryGetPropertyValue<SerializedValue>(boxEntity, "m_eRegionMask", out regionMask))
                        regionMask = new SerializedValue("ERegionMask", "eRM_None");
     

                    m_navdata.pfBoxes.Add(new NavPFBox(util.GetWorldTransformDirect(boxEntity), boxType.Content.ToString(), size, regionMask.Content.ToString()));

                    if (exposedReferenceMapping.ContainsKey(boxEntity.ID))
                    {
                        foreach (var exposing in exposedReferenceMapping[boxEntity.ID])
                        {
                            if(exposing.originalName == "m_eRegionMask" || exposing.originalName == "m_eType" || exposing.originalName == "m_vGlobalSize")
                            {
                                // pfBoxes.Count - 1 is the box just added, so the index is local
                                // to this pack's list.
                                m_navdata.exposedProperties.Add(new NavExposedProperty(exposing.exposedName, typeof(NavPFBox).ToString(), m_navdata.pfBoxes.Count - 1, exposing.originalName));
                            }
                        }
                    }
                }
            }

            //find all seedpoint entities
            var seedpointList = util.GetEntitiesOfType(seedPointType);
            foreach (var seedpointEntity in seedpointList)
            {
                m_navdata.seedpoints.Add(new NavSeedpoint(util.GetWorldTransformDirect(seedpointEntity)));
            }

            //find pathfinding configuration
            var configList = util.GetEntitiesOfType(pfConfigurationType);

            // Each valid configuration overwrites the previous one, so with several the last one
            // enumerated wins; with none, config keeps its default.
            foreach(var configEntity in configList)
            {
                ResourceID navmesh = new ResourceID();
                if(util.TryGetPropertyValue<ResourceID>(configEntity, "m_NavmeshResourceID", out navmesh) && navmesh.IsValid)
                {
                    m_navdata.config = new NavConfig(navmesh);
                }
            }


            //find sub templates
            foreach (var entity in templateRoot.AllEntitiesRecursive)
            {
                // Checked on every entity, and an absent flag reads as false. A template instance
                // with the flag set contributes nothing.
                bool subtemplateDisableNavmeshExport = false;
                util.TryGetPropertyValue<bool>(entity, "m_bDisableNavmeshExport", out subtemplateDisableNavmeshExport);

                if (subtemplateDisableNavmeshExport)
                    continue;

                if (!entity.TypeResource.InnermostSourceResourceID.Extension.Equals("entitytemplate"))
                    continue;
               
                // The key is the template's packed navdata, not the template source, so what gets
                // merged is that template's packed output.
                var templateDep = entity.TypeResource.InnermostSourceResourceID.CreateDerivedResourceID("pc_navdata");

                
                
                if(!referencedTemplates.ContainsKey(templateDep))
                {
                    referencedTemplates.Add(templateDep, new List<ReferencedTemplateData>());
                }


                List<ExposedPropertyMapping> exposings;
                exposedReferenceMapping.TryGetValue(entity.ID, out exposings);

                // Entities with no exposings get an empty list, so Merge can enumerate it without
                // a null check.
                referencedTemplates[templateDep].Add(new ReferencedTemplateData(entity, util.GetWorldTransformDirect(entity), exposings ?? new List<ExposedPropertyMapping>()));
            }
            
        }

        /// <summary>
        /// Loads each referenced template's navdata and merges it, so it must run after
        /// ProcessEntityRoot has filled referencedTemplates. With no templates the countdown starts
        /// at zero, is already set, and Wait returns at once.
        /// </summary>
        private void ProcessReferencedTemplates()
        {
            // The countdown is sized to the number of distinct templates. Each load callback
            // signals once, even when it throws, and Wait blocks until all of them have finished.
            using (CountdownEvent countdown = new CountdownEvent(referencedTemplates.Keys.Count))
            {
                foreach(var templateDep in referencedTemplates.Keys)
                {
                    Singleton<ResourceDatabase>.Instance.BeginLoadResource(templateDep, delegate(ResourceLoadedCallbackInfo info)
                    {
                        try
                        {
                            OnTemplateNavdataResourceLoaded(info);
                        }
                        finally
                        {
                            countdown.Signal();
                        }
                    });
                }

                countdown.Wait();
            }
        }

        /// <summary>
        /// Merges one loaded navdata into m_navdata for every instance of that template. When
        /// info.path is null, nothing is merged, nothing is added to the dependencies and no error
        /// is raised. If the stream cannot be read, an ApplicationException is thrown from the
        /// callback.
        /// </summary>
        private void OnTemplateNavdataResourceLoaded(ResourceLoadedCallbackInfo info)
        {
            if(info.path != null)
            {
                //read the file and process the data
                using (var resourceStreamCurrent = new FileStream(info.path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    if(resourceStreamCurrent.CanRead)
                    {
                        // The header is read from the stream first, so the JSON reader starts at
                        // the body.
                        var resourceHeader = new ResourceHeader(resourceStreamCurrent, true);
                        
                        var deserializer = new DataContractJsonSerializer(typeof(TemplateNavData));

                        TemplateNavData refNavData = (TemplateNavData)deserializer.ReadObject(resourceStreamCurrent);

                        // The lock serializes merges and dependency updates across load callbacks;
                        // referencedTemplates is only read here.
                        lock(lockObject)
                        {
                            foreach(var entry in referencedTemplates[info.id])
                            {
                                m_navdata.Merge(refNavData, entry);
                            }

                            // The loaded navdata resource becomes a dependency only after a
                            // successful merge.
                            dynamicDependencies.Add(info.id);
                        }

                        return;
                    }
                }

                throw new ApplicationException(string.Format("Error: Cant read template resource: {0} ", info.path));
            }
        }

        /// <summary>
        /// Serializes to memory first so the body length is known for the header's DataSize before
        /// anything is written. GetBuffer can be longer than the data, hence the explicit Length.
        /// An IOException is wrapped in an ApplicationException for PackResource to report.
        /// </summary>
        private void WriteResource(ResourceID target)
        {
            try
            {
                MemoryStream dataBuffer = new MemoryStream();
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(TemplateNavData));
                ser.WriteObject(dataBuffer, m_navdata);

                Stream fileOut = Singleton<ResourceDatabase>.Instance.CreateResource(target);
                ResourceHeader resourceHeader = new ResourceHeader("NVDT", "pc") {DataSize = (int) dataBuffer.Length};
                resourceHeader.WriteToStream(fileOut, true);
                fileOut.Write(dataBuffer.GetBuffer(), 0, (int) dataBuffer.Length);
                fileOut.Close();
                
                //we write all missingDynamicDependencies to the resource so we can inform other tools about the e.g. missing types
                Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(dynamicDependencies.Concat(missingDynamicDependencies));
            }
            catch (IOException e)
            {
                throw new ApplicationException(string.Format("Error: {0}", e.ToString()), e);
            }
        }

		/// <summary>
		/// Loads the source tree by extension, then runs collection, template merging and writing
		/// in that required order. Serialization and application errors are reported and return
		/// false; other exceptions propagate.
		/// </summary>
		public bool PackResource(IResourcePackerContext context, ResourceID source, ResourceID target, Dictionary<string, string> options)
		{
            try
            {
                EntityData templateRoot = null;
                if (source.Extension == "entity")
                {
                    HashSet<ResourceID> usedSourceResources = new HashSet<ResourceID>();
                    templateRoot = EntityModelSerialization.DeserializeScene(source, usedSourceResources);
                    // Every resource the loader read is recorded as a dependency of the output.
                    dynamicDependencies.AddRange(usedSourceResources);
                }
                else if (source.Extension == "entitytemplate")
                {
                    HashSet<ResourceID> usedSourceResources = new HashSet<ResourceID>();
                    templateRoot = EntityTemplateUtil.LoadTemplateRoot(source, usedSourceResources);
                    dynamicDependencies.AddRange(usedSourceResources);
                }
                else
                {
                    G2Debug.Fail("Unexpected source type: " + source);
                }

                //add requried entityContracts xml
                dynamicDependencies.Add(new ResourceID("applications:/EntityContracts.xml"));

                ProcessEntityRoot(context, templateRoot);

                // Blocks until every referenced template has been handled, so the following write,
                // which targets the pc platform variant of target, sees the complete merged data.
                ProcessReferencedTemplates();

                //write the output file
                WriteResource(target.ReplacePlatform("pc"));
            }
            catch (SerializationException e)
            {
                context.ReportError(string.Format("Invalid scene: {0} : {1}", source.ToString(), e.ToString()));
                return false;
            }
            catch (ApplicationException e)
            {
                context.ReportError(string.Format("Error: {0} : {1}", source.ToString(), e.ToString()));
                return false;
            }

            return true;            
		}
	}
}
