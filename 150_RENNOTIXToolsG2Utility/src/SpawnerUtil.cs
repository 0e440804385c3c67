/*
 * Builds and takes apart the resource ids that stand for spawner entity types. A spawner id is
 * derived from one of two dummy template resources, with the base entity type and a SpawnerType
 * name packed into its "entitytype" parameter string. IsSpawnerTypeResource recognises such ids,
 * and GetBaseTypeResource and GetSpawnerType read back the first and second parameters.
 * GetRuntimeType maps each SpawnerType to the engine class resource used at run time.
 */
using System;
using System.Security;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
    public static class SpawnerUtil
    {
        /// <summary>
        /// The two dummy templates mark the two spawner id variants; ReplaceBaseTypeResource and
        /// IsSpawnerTypeResource tell them apart by comparing against these fields.
        /// </summary>
        public static readonly ResourceID spawnerDummyResource = new ResourceID("assembly:/_g2_assets/templates/spawnerdummy.spawn");
        public static readonly ResourceID spawnerOnlyDummyResource = new ResourceID("assembly:/_g2_assets/templates/spawnerdummy.spawnonly");

        public static readonly ResourceID spawnerClassResource = new ResourceID("modules:/game.core.moduleinfo?ZGameSpawnerEntity.class");
        public static readonly ResourceID dynamicEntityClassResource = new ResourceID("modules:/game.core.moduleinfo?ZDynamicEntity.class");
        public static readonly ResourceID activatableDynamicEntityClassResource = new ResourceID("modules:/game.core.moduleinfo?ZActivatableDynamicEntity.class");
        public static readonly ResourceID poolEntityClassResource = new ResourceID("modules:/game.core.moduleinfo?ZPoolSpawnerEntity.class");

        public static readonly string scriptedReferencePropertyName = "Scripted Reference";
        public static readonly string SPAWNERDATAPROPERTY_ATTRIBUTE = "SPAWNERDATAPROPERTY";

        public static readonly string spawnerNameTag = "Spawner_Resource_ID";
        public static readonly string spawnerDataPropertyName = "DATA_SPAWNER_RESOURCE_ID";

        /// <summary>
        /// For example, SpawnerType.Pool gives "SpawnerType_Pool".
        /// </summary>
        public static string GetFactoryName(SpawnerType type)
        {
            return "SpawnerType_" + type.ToString();
        }

        /// <summary>
        /// Keeps both the spawner type and the template variant of the given id and swaps only the
        /// base type. Any id whose source is not spawnerDummyResource is rebuilt from the
        /// spawn-only template.
        /// </summary>
        public static ResourceID ReplaceBaseTypeResource(ResourceID spawnerResourceId, ResourceID baseTypeResourceId)
        {
            var type = GetSpawnerType(spawnerResourceId);
            if (spawnerResourceId.SourceResourceID == spawnerDummyResource)
            {
                return CreateSpawnerResourceID(baseTypeResourceId, type);
            }
            else
            {
                return CreateSpawnerOnlyResourceID(baseTypeResourceId, type);
            }
        }

        public static ResourceID CreateEmptySpawnerResourceID(SpawnerType type)
        {
            // The parameter string starts with a bare comma, so the base type part is empty and
            // the spawner type still comes second.
            return spawnerDummyResource.CreateDerivedResourceID("entitytype", "," + type.ToString());
        }

        public static ResourceID CreateSpawnerResourceID(ResourceID baseType, SpawnerType type)
        {
            // use "spawnerDummyResource" 
            return spawnerDummyResource.CreateDerivedResourceID("entitytype", baseType.AsString() + "," + type);
        }

        public static ResourceID CreateSpawnerOnlyResourceID(ResourceID baseType, SpawnerType type)
        {
            // use "spawnerOnlyDummyResource"
            return spawnerOnlyDummyResource.CreateDerivedResourceID("entitytype", baseType.AsString() + "," + type);
        }

        public static bool IsSpawnerTypeResource(ResourceID id)
        {
            // The null check comes first, so a null id gives false instead of throwing.
            return id != null && id.IsDerived && (id.SourceResourceID == spawnerDummyResource || id.SourceResourceID == spawnerOnlyDummyResource);
        }

        public static ResourceID GetBaseTypeResource(ResourceID spawnerType)
        {
            G2Debug.Assert(IsSpawnerTypeResource(spawnerType), "Invalid spawner resource specified!");
            // An id with no parameters has no base type, so ResourceID.Empty is returned.
            if (spawnerType.Parameters.Count > 0)
            {
                return new ResourceID(spawnerType.Parameters[0]);
            }
            else
            {
                return ResourceID.Empty;
            }
        }

        public static SpawnerType GetSpawnerType(ResourceID spawnerType)
        {
            G2Debug.Assert(IsSpawnerTypeResource(spawnerType), "Invalid spawner resource specified!");
            // Spawner is the result when the id has fewer than two parameters.
            var type = SpawnerType.Spawner;
            if (spawnerType.Parameters.Count > 1)
            {
                // Parses the second parameter ignoring case, so "pool" and "Pool" both give
                // SpawnerType.Pool.
                Enum.TryParse<SpawnerType>(spawnerType.Parameters[1], true /*ignoreCase*/, out type);
            }
            return type;
        }

        public static ResourceID GetRuntimeType(SpawnerType type)
        {
            switch (type)
            {
                case SpawnerType.Spawner:
                    return spawnerClassResource.CreateDerivedResourceID("entitytype");
                case SpawnerType.DynamicEntity:
                    return dynamicEntityClassResource.CreateDerivedResourceID("entitytype");
                case SpawnerType.ActivatableDynamicEntity:
                    return activatableDynamicEntityClassResource.CreateDerivedResourceID("entitytype");
                case SpawnerType.Pool:
                    return poolEntityClassResource.CreateDerivedResourceID("entitytype");
                // Any SpawnerType other than these four fails the debug assert and yields null,
                // which callers must handle.
                default:
                    G2Debug.Assert(false, "G2Debug.Assert(false);");
                    return null;
            }
        }
    }
}
