/*
 * Finds spatial entities in a scene that may duplicate one another, meaning they share a type
 * resource and have object-to-world transforms within a small tolerance. Candidates are first
 * narrowed by three passes, on X, Y and Z translation in turn; each pass sorts the entities and
 * keeps only those that have a neighbour on that axis within the tolerance. The survivors are then
 * compared pairwise. Every entity in a matching pair gets one list item, and each item gains one
 * comment line per entity it may duplicate. Progress is reported only during the pairwise phase.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.EntityListModel;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Tools.Editor.ActionBindings
{
    public static class FindPotentialDuplicatesAnalysis
    {
        /// <summary>
        /// Tolerance used both by the per-axis translation filters and by the matrix comparison.
        /// </summary>
        const float DISTANCE_THRESHOLD = 0.001f;

        public static IEnumerable<EntityListItem> FindPotentialDuplicatesInScene(Scene scene)
        {
            var editorService = ServiceManager.Instance.GetServiceInstance<IEditorService>();
            // The filter chain is lazy and is forced by ToList inside this block, so all the work
            // runs while the long operation is open.
            using (var feedback = editorService.StartLongOperation("Find Potential Duplicates in Scene", 100))
            {
                var spatialEntities = GetEntitiesWithTransforms(scene);
                // An entity with no neighbour within tolerance on one axis cannot match anything,
                // so it is dropped early. With X values 0, 0.0005 and 5, the entity at 5 is
                // removed. Each later pass only looks for neighbours among the survivors of the
                // earlier one.
                var spatialEntitiesX = FilterOutOnAxis(spatialEntities, xAxisGetter);
                var spatialEntitiesXY = FilterOutOnAxis(spatialEntitiesX, yAxisGetter);
                var spatialEntitiesXYZ = FilterOutOnAxis(spatialEntitiesXY, zAxisGetter);
                var listItems = FindPotentialDuplicates(spatialEntitiesXYZ.ToList(), feedback);
                return listItems;
            }
        }

        private struct SpatialEntityWithTransform
        {
            public Entity entity;
            public Matrix43 objectToWorld;

            public SpatialEntityWithTransform(Entity entity)
            {
                this.entity = entity;
                // The transform is computed once per entity and reused by every axis sort and
                // every pair comparison.
                this.objectToWorld = entity.GetObjectToWorldMatrix();
            }
        }

        private static List<EntityListItem> FindPotentialDuplicates(IList<SpatialEntityWithTransform> entities, ILongOperationFeedback feedback)
        {
            // With no candidates, the method returns before StepCount is set.
            if (entities.IsEmpty())
            {
                return new List<EntityListItem>();
            }

            feedback.StepCount = entities.Count;

            var result = new List<EntityListItem>();
            var listItemMap = new Dictionary<Entity, EntityListItem>();

            // Starting j at i+1 checks each unordered pair once, which is quadratic in the number
            // of survivors.
            for (int i = 0; i < entities.Count; ++i)
            {
                var entity1 = entities[i].entity;
                var posAndScale1 = entities[i].objectToWorld;
                for (int j = i + 1; j < entities.Count; ++j)
                {
                    // Entities need to be of the same type
                    var entity2 = entities[j].entity;
                    if (entity2.TypeResource != entity1.TypeResource)
                    {
                        continue;
                    }

                    // Entities have to be close spatially
                    var posAndScale2 = entities[j].objectToWorld;
                    // The axis filters only looked at translation; this step compares the two
                    // matrices using the same tolerance.
                    if (!posAndScale1.CloseTo(posAndScale2, DISTANCE_THRESHOLD))
                    {
                        continue;
                    }

                    // Entities could be duplicated
                    EntityListItem entityListItem1 = GetOrAddToEntityList(entity1, result, listItemMap);
                    EntityListItem entityListItem2 = GetOrAddToEntityList(entity2, result, listItemMap);
                    // Each item names the other entity, so with three mutually close entities each
                    // item ends up with two comment lines.
                    AddEntityListComment(entityListItem1, entity2);
                    AddEntityListComment(entityListItem2, entity1);
                }
                // Progress advances once per outer entity, reaching Count-1 on the last one.
                feedback.Step = i;
            }

            return result;
        }

        private static IEnumerable<SpatialEntityWithTransform> GetEntitiesWithTransforms(Scene scene)
        {
            var spatialEntities = scene.AllEntitiesRecursive.Where(entity => entity.IsSpatial);
            // Lazy: transforms are computed only when the first axis filter copies the sequence
            // into its list.
            var spatialEntitiesWithTransforms = spatialEntities.Select((entity, index) => new SpatialEntityWithTransform(entity));
            return spatialEntitiesWithTransforms;
        }

        private static EntityListItem GetOrAddToEntityList(Entity entity, ICollection<EntityListItem> result, IDictionary<Entity, EntityListItem> listItemMap)
        {
            EntityListItem entityListItem;
            // The map keeps a single item per entity, and the result list keeps the order in which
            // entities were first matched.
            bool foundEntityListItem = listItemMap.TryGetValue(entity, out entityListItem);
            if (!foundEntityListItem)
            {
                entityListItem = new EntityListItem(entity);
                listItemMap.Add(entity, entityListItem);
                result.Add(entityListItem);
            }

            return entityListItem;
        }

        private static void AddEntityListComment(EntityListItem entityListItem, Entity duplicateOfEntity)
        {
            entityListItem.Comments += string.Format("Could be duplicate of {0} ({1})\n", duplicateOfEntity.Name, duplicateOfEntity.Path);
        }

        static readonly Func<SpatialEntityWithTransform, float> xAxisGetter = entity => entity.objectToWorld.Trans.x;
        static readonly Func<SpatialEntityWithTransform, float> yAxisGetter = entity => entity.objectToWorld.Trans.y;
        static readonly Func<SpatialEntityWithTransform, float> zAxisGetter = entity => entity.objectToWorld.Trans.z;

        private static IEnumerable<SpatialEntityWithTransform> FilterOutOnAxis(IEnumerable<SpatialEntityWithTransform> spatialEntities, Func<SpatialEntityWithTransform, float> getAxisValue)
        {
            // The input is copied so it can be sorted in place.
            var spatialEntityList = new List<SpatialEntityWithTransform>(spatialEntities);
            spatialEntityList.Sort((a, b) => getAxisValue(a).CompareTo(getAxisValue(b)));
            for (int i = 0; i < spatialEntityList.Count; ++i)
            {
                // An entity is kept if its neighbour before or after it in sorted order lies
                // strictly within the tolerance, and continue stops it from being yielded twice.
                // Values 0, 0.0005 and 0.0012 are all kept: the ends differ by more than the
                // tolerance, but each is close to a neighbour.
                if (i > 0 && System.Math.Abs(getAxisValue(spatialEntityList[i]) - getAxisValue(spatialEntityList[i - 1])) < DISTANCE_THRESHOLD)
                {
                    yield return spatialEntityList[i];
                    continue;
                }
                if (i < spatialEntityList.Count - 1 && System.Math.Abs(getAxisValue(spatialEntityList[i]) - getAxisValue(spatialEntityList[i + 1])) < DISTANCE_THRESHOLD)
                {
                    yield return spatialEntityList[i];
                    continue;
                }
            }
        }
    }
}
