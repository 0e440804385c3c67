/*
 * Answers property and spatial queries about template entities. It first expands each entity one
 * level with a SceneExpander and caches the expanded copy by entity ID. A property lookup reads
 * the expanded entity's own value. If that value is missing or of the wrong type, it falls back to
 * the default declared by the entity's EntityType, which is also cached per type resource.
 * Interface checks look at the root parameters of the type resources, then follow
 * exposed-interface references into child entities. Dependencies found while expanding collect in
 * one set shared by every expansion this instance makes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityTemplate
{
	public class EntityTemplateUtilMinimumTypes : EntityTemplateUtilBase
	{
		private readonly PropertyInfoHelper propertyInfoHelper;
		/// <summary>
		/// Passed to every ExpandEntityNonRecursive call, so it gathers entries across all entities
		/// expanded through this instance.
		/// </summary>
		private readonly HashSet<ResourceID> dynamicDependencies = new HashSet<ResourceID>();
		private readonly Set<ResourceID> dynamicPropertyTypeDependencies = new Set<ResourceID>();
		private readonly SceneExpander sceneExpander = new SceneExpander();
		/// <summary>
		/// A null result from PackerUtility.LoadEntityType is stored like any other, so each type
		/// resource is loaded at most once.
		/// </summary>
		private readonly Dictionary<ResourceID, EntityType> loadedEntityTypes = new Dictionary<ResourceID, EntityType>();
		private readonly Dictionary<EntityID, EntityData> entityIdToExpandedEntityMap = new Dictionary<EntityID, EntityData>();

		public EntityTemplateUtilMinimumTypes(EntityData root) : base(root)
		{
			propertyInfoHelper = new PropertyInfoHelper(dynamicPropertyTypeDependencies);
			// Indexes every entity under the root, at any depth, by ID; ToDictionary throws if two
			// entities share an ID.
			CollectionUtil.AddRange<KeyValuePair<EntityID, EntityData>>(entityIdToEntityMap, root.AllEntitiesRecursive.ToDictionary(entityData => entityData.ID));
		}

		public Dictionary<EntityID, EntityData> EntityIdToExpandedEntityMap
		{
			get { return entityIdToExpandedEntityMap; }
		}

		public IEnumerable<EntityData> AllEntities
		{
			get { return entityIdToEntityMap.Values; }
		}

		/// <summary>
		/// Expands only the given entity, not its children. A cached entry is returned whatever the
		/// flag says. With addToCache false a fresh expansion is made on each call until some other
		/// call caches one.
		/// </summary>
		public EntityData GetExpandedEntity(EntityData entityData, bool addToCache = true)
		{
			EntityData expandedEntity;
			if (!entityIdToExpandedEntityMap.TryGetValue(entityData.ID, out expandedEntity))
			{
				expandedEntity = sceneExpander.ExpandEntityNonRecursive(entityData, dynamicDependencies, true);
				if (addToCache)
				{
					AddExpandedEntityToCache(entityData, expandedEntity);
				}
			}
			return expandedEntity;
		}

		public bool HasCachedExpandedEntityData(EntityData entityData)
		{
			return entityIdToExpandedEntityMap.ContainsKey(entityData.ID);
		}

		/// <summary>
		/// The first expansion stored for an ID wins; later calls for the same ID leave the
		/// existing entry in place.
		/// </summary>
		public void AddExpandedEntityToCache(EntityData entityData, EntityData expandedEntityData)
		{
			if (!HasCachedExpandedEntityData(entityData))
			{
				entityIdToExpandedEntityMap.Add(entityData.ID, expandedEntityData);
			}
		}

		/// <summary>
		/// Scene entities always fail. Otherwise the explicit value on the expanded entity is tried
		/// first, then the type's default from PropertyInfoHelper. For example, if T is string and
		/// the entity holds an int, the lookup moves on to the default rather than failing at once.
		/// </summary>
		public override bool TryGetPropertyValue<T>(EntityData entity, string propertyName, out T value)
		{
			if (entity is EntitySceneData)
			{
				value = default(T);
				return false;
			}

			EntityData expandedEntity = GetExpandedEntity(entity, true);
			object propertyValue;
			if (expandedEntity.TryGetPropertyValue(propertyName, out propertyValue) && propertyValue is T)
			{
				value = (T)propertyValue;
				return true;
			}

			EntityType entityType = GetLoadedEntityType(expandedEntity);
			if (entityType == null)
			{
				value = default(T);
				return false;
			}

			PropertyInfo propertyInfo;
			if (!entityType.TryGetPropertyInfo(propertyName, out propertyInfo))
			{
				value = default(T);
				return false;
			}

			propertyValue = propertyInfoHelper.GetDefaultValue(propertyInfo);
			if (propertyValue is T)
			{
				value = (T)propertyValue;
				return true;
			}

			value = default(T);
			return false;
		}

		protected override bool IsSpatial(EntityData entity)
		{
			EntityData expandedEntity = GetExpandedEntity(entity, true);
			// The name check on the type resources needs no type load; the EntityType is loaded
			// and its SupportedTypes searched only when that check fails.
			if (ExpandedEntitySupportsInterfaceNoType(expandedEntity, "ZSpatialEntity"))
			{
				return true;
			}
			EntityType entityType = GetLoadedEntityType(expandedEntity);
			return entityType != null && entityType.SupportedTypes.Contains("ZSpatialEntity");
		}

		public bool ExpandedEntitySupportsInterfaceNoType(EntityData expandedEntityData, string interfaceName)
		{
			IEnumerable<ResourceID> typeResources;
			// An aspect type resource is split into its list of types and each is checked; any
			// other resource is checked alone.
			if (AspectUtil.IsAspectTypeResource(expandedEntityData.TypeResource))
			{
				typeResources = AspectUtil.GetTypeList(expandedEntityData.TypeResource, true);
			}
			else
			{
				typeResources = new ResourceID[] { expandedEntityData.TypeResource };
			}

			foreach (ResourceID typeResource in typeResources)
			{
				string rootParameters = typeResource.InnermostSourceResourceID.RootParameters;
				if (!string.IsNullOrEmpty(rootParameters))
				{
					// Only the text before the first dot is compared, ignoring case:
					// "ZSpatialEntity.Foo" matches "zspatialentity". A dot at index 0 keeps the
					// whole string.
					int dotIndex = rootParameters.IndexOf('.');
					string typeName = dotIndex > 0 ? rootParameters.Substring(0, dotIndex) : rootParameters;
					if (typeName.Equals(interfaceName, StringComparison.OrdinalIgnoreCase))
					{
						return true;
					}
				}
			}

			EntityReference exposedReference;
			if (!expandedEntityData.ExposedInterfaces.TryGetValue(interfaceName, out exposedReference))
			{
				return false;
			}

			// The exposed entity is looked up among this entity's children and expanded without
			// caching. The recursion then follows any chain of exposed interfaces.
			EntityData exposedEntity = expandedEntityData.FindChild(exposedReference.entityID);
			if (exposedEntity == null)
			{
				return false;
			}

			EntityData expandedExposedEntity = GetExpandedEntity(exposedEntity, false);
			return ExpandedEntitySupportsInterfaceNoType(expandedExposedEntity, interfaceName);
		}

		/// <summary>
		/// Keyed by type resource, so entities that share a type share one load.
		/// </summary>
		private EntityType GetLoadedEntityType(EntityData entity)
		{
			EntityType entityType;
			if (loadedEntityTypes.TryGetValue(entity.TypeResource, out entityType))
			{
				return entityType;
			}
			entityType = PackerUtility.LoadEntityType(entity.TypeResource);
			loadedEntityTypes.Add(entity.TypeResource, entityType);
			return entityType;
		}
	}
}
