/*
 * Declares resource IDs for known types of several game modules as static fields, and builds a
 * case-insensitive map from each ID's type name back to the ID. Util's static constructor reflects
 * over the public static fields of a fixed list of holder classes. A ResourceID field added to a
 * registered holder therefore becomes findable by GetResourceID with no further code, while
 * holders left off the list are not indexed. Util also recognises the hashed-string type IDs
 * declared in Base.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RENNOTIX.Tools.G2Utility.TypeIDs
{
    /// <summary>
    /// Not registered in Util, so these IDs are reachable only as fields, not through
    /// GetResourceID.
    /// </summary>
    public static class GameObjectsEntities
    {
        // Main module

        public static readonly ResourceID HackableAspectType = new ResourceID("[modules:/game.objects.moduleinfo?ZHackableAspect.class].entitytype");
        public static readonly ResourceID HackableAspectTypeInfo = new ResourceID("[modules:/game.objects.moduleinfo?ZHackableAspect.class].pc_typeinfo");
    }

    /// <summary>
    /// Also not registered in Util.
    /// </summary>
    public static class GameAIEntities
    {
        // game.ai module

        public static readonly ResourceID SEARCHPOINT_TYPE_RESOURCE = new ResourceID("[modules:/game.ai.moduleinfo?ZMetaSearchpointEntity.class].entitytype");
        public static readonly ResourceID WAYPOINT_TYPE_RESOURCE = new ResourceID("[modules:/game.ai.moduleinfo?ZWaypointEntity.class].entitytype");
        public static readonly ResourceID WAYPOINT_SET_TYPE_RESOURCE = new ResourceID("[modules:/game.ai.moduleinfo?ZWaypointSetEntity.class].entitytype");
        public static readonly ResourceID PATROL_CONFIGURATION_TYPE_RESOURCE = new ResourceID("[modules:/game.ai.moduleinfo?ZPatrolConfiguration.class].entitytype");
    }


    /// <summary>
    /// Registered in Util; the field names play no part in the lookup, which keys on each ID's
    /// TypeName.
    /// </summary>
    public static class GameMetricsEntities
    {
        // main module

        public static readonly ResourceID DropObjectMethod = new ResourceID("[modules:/game.metrics.moduleinfo?MetricDropObjectMethod.EDropMethod.class].pc_typeinfo");
        public static readonly ResourceID AlertMethod = new ResourceID("[modules:/game.metrics.moduleinfo?MetricAlertMethod.EAlertMethod.class].pc_typeinfo");
        public static readonly ResourceID RemoteAccessMethod = new ResourceID("[modules:/game.metrics.moduleinfo?MetricRemoteAccessMethod.EMethod.class].pc_typeinfo");
        public static readonly ResourceID NeutralizeState = new ResourceID("[modules:/game.metrics.moduleinfo?MetricNeutralizeState.EState.class].pc_typeinfo");
        public static readonly ResourceID CharacterThreat = new ResourceID("[modules:/game.metrics.moduleinfo?MetricCharacterThreat.EThreat.class].pc_typeinfo");
        public static readonly ResourceID MetricActionType = new ResourceID("[modules:/game.metrics.moduleinfo?MetricActionType.EType.class].pc_typeinfo");
        public static readonly ResourceID MetricConsumableAction = new ResourceID("[modules:/game.metrics.moduleinfo?MetricConsumableAction.EAction.class].pc_typeinfo");
        public static readonly ResourceID HitPointsAmount = new ResourceID("[modules:/game.metrics.moduleinfo?MetricHitPointsAmount.EAmount.class].pc_typeinfo");
        public static readonly ResourceID ConversationType = new ResourceID("[modules:/game.metrics.moduleinfo?MetricConversationType.EType.class].pc_typeinfo");
        public static readonly ResourceID ConversationResult = new ResourceID("[modules:/game.metrics.moduleinfo?MetricConversationResult.EResult.class].pc_typeinfo");

        // game.actors

        public static readonly ResourceID DamageType = new ResourceID("[modules:/game.actors.moduleinfo?DamageType.EType.class].pc_typeinfo");
        public static readonly ResourceID InflictionType = new ResourceID("[modules:/game.actors.moduleinfo?DamageInflictionMethod.EMethod.class].pc_typeinfo");

        // game main

        public static readonly ResourceID RemoteAccessNode = new ResourceID("[modules:/game.main.moduleinfo?ZRemoteAccessNode.ETargetType.class].pc_typeinfo");
        public static readonly ResourceID WeaponShootingMode = new ResourceID("[modules:/game.main.moduleinfo?weaponshootingmode.EShootingMode.class].pc_typeinfo");
        public static readonly ResourceID InventoryClass = new ResourceID("[modules:/game.main.moduleinfo?InventoryUtils.EInventoryClass.class].pc_typeinfo");
        /// <summary>
        /// These two point into the game.core and runtime.onlinesuite modules, not game.main.
        /// </summary>
        public static readonly ResourceID BulletType = new ResourceID("[modules:/game.core.moduleinfo?eGameMaterialDescriptor_BulletType.class].pc_typeinfo");
        public static readonly ResourceID LaserbeamState = new ResourceID("[modules:/runtime.onlinesuite.moduleinfo?MetricLaserbeamState.EState.class].pc_typeinfo");

        // game.ai
        public static readonly ResourceID SituationType = new ResourceID("[modules:/game.ai.moduleinfo?ESituationType.class].pc_typeinfo");
    }

    public static class Util
    {
        // ctor

        static Util()
        {
            // OrdinalIgnoreCase makes type names that differ only in case share one entry.
            m_typenameMapping = new Dictionary<string, ResourceID>(global::System.StringComparer.OrdinalIgnoreCase);

            // BASE

            AddModule(typeof(Base));
            // System here is a holder type in scope, not the framework namespace, which is why
            // this file writes global::System for the latter.
            AddModule(typeof(System));

            // ENTITY SYSTEM

            AddModule(typeof(RuntimeEntity));
            AddModule(typeof(RuntimePhysics));
            AddModule(typeof(RuntimeAnimation));
            AddModule(typeof(RuntimeSound));
            AddModule(typeof(RuntimeRender));
            AddModule(typeof(RuntimeSequence2));

            // metrics stuff

            AddModule(typeof(GameMetricsEntities));
        }

        /// <summary>
        /// Compares against Base's two hashed-string IDs; caseInsensitive is cleared first so it is
        /// defined on every path. For example, CaseInsensitiveHashedStringID gives true and true,
        /// HashedStringID gives true and false, and any other ID gives false and false.
        /// </summary>
        public static bool IsHashedString(ResourceID resID, out bool caseInsensitive)
        {
            caseInsensitive = false;

            if (resID == Base.HashedStringID)
                return true;
            if (resID == Base.CaseInsensitiveHashedStringID)
            {
                caseInsensitive = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same scheme as IsHashedString, for the two array IDs.
        /// </summary>
        public static bool IsHashedStringArray(ResourceID resID, out bool caseInsensitive)
        {
            caseInsensitive = false;

            if (resID == Base.HashedStringArrayID)
                return true;
            if (resID == Base.CaseInsensitiveHashedStringArrayID)
            {
                caseInsensitive = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Case is ignored; an unknown name yields ResourceID.Empty instead of throwing, while a
        /// null name makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public static ResourceID GetResourceID(string typename)
        {
            if (m_typenameMapping.TryGetValue(typename, out ResourceID id))
                return id;
            return ResourceID.Empty;
        }

        // helpers

        private static void AddModule(global::System.Type type)
        {
            // Takes each public static field's value, keeps only those that are ResourceID
            // instances via OfType, and files each under its TypeName; fields of other types in
            // the holder are ignored.
            type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(field => field.GetValue(null))
                .OfType<ResourceID>()
                .Run(x => m_typenameMapping[x.TypeName] = x);
        }

        // member data

        private static Dictionary<string, ResourceID> m_typenameMapping;
    }
}
