/*
 * Builds lookup tables over an entity template tree and answers queries about it: per-entity
 * property values (own, defaulted or exposed from children), spatial status and transform parents,
 * interface and contract support, pin resolution and resource dependencies. The constructor runs
 * the indexing in a fixed order. Index fills the id, type and info maps top-down. IndexProperties
 * then fills property values bottom-up, so a parent's exposed properties can read its children's
 * cached values. Spatial detection reads those properties, and a last pass reports exposed
 * properties whose sources disagree in type. BuildReferenceGraph turns references, exposings, pin
 * connections and subsets into a directed graph, which DetectCyclicReference walks for cycles and
 * CreatedSortedList orders so each entity follows everything it has an edge to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityTemplate {
  /// <summary>
  /// All caches are filled once by the constructor; later queries read the caches, and
  /// SetPropertyValue updates both the cache and the EntityData so they stay in step.
  /// </summary>
  public class EntityTemplateUtil : EntityTemplateUtilBase {
    private readonly PropertyInfoHelper propertyInfoHelper;
    private readonly Dictionary<ResourceID, EntityType> entityTypes;
    private readonly IErrorContext context;
    /// <summary>
    /// When true, Index, IndexProperties and GetEntityType throw for an entity whose type is absent
    /// from entityTypes; when false, Index and GetEntityType carry on without the type and
    /// IndexProperties reports an error instead.
    /// </summary>
    private readonly bool failOnMissingTypes;

    /// <summary>
    /// Groups entities by type resource; one key maps to every entity of that type, which
    /// GetEntitiesOfType and FindEntitiesSupportingType enumerate.
    /// </summary>
    private readonly MultiMap<ResourceID, EntityData> typeIDToEntityDataMap = new MultiMap<ResourceID, EntityData>();
    /// <summary>
    /// Holds an entry for every entity indexed under the root, so lookups by indexer assume the
    /// entity belongs to this tree.
    /// </summary>
    private readonly Dictionary<EntityData, EntityInfo> entityDataToInfoMap = new Dictionary<EntityData, EntityInfo>();
    private readonly EntityContractUtil contractUtil = new EntityContractUtil();

    public EntityTemplateUtil(EntityData root, Dictionary<ResourceID, EntityType> entityTypes, PropertyInfoHelper propertyInfoHelper, IErrorContext context, bool failOnMissingTypes) : base(root) {
      this.propertyInfoHelper = propertyInfoHelper;
      this.entityTypes = entityTypes;
      this.context = context;
      this.failOnMissingTypes = failOnMissingTypes;

      // Index must run first: IndexProperties and DetectSpatial look up the entries it creates,
      // and exposed properties are resolved through the id map it fills.
      Index(root);
      IndexProperties(root);
      // Needs the property tables from IndexProperties, since spatial detection checks for
      // m_eidParent and m_mTransform entries.
      RecursivelyDetectSpatial(root);
      CheckForExposedPropertyTypeConsistency(root, entityTypes, context);
    }

    /// <summary>
    /// For each exposed property of each descendant, collects the data type id of every property
    /// the exposing resolves to, and reports the exposed property when more than one distinct id
    /// turns up. Sources whose entity can't be found, whose type is unknown or whose type lacks the
    /// named property are skipped rather than reported.
    /// </summary>
    public void CheckForExposedPropertyTypeConsistency(EntityData root, Dictionary<ResourceID, EntityType> entityTypes, IErrorContext context) {
      foreach (EntityData entity in root.ChildrenRecursive) {
        foreach (ExposedPropertyInfo exposedPropertyInfo in entity.ExposedPropertyInfos) {
          var set = new HashSet<ResourceID>();
          string name = exposedPropertyInfo.Name;
          var foundPropertyRefs = entity.ResolveExposedPropertyReferences(name, data => entityTypes.GetValueOrDefault(data.TypeResource));
          foreach (PropertyReferenceData propertyReferenceData in foundPropertyRefs) {

            // Inside a scene the referenced entity is searched scene-wide; without a scene, only
            // among this entity's children.
            EntityData referencedEntity = entity.Scene == null ? entity.FindChild(propertyReferenceData.entityID) : entity.Scene.FindEntity(propertyReferenceData.entityID);
            EntityType entityType;
            if (referencedEntity == null || !entityTypes.TryGetValue(referencedEntity.TypeResource, out entityType) || entityType == null || !entityType.HasPropertyInfo(propertyReferenceData.propertyName))
              continue;

            PropertyInfo propInfo = entityType.GetPropertyInfo(propertyReferenceData.propertyName);
            set.Add(propInfo.DataTypeID);
          }

          // Example: sources of types A and B give a set of two ids and an error listing both; two
          // sources of the same type collapse to one id and pass.
          if (set.Count > 1)
            context.ReportError(String.Format("The type of exposed property {0} on entity {1} is ambiguous. (source types: {2})", exposedPropertyInfo.Name, entity.Path, String.Join(", ", set.Select(id => id.ToString()).ToArray())));
        }
      }
    }

    /// <summary>
    /// Stays unset until BuildReferenceGraph assigns it; each call to that method builds a new one.
    /// </summary>
    public EntitySubsetUtil SubsetUtil { get; private set; }
    public EntityContractUtil ContractUtil { get { return contractUtil; } }


    /// <summary>
    /// Reads the scene resource with its includes and picks the template root. With empty root
    /// parameters the scene must have exactly one child, which is returned. Otherwise the name
    /// taken from the root parameters selects a child case-insensitively, and null is returned when
    /// none matches. Include resources are added to dependencies when a set is given.
    /// </summary>
    public static EntityData LoadTemplateRoot(ResourceID sourceID, ISet<ResourceID> dependencies) {
      EntitySceneData sceneRoot;
      SceneReadingContext sceneReadingContext;
      try {
        sceneReadingContext = new SceneReadingContext();
        EntityModelSerialization.ReadWithIncludes(sourceID, sceneReadingContext);
        sceneRoot = sceneReadingContext.SceneRoot;

        if (dependencies != null)
          dependencies.AddRange(sceneReadingContext.AllIncludeResources);
      } catch (SerializationException e) {
        // Only serialization failures are wrapped; the message names the resource's root.
        throw new ApplicationException(String.Format("Invalid scene: {0}", sourceID.Root), e);
      }

      if (sourceID.RootParameters == "") {
        if (sceneRoot.ChildCount != 1)
          throw new ApplicationException(String.Format("Multiple template root in resource without root parameters: {0}", sourceID));
        return sceneRoot.Children.FirstOrDefault();
      }

      // Drops the first character and everything from the last '.' on; for example "?Door.x" has
      // its last '.' at index 5, giving Substring(1, 4) = "Door".
      string path = sourceID.RootParameters.Substring(1, sourceID.RootParameters.LastIndexOf('.') - 1);

      EntityData found = null;
      foreach (EntityData subEntity in sceneRoot.Children) {
        if (subEntity.Name.ToLower() == path.ToLower()) {
          // Names are compared lower-cased, so "Door" and "door" count as the same name and throw.
          if (found != null)
            throw new ApplicationException(String.Format("Multiple template root in resource have same name: {0}", sourceID));
          found = subEntity;
        }
      }
      return found;
    }

    /// <summary>
    /// Collects the type resource of every entity whose type has no entry, or a null entry, in
    /// entityTypes; the set keeps each such type once.
    /// </summary>
    public static Set<ResourceID> GetMissingEntityTypes(EntityData root, Dictionary<ResourceID, EntityType> entityTypes) {
      var missingEntityTypes = new Set<ResourceID>();

      EntityType entityType;
      foreach (EntityData entity in root.AllEntitiesRecursive) {
        if (!entityTypes.TryGetValue(entity.TypeResource, out entityType) || entityType == null)
          missingEntityTypes.Add(entity.TypeResource);
      }
      return missingEntityTypes;
    }

    /// <summary>
    /// Collects first and removes afterwards, so the recursive enumeration isn't changed while it
    /// runs. A removed root is an error unless it has the scene type; other removals are warnings,
    /// and nothing is reported when context is null.
    /// </summary>
    public static void RemoveEntitiesWithMissingType(EntityData root, Dictionary<ResourceID, EntityType> entityTypes, IErrorContext context) {
      var remove = new List<EntityData>();
      EntityType entityType;
      foreach (EntityData entity in root.AllEntitiesRecursive) {
        if (!entityTypes.TryGetValue(entity.TypeResource, out entityType) || entityType == null)
          remove.Add(entity);
      }

      bool isSceneType;
      foreach (EntityData entity in remove) {
        RemoveEntityFromParent(entity);
        if (context != null) {
          if (entity == root) {
            isSceneType = entity.TypeResource == EntityType.SCENE_TYPE_RESOURCE;
            if (!isSceneType)
              context.ReportError("Root entity removed due to missing entity type!");
          } else
            context.ReportMessage("Warning: " + entity.Name + " removed due to missing entity type.");
        }
      }
    }


    /// <summary>
    /// Before detaching the child, strips the parent's pin connections that touch it and every
    /// exposed interface and exposed entity pointing at its id, so the parent keeps no references
    /// to the removed entity. Names are gathered into lists first because the parent's dictionaries
    /// can't be changed while they are enumerated.
    /// </summary>
    private static void RemoveEntityFromParent(EntityData entity) {
      EntityData parent = entity.Parent;
      if (parent == null) return;
      List<PinConnectionData> connectionsToFromEntity = new List<PinConnectionData>(parent.GetPinConnectionsToFromEntity(entity));
      parent.RemovePinConnections(connectionsToFromEntity);

      var toRemove = new List<string>();
      foreach (var exposedInterface in parent.ExposedInterfaces)
        if (exposedInterface.Value.entityID == entity.ID)
          toRemove.Add(exposedInterface.Key);

      foreach (string name in toRemove)
        parent.RemoveExposedInterface(name);

      var names = new List<string>();
      foreach (var exposedEntity in parent.ExposedEntities)
        if (exposedEntity.Value.entityID == entity.ID)
          names.Add(exposedEntity.Key);

      foreach (string name in names)
        parent.RemoveExposedEntity(name);

      parent.RemoveChild(entity, true);
    }


    /// <summary>
    /// Fills the spatial flag for the entity and its whole subtree; every entity must already be
    /// indexed with its properties.
    /// </summary>
    private void RecursivelyDetectSpatial(EntityData entity) {
      entityDataToInfoMap[entity].spatial = DetectSpatial(entity);
      foreach (EntityData child in entity.Children)
        RecursivelyDetectSpatial(child);
    }

    /// <summary>
    /// Walks up the parents, prefixing each name, so Lamp under Room under Level gives
    /// "Level/Room/Lamp"; the topmost entity's name is included.
    /// </summary>
    public string GetPath(EntityData entity) {
      string path = entity.Name;
      while ((entity = entity.Parent) != null)
        path = string.Format("{0}/{1}", entity.Name, path);
      return path;
    }

    /// <summary>
    /// The EntityData is changed before the cache; the cache indexer throws for a property that
    /// wasn't indexed on this entity, after the EntityData has already been written.
    /// </summary>
    public void SetPropertyValue(EntityData entity, string propertyName, object value) {
      entity.SetPropertyValue(propertyName, value);
      var properties = entityDataToInfoMap[entity].properties;
      properties[propertyName].value = value;
    }

    public void SetTransformParent(EntityData entity, EntityData parent) {
      // Stores a reference to the parent's id in m_eidParent, the property that GetTransformParent
      // and spatial detection read.
      SetPropertyValue(entity, "m_eidParent", new EntityReference(parent.ID));
    }

    public object GetPropertyValue(EntityData entity, string propertyName) {
      EntityInfo.Property property;
      // Reads only the cache, so null comes back both for properties the entity doesn't define and
      // for ones whose value is null.
      return entityDataToInfoMap[entity].properties.TryGetValue(propertyName, out property) ? property.value : null;
    }

    /// <summary>
    /// Follows a chain of exposed-entity references until one points directly at an entity (empty
    /// exposedEntity). If the entity itself exposes the name, that exposing must be spatial and the
    /// walk continues with its target. If only the entity's type declares it, the reference is
    /// returned unchanged once the type's exposing is confirmed spatial. Returns null when an id
    /// isn't indexed, the name is unknown or an exposing isn't spatial.
    /// </summary>
    public EntityReference ResolveReferenceToExposedEntity(EntityReference reference) {
      while (reference.exposedEntity != "") {
        EntityData entity;
        if (!entityIdToEntityMap.TryGetValue(reference.entityID, out entity))
          return null;

        EntityReference nextReference;
        if (entity.ExposedEntities.TryGetValue(reference.exposedEntity, out nextReference)) {
          if (!IsExposedEntitySpatial(entity.GetExposedEntityInfo(reference.exposedEntity)))
            return null;
          reference = nextReference;
        } else {
          // The indexer throws when the entity's type is absent from entityTypes.
          EntityType entityType = entityTypes[entity.TypeResource];
          if (!entityType.HasExposedEntityInfo(reference.exposedEntity))
            return null;
          if (!IsExposedEntitySpatial(entityType.GetExposedEntityInfo(reference.exposedEntity)))
            return null;
          return reference;
        }
      }
      return reference;
    }

    /// <summary>
    /// An exposing counts as spatial when its upheld contract conforms to the Spatial contract.
    /// </summary>
    private bool IsExposedEntitySpatial(ExposedEntityInfo exposedEntityInfo) {
      return contractUtil.ContractConformsToContract(exposedEntityInfo.UpheldContract, "Spatial", propertyInfoHelper.GetDataDynamicType);
    }

    /// <summary>
    /// Succeeds only for a cached value that is non-null and of type T; "is" is false for null, so
    /// a null value yields default(T) and false.
    /// </summary>
    public override bool TryGetPropertyValue<T>(EntityData entity, string propertyName, out T value) {
      object rawValue = GetPropertyValue(entity, propertyName);
      if (rawValue is T) {
        value = (T)rawValue;
        return true;
      } else {
        value = default(T);
        return false;
      }
    }

    /// <summary>
    /// Returns null when m_eidParent is missing or isn't an EntityReference; otherwise returns the
    /// reference resolved through any exposed-entity chain.
    /// </summary>
    public EntityReference GetTransformParent(EntityData entity) {
      EntityReference reference;
      return this.TryGetPropertyValue(entity, "m_eidParent", out reference) ? ResolveReferenceToExposedEntity(reference) : null;
    }

    /// <summary>
    /// Multiplies the entity's object-to-parent transform by each ancestor's from
    /// GetTransformParentEntityData until that returns null, keeping the child on the left: C under
    /// B under A gives C * B * A.
    /// </summary>
    public Matrix43 GetWorldTransformDirect(EntityData entity) {
      Matrix43 result = GetObjectToParentTransform(entity);
      while ((entity = GetTransformParentEntityData(entity)) != null)
        result = result * GetObjectToParentTransform(entity);
      return result;
    }

    public IEnumerable<EntityData> GetEntitiesOfType(ResourceID type) {
      return typeIDToEntityDataMap[type];
    }

    /// <summary>
    /// Lazily yields the entities whose type lists typeName among its supported types; types
    /// missing from entityTypes are skipped.
    /// </summary>
    public IEnumerable<EntityData> FindEntitiesSupportingType(string typeName) {
      foreach (ResourceID resourceID in typeIDToEntityDataMap.Keys) {
        EntityType entityType;
        if (entityTypes.TryGetValue(resourceID, out entityType) && entityType.SupportedTypes.Contains(typeName))
          foreach (EntityData entity in typeIDToEntityDataMap[resourceID])
            yield return entity;
      }
    }

    public IEnumerable<ResourceID> GetEntityTypes() {
      return typeIDToEntityDataMap.Keys;
    }

    /// <summary>
    /// The root counts as spatial whatever its own properties say.
    /// </summary>
    protected override bool IsSpatial(EntityData entity) {
      return entity == Root || entityDataToInfoMap[entity].spatial;
    }

    /// <summary>
    /// Depth-first; stops at the first spatial entity found.
    /// </summary>
    public bool IsSpatialOrHasSpatialChildren(EntityData entity) {
      if (entity == null) return false;
      if (IsSpatial(entity)) return true;
      foreach (EntityData child in entity.Children)
        if (IsSpatialOrHasSpatialChildren(child))
          return true;
      return false;
    }

    /// <summary>
    /// Starts below root; root serves as the fallback transform parent only when it is spatial.
    /// </summary>
    public void RecursivelyResolveTransformParentPropertiesOnChildren(EntityData root) {
      EntityData lastKnownSpatial = IsSpatial(root) ? root : null;
      foreach (EntityData child in root.Children)
        RecursivelyResolveTransformParentProperties(child, lastKnownSpatial);
    }

    /// <summary>
    /// Assigns m_eidParent on spatial entities in tree order. A value aliased from the tree
    /// parent's own m_eidParent wins. Otherwise the stored reference is resolved, and a failed
    /// resolution or a Null reference falls back to the nearest spatial ancestor passed down as
    /// lastKnownSpatial. Non-spatial entities are left alone, but their children still recurse with
    /// the same fallback.
    /// </summary>
    private void RecursivelyResolveTransformParentProperties(EntityData entity, EntityData lastKnownSpatial) {
      if (IsSpatial(entity)) {
        EntityReference transformParentReference;

        if (entity.Parent.HasExposedPropertyAlias(entity, "m_eidParent"))
          transformParentReference = entity.Parent.GetPropertyValue("m_eidParent") as EntityReference;
        else {
          transformParentReference = GetTransformParent(entity);
          if (transformParentReference == null) {
            ErrorContextUtil.ReportError(context, "couldn't find transform parent of entity {0}", entity.Path);
            // Reports the failure but still writes the fallback, so the entity keeps a transform
            // parent.
            transformParentReference = new EntityReference(lastKnownSpatial.ID);
          } else if (transformParentReference == EntityReference.Null) {
            transformParentReference = new EntityReference(lastKnownSpatial.ID);
          }
        }

        // Only the alias branch can reach this, when the parent's m_eidParent isn't an
        // EntityReference; the other branch always produces a reference.
        if (transformParentReference == null)
          ErrorContextUtil.ReportError(context, "couldn't resolve transform parent of entity {0}", entity.Path);
        else
          SetPropertyValue(entity, "m_eidParent", transformParentReference);

        // Descendants of this spatial entity fall back to it rather than to a higher ancestor.
        lastKnownSpatial = entity;
      }

      foreach (EntityData child1 in entity.Children)
        RecursivelyResolveTransformParentProperties(child1, lastKnownSpatial);
    }

    /// <summary>
    /// Spatial needs m_eidParent and m_mTransform among the indexed properties, and ZSpatialEntity
    /// either among the type's supported types or exposed as an interface. Scene-type entities have
    /// no indexed properties, so they return false before the type lookup.
    /// </summary>
    private bool DetectSpatial(EntityData entity) {
      var info = entityDataToInfoMap[entity];
      if (!info.properties.ContainsKey("m_eidParent"))
        return false;
      if (!info.properties.ContainsKey("m_mTransform"))
        return false;
      var entityType = entityTypes[entity.TypeResource];
      if (!entityType.SupportedTypes.Contains("ZSpatialEntity")
        && !entity.ExposedInterfaces.ContainsKey("ZSpatialEntity"))
        return false;
      return true;
    }

    /// <summary>
    /// Checks the type's supported types first, then whether the entity exposes the interface from
    /// an entity that really provides it.
    /// </summary>
    public bool EntitySupportsInterface(EntityData entity, string interfaceName) {
      var entityType = GetEntityType(entity);
      if (entityType.SupportedTypes.Contains(interfaceName)) return true;
      EntityReference exposedFrom;
      return entity.ExposedInterfaces.TryGetValue(interfaceName, out exposedFrom) && IsValidInterfaceExposing(interfaceName, exposedFrom);
    }

    /// <summary>
    /// The type's declaration takes precedence. An exposing defined on the instance is accepted
    /// only when its target upholds the declared contract. On failure the out value is default.
    /// </summary>
    public bool TryGetExposedEntityInfo(EntityData entity, string exposingName, out ExposedEntityInfo exposedEntityInfo) {
      var entityType = GetEntityType(entity);
      if (entityType.HasExposedEntityInfo(exposingName)) {
        exposedEntityInfo = entityType.GetExposedEntityInfo(exposingName);
        return true;
      }
      if (entity.HasExposedEntity(exposingName) && entity.ExposedEntities.ContainsKey(exposingName)) {
        exposedEntityInfo = entity.GetExposedEntityInfo(exposingName);

        if (IsValidEntityExposing(entity.ExposedEntities[exposingName], exposedEntityInfo.UpheldContract))
          return true;
      }
      exposedEntityInfo = default(ExposedEntityInfo);
      return false;
    }

    public bool IsValidEntityExposing(EntityData entity, string exposingName) {
      ExposedEntityInfo info;
      return TryGetExposedEntityInfo(entity, exposingName, out info);
    }

    /// <summary>
    /// With no exposed-entity name, the referenced entity is checked directly against the contract;
    /// otherwise the named exposing's upheld contract must conform to the requested one.
    /// </summary>
    public bool IsValidEntityExposing(EntityReference exposedEntityReference, string contract) {
      EntityData exposingEntity = FindEntity(exposedEntityReference.entityID);
      if (exposedEntityReference.exposedEntity.IsNullOrWhiteSpace()) {
        // just check wether the referenced entity can uphold the contract directly
        return EntitySupportsContract(exposingEntity, contract);
      }
      ExposedEntityInfo exposedEntityInfo;
      if (!TryGetExposedEntityInfo(exposingEntity, exposedEntityReference.exposedEntity, out exposedEntityInfo))
        return false;

      return ContractSupportsContract(exposedEntityInfo.UpheldContract, contract);
    }

    /// <summary>
    /// Mutually recursive with EntitySupportsInterface. An interface exposed from an entity is
    /// valid if that entity supports it, directly or through its own exposings, or if the named
    /// exposing on it upholds a contract that supports the interface. Returns false when the entity
    /// id isn't found.
    /// </summary>
    public bool IsValidInterfaceExposing(string interfaceName, EntityReference exposedFromEntity) {
      EntityData entity = FindEntity(exposedFromEntity.entityID);
      if (entity == null) return false;
      if (exposedFromEntity.exposedEntity.IsNullOrWhiteSpace())
        return EntitySupportsInterface(entity, interfaceName);
      ExposedEntityInfo exposedEntityInfo;
      if (!TryGetExposedEntityInfo(entity, exposedFromEntity.exposedEntity, out exposedEntityInfo))
        return false;
      string contract = exposedEntityInfo.UpheldContract;
      return contractUtil.ContractSupportsInterface(contract, interfaceName);
    }

    public bool EntitySupportsContract(EntityData entity, string contract) {
      // Lets contractUtil look up the type of any entity it visits, getting null for an unknown
      // type instead of an exception.
      GenericDelegates.Func<EntityType, EntityData> entityTypeResolver = entityArg => {
        EntityType entityType;
        return entityTypes.TryGetValue(entityArg.TypeResource, out entityType) ? entityType : null;
      };
      return contractUtil.EntitySupportsContract(GetEntityType(entity), entity, entityTypeResolver, propertyInfoHelper.GetDataDynamicType, contract);
    }

    public bool ContractSupportsContract(string contractName, string otherContractName) {
      return contractUtil.ContractConformsToContract(contractName, otherContractName, propertyInfoHelper.GetDataDynamicType);
    }

    /// <summary>
    /// Top-down pass that throws on a repeated id, naming both paths. An unknown type throws only
    /// with failOnMissingTypes and never for scene-type entities; otherwise the entity is indexed
    /// with empty attributes. Each entity, scene included, gets an info entry, an id mapping and a
    /// type grouping before its children are visited.
    /// </summary>
    private void Index(EntityData entity) {
      if (entityIdToEntityMap.ContainsKey(entity.ID))
        throw new ApplicationException(String.Format("Duplicate entity id ({0}) found. Entity 1: {1}  Entity 2: {2}", entity.ID, GetPath(entityIdToEntityMap[entity.ID]), GetPath(entity)));

      var entityInfo = new EntityInfo { entity = entity };
      EntityType entityType = null;
      if (entity.TypeResource != EntityType.SCENE_TYPE_RESOURCE && !entityTypes.TryGetValue(entity.TypeResource, out entityType) && failOnMissingTypes)
        throw new ApplicationException(string.Format("Unable to load entity type {0}", entity.TypeResource));

      if (entityType != null)
        entityInfo.attributes = entity.GetEntityAttributes(entityType);

      entityInfo.type = entity.TypeResource;
      entityDataToInfoMap.Add(entity, entityInfo);
      entityIdToEntityMap.Add(entity.ID, entity);
      typeIDToEntityDataMap.Add(entity.TypeResource, entity);

      foreach (EntityData child in entity.Children)
        Index(child);
    }

    /// <summary>
    /// Pushes each exposed property value down to the aliased child property, parent before
    /// children, so a value set on an outer entity flows through several levels via the updated
    /// caches. Null values, and names not indexed on either side, are skipped.
    /// </summary>
    public void RecursivelyApplyPropertyExposings(EntityData entity) {
      foreach (var propertyAlias in entity.PropertyAliases) {
        if (!this.entityDataToInfoMap[entity].properties.ContainsKey(propertyAlias.Key))
          continue;

        object exposedValue = this.entityDataToInfoMap[entity].properties[propertyAlias.Key].value;
        if (exposedValue == null)
          continue;

        EntityData child = entity.FindChild(propertyAlias.Value.entityID);
        if (this.entityDataToInfoMap[child].properties.ContainsKey(propertyAlias.Value.propertyName))
          this.SetPropertyValue(child, propertyAlias.Value.propertyName, exposedValue);
      }
      foreach (EntityData child in entity.Children)
        RecursivelyApplyPropertyExposings(child);
    }

    /// <summary>
    /// Bottom-up, children first, because an exposed property with no stored value takes the value
    /// of the child property it aliases, and that value must already be cached. Own properties take
    /// the stored value or the type's default. Exposed properties come afterwards and must not
    /// share a name with an own property.
    /// </summary>
    private void IndexProperties(EntityData entity) {
      foreach (EntityData child in entity.Children)
        IndexProperties(child);

      // Scene-type entities get no property entries.
      if (entity.TypeResource == EntityType.SCENE_TYPE_RESOURCE) return;

      var entityInfo = entityDataToInfoMap[entity];
      var entityType = GetEntityType(entity);
      if (entityType == null) {
        string errMessage = string.Format("Couldn't load type info of type {0} for entity {1}", entity.TypeResource, GetPath(entity));
        if (failOnMissingTypes) throw new ApplicationException(errMessage);
        context.ReportError(errMessage);
      } else {
        foreach (PropertyInfo prop in entityType.PropertyInfos) {
          var info = new EntityInfo.Property { info = prop };
          if (!entity.PropertyValues.TryGetValue(prop.Name, out info.value))
            info.value = propertyInfoHelper.GetDefaultValue(prop);
          // When a type lists a property name twice, the first entry is kept.
          if (!entityInfo.properties.ContainsKey(prop.Name))
            entityInfo.properties.Add(prop.Name, info);
        }
      }

      foreach (PropertyInfo exposedProperty in EntityModel.Util.GetExposedPropertyInfos(entity, entityTypes)) {
        if (entityInfo.properties.ContainsKey(exposedProperty.Name))
          throw new ApplicationException(String.Format("Property {0} of type {1} of entity {2} has name collision with an exposed property.", exposedProperty.Name, entity.TypeResource, GetPath(entity)));

        var info = new EntityInfo.Property { info = exposedProperty, IsExposed = true };
        if (!entity.PropertyValues.TryGetValue(exposedProperty.Name, out info.value)) {
          // With several aliased sources the first non-null child value wins; sources valued null
          // then 5 give 5. If all are null, the exposed property's default is used.
          foreach (PropertyReferenceData propertyReference in entity.PropertyAliases[exposedProperty.Name]) {
            EntityData child;
            if (!entityIdToEntityMap.TryGetValue(propertyReference.entityID, out child))
              throw new ApplicationException(String.Format("Property {0} of entity {1} is exposed from a non existing entity: {2}", exposedProperty.Name, GetPath(entity), propertyReference.entityID));
            EntityInfo.Property childProperty;

            if (!entityDataToInfoMap[child].properties.TryGetValue(propertyReference.propertyName, out childProperty))
              throw new ApplicationException(String.Format("Property {0} of entity {1} was exposed from property {2} of entity {3} of type {4}, but the property has been deleted or it's name has been changed on the child.", exposedProperty.Name, GetPath(entity), propertyReference.propertyName, GetPath(child), child.TypeResource));

            object value = childProperty.value;
            if (info.value == null) info.value = value;
          }
          if (info.value == null) info.value = propertyInfoHelper.GetDefaultValue(exposedProperty);
        }
        entityInfo.properties.Add(exposedProperty.Name, info);
      }
    }

    /// <summary>
    /// Runs a depth-first walk from every node in id order, sharing the visited set so each node is
    /// expanded at most once. The loop keeps going after a cycle is found, so later cycles are
    /// reported too.
    /// </summary>
    public bool DetectCyclicReference() {

      SortedSet<GraphNode> sortedSet = BuildReferenceGraph();
      Set<GraphNode> visitedNodes = new Set<GraphNode>();
      bool foundCycle = false;
      foreach (GraphNode node in sortedSet)
        foundCycle |= RecursivelyVisitNode(node, new Dictionary<GraphNode, GraphEdge>(), visitedNodes);
      return foundCycle;
    }

    /// <summary>
    /// path holds the nodes on the current branch, each mapped to the edge taken out of it.
    /// Reaching a node already on the path means a cycle, and the error lists the edge names from
    /// that node onward.
    /// </summary>
    private bool RecursivelyVisitNode(GraphNode node, IDictionary<GraphNode, GraphEdge> path, ICollection<GraphNode> visitedNodes) {
      if (path.ContainsKey(node)) {
        context.ReportError("Cyclic reference found:");
        bool inCycle = false;
        foreach (var pathEntry in path) {
          if (inCycle || pathEntry.Key == node) {
            inCycle = true;
            context.ReportError(pathEntry.Value.name);
          }
        }
        return true;
      }

      // Already expanded from an earlier branch, so it isn't walked again.
      if (visitedNodes.Contains(node))
        return false;

      visitedNodes.Add(node);
      bool foundCycle = false;
      foreach (GraphEdge outgoing in node.outgoing) {
        // Each branch gets its own copy of the path, so sibling branches don't see each other's
        // nodes.
        Dictionary<GraphNode, GraphEdge> childPath = new Dictionary<GraphNode, GraphEdge>(path) { { node, outgoing } };
        GraphNode to = outgoing.to;
        foundCycle |= RecursivelyVisitNode(to, childPath, visitedNodes);
      }
      return foundCycle;
    }

    /// <summary>
    /// Repeatedly takes the first node in id order that has no outgoing edges, appends its entity
    /// and removes the edges pointing at it. For example, if A references B, B has no outgoing edge
    /// and is listed first, and removing its incoming edge frees A next. If a cycle remains, no
    /// such node exists and the assert fails; this is the case DetectCyclicReference reports.
    /// </summary>
    public List<EntityData> CreatedSortedList() {
      var sortedList = new List<EntityData>();
      var referenceGraph = BuildReferenceGraph();
      while (referenceGraph.Count > 0) {
        GraphNode node = null;
        foreach (var graphNode in referenceGraph) {
          if (graphNode.outgoing.Count == 0) {
            node = graphNode;
            break;
          }
        }
        G2Debug.Assert(node != null);
        sortedList.Add(node.entity);
        node.RemoveIncomingEdges();
        referenceGraph.Remove(node);
      }
      return sortedList;
    }

    /// <summary>
    /// name is a readable description of why the edge exists, printed in cycle reports.
    /// </summary>
    public class GraphEdge {
      public GraphNode from;
      public GraphNode to;
      public string name;
    }

    /// <summary>
    /// Edges are kept in both endpoints' lists; nodes sort by the ordinal string of their entity
    /// id, which fixes the iteration order of the sorted set.
    /// </summary>
    public class GraphNode : IComparable<GraphNode> {
      public readonly EntityData entity;
      public readonly List<GraphEdge> outgoing = new List<GraphEdge>();
      public readonly List<GraphEdge> incoming = new List<GraphEdge>();
      public GraphNode(EntityData entity) { this.entity = entity; }

      /// <summary>
      /// Registers the edge on both ends, so later removals see it from either node.
      /// </summary>
      public void AddOutgoingEdge(GraphNode to, string name) {
        var link = new GraphEdge { from = this, to = to, name = name };
        this.outgoing.Add(link);
        to.incoming.Add(link);
      }

      public void RemoveOutgoingEdges() {
        foreach (GraphEdge link in this.outgoing)
          link.to.incoming.Remove(link);
        this.outgoing.Clear();
      }

      /// <summary>
      /// Deletes each incoming edge from its source's outgoing list, which can leave a source with
      /// no outgoing edges and make it the next pick in CreatedSortedList.
      /// </summary>
      public void RemoveIncomingEdges() {
        foreach (var link in this.incoming)
          link.from.outgoing.Remove(link);
        this.incoming.Clear();
      }

      public int CompareTo(GraphNode other) { return string.CompareOrdinal(entity.ID.ToString(), other.entity.ID.ToString()); }
    }

    /// <summary>
    /// Per-entity cache filled by Index and IndexProperties; attributes stay empty when the
    /// entity's type is unknown.
    /// </summary>
    private sealed class EntityInfo {
      public readonly Dictionary<string, Property> properties = new Dictionary<string, Property>();
      public bool spatial;
      public ResourceID type;
      public EntityData entity;
      public MultiMap<string, string> attributes = new MultiMap<string, string>();
      /// <summary>
      /// IsExposed marks values that belong to an exposing rather than to the entity's type;
      /// AddResourceIDsToHeader skips these.
      /// </summary>
      public sealed class Property {
        public PropertyInfo info;
        public object value;
        public bool IsExposed;
      }
    }

    /// <summary>
    /// Creates one node per indexed entity. It then adds edges from an entity to the targets of its
    /// EntityReference and List&lt;EntityReference&gt; properties that aren't runtime-editable or
    /// const-after-start. Further edges go to the entities its property aliases, exposed interfaces
    /// and exposed entities point at, the children fed by its own outgoing pin connections, and
    /// every member of a subset it owns. Exposings whose target can't be resolved throw. SubsetUtil
    /// is replaced as a side effect.
    /// </summary>
    public SortedSet<GraphNode> BuildReferenceGraph() {

      var graphNodeDictionary = new Dictionary<EntityData, GraphNode>();
      foreach (KeyValuePair<EntityData, EntityInfo> kvp in this.entityDataToInfoMap)
        graphNodeDictionary.Add(kvp.Key, new GraphNode(kvp.Key));
      foreach (KeyValuePair<EntityData, EntityInfo> kvp in this.entityDataToInfoMap) {
        foreach (EntityInfo.Property property in kvp.Value.properties.Values) {
          if (propertyInfoHelper.GetDataType(property.info) == typeof(EntityReference) && !property.info.IsRunTimeEditableOrConstAfterStart) {
            var entityReference1 = property.value as EntityReference;
            if (entityReference1 != null && !entityReference1.IsNull) {
              // Resolution uses a new reference built from the stored id alone, not the stored
              // reference itself.
              var entityReference2 = new EntityReference(entityReference1.entityID);
              EntityData entityData = this.ResolveEntityReference(entityReference2);
              // References that don't resolve add no edge.
              if (entityData != null)
                graphNodeDictionary[kvp.Key].AddOutgoingEdge(graphNodeDictionary[entityData], string.Format("entity reference: {0} ({1})", property.info.Name, this.GetPath(kvp.Key)));
            }
          } else if (propertyInfoHelper.GetDataType(property.info) == typeof(List<EntityReference>) && !property.info.IsRunTimeEditableOrConstAfterStart) {
            var entityReferenceList = property.value as List<EntityReference>;
            if (entityReferenceList != null) {
              foreach (EntityReference entityReference1 in entityReferenceList) {
                if (!entityReference1.IsNull) {
                  var entityReference2 = new EntityReference(entityReference1.entityID);
                  EntityData entityData = this.ResolveEntityReference(entityReference2);
                  if (entityData != null)
                    graphNodeDictionary[kvp.Key].AddOutgoingEdge(graphNodeDictionary[entityData], string.Format("entity reference: {0} ({1})", property.info.Name, this.GetPath(kvp.Key)));
                }
              }
            }
          }
        }

        foreach (KeyValuePair<string, PropertyReferenceData> propertyAlias in kvp.Key.PropertyAliases) {
          var entityReference = new EntityReference(propertyAlias.Value.entityID);
          EntityData entityData = this.ResolveEntityReference(entityReference);
          if (entityData == null)
            throw new ApplicationException(string.Format("Exposed property {0} entity {1} is invalid. (Didn't find the entity that exposed it.)", propertyAlias.Key, this.GetPath(kvp.Key)));
          graphNodeDictionary[kvp.Key].AddOutgoingEdge(graphNodeDictionary[entityData], string.Format("exposed property: {0} ({1})", propertyAlias.Key, this.GetPath(kvp.Key)));
        }
        foreach (KeyValuePair<string, EntityReference> exposedInterface in kvp.Key.ExposedInterfaces) {
          var entityReference = new EntityReference(exposedInterface.Value.entityID);
          EntityData entityData = this.ResolveEntityReference(entityReference);
          if (entityData == null)
            throw new ApplicationException(string.Format("Exposed interface {0} entity {1} is invalid. (Didn't find the entity that exposed it.)", exposedInterface.Key, this.GetPath(kvp.Key)));
          graphNodeDictionary[kvp.Key].AddOutgoingEdge(graphNodeDictionary[entityData], string.Format("exposed interface: {0} ({1})", exposedInterface.Key, this.GetPath(kvp.Key)));
        }
        foreach (KeyValuePair<string, EntityReference> exposedEntity in kvp.Key.ExposedEntities) {
          var entityReference = new EntityReference(exposedEntity.Value.entityID);
          EntityData entityData = this.ResolveEntityReference(entityReference);
          if (entityData == null)
            throw new ApplicationException(string.Format("Exposed entity {0} of type {1} of entity {2} is null.", exposedEntity.Key, kvp.Key.TypeResource, this.GetPath(kvp.Key)));
          graphNodeDictionary[kvp.Key].AddOutgoingEdge(graphNodeDictionary[entityData], string.Format("exposed entity: {0} ({1})", exposedEntity.Key, this.GetPath(kvp.Key)));
        }
        foreach (PinConnectionData pinConnection in kvp.Key.PinConnections) {
          // Only connections that start at the entity itself count; the target is looked up among
          // its children.
          if (pinConnection.FromEntity == kvp.Key.ID) {
            EntityData child = kvp.Key.FindChild(pinConnection.ToEntity);
            graphNodeDictionary[kvp.Key].AddOutgoingEdge(graphNodeDictionary[child], string.Format("exposed input pin: {0} -> {1}", pinConnection.FromPinName, pinConnection.ToPinName));
          }
        }
      }
      SubsetUtil = new EntitySubsetUtil(Root, entityTypes, context);
      foreach (EntitySubsetUtil.EntitySubset allSubset in SubsetUtil.AllSubsets) {
        foreach (EntityData entity in allSubset.entities) {
          // A subset owner listed as its own member gets no self-edge, which the cycle walk would
          // otherwise report as a cycle.
          if (allSubset.entity != entity)
            graphNodeDictionary[allSubset.entity].AddOutgoingEdge(graphNodeDictionary[entity], string.Format("Entity subset ({0}) : {1} contains {2}", allSubset.subsetName, this.GetPath(allSubset.entity), this.GetPath(entity)));
        }
      }
      return new SortedSet<GraphNode>(graphNodeDictionary.Values);
    }

    /// <summary>
    /// Returns null for an unknown or null type, unless failOnMissingTypes is set, in which case it
    /// throws.
    /// </summary>
    public EntityType GetEntityType(EntityData entity) {
      EntityType entityType;
      if (!entityTypes.TryGetValue(entity.TypeResource, out entityType) || entityType == null) {
        if (failOnMissingTypes)
          throw new ApplicationException(string.Format("Unable to load entity type : {0}", entity.TypeResource));
      }
      return entityType;
    }

    /// <summary>
    /// Adds each distinct entity type's runtime blueprint once as a mandatory reference. Always
    /// returns true; a type missing from entityTypes throws at the indexer.
    /// </summary>
    public bool AddResourceIDsToBlueprintHeader(ResourceHeader header, IErrorContext context) {
      var entityTypeResourceIDs = new HashSet<ResourceID>(entityDataToInfoMap.Values.Select(x => x.type));
      foreach (ResourceID typeResourceID in entityTypeResourceIDs) {
        var runTimeBlueprintResourceID = entityTypes[typeResourceID].RuntimeBlueprint;
        header.AddReferencedResource(runTimeBlueprintResourceID, ResourceHeader.EResourceReferenceFlags.Mandatory);
      }
      return true;
    }

    /// <summary>
    /// Type ids that ValidateConnection treats specially when matching pin data types.
    /// </summary>
    readonly static ResourceID voidTypeID = new ResourceID("[modules:/base.moduleinfo?void.class].pc_typeinfo");
    static ResourceID variantTypeID = new ResourceID("[modules:/base.moduleinfo?ZVariant.class].pc_typeinfo");
    /// <summary>
    /// Adds every entity's runtime type as mandatory, then each non-exposed ResourceID property
    /// value that is valid and derived. These are added as media streamed, state streamed or
    /// mandatory according to the property's flags, checked in that order. Stops and returns false
    /// on a resource pointer property, detected from its type id text, that is neither
    /// runtime-editable nor const-after-start; entries added before that point stay in the header.
    /// </summary>
    public bool AddResourceIDsToHeader(ResourceHeader header, IErrorContext context) {
      Func<ResourceID, ResourceID> entityTypeToRuntimeType = type => entityTypes[type].RuntimeType;

      foreach (EntityInfo info in entityDataToInfoMap.Values) {
        header.AddReferencedResource(entityTypeToRuntimeType(info.type), ResourceHeader.EResourceReferenceFlags.Mandatory);
        foreach (EntityInfo.Property property in info.properties.Values) {
          var id = property.value as ResourceID;
          if (id != null && !property.IsExposed) {
            bool isResourcePtr = property.info.DataTypeID.ToString().ToLower().Contains("resourceptr");
            if (isResourcePtr && !property.info.IsRunTimeEditableOrConstAfterStart) {
              context.ReportError(string.Format("Resource ptr property {0} can not be DESIGNONLY.", 
                property.info.Name));
              return false;
            }
            if (id.IsValid && id.IsDerived) {
              if (property.info.MediaStreamable) header.AddReferencedResource(id, ResourceHeader.EResourceReferenceFlags.MediaStreamed);
              else if (property.info.Streamable) header.AddReferencedResource(id, ResourceHeader.EResourceReferenceFlags.StateStreamed);
              else header.AddReferencedResource(id, ResourceHeader.EResourceReferenceFlags.Mandatory);
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// A pin counts as a placeholder unless one of this entity's connections from it reaches a
    /// child input pin that is not itself a placeholder, so a pin with no connections is a
    /// placeholder. Mutually recursive with GetInputPin, which follows exposed pins down through
    /// nested entities.
    /// </summary>
    public bool IsPinPlaceholder(EntityData fromEntity, PinInfo pin) {
      foreach (PinConnectionData connection in fromEntity.PinConnections) {
        if (connection.FromPinName != pin.Name || connection.FromEntity != fromEntity.ID) continue;
        EntityData child = FindEntity(connection.ToEntity);
        if (child == null) continue;
        PinInfo? inputPin = GetInputPin(child, connection.ToPinName);
        if (inputPin.HasValue && !inputPin.Value.IsPlaceholder)
          return false;
      }
      return true;
    }

    /// <summary>
    /// An exposed input pin is rebuilt with a placeholder flag computed from where it leads, and a
    /// non-placeholder exposed pin is returned at once. Otherwise the type's own input pin is
    /// preferred. When the type is unknown or has no such pin, the placeholder exposed pin, or
    /// null, is returned.
    /// </summary>
    public PinInfo? GetInputPin(EntityData entity, string name) {
      PinInfo? result = entity.FindExposedInputPin(name);
      if (result.HasValue) {
        bool isPlaceholder = IsPinPlaceholder(entity, result.Value);
        result = new PinInfo(name: result.Value.Name, displayName: result.Value.DisplayName, type: result.Value.DataTypeID, helpText: result.Value.HelpText, isPlaceholder: isPlaceholder);
        if (!isPlaceholder) return result;
      }
      EntityType entityType;
      if (!entityTypes.TryGetValue(entity.TypeResource, out entityType)) return result;
      PinInfo x = default(PinInfo);
      return entityType.TryGetInputPinInfo(name, out x) ? x : result;
    }

    /// <summary>
    /// Exposed output pins take precedence over the type's; null is returned when neither has the
    /// name or the type is unknown.
    /// </summary>
    public PinInfo? GetOutputPin(EntityData entity, string name) {
      PinInfo? result = entity.FindExposedOutputPin(name);
      if (result.HasValue) return result;
      EntityType entityType;
      if (!entityTypes.TryGetValue(entity.TypeResource, out entityType)) return default(PinInfo?);
      PinInfo x = default(PinInfo);
      return entityType.TryGetOutputPinInfo(name, out x) ? x : default(PinInfo?);
    }

    /// <summary>
    /// An empty subpath selects the scene's only child, or null when there isn't exactly one;
    /// otherwise it returns the first child whose name matches case-insensitively.
    /// </summary>
    public static EntityData FindTemplateRoot(EntityData templateSceneRoot, string subpath) {
      EntitySceneData scene = templateSceneRoot.Scene;
      return subpath == "" ? scene.ChildCount == 1 ? scene.Children.Single() : null : scene.Children.FirstOrDefault(entity => string.Compare(entity.Name, subpath, StringComparison.InvariantCultureIgnoreCase) == 0);
    }

    /// <summary>
    /// Same extraction as in LoadTemplateRoot, applied to the innermost source resource; empty root
    /// parameters give an empty path.
    /// </summary>
    public static string GetTemplateSubPath(ResourceID e) {
      string rootParameters = e.InnermostSourceResourceID.RootParameters;
      if (rootParameters == "") return "";
      return rootParameters.Substring(1, rootParameters.LastIndexOf('.') - 1);
    }

    /// <summary>
    /// A missing pin on either end fails and counts as a placeholder. A void target accepts any
    /// source, a variant target accepts anything but void, and other targets need identical type
    /// ids. For example, void to variant is rejected and any type to void is accepted.
    /// </summary>
    public static bool ValidateConnection(PinInfo? from, PinInfo? to, out bool isPlaceholder) {
      if (!from.HasValue || !to.HasValue) {
        isPlaceholder = true;
        return false;
      }
      isPlaceholder = to.Value.IsPlaceholder;
      return to.Value.DataTypeID == voidTypeID || (to.Value.DataTypeID == variantTypeID ? from.Value.DataTypeID != voidTypeID : from.Value.DataTypeID == to.Value.DataTypeID);
    }

    /// <summary>
    /// Keeps only the references that resolve, so the result can be shorter than the input.
    /// </summary>
    private List<EntityData> ResolveEntityReferenceList(IEnumerable<EntityReference> entityRefs) {
      var entityDataList = new List<EntityData>();
      foreach (EntityReference reference in entityRefs) {
        EntityData e = this.ResolveEntityReference(reference);
        if (e != null)
          entityDataList.Add(e);
      }
      return entityDataList;
    }
  }
}
