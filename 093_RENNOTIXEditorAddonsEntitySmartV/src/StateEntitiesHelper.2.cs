/*
 * Finds state-machine entities in an editor Scene and moves between controllers and the states
 * they own. Controllers and states are recognised by the type strings in two static lists. A
 * controller's states come from the "mChildren" list of EntityReferences inside its hierarchy
 * property. When that property or list is missing, the lookups return an empty list or null rather
 * than failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.EntityModel;

namespace RENNOTIX.Editor.Addons.EntitySmartView
{
    public static class StateEntitiesHelper
    {
        private const string STATE_ENT_PROP_HIERARCHY = "sm:mEntityHierarchy";
        private static List<string> stateControllerTypes;
        private static List<string> stateEntityTypes;

        /// <summary>
        /// Each list starts with one name. FindAllStatesInScene and GetFirstState consult
        /// stateEntityTypes, and FindStateControllersInScene consults stateControllerTypes, so
        /// adding a name here widens each of those lookups.
        /// </summary>
        static StateEntitiesHelper()
        {
            stateControllerTypes = new List<string>(1);
            stateControllerTypes.Add("ZStateControlEntity");

            stateEntityTypes = new List<string>(1);
            stateEntityTypes.Add("ZStateEntity");
        }

        public static IList<Entity> FindAllStatesInScene(Scene scene)
        {
            List<Entity> result = new List<Entity>();

            foreach (string t in stateEntityTypes)
                InternalFindAllEntityTypeInScene(scene, result, t);

            return result;
        }

        public static IList<Entity> FindStateControllersInScene(Scene scene)
        {
            List<Entity> result = new List<Entity>();
            foreach (string type in stateControllerTypes)
                InternalFindAllEntityTypeInScene(scene, result, type);
            return result;
        }

        /// <summary>
        /// Resolves each hierarchy child in stored order and drops references whose entity the
        /// scene no longer returns. For example, children 5, 9 and 12 with 9 deleted give entities
        /// 5 and 12.
        /// </summary>
        public static IList<Entity> GetStateEntities(Scene scene, Entity controller)
        {
            IList<Entity> result = new List<Entity>();
            SMTType sm = controller.EntityData.GetPropertyValue(STATE_ENT_PROP_HIERARCHY) as SMTType;
            if (sm == null)
                return result;

            IList<EntityReference> entIds = sm.GetPropertyValue("mChildren") as IList<EntityReference>;
            if (entIds == null)
                return result;

            foreach (EntityReference id in entIds)
            {
                Entity e = scene.FindEntity(id.entityID);
                if (e == null)
                    continue;

                result.Add(e);
            }

            return result;
        }

        /// <summary>
        /// Scans the controller's "childEntities_" references and returns the first resolved child
        /// whose Name is exactly "StateControlExecHelper".
        /// </summary>
        public static Entity FindStateForStateController(Scene scene, Entity controller)
        {
            IList<EntityReference> childIds = controller.EntityData.GetPropertyValue("childEntities_") as IList<EntityReference>;
            if (childIds == null)
                return null;

            foreach (EntityReference childId in childIds)
            {
                Entity e = scene.FindEntity(childId.entityID);
                if (e == null)
                    continue;

                if (e.Name == "StateControlExecHelper")
                    return e;
            }

            return null;
        }

        /// <summary>
        /// Returns the first candidate whose hierarchy IDs include state.ID, so candidate order
        /// decides the result if two controllers list the same state.
        /// </summary>
        public static Entity FindStateControllerForState(IEnumerable<Entity> stateControllerCandidates, Entity state)
        {
            if (state == null)
                return null;

            foreach (Entity controller in stateControllerCandidates)
            {
                IEnumerable<uint> entityIds = GetHierarchyEntityIds(controller);
                foreach (uint id in entityIds)
                {
                    if (id == state.ID)
                        return controller;
                }
            }

            return null;
        }

        /// <summary>
        /// The match is exact and case-sensitive. The view passes its "[None]" placeholder here,
        /// which gives null unless some controller has that name.
        /// </summary>
        public static Entity FindStateController(IEnumerable<Entity> stateControllerCandidates, string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            return (from entity in stateControllerCandidates where entity.Name == name select entity).FirstOrDefault();
        }

        /// <summary>
        /// Unlike GetStateEntities, the IDs are returned raw, including ones whose entity is gone.
        /// Missing data yields a fresh empty list, so callers can iterate without null checks.
        /// </summary>
        public static IEnumerable<uint> GetHierarchyEntityIds(Entity controller)
        {
            SMTType sm = controller.EntityData.GetPropertyValue(STATE_ENT_PROP_HIERARCHY) as SMTType;
            if (sm == null)
                return new List<uint>();

            IList<EntityReference> childRefs = sm.GetPropertyValue("mChildren") as IList<EntityReference>;
            if (childRefs == null)
                return new List<uint>();

            List<uint> result = new List<uint>();
            foreach (EntityReference r in childRefs)
                result.Add(r.entityID);

            return result;
        }

        public static Entity FindState(Scene scene, Entity controller, string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            var query = (from e in scene.Entities where e.Name == name select e);

            if (controller == null)
                return query.FirstOrDefault();

            // If we have a state controlling entity reference, filter the states by referenced states.
            IEnumerable<uint> entityIds = GetHierarchyEntityIds(controller);
            // Name matches are scanned in scene order, and the first one whose ID is in the
            // controller's hierarchy wins. For example, with two "Idle" entities of IDs 3 and 7
            // and a controller listing 7, the result is entity 7.
            foreach (Entity e in query)
            {
                foreach (uint id in entityIds)
                {
                    if (e.ID == id)
                    {
                        return e;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the hierarchy IDs in order and skips children whose short type display name is not
        /// in stateEntityTypes.
        /// </summary>
        public static Entity GetFirstState(Scene scene, Entity controller)
        {
            IEnumerable<uint> entityIds = GetHierarchyEntityIds(controller);
            foreach (uint id in entityIds)
            {
                Entity e = scene.FindEntity(id);
                if (e == null)
                    continue;

                if (stateEntityTypes.Contains(e.EntityType.GetShortDisplayName()))
                    return e;
            }
            return null;
        }

        public static IList<string> GetEntityNames(IEnumerable<Entity> entities)
        {
            List<string> res = new List<string>();
            foreach (Entity e in entities)
                res.Add(e.Name);
            return res;
        }

        /// <summary>
        /// The type string is used as a key into the scene's EntitiesByName dictionary, and that
        /// bucket is appended whole. A missing key adds nothing.
        /// </summary>
        private static void InternalFindAllEntityTypeInScene(Scene scene, IList<Entity> resultList, string type)
        {
            Dictionary<string, IList<Entity>> roots = scene.EntitiesByName;
            IList<Entity> es;
            if (!roots.TryGetValue(type, out es))
                return;

            foreach (var e in es)
                resultList.Add(e);
        }
    }
}
