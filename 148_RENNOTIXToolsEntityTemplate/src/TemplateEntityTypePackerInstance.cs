/*
 * Packs an entity scene, brick or template source into one binary resource, either a template
 * entity or a blueprint. PackTemplate reads the source and picks the template root. It loads the
 * entity types in use, applies property exposings and sorts the entities. CreateTemplateFile then
 * flattens that sorted list into the sceneFile field: it assigns indices, builds one template per
 * entity, and adds property overrides, override deletes, subsets and pin connections.
 * WriteSceneFileResource converts serialized values, builds the runtime object, serializes it and
 * writes the header and data. sceneFile and externalEntityBrickMap are created with the instance
 * and never cleared, while the other fields are set during PackTemplate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Diagnostics;
using System.IO;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.EntityModel.Serialization;
using static RENNOTIX.Tools.EntityModel.EntitySubsetUtil;
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.Tools.EntityTemplate
{
	public class TemplateEntityTypePackerInstance
	{
		/// <summary>
		/// The context receives every error and message reported while packing, and PackerUtility
		/// uses it when loading entity types.
		/// </summary>
		public TemplateEntityTypePackerInstance(IResourcePackerContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// Returns the entity's position in sceneFile.entityTemplates, or -1 when the entity has no
		/// index. That happens when it was excluded for the platform, belongs to a loaded brick, or
		/// is not in the packed list. The result is only meaningful after AddEntitiesToSceneFile
		/// has filled idToIndexMap.
		/// </summary>
		private int GetEntityIndex(EntityID id)
		{
			int value;
			if (idToIndexMap.TryGetValue(id, out value))
				return value;
			else
				return -1;
		}

		/// <summary>
		/// Recurses into children first, so a child's connections are appended before its parent's.
		/// Each connection is sorted by how its two ends relate: parent to child, child to parent,
		/// or any other pair. A connection that fails validation is reported and skipped. One that
		/// ValidateConnection flags as a dependency passes validation but is not stored.
		/// </summary>
		private void GatherPinConnections(EntityData entity)
		{
			foreach (var child in entity.Children)
				GatherPinConnections(child);

			foreach (var conn in entity.PinConnections)
			{
				// Both ends are looked up through util, so a connection can name any entity util
				// knows, not only children of this entity.
				var fromEntity = util.FindEntity(conn.FromEntity);
				var toEntity = util.FindEntity(conn.ToEntity);
				if (fromEntity == null)
				{
					context.ReportError(string.Format("Invalid pin connection, the source entity does not exist {0}", conn.FromEntity));
					continue;
				}
				if (toEntity == null)
				{
					context.ReportError(string.Format("Invalid pin connection, the target entity does not exist {0}", conn.ToEntity));
					continue;
				}

				if (externalEntityBrickMap.ContainsKey(fromEntity.ID) || externalEntityBrickMap.ContainsKey(toEntity.ID))
				{
					// external pin connections are stored in bricks / data sources
					continue;
				}

				bool isDependency;
				// Parent to child, for example entity A holding child B with a connection from A
				// to B. Both pins are looked up as input pins, and the result goes into
				// inputPinForwardings.
				if (fromEntity == toEntity.Parent)
				{
					if (EntityTemplateUtil.ValidateConnection(util.GetInputPin(fromEntity, conn.FromPinName), util.GetInputPin(toEntity, conn.ToPinName), out isDependency))
					{
						if (!isDependency)
							sceneFile.inputPinForwardings.Add(CreatePinConnectionTemplate(conn));
					}
					else
					{
						context.ReportError(string.Format("Invalid pin connection: from pin \"{0}\" on entity \"{1}\" to pin \"{2}\" on entity \"{3}\"", conn.FromPinName, fromEntity.Path, conn.ToPinName, toEntity.Path));
					}
				}
				else if (toEntity == fromEntity.Parent)
				{
					// Child to parent: both pins are looked up as output pins, and the result goes
					// into outputPinForwardings.
					if (EntityTemplateUtil.ValidateConnection(util.GetOutputPin(fromEntity, conn.FromPinName), util.GetOutputPin(toEntity, conn.ToPinName), out isDependency))
					{
						if (!isDependency)
							sceneFile.outputPinForwardings.Add(CreatePinConnectionTemplate(conn));
					}
					else
					{
						context.ReportError(string.Format("Invalid pin connection: from pin \"{0}\" on entity \"{1}\" to pin \"{2}\" on entity \"{3}\"", conn.FromPinName, fromEntity.Path, conn.ToPinName, toEntity.Path));
					}
				}
				else
				{
					// Any other pair, such as siblings: an output pin on the source is connected
					// to an input pin on the target.
					if (EntityTemplateUtil.ValidateConnection(util.GetOutputPin(fromEntity, conn.FromPinName), util.GetInputPin(toEntity, conn.ToPinName), out isDependency))
					{
						if (!isDependency)
							sceneFile.pinConnections.Add(CreatePinConnectionTemplate(conn));
					}
					else
					{
						context.ReportError(string.Format("Invalid pin connection: from pin \"{0}\" on entity \"{1}\" to pin \"{2}\" on entity \"{3}\"", conn.FromPinName, fromEntity.Path, conn.ToPinName, toEntity.Path));
					}
				}
			}
		}

		/// <summary>
		/// Runs two passes over the same sequence. The first pass assigns every kept entity an
		/// index in order, so that the second pass can already resolve references to entities later
		/// in the list. Both passes must skip exactly the same entities, or the assert that the
		/// next template position equals the mapped index fails. Example: entities [A, B, C] where
		/// B excludes the current platform gives A=0 and C=1.
		/// </summary>
		private void AddEntitiesToSceneFile(IEnumerable<EntityData> entities, Dictionary<SerializedValue, DynamicType> serializedValuesMap, Dictionary<ResourceID, DynamicType> dynamicTypes, string platform)
		{
			foreach (var child in entities)
			{
				// An exclusion applies only when the attribute has exactly one value. That value
				// is a comma-separated list compared by exact string match, so "a,b" excludes
				// platforms "a" and "b", but " b" with a space would not match "b".
				if (child.AttributeOverrides["EXCLUDE_ON_PLATFORM"].Count == 1)
				{
					if (child.AttributeOverrides["EXCLUDE_ON_PLATFORM"][0].Split(',').Contains(platform))
						continue;
				}

				if (!externalEntityBrickMap.ContainsKey(child.ID))
					idToIndexMap.Add(child.ID, idToIndexMap.Count);
			}

			// The final count is already known from the first pass, so the list is sized once.
			sceneFile.entityTemplates.Capacity = idToIndexMap.Count;
			foreach (var child in entities)
			{
				if (child.AttributeOverrides["EXCLUDE_ON_PLATFORM"].Count == 1)
				{
					if (child.AttributeOverrides["EXCLUDE_ON_PLATFORM"][0].Split(',').Contains(platform))
						continue;
				}

				if (externalEntityBrickMap.ContainsKey(child.ID))
					continue;

				int index = sceneFile.entityTemplates.Count;
				G2Debug.Assert(index == idToIndexMap[child.ID]);

				Dictionary<string, EntitySubset> subset = null;
				// An entity that owns subsets passes them on so they are embedded in its own
				// template. Entities without subsets pass null.
				if (util.SubsetUtil.Subsets.TryGetValue(child, out subset))
				{
					sceneFile.entityTemplates.Add(CreateTemplateFromEntity(child, subset.Values, serializedValuesMap, dynamicTypes));
				}
				else
				{
					sceneFile.entityTemplates.Add(CreateTemplateFromEntity(child, null, serializedValuesMap, dynamicTypes));
				}
			}
		}

		/// <summary>
		/// Expects idToIndexMap to be empty and resourceHeader to be set by PackTemplate. Entities
		/// are added first because every later step resolves references through idToIndexMap. The
		/// root must be in entityList and not be excluded, otherwise the idToIndexMap[root.ID]
		/// lookup throws KeyNotFoundException.
		/// </summary>
		private void CreateTemplateFile(EntityData root, List<EntityData> entityList, PropertyOverrides propertyOverrides, OverrideDeletes overrideDeletes, out Dictionary<SerializedValue, DynamicType> serializedValuesMap, out Dictionary<ResourceID, DynamicType> dynamicTypes, PropertyInfoHelper propertyInfoHelper, string platform)
		{
			// Both out dictionaries are filled as serialized values are met, and
			// WriteSceneFileResource later uses the first one to convert those values to concrete
			// types.
			serializedValuesMap = new Dictionary<SerializedValue, DynamicType>();
			dynamicTypes = new Dictionary<ResourceID, DynamicType>();

			G2Debug.Assert(!externalEntityBrickMap.ContainsKey(root.ID));

			AddEntitiesToSceneFile(entityList, serializedValuesMap, dynamicTypes, platform);

			sceneFile.rootEntityIndex = idToIndexMap[root.ID];

			// Overrides whose entity is not under root are ignored. The property info comes from
			// the entity's own type or, for an exposed property, from the type of the first entity
			// the exposure resolves to. If neither yields info, the override is dropped without a
			// message.
			foreach (var prop in propertyOverrides.Values)
			{
				var entity = root.FindEntityRecursive(prop.EntityId);
				if (entity != null)
				{
					var propOverride = new EntityTemplatePropertyOverride();

					// The override owner is referenced by ID and is expected to resolve to an
					// entity inside this template.
					propOverride.propertyOwner = CreateTemplateReference(new EntityReference(prop.EntityId));
					G2Debug.Assert(propOverride.propertyOwner.entityIndex != -1);

					var propInfo = default(PropertyInfo);
					var entityType = entityTypes[entity.TypeResource];
					if (entityType.HasPropertyInfo(prop.PropertyName))
					{
						propInfo = entityType.GetPropertyInfo(prop.PropertyName);
					}
					else if (entity.HasExposedProperty(prop.PropertyName))
					{
						// The resolver returns null for type resources missing from entityTypes
						// instead of throwing.
						var references = entity.ResolveExposedPropertyReferences(prop.PropertyName, entityData => entityTypes.GetValueOrDefault(entityData.TypeResource));
						if (references.Count > 0)
						{
							var firstReference = references.First();
							var referencedEntity = root.FindEntityRecursive(firstReference.entityID);
							if (referencedEntity != null)
							{
								var referencedEntityType = entityTypes[referencedEntity.TypeResource];
								if (referencedEntityType.HasPropertyInfo(firstReference.propertyName))
								{
									propInfo = referencedEntityType.GetPropertyInfo(firstReference.propertyName);
								}
							}
						}
					}

					if (propInfo != default(PropertyInfo))
					{
						propOverride.propertyValue = CreateTemplateProperty(prop.PropertyName, prop.PropertyValue, propInfo, serializedValuesMap, dynamicTypes);

						// CreateTemplateProperty returns null for an unresolvable non-null entity
						// reference, or for a non-empty reference list whose elements all failed.
						// Such overrides are left out.
						if (propOverride.propertyValue != null)
						{
							sceneFile.propertyOverrides.Add(propOverride);

							ResourceID id = propOverride.propertyValue.value as ResourceID;
							// Only template output records these references. MediaStreamable takes
							// precedence over Streamable, and otherwise the resource is added with
							// default flags.
							if (!bOutputBlueprint && id != null && id.IsValid && id.IsDerived)
							{
								if (propInfo.MediaStreamable)
									resourceHeader.AddReferencedResource(id, ResourceHeader.EResourceReferenceFlags.MediaStreamed);
								else if (propInfo.Streamable)
									resourceHeader.AddReferencedResource(id, ResourceHeader.EResourceReferenceFlags.StateStreamed);
								else
									resourceHeader.AddReferencedResource(id);
							}
						}
					}
				}
			}

			// An override delete that cannot be resolved produces a warning, not an error, and is
			// skipped. A target inside a loaded brick resolves to index -2 and is kept.
			foreach (var overrideDelete in overrideDeletes)
			{
				var overrideDeleteTemplate = CreateTemplateReference(new EntityReference(overrideDelete));
				if (overrideDeleteTemplate.entityIndex == -1)
				{
					ErrorContextUtil.ReportMessage(context, "Warning: Override delete - Couldn't find target entity '{0}'", overrideDelete);
					continue;
				}
				sceneFile.overrideDeletes.Add(overrideDeleteTemplate);
			}

			// Subsets that no entity claimed are attached to the root's template, next to any
			// subsets the root already owns.
			var rootEntityTemplate = sceneFile.entityTemplates[sceneFile.rootEntityIndex];

			{
				var subsets = util.SubsetUtil.UncaughtSubsets.Values.ToList();
				// Sorting by ordinal name makes the output order independent of dictionary
				// enumeration order.
				subsets.Sort((EntitySubset a, EntitySubset b) => string.CompareOrdinal(a.subsetName, b.subsetName));

				foreach (var subset in subsets)
				{
					// Find returns a default pair when no name matches, and its null Value
					// triggers the creation of a new subset.
					var subsetTemplate = rootEntityTemplate.entitySubsets.Find(kv => kv.Key == subset.subsetName).Value;
					if (subsetTemplate == null)
					{
						subsetTemplate = new EntityTemplateEntitySubset();
						rootEntityTemplate.entitySubsets.Add(new KeyValuePair<string, EntityTemplateEntitySubset>(subset.subsetName, subsetTemplate));
					}

					foreach (var entry in subset.entities)
					{
						int index = GetEntityIndex(entry.ID);
						// The root itself and entities without an index (excluded, external or
						// absent) are not listed as members.
						if (entry != root && index != -1)
						{
							subsetTemplate.entities.Add(index);
						}
					}
				}
			}

			// Runs last because CreatePinConnectionTemplate asserts that both ends already have
			// indices.
			GatherPinConnections(root);
		}

		/// <summary>
		/// Entry point for one pack. It reads the source into a reading context and selects the
		/// template root. It then loads and checks entity types and builds util. After that it
		/// fills sceneFile and the resource header, writes the resource, and finally registers
		/// every source resource as a dynamic dependency.
		/// </summary>
		public void PackTemplate(ResourceID source, ResourceID destination, bool packToLittleEndian, TemplateEntityTypePacker.PackType packType, bool bOutputBlueprint, string platform)
		{
			// Drops the first character of RootParameters and everything from its last '.'. For
			// example, "xName.ext" gives "Name". A value without a '.' makes Substring throw.
			var rootName = source.RootParameters == "" ? "" : source.RootParameters.Substring(1, source.RootParameters.LastIndexOf('.') - 1);

			this.bOutputBlueprint = bOutputBlueprint;
			EntitySceneData root = null;
			BrickReadingContext readingContext = null;
			// external bricks
			List<ResourceID> loadedBricks = new List<ResourceID>();
			// entity includes of scene & external bricks
			List<ResourceID> includes = new List<ResourceID>();

			// Only SerializationException from reading is wrapped, and it becomes an
			// ApplicationException that names the source.
			try
			{
				// parse entities
				if (packType == TemplateEntityTypePacker.PackType.Template)
				{
					// Template sources are read together with their includes into a single scene
					// context. No bricks are loaded, so externalEntityBrickMap stays empty.
					readingContext = new SceneReadingContext();
					EntityModelSerialization.ReadWithIncludes(source, readingContext);
					root = ((SceneReadingContext)readingContext).SceneRoot;
				}
				else
				{
					G2Debug.Assert((packType == TemplateEntityTypePacker.PackType.Scene) || (packType == TemplateEntityTypePacker.PackType.Brick));

					// Scene and Brick sources also read the bricks they reference directly. Each
					// loaded brick gets an index in load order, and every one of its entities maps
					// to that index. The same order is kept in loadedBricks, whose header entries
					// WriteSceneFileResource appends in that order, so externalSceneIndex values
					// line up with them.
					readingContext = packType == TemplateEntityTypePacker.PackType.Scene ? (BrickReadingContext)new SceneReadingContext() : new BrickReadingContext();
					EntityModelSerialization.ReadWithImmediateBrickReferences(source, readingContext);
					readingContext.ResolveParentsInAllFiles();

					int index = 0;
					foreach (var brickContext in readingContext.LoadedBricks)
					{
						loadedBricks.Add(brickContext.Resource);
						foreach (var child in brickContext.AllBrickEntities)
							externalEntityBrickMap.Add(child.ID, index);
						index++;
					}

					// A Brick pack starts from an empty created scene, so its content comes only
					// from the unresolved entities added below.
					root = packType == TemplateEntityTypePacker.PackType.Scene ? ((SceneReadingContext)readingContext).SceneRoot : EntitySceneData.CreateScene();
				}

				G2Debug.Assert(root != null);
				G2Debug.Assert(readingContext != null);
				// Entities whose parent could not be resolved are attached to the root so they are
				// still packed.
				root.AddChildren(readingContext.AllUnresolvedEntities);
				includes.AddRange(readingContext.AllIncludeResources);
			}
			catch (SerializationException exception)
			{
				throw new ApplicationException(string.Format("Invalid scene: {0} : {1}", source, exception), exception);
			}

			// correct type for scene that was changed to template entity class hierarchy
			if (root.TypeResource.ToString() == "$Scene")
				root.TypeResource = new ResourceID("[modules:/runtime.entity.moduleinfo?ZSpatialEntity.class].entitytype");

			// Scene and Brick packs use the whole scene as the template root. Template packs
			// narrow it down below.
			var templateRoot = root as EntityData;
			if (packType == TemplateEntityTypePacker.PackType.Template)
			{
				if (rootName == "")
				{
					// ensure that there is no ambiguity in which entity is the root of the template
					if (root.ChildCount != 1)
						throw new ApplicationException(string.Format("Multiple template root in resource without root parameters: {0}", source.ToString()));

					templateRoot = root.Children.Single();
				}
				else
				{
					foreach (var entity in root.Children)
					{
						// Names are compared case-insensitively, and the first matching child
						// wins.
						if (string.Compare(entity.Name, rootName, StringComparison.InvariantCultureIgnoreCase) == 0)
						{
							templateRoot = entity;
							break;
						}
					}

					// templateRoot still being the scene root means no child matched.
					if (templateRoot == root)
						throw new SerializationException(string.Format("Couldn't find template root {0} in template collection: {1}", rootName, source.ToString()));
				}
			}
			// ResolveEntityReferenceToExposedEntity searches from this root.
			this.root = templateRoot;

			// Types are loaded only for resources used under the template root.
			var usedTypeResources = templateRoot.CollectUsedTypeResources();
			entityTypes = PackerUtility.LoadEntityTypes(usedTypeResources, context);

			// The missing list is taken before those entities are removed. Removing them matters
			// because later code indexes entityTypes directly and would throw on a missing type.
			var missingEntityTypeResources = EntityTemplateUtil.GetMissingEntityTypes(templateRoot, entityTypes);
			EntityTemplateUtil.RemoveEntitiesWithMissingType(templateRoot, entityTypes, context);

			var sourceResources = new Set<ResourceID>();
			var missingTypeResources = new Set<ResourceID>();
			
			// The helper is given the same set that later becomes the list of registered
			// dependencies.
			propertyInfoHelper = new PropertyInfoHelper(sourceResources);
			
			util = new EntityTemplateUtil(templateRoot, entityTypes, propertyInfoHelper, context, true);
			// Exposings and transform parents are resolved before the cycle check and the sort, so
			// both see the final references.
			util.RecursivelyApplyPropertyExposings(templateRoot);
			util.RecursivelyResolveTransformParentPropertiesOnChildren(templateRoot);

			if (util.DetectCyclicReference())
				throw new ApplicationException("Packing failed because of cyclic references.");

			// This order fixes every entity's index. A reference to a later entity becomes a
			// post-init property in CreateTemplateFromEntity.
			var entityList = util.CreatedSortedList();

			// Type resources are recorded under the pc_entitytypeinfo extension, with missing
			// types kept in their own set.
			foreach (var child in usedTypeResources)
				sourceResources.Add(child.ReplaceExtension("pc_entitytypeinfo"));
			foreach (var child in missingEntityTypeResources)
				missingTypeResources.Add(child.ReplaceExtension("pc_entitytypeinfo"));

			// The header type tag depends on the output mode: "TBLU" for blueprints and "TEMP" for
			// templates.
			string resourceExtension = bOutputBlueprint ? "TBLU" : "TEMP";
			resourceHeader = new ResourceHeader(resourceExtension, platform);
			idToIndexMap = new Dictionary<EntityID, int>();

			Dictionary<SerializedValue, DynamicType> serializedValuesMap;
			Dictionary<ResourceID, DynamicType> dynamicTypes;
			CreateTemplateFile(templateRoot, entityList, readingContext.PropertyOverrides, readingContext.OverrideDeletes, out serializedValuesMap, out dynamicTypes, propertyInfoHelper, platform);

			if (sceneFile == null)
				throw new SerializationException(string.Format("Invalid scene: {0}", source.ToString()));

			// Stores the pack type's integer value, which BuildBlueprint and BuildEntity copy into
			// the output object.
			sceneFile.subType = (int)packType;

			// copy the include resources to the source resources so that they are added
			// to the header (only this is critical, rest can be ignored)
			foreach (var file in includes)
			{
				sourceResources.Add(file);
			}

			// cache include files and property overrides of all context
			foreach (var brickContext in readingContext.LoadedBricks)
			{
				// these resources are in includes
				sourceResources.Add(brickContext.Resource);
				sourceResources.AddRange(brickContext.AllIncludeResources);
			}

			bool success = true;
			if (bOutputBlueprint)
			{
				// Blueprint and template output add different resource IDs to the header. Either
				// call returning false aborts the pack before anything is written.
				success = util.AddResourceIDsToBlueprintHeader(resourceHeader, context);
			}
			else
			{
				success = util.AddResourceIDsToHeader(resourceHeader, context);
			}

			if (success == false)
				throw new ApplicationException(string.Format("Invalid resource id properties"));

			var blueprintOverrideID = null as ResourceID;
			// The first value of BLUEPRINT_OVERRIDE replaces the derived blueprint ID.
			// WriteSceneFileResource uses it only for template output.
			if (templateRoot.AttributeOverrides.ContainsKey("BLUEPRINT_OVERRIDE"))
				blueprintOverrideID = new ResourceID(templateRoot.AttributeOverrides["BLUEPRINT_OVERRIDE"][0]);

			WriteSceneFileResource(sceneFile, destination, blueprintOverrideID, bOutputBlueprint, platform, packToLittleEndian, resourceHeader, serializedValuesMap, propertyInfoHelper, context, loadedBricks);

			// Removing the missing types and appending them again puts present resources first and
			// missing ones last, while all of them are still registered.
			sourceResources.RemoveRange(missingTypeResources);
			var sourceResources2 = new List<ResourceID>();
			sourceResources2.AddRange(sourceResources);
			sourceResources2.AddRange(missingTypeResources);
			ResourceDatabase.Instance.RegisterDynamicDependencies(sourceResources2);
			
			// The helper was created for this pack only and is dropped once the resource is
			// written.
			propertyInfoHelper = null;
		}

		/// <summary>
		/// Property IDs are the CRC32 of the name's ASCII bytes. Encoding.ASCII turns non-ASCII
		/// characters into '?', so names that differ only in such characters get the same ID.
		/// </summary>
		private uint ComputePropertyIDFromPropertyName(string propertyName)
		{
			return CRC32.Compute(Encoding.ASCII.GetBytes(propertyName));
		}

		/// <summary>
		/// Writes with no loaded bricks, passing an empty set.
		/// </summary>
		public static void WriteSceneFileResource(EntitySceneFile sceneFile, ResourceID target, string platform, bool littleEndian, ResourceHeader resourceHeader, IErrorContext context)
		{
			WriteSceneFileResource(sceneFile, target, platform, littleEndian, resourceHeader, context, new HashSet<ResourceID>());
		}

		/// <summary>
		/// Uses a new helper and an empty type-override map. It always writes template output, with
		/// the blueprint ID derived from the target's source resource.
		/// </summary>
		public static void WriteSceneFileResource(EntitySceneFile sceneFile, ResourceID target, string platform, bool littleEndian, ResourceHeader resourceHeader, IErrorContext context, ISet<ResourceID> brickResources)
		{
			var sourceResources = new Set<ResourceID>();
			var propertyInfoHelper = new PropertyInfoHelper(sourceResources);

			var serializedValuesMap = new Dictionary<SerializedValue, DynamicType>();

			WriteSceneFileResource(sceneFile, target, null, false, platform, littleEndian, resourceHeader, serializedValuesMap, propertyInfoHelper, context, brickResources);
		}

		/// <summary>
		/// Checks the enum types, converts serialized values in place and builds the blueprint or
		/// entity object. It then adds brick references to the header, serializes the object, and
		/// writes the header followed by the data to the target resource.
		/// </summary>
		public static void WriteSceneFileResource(EntitySceneFile sceneFile, ResourceID target, ResourceID blueprintOverrideID, bool bOutputBlueprint, string platform, bool littleEndian, ResourceHeader resourceHeader, Dictionary<SerializedValue, DynamicType> serializedValuesMap, PropertyInfoHelper propertyInfoHelper, IErrorContext context, IEnumerable<ResourceID> loadedBricks)
		{
			byte[] data = null;

			bool foundInvalidEnums = false;
			// Every enum that is not tagged for full parsing is reported as a warning first, so
			// all of them are listed before the single error and the throw.
			foreach (var typeKVP in serializedValuesMap)
			{
				var enumType = typeKVP.Value as EnumType;
				if (enumType != null)
				{
					if (enumType.IsTaggedForFullParsing == false)
					{
						context.ReportMessage(string.Format("Warning: The '{0}' enum is not tagged for parsing, this will prevent '{1}' to be binary serialized", enumType.Name, target.ToString()));
						foundInvalidEnums = true;
					}
				}
			}

			if (foundInvalidEnums)
			{
				context.ReportError(string.Format("Cannot binary serialize {0} due to untagged enums used in the scene file!", target.ToString()));
				throw new SerializationException("cannot binary serialize due to untagged enums used in the scene file! search TraceSink for 'TemplateEntityTypePacker'");
			}

			// Replaces SerializedValue entries in entity property values and in override values
			// with concrete values, typed by the map where it has an entry.
			ConvertSerializedValuesToConcreteTypes(ref sceneFile, serializedValuesMap, propertyInfoHelper);
			object binaryTemplateEntity = null;
			if (bOutputBlueprint == true)
			{
				// The blueprint holds structure: names, IDs, aliases, exposures, subsets, pin
				// connections and override deletes. Property values and overrides go only into the
				// entity built below.
				binaryTemplateEntity = BuildBlueprint(sceneFile);

				// add the external scene references to the blueprint
				foreach (var resourceID in loadedBricks)
				{
					// Each brick is referenced as its derived "entitytype" resource with the
					// Mandatory flag. The header indices are stored in brick order.
					var sceneResourceID = resourceID.CreateDerivedResourceID("entitytype", null, platform);
					var sceneResourceIndex = resourceHeader.AddReferencedResource(sceneResourceID, ResourceHeader.EResourceReferenceFlags.Mandatory);
					(binaryTemplateEntity as TemplateEntityBlueprint).externalSceneTypeIndicesInResourceHeader.Add(sceneResourceIndex);
				}
			}
			else
			{
				// The blueprint is either the override or the "entityblueprint" resource derived
				// from the target's source resource. It is added to the header as mandatory, and
				// its index is stored on the entity.
				var blueprintIdString = blueprintOverrideID != null ? blueprintOverrideID : target.SourceResourceID.CreateDerivedResourceID("entityblueprint");
				binaryTemplateEntity = BuildEntity(sceneFile);

				var blueprintIndex = resourceHeader.AddReferencedResource(blueprintIdString, ResourceHeader.EResourceReferenceFlags.Mandatory);
				(binaryTemplateEntity as TemplateEntity).blueprintIndexInResourceHeader = blueprintIndex;

				// add the external scene references to the template entity
				foreach (var resourceID in loadedBricks)
				{
					var sceneResourceID = resourceID.CreateDerivedResourceID("entitytype", null, platform);
					var sceneResourceIndex = resourceHeader.AddReferencedResource(sceneResourceID, ResourceHeader.EResourceReferenceFlags.Mandatory);
					(binaryTemplateEntity as TemplateEntity).externalSceneTypeIndicesInResourceHeader.Add(sceneResourceIndex);
				}
			}
			var bulkSerializer = BinarySerializationHelper.GetStockBinaryBulkSerializer();
			try
			{
				var sw = new Stopwatch();
				sw.Start();
				// On failure, the exception is reported to the context and rethrown as a
				// SerializationException that carries its text.
				data = bulkSerializer.Serialize(binaryTemplateEntity, littleEndian ? Endianness.Little : Endianness.Big, resourceHeader, null);
				sw.Stop();
				var duration = sw.ElapsedTicks;
			}
			catch (Exception e)
			{
				context.ReportError(string.Format("Failed to serialize to {0} due to exception: {1}", target.ToString(), e.ToString()));
				throw new SerializationException(string.Format("Failed to binary serialize due to exception: {0}", e.ToString()));
			}

			BinarySerializationHelper.ReleaseStockBinaryBulkSerializer(ref bulkSerializer);

			var dataResults = data;
			// DataSize is set before the header is written, because the header precedes the data
			// in the resource stream.
			resourceHeader.DataSize = dataResults.Length;

			using (var resource = ResourceDatabase.Instance.CreateResource(target))
			{
				resourceHeader.WriteToStream(resource, littleEndian);

				resource.Write(dataResults, 0, dataResults.Length);
				resource.Flush();
			}
		}

		/// <summary>
		/// Walks each template's propertyValues and each property override. Values that are not
		/// SerializedValue are left as they are.
		/// </summary>
		private static void ConvertSerializedValuesToConcreteTypes(ref EntitySceneFile sceneFile, Dictionary<SerializedValue, DynamicType> serializedValuesMap, PropertyInfoHelper propertyInfoHelper)
		{
			var serializedValueConverter = new SerializedValueConverterWithTypeOverride(serializedValuesMap);

			foreach (var entityTemplate in sceneFile.entityTemplates)
			{
				for (int i = 0; i < entityTemplate.propertyValues.Count; i++)
				{
					if (entityTemplate.propertyValues[i].value is SerializedValue)
						entityTemplate.propertyValues[i].value = serializedValueConverter.ConvertToConcreteType(entityTemplate.propertyValues[i].value as SerializedValue, propertyInfoHelper);
				}
			}

			foreach (var propOverride in sceneFile.propertyOverrides)
			{
				// Every stored override has a non-null propertyValue, because CreateTemplateFile
				// adds only non-null results.
				if (propOverride.propertyValue.value is SerializedValue)
					propOverride.propertyValue.value = serializedValueConverter.ConvertToConcreteType(propOverride.propertyValue.value as SerializedValue, propertyInfoHelper);
			}
		}

		/// <summary>
		/// Copies structural fields per entity and shares the scene file's lists by reference
		/// rather than copying them.
		/// </summary>
		private static TemplateEntityBlueprint BuildBlueprint(EntitySceneFile sceneFile)
		{
			var templateEntity = new TemplateEntityBlueprint();
			templateEntity.subType = sceneFile.subType;
			templateEntity.rootEntityIndex = sceneFile.rootEntityIndex;
			templateEntity.entityTemplates = new List<TemplateSubEntityBlueprint>();
			foreach (var inputEntityTemplate in sceneFile.entityTemplates)
			{
				var entityTemplate = new TemplateSubEntityBlueprint()
				{
					logicalParent = inputEntityTemplate.logicalParent,
					entityTypeResourceIndex = inputEntityTemplate.entityTypeResourceIndex,
					entityId = inputEntityTemplate.entityId,
					entityName = inputEntityTemplate.entityName,
					propertyAliases = inputEntityTemplate.propertyAliases,
					exposedEntities = inputEntityTemplate.exposedEntities,
					exposedInterfaces = inputEntityTemplate.exposedInterfaces,
					entitySubsets = inputEntityTemplate.entitySubsets,
				};
				templateEntity.entityTemplates.Add(entityTemplate);
			}
			templateEntity.pinConnections = sceneFile.pinConnections;
			templateEntity.inputPinForwardings = sceneFile.inputPinForwardings;
			templateEntity.outputPinForwardings = sceneFile.outputPinForwardings;
			templateEntity.overrideDeletes = sceneFile.overrideDeletes;
			return templateEntity;
		}

		/// <summary>
		/// Copies only the parent, the type index and the two value lists per entity, together with
		/// the property overrides. The lists are shared with the scene file, not copied.
		/// </summary>
		private static TemplateEntity BuildEntity(EntitySceneFile sceneFile)
		{
			var templateEntity = new TemplateEntity();
			templateEntity.subType = sceneFile.subType;
			templateEntity.rootEntityIndex = sceneFile.rootEntityIndex;
			templateEntity.entityTemplates = new List<TemplateSubEntity>();
			templateEntity.propertyOverrides = sceneFile.propertyOverrides;
			foreach (var inputEntityTemplate in sceneFile.entityTemplates)
			{
				var entityTemplate = new TemplateSubEntity()
				{
					logicalParent = inputEntityTemplate.logicalParent,
					entityTypeResourceIndex = inputEntityTemplate.entityTypeResourceIndex,
					propertyValues = inputEntityTemplate.propertyValues,
					postInitPropertyValues = inputEntityTemplate.postInitPropertyValues,
				};
				templateEntity.entityTemplates.Add(entityTemplate);
			}
			return templateEntity;
		}

		/// <summary>
		/// Both ends must be indexed entities. GatherPinConnections has already skipped any
		/// connection that touches a brick entity.
		/// </summary>
		private EntityTemplatePinConnection CreatePinConnectionTemplate(PinConnectionData connection)
		{
			var templateConnection = new EntityTemplatePinConnection();
			templateConnection.fromID = GetEntityIndex(connection.FromEntity);
			templateConnection.fromPinName = connection.FromPinName;
			templateConnection.toID = GetEntityIndex(connection.ToEntity);
			templateConnection.toPinName = connection.ToPinName;
			G2Debug.Assert(templateConnection.fromID != -1 && templateConnection.toID != -1);
			return templateConnection;
		}

		/// <summary>
		/// The alias target must be an indexed entity, and the assert checks that it is.
		/// </summary>
		private EntityTemplatePropertyAlias CreatePropertyAlias(System.Collections.Generic.KeyValuePair<string, PropertyReferenceData> kv)
		{
			EntityTemplatePropertyAlias alias = new EntityTemplatePropertyAlias();

			alias.aliasName = kv.Key;
			alias.entityID = GetEntityIndex(kv.Value.entityID);
			G2Debug.Assert(alias.entityID != -1);
			alias.propertyName = kv.Value.propertyName;

			return alias;
		}

		/// <summary>
		/// Has three outcomes. An indexed entity gives entityIndex 0 or more, externalSceneIndex -1
		/// and entityID ulong.MaxValue. An entity in a loaded brick gives entityIndex -2, the
		/// brick's load index and the runtime ID. Anything else, including a null reference or an
		/// unresolved exposure, gives entityIndex -1 with an empty exposedEntity.
		/// </summary>
		private EntityTemplateReference CreateTemplateReference(EntityReference entityRef)
		{
			var template = new EntityTemplateReference();

			if (!entityRef.IsNull)
			{
				// Follows exposed-entity chains first, so the index is that of the entity the
				// chain ends at.
				entityRef = ResolveEntityReferenceToExposedEntity(entityRef);

				template.entityIndex = GetEntityIndex(entityRef.entityID);
				if (template.entityIndex != -1)
				{
					template.exposedEntity = entityRef.exposedEntity;
					template.externalSceneIndex = -1;
					template.entityID = ulong.MaxValue;
					return template;
				}

				int index = -1;
				if (externalEntityBrickMap.TryGetValue(entityRef.entityID, out index))
				{
					template.entityIndex = -2;
					template.externalSceneIndex = index;
					template.entityID = entityRef.entityID.ToRuntimeID();
					template.exposedEntity = entityRef.exposedEntity;
					return template;
				}
			}

			template.entityIndex = -1;
			template.exposedEntity = "";
			template.externalSceneIndex = -1;
			template.entityID = ulong.MaxValue;
			return template;
		}

		/// <summary>
		/// Builds an override value. Like CreateTemplateFromEntity, it resolves references and
		/// records serialized value types, but it has no post-init split and returns null when the
		/// value should be dropped.
		/// </summary>
		private EntityTemplateProperty CreateTemplateProperty(string propertyName, object propertyValue, PropertyInfo propInfo, Dictionary<SerializedValue, DynamicType> serializedValuesMap, Dictionary<ResourceID, DynamicType> dynamicTypes)
		{
			var property = new EntityTemplateProperty();

			if (propertyValue is EntityReference)
			{
				var entityReference = (EntityReference)propertyValue;
				var templateReference = CreateTemplateReference(entityReference);
				// A null reference is kept as index -1. A non-null reference that cannot be
				// resolved drops the property, while a brick reference (-2) is kept.
				if (templateReference.entityIndex == -1 && !entityReference.IsNull)
					return null;
				property.value = templateReference;
			}
			else if (propertyValue is List<EntityReference>)
			{
				var entityReferenceList = (List<EntityReference>)propertyValue;
				var templateReferenceList = new List<EntityTemplateReference>(entityReferenceList.Count);
				foreach (var entityRef in entityReferenceList)
				{
					var templateRef = CreateTemplateReference(entityRef);
					// Each failing element is reported and skipped. An empty list is kept, but a
					// non-empty list with no surviving element drops the property.
					if (templateRef.entityIndex == -1)
					{
						if (entityRef.IsNull)
							context.ReportError(string.Format("Entity reference list property {0} has a null element.", propertyName));
						else
							context.ReportError(string.Format("Entity reference list property {0} references an unknown entity {1}.", propertyName, entityRef.ToString()));
						continue;
					}
					templateReferenceList.Add(templateRef);
				}

				if (entityReferenceList.Count != 0 && templateReferenceList.Count == 0)
					return null;

				property.value = templateReferenceList;
			}
			else
			{
				if (propertyValue is SerializedValue)
				{
					// The data type is recorded twice: once by type ID in dynamicTypes, and once
					// per value instance in serializedValuesMap, which the later conversion uses.
					if (dynamicTypes.ContainsKey(propInfo.DataTypeID) == false)
						dynamicTypes.Add(propInfo.DataTypeID, propertyInfoHelper.GetDataDynamicType(propInfo));
					if (serializedValuesMap.ContainsKey(propertyValue as SerializedValue) == false)
						serializedValuesMap.Add(propertyValue as SerializedValue, propertyInfoHelper.GetDataDynamicType(propInfo));
				}
				property.value = propertyValue;
			}

			property.propertyID = ComputePropertyIDFromPropertyName(propertyName);

			return property;
		}

		/// <summary>
		/// The entity must already be in idToIndexMap, and its type must be in entityTypes. Each
		/// property is sorted into propertyValues or postInitPropertyValues. The template then gets
		/// subsets, aliases, exposed entities and exposed interfaces.
		/// </summary>
		private EntityTemplate CreateTemplateFromEntity(EntityData entity, IEnumerable<EntitySubset> subsets, Dictionary<SerializedValue, DynamicType> serializedValuesMap, Dictionary<ResourceID, DynamicType> dynamicTypes)
		{
			var entityType = entityTypes[entity.TypeResource];

			int entityIndex = idToIndexMap[entity.ID];

			var template = new EntityTemplate();

			// A root without a parent gets a null reference, which resolves to index -1.
			var parentRef = entity.Parent != null ? new EntityReference(entity.Parent.ID) : new EntityReference();
			template.logicalParent = CreateTemplateReference(parentRef);

			template.entityId = entity.ID.ToRuntimeID();
			template.entityName = entity.Name;

			G2Debug.Assert(!entityTypes[entity.TypeResource].RuntimeBlueprint.IsNullOrEmpty());
			G2Debug.Assert(!entityTypes[entity.TypeResource].RuntimeType.IsNullOrEmpty());

			// Blueprint output binds the type's RuntimeBlueprint and template output binds its
			// RuntimeType, each added to the header as mandatory.
			var entityBindingResourceId = bOutputBlueprint ? entityTypes[entity.TypeResource].RuntimeBlueprint : entityTypes[entity.TypeResource].RuntimeType;
			template.entityTypeResourceIndex = resourceHeader.AddReferencedResource(entityBindingResourceId, ResourceHeader.EResourceReferenceFlags.Mandatory);

			var exposedPropertyInfos = EntityModel.Util.GetExposedPropertyInfos(entity, entityTypes);
			// A property that has no info on the type and is not among the exposed property infos
			// is skipped without a message.
			foreach (var propertyName in entity.PropertyNames)
			{
				var propInfo = default(PropertyInfo);
				if (entityType.HasPropertyInfo(propertyName))
				{
					propInfo = entityType.GetPropertyInfo(propertyName);
				}
				else
				{
					// Exposed property info
					var foundInfo = false;
					foreach (var exposedPropertyInfo in exposedPropertyInfos)
					{
						if (exposedPropertyInfo.Name == propertyName)
						{
							propInfo = exposedPropertyInfo;
							foundInfo = true;
							break;
						}
					}
					if (!foundInfo) continue;
				}

				var dynamicType = propertyInfoHelper.GetDataDynamicType(propInfo);
				if (dynamicType == null)
					throw new ApplicationException(string.Format("Unable to load type: ({0}) for property ({1} on entity-type ({2}))", propInfo.DataTypeID, propertyName, entity.TypeResource));

				// A property counts as stored only when its STORED_VALUE attribute is exactly
				// "True".
				var isStoredValue = false;
				if (propInfo.Attributes.ContainsKey("STORED_VALUE"))
					isStoredValue = propInfo.Attributes["STORED_VALUE"] == "True";

				var propertyValue = entity.GetPropertyValue(propertyName);

				if (!dynamicType.IsValueValid(propertyValue))
				{
					ErrorContextUtil.ReportError(context, "Property ({0}) on entity ({1}) has an invalid value", propertyName, entity.Path);
					continue;
				}

				var property = new EntityTemplateProperty();
				var isPostInitProperty = false;

				if (propertyValue is EntityReference)
				{
					var entityReference = (EntityReference)propertyValue;
					var templateReference = CreateTemplateReference(entityReference);
					if (templateReference.entityIndex == -1 && !entityReference.IsNull)
						continue;

					// Example: an entity at index 3 that references index 5 gets a post-init
					// property. Referencing index 1 goes post-init only if the property is stored
					// and not design-only. Brick references (-2) and null references (-1) never
					// trigger the forward-reference case.
					if (templateReference.entityIndex > entityIndex)
					{
						// Not writing this reference directly in the RAM blob since it references an entity that is not initialized yet
						isPostInitProperty = true;
					}
					else if (propInfo.IsDesignOnly == false)
					{
						if (isStoredValue)
							isPostInitProperty = true;
					}
					property.value = templateReference;
				}
				else if (propertyValue is List<EntityReference>)
				{
					// Stored, non-design-only lists go post-init. So does any list with an element
					// whose index is above this entity's.
					if (propInfo.IsDesignOnly == false)
					{
						if (isStoredValue)
							isPostInitProperty = true;
					}

					var entityReferenceList = (List<EntityReference>)propertyValue;
					var templateReferenceList = new List<EntityTemplateReference>(entityReferenceList.Count);
					foreach (var entityRef in entityReferenceList)
					{
						var templateRef = CreateTemplateReference(entityRef);
						if (templateRef.entityIndex > entityIndex)
						{
							// Not writing this reference directly in the RAM blob since it references an entity that is not initialized yet
							isPostInitProperty = true;
						}
						if (templateRef.entityIndex == -1)
						{
							if (entityRef.IsNull)
								context.ReportError(string.Format("Entity reference list property {0} of entity {1} has a null element.", propertyName, entity.Name));
							else
								context.ReportError(string.Format("Entity reference list property {0} of entity {1} references an unknown entity {2}.", propertyName, entity.Name, entityRef.ToString()));
							continue;
						}
						templateReferenceList.Add(templateRef);
					}

					// An empty list is kept, but a non-empty list with no resolvable element is
					// dropped.
					if (entityReferenceList.Count != 0 && templateReferenceList.Count == 0)
						continue;
					property.value = templateReferenceList;
				}
				else
				{
					if (propertyValue is SerializedValue)
					{
						if (dynamicTypes.ContainsKey(propInfo.DataTypeID) == false)
							dynamicTypes.Add(propInfo.DataTypeID, propertyInfoHelper.GetDataDynamicType(propInfo));
						if (serializedValuesMap.ContainsKey(propertyValue as SerializedValue) == false)
							serializedValuesMap.Add(propertyValue as SerializedValue, propertyInfoHelper.GetDataDynamicType(propInfo));
					}
					property.value = propertyValue;
				}

				property.propertyID = ComputePropertyIDFromPropertyName(propertyName);
				if (isPostInitProperty)
					template.postInitPropertyValues.Add(property);
				else
					template.propertyValues.Add(property);
			}

			if (subsets != null)
			{
				foreach (var subset in subsets)
				{
					// Empty subsets are skipped. Members without an index become -1 through
					// GetEntityIndex.
					if (subset.entities.Count == 0) continue;

					var subsetTemplate = new EntityTemplateEntitySubset();
					subsetTemplate.entities = subset.entities.ConvertAll<int>(e => GetEntityIndex(e.ID));

					template.entitySubsets.Add(new KeyValuePair<string, EntityTemplateEntitySubset>(subset.subsetName, subsetTemplate));
				}
			}
			foreach (var kv in entity.PropertyAliases)
			{
				template.propertyAliases.Add(CreatePropertyAlias(kv));
			}
			// An exposure that fails validation is reported and removed. One whose target cannot
			// be resolved to an index is reported and skipped.
			foreach (var exposedEntityInfo in entity.ExposedEntityInfos)
			{
				if (!util.IsValidEntityExposing(entity, exposedEntityInfo.Name))
				{
					ErrorContextUtil.ReportError(context, "Exposed entity \"{0}\" on \"{1}\" is not valid. It will be removed.", exposedEntityInfo.Name, entity.Path);
					continue;
				}

				var exposedEntity = entity.ExposedEntities[exposedEntityInfo.Name];
				var templateReference = CreateTemplateReference(exposedEntity);
				if (templateReference.entityIndex == -1)
				{
					context.ReportError(string.Format("Exposed entity {0} of entity {1} is unknown {2}.", exposedEntityInfo.Name, entity.Name, exposedEntity.ToString()));
					continue;
				}
				template.exposedEntities.Add(new KeyValuePair<string, EntityTemplateReference>(exposedEntityInfo.Name, templateReference));
			}
			foreach (var kv in entity.ExposedInterfaces)
			{
				// Only exposures that util accepts are written. GetEntityIndex gives -1 for a
				// target without an index.
				if (util.IsValidInterfaceExposing(kv.Key, kv.Value))
					template.exposedInterfaces.Add(new KeyValuePair<string, int>(kv.Key, GetEntityIndex(kv.Value.entityID)));
			}

			return template;
		}

		/// <summary>
		/// Strips the ".class" suffix from the source's root parameters. For example, "Foo.class"
		/// becomes "Foo".
		/// </summary>
		static string GetTypeName(ResourceID resourceID)
		{
			var windows = resourceID.SourceResourceID.RootParameters;
			G2Debug.Assert(windows.EndsWith(".class"));
			windows = windows.Substring(0, windows.Length - 6);
			return windows;
		}

		/// <summary>
		/// Follows exposed-entity names until a reference carries none. The search runs in the
		/// root's scene if it has one, otherwise in its subtree. An unknown entity yields a null
		/// reference. An entity that does not expose the name returns the reference unchanged,
		/// exposed name included.
		/// </summary>
		EntityReference ResolveEntityReferenceToExposedEntity(EntityReference reference)
		{
			if (string.IsNullOrEmpty(reference.exposedEntity))
				return reference;

			EntityData referencedEntity;
			if (root.Scene == null)
				referencedEntity = root.FindEntityRecursive(reference.entityID);
			else 
				referencedEntity = root.Scene.FindEntity(reference.entityID);
			
			if (referencedEntity == null)
				return new EntityReference();

			var exposedEntity = referencedEntity.GetExposedEntity(reference.exposedEntity);
			if (exposedEntity.IsNull)
				return reference;

			return ResolveEntityReferenceToExposedEntity(exposedEntity);
		}

		/// <summary>
		/// Receives all packed output, and WriteSceneFileResource serializes it.
		/// </summary>
		EntitySceneFile sceneFile = new EntitySceneFile();
		/// <summary>
		/// Maps an entity ID to its position in sceneFile.entityTemplates. PackTemplate creates it
		/// before CreateTemplateFile runs.
		/// </summary>
		Dictionary<EntityID, int> idToIndexMap;
		/// <summary>
		/// Collects referenced resources. The indices it returns are stored in the templates, so it
		/// must be the header that is written with them.
		/// </summary>
		ResourceHeader resourceHeader;
		/// <summary>
		/// Maps each entity of a loaded brick to that brick's load-order index, which is used as
		/// externalSceneIndex.
		/// </summary>
		Dictionary<EntityID, int> externalEntityBrickMap = new Dictionary<EntityID, int>();
		/// <summary>
		/// The template root that CreateTemplateFile packs, set by PackTemplate.
		/// </summary>
		EntityData root;
		EntityTemplateUtil util;
		Dictionary<ResourceID, EntityType> entityTypes;
		PropertyInfoHelper propertyInfoHelper;
		IResourcePackerContext context;
		/// <summary>
		/// Selects blueprint output over template output, and is set at the start of PackTemplate.
		/// </summary>
		bool bOutputBlueprint;
	}
}
