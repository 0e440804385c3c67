/*
 * Static helpers that create editor entities from resources and remove duplicate entries from
 * array properties. CreateEntitiesFromResourceIDs calls CreateEntityFromResourceID for each ID
 * between BeginCommand and EndCommand, then selects what was created. CreateEntityFromResourceID
 * reads an optional Transform from the resource database and checks it. It then maps the file
 * extension to an entity type resource and a set of initial property values, and hands them to
 * CoreEntityCommands.CreateEntity. RemoveDuplicates rewrites list-valued properties inside a
 * CompositeCommandScope and commits only if something changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Editor.EntityCommands
{
    public static class AuxillaryEntityCommands
    {
        /// <summary>
        /// The result holds only the entities actually created, because IDs with an unknown
        /// extension return null and are dropped. An empty input gives an empty list, and that
        /// empty list still becomes the main selection.
        /// </summary>
        public static List<Entity> CreateEntitiesFromResourceIDs(IEnumerable<ResourceID> resourceIDs, Entity parent, bool exposeInGraph)
        {
            var entities = new List<Entity>();

            // Every creation runs between this call and EndCommand. The pair must stay balanced,
            // so nothing in the loop should leave the method early.
            CommandManager.BeginCommand("Create Entities");

            foreach (ResourceID resourceID in resourceIDs)
            {
                Entity entity = CreateEntityFromResourceID(resourceID, parent, exposeInGraph);

                if (entity != null)
                {
                    entities.Add(entity);
                }
            }

            CommandManager.EndCommand();

            // The transform is reset only when exactly one entity was created and it has an
            // m_mTransform value. The reset happens after EndCommand, so it is outside the
            // bracketed command. It also replaces any transform parsed from the resource: for
            // example, a single prim with a valid offset transform ends up at identity.
            if (entities.Count() == 1 &&
                entities[0].GetPropertyValue("m_mTransform") != null)
            {
                entities[0].SetPropertyValue("m_mTransform", Matrix43.Identity);
            }

            Singleton<SelectionManager>.Instance.SetMainSelection(entities);
            return entities;
        }

        /// <summary>
        /// The name starts as the resource's initial name and is made unique under parent. An
        /// unknown extension returns null without creating anything, although transform warnings
        /// may already have been shown by then.
        /// </summary>
        public static Entity CreateEntityFromResourceID(ResourceID id, Entity parent, bool exposeInGraph)
        {
            var name = EntityNaming.GetInitialEntityName(id);
            name = EntityNaming.GetUniqueEntityName(id, parent, name);
            Matrix43 transform = Matrix43.Identity;
            string transformRaw;
            // The Transform resource property is optional; when it is absent, identity is used.
            var props = Singleton<ResourceDatabase>.Instance.GetResourceProperties(id);
            if (props.TryGetValue("Transform", out transformRaw))
            {
                transform = Matrix43.Parse(transformRaw);

                //we need to reject this if the scale is not ~1.0 and not the same on all axis.
                var epsilon = 0.000001f;
                {
                    // These are the absolute pairwise dot products of the axes, each of which must
                    // be at most 1e-6. For example, X=(1,0,0) and Y=(0.01,1,0) give X·Y = 0.01,
                    // which is above the limit, so a warning is shown and the transform falls back
                    // to identity.
                    var a = Math.Abs(transform.XAxis.DotProduct(transform.YAxis));
                    var b = Math.Abs(transform.XAxis.DotProduct(transform.ZAxis));
                    var c = Math.Abs(transform.YAxis.DotProduct(transform.ZAxis));

                    if (a > epsilon ||
                        b > epsilon ||
                        c > epsilon)
                    {
                        Dialog.ShowWarning("Entity: " + name + " had an invalid transformation. Orthogonality of axis was not upheld. You should contact the relevant technical artist for your project.");
                        transform = Matrix43.Identity;
                    }                    
                }

                {
                    // Each axis length must be within 1e-6 of 1, so any scale is rejected,
                    // including a uniform one. For example, an axis of length 2 gives |2-1| = 1.
                    // When the first check has already reset the transform to identity, this check
                    // passes.
                    var l1 = Math.Abs(transform.XAxis.Length - 1);
                    var l2 = Math.Abs(transform.YAxis.Length - 1);
                    var l3 = Math.Abs(transform.ZAxis.Length - 1);

                    if (l1 > epsilon ||
                        l2 > epsilon ||
                        l3 > epsilon)
                    {
                        Dialog.ShowWarning("Entity: " + name + " had an invalid transformation. Axis normalization was not upheld. You should contact the relevant technical artist for your project.");
                        transform = Matrix43.Identity;
                    }                    
                }
            }
            // Every branch below either assigns typeResource or returns, which satisfies definite
            // assignment. Only some branches store the checked transform in m_mTransform, so for
            // types such as srt, sdefs and aln the parsed transform is not used.
            ResourceID typeResource;
            var data = new Dictionary<string, object>();
            // Some branches use a fixed module entity type and point one of its properties at a
            // resource derived from the ID. Others derive the entity type from the resource
            // itself.
            if (id.Extension == "weightedprim")
            {
                typeResource = new ResourceID("[modules:/runtime.render.moduleinfo?ZLinkedEntity.class].entitytype");
                data["m_ResourceID"] = Singleton<ResourceDatabase>.Instance.CreateDerivedResourceID(id, "weightedprim");
                data["m_mTransform"] = transform;
            }
            else if (id.Extension == "srt")
            {
                typeResource = new ResourceID("[modules:/runtime.render.moduleinfo?ZSpeedTreeEntity.class].entitytype");
                // An srt resource is derived as a prim resource rather than keeping its own
                // extension.
                data["m_ResourceID"] = Singleton<ResourceDatabase>.Instance.CreateDerivedResourceID(id, "prim");
            }
            else if (id.Extension == "linkedprim")
            {
                typeResource = id.CreateDerivedResourceID("entitytype");
                data["m_mTransform"] = transform;
            }
            else if (id.Extension == "hairprim")
            {
                typeResource = new ResourceID("[modules:/runtime.render.moduleinfo?ZGeomEntity.class].entitytype");
                data["m_ResourceID"] = Singleton<ResourceDatabase>.Instance.CreateDerivedResourceID(id, "hairprim");
                data["m_mTransform"] = transform;
            }
            else if (id.Extension == "rtp")
            {
                typeResource = new ResourceID("[modules:/runtime.entity.moduleinfo?ZRuntimeParameterEntity.class].entitytype");
                data["m_ConfigFile"] = Singleton<ResourceDatabase>.Instance.CreateDerivedResourceID(id, "rtp");
                data["m_mTransform"] = transform;
            }
            else if (id.Extension == "triggerswitch")
            {
                // Trigger switches and the two Wwise group types derive their entity type from the
                // resource and pass no initial values.
                typeResource = id.CreateDerivedResourceID("entitytype");
            }
            else if (id.Extension == "sdefs")
            {
                typeResource = new ResourceID("[modules:/runtime.sound.moduleinfo?ZSoundDefinition.class].entitytype");
                data["m_SoundDefinitionID"] = id.CreateDerivedResourceID("sdefs");
            }
            else if (id.Extension == "wwisestategroup")
            {
                typeResource = id.CreateDerivedResourceID("entitytype");
            }
            else if (id.Extension == "wwiseswitchgroup")
            {
                typeResource = id.CreateDerivedResourceID("entitytype");
            }
            else if (id.Extension == "textlist" || id.Extension == "localized-textlist")
            {
                typeResource = new ResourceID("[modules:/runtime.localization.moduleinfo?ZTextListEntity.class].entitytype");
                // The resource's own extension is kept, so textlist and localized-textlist both
                // map to the same entity type, each pointing at its own kind of resource.
                data["m_pTextListResource"] = Singleton<ResourceDatabase>.Instance.CreateDerivedResourceID(id, id.Extension);
            }
            else if (
                id.Extension == "entitytemplate" ||
                id.Extension == "class" ||
                id.Extension == "prim" ||
                id.Extension == "mi" ||
                id.Extension == "cwf")
            {
                typeResource = id.CreateDerivedResourceID("entitytype");
                data["m_mTransform"] = transform;
            }
            else if (id.Extension == "aln")
            {
                typeResource = new ResourceID("[modules:/runtime.morpheme.moduleinfo?ZMorphemeEntity.class].entitytype");
                data["m_RuntimeNetworkResourceID"] = id.CreateDerivedResourceID("rtn");
            }
            else if (id.Extension == "xmdtake")
            {
                typeResource = new ResourceID("[modules:/runtime.morpheme.moduleinfo?ZAnimResourceEntity.class].entitytype");
                // Unlike the other branches, this derivation takes a second argument.
                data["m_animationResourceID"] = id.CreateDerivedResourceID("animation", "CutSequence");
            }
            else if (id.Extension == "chartype")
            {
                typeResource = new ResourceID("[modules:/runtime.morpheme.moduleinfo?ZVariationResourceEntity.class].entitytype");
                data["m_VariationResourceID"] = id.CreateDerivedResourceID("chartype");
            }
            else if (id.Extension == "aibt")
            {
                typeResource = id.CreateDerivedResourceID("entitytype");
                // The entity's source is the original resource ID itself, not a derived one.
                data["m_Source"] = id;                
            }            
            else if (id.Extension == "uic")
            {                
                typeResource = id.CreateDerivedResourceID("entitytype");
                // The movie resource is derived from the ID's root, not from the ID itself.
                var swfResourceID = id.Root.CreateDerivedResourceID("swf");
                data["m_pMovieResource"] = swfResourceID;

                // The class name is the text from index 1 up to the last '.'. For example,
                // "/Foo.Bar" has its last '.' at 4, so Substring(1, 3) gives "Foo". A '.' at index
                // 1 or later is required, otherwise Substring throws.
                var last = id.RootParameters.LastIndexOf('.');
                var className = id.RootParameters.Substring(1, last-1);
                data["m_sClassName"] = className;

                // The entity name is rebuilt from the class name, replacing the initial name
                // chosen above.
                name = EntityNaming.GetUniqueEntityName(id, parent, className);
            }
            else if (id.Extension == "uih")
            {
                typeResource = new ResourceID("[modules:/runtime.ui.moduleinfo?ZUIHeatmapEntity.class].entitytype");
                data["m_pHeatmapData"] = id.CreateDerivedResourceID("uih");
            }
            else
            {
                return null;
            }

            // The collected values are passed as the new entity's initial property values.
            return CoreEntityCommands.CreateEntity(parent, typeResource, name, data, exposeInGraph, null);
        }

        public static Entity CreateEntityFromTypeResource(ResourceID typeResource, Entity parent, bool exposeInGraph)
        {
            // "Entity" is the default base for the unique name.
            return CreateEntityFromTypeResource("Entity", typeResource, parent, exposeInGraph);
        }

        public static Entity CreateEntityFromTypeResource(string baseName, ResourceID typeResource, Entity parent, bool exposeInGraph)
        {
            // Unlike the resource-ID path, no initial property values are passed.
            var name = EntityNaming.GetUniqueEntityName(typeResource, parent, baseName);
            return CoreEntityCommands.CreateEntity(parent, typeResource, name, exposeInGraph, null);
        }

        /// <summary>
        /// Only entities that have both property info and a value for propertyName are examined,
        /// and values that do not deserialize to an IList are skipped. The order of first
        /// occurrences is kept: [A,B,A,C] becomes [A,B,C], and because 3 is not 4 the value is
        /// written back. The method returns true if at least one entity changed.
        /// </summary>
        public static bool RemoveDuplicates(IEnumerable<Entity> entities, string propertyName)
        {
            var anyDuplicates = false;
            using (CompositeCommandScope ccs = new CompositeCommandScope("Removing duplicate values from array property"))
            {
                foreach (var entity in entities)
                {
                    PropertyInfo propInfo;
                    if (entity.TryGetPropertyInfo(propertyName, out propInfo))
                    {
                        object propValue = null;
                        if (entity.TryGetPropertyValue(propertyName, out propValue))
                        {
                            System.Collections.IList list = PropertyValueUtil.Deserialize(propValue, propInfo.DataTypeID, TypeInfoManager.GetDynamicType) as System.Collections.IList;
                            if (list != null)
                            {
                                
                                // Equality comes from PropertyValueUtil's comparer, so
                                // deserialized values that compare equal count as duplicates.
                                var visited = new HashSet<object>(PropertyValueUtil.DeserializedPropertyValueEqualityComparer);
                                // The new list is created as the property's deserialized type, so
                                // Serialize can convert it back with the same DataTypeID.
                                var newList = (System.Collections.IList) Activator.CreateInstance(PropertyValueUtil.GetDeserializedType(propInfo.DataTypeID, TypeInfoManager.GetDynamicType));
                                foreach (var element in list)
                                {
                                    if (!visited.Contains(element))
                                    {
                                        newList.Add(element);
                                        visited.Add(element);
                                    }
                                }

                                // newList only ever holds elements from list, so a shorter count
                                // means at least one duplicate was removed.
                                if (newList.Count != list.Count)
                                {
                                    var newValue = PropertyValueUtil.Serialize(newList, propInfo.DataTypeID, TypeInfoManager.GetDynamicType);
                                    CoreEntityCommands.SetProperty(entity, propertyName, newValue);
                                    anyDuplicates = true;
                                }
                            }
                        }
                    }
                }
                // The scope is committed only if a SetProperty call added something to it.
                ccs.CommitIfNonEmpty();
            }

            return anyDuplicates;
        }
    }
}
