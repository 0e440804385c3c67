/*
 * Builds the packed type-info resource for an entity template. The handler loads the template root
 * and its include set, derives a lowercase dotted type name from the source ID, and hands both to
 * a per-resource instance. The instance loads the entity types the template uses into its cache,
 * drops entities whose type is missing, and rejects cyclic references. It then clones the root's
 * base type info and rewrites its name, blueprint, referenced types, attributes, properties,
 * interfaces, pins and exposed entities. The result is written to the target resource, and
 * includes, loaded types and missing types are registered as dynamic dependencies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;

namespace RENNOTIX.Tools.EntityTemplate
{
	/// <summary>
	/// Handler for pc_entitytemplateinfo files.
	/// </summary>
	public class TemplateEntityTypeInfoPacker : IResourcePacker
	{
		/// <summary>
		/// Returns false after reporting an error for a null root or for any of the three caught
		/// exception kinds; other exception types reach the caller.
		/// </summary>
		public bool PackResource(IResourcePackerContext context, ResourceID sourceID, ResourceID targetID, Dictionary<string, string> options)
		{
			try
			{
				// Passed to LoadTemplateRoot and then to Pack, which registers every entry as a
				// dynamic dependency after the output is written.
				HashSet<ResourceID> includes = new HashSet<ResourceID>();

				EntityData root = EntityTemplateUtil.LoadTemplateRoot(sourceID, includes);
				if (root == null)
				{
					context.ReportError(string.Format("couldn't load template {0}", sourceID));
					return false;
				}

				// A malformed ID makes CalculateTypeName throw ApplicationException, which the
				// first catch below reports.
				string typeName = CalculateTypeName(sourceID);

				TemplateEntityTypeInfoPackerInstance packer = new TemplateEntityTypeInfoPackerInstance(context);

				packer.Pack(root, typeName, targetID, sourceID, includes);
			}
			catch (ApplicationException e)
			{
				context.ReportError(string.Format("{0} : {1}", sourceID, e.Message));
				return false;
			}
			catch (IOException e)
			{
				context.ReportError(string.Format("{0} : {1}", sourceID, e.Message));
				return false;
			}
			catch (SceneValidationException e)
			{
				context.ReportError(string.Format("{0} : {1}", sourceID, e.Message));
				return false;
			}

			return true;
		}

		/// <summary>
		/// Example: "assembly:/Templates/Props/Crate.entitytemplate" loses its prefix and suffix to
		/// give "Templates/Props/Crate", then has slashes turned into dots and is lowercased to
		/// "templates.props.crate".
		/// </summary>
		static string CalculateTypeName(ResourceID sourceID)
		{
			string sourceIDRoot = "assembly:/";
			string extension    =  ".entitytemplate";

			string sourceIDString = sourceID.ToString();

			if (!sourceIDString.StartsWith(sourceIDRoot, StringComparison.OrdinalIgnoreCase))
			{
				throw new ApplicationException("Bad resourceID");
			}

			// EndsWith without a comparison argument is case-sensitive, unlike the prefix check,
			// so an ID ending in ".EntityTemplate" is rejected.
			if (!sourceIDString.EndsWith(extension))
			{
				throw new ApplicationException("Bad resourceID");
			}

			// The prefix holds no '.', so it cannot overlap the extension and the computed length
			// is at least zero; "assembly:/.entitytemplate" yields an empty name.
			sourceIDString = sourceIDString.Substring(sourceIDRoot.Length, sourceIDString.Length - sourceIDRoot.Length - extension.Length);
			// Drops everything from the last '?' on; if there is no '?', the string is kept as is.
			int queryIndex = sourceIDString.LastIndexOf('?');
			if (queryIndex >= 0)
			{
				sourceIDString = sourceIDString.Substring(0, queryIndex);
			}

			sourceIDString = sourceIDString.Replace('/', '.');

			// We are packing the lowercased version of names, so we have to do the same here.
			return sourceIDString.ToLowerInvariant();
		}
	}

	/// <summary>
	/// Packer for an single pc_entitytemplateinfo file.
	/// </summary>
	public class TemplateEntityTypeInfoPackerInstance
	{
		readonly IResourcePackerContext context;
		/// <summary>
		/// Holds the packed type-info IDs of missing entity types; they are registered together
		/// with the found dependencies at the end of Pack.
		/// </summary>
		Set<ResourceID> missingDynamicDependencies = new Set<ResourceID>();
		/// <summary>
		/// Recreated on each Pack call and shared with the PropertyInfoHelper built there, so both
		/// add to the same set.
		/// </summary>
		Set<ResourceID> dynamicDependencies;

		PropertyInfoHelper               propertyInfoHelper;
		string                           platform;
		/// <summary>
		/// Cache filled only by LoadEntityTypes; LoadEntityType reads it and never loads, so a type
		/// must pass through LoadEntityTypes before it can be looked up.
		/// </summary>
		Dictionary<ResourceID, EntityType> loadedEntityTypes = new Dictionary<ResourceID, EntityType>();
		EntityTemplateUtil               util;

		public TemplateEntityTypeInfoPackerInstance(IResourcePackerContext context)
		{
			this.context = context;
		}
		/// <summary>
		/// Sets up propertyInfoHelper, platform and util before PackEntityTypeInfo runs, because
		/// that method and the property-resolving methods it calls depend on them.
		/// </summary>
		public void Pack(EntityData root, string typeName, ResourceID targetID, ResourceID typeSourceTemplate, IEnumerable<ResourceID> includes)
		{
			dynamicDependencies = new Set<ResourceID>();
			propertyInfoHelper = new PropertyInfoHelper(dynamicDependencies);

			platform = targetID.PlatformFromExtension;

			// Besides giving the map for validation, this fills loadedEntityTypes, which later
			// single-type lookups depend on.
			Dictionary<ResourceID, EntityType> entityTypes = LoadEntityTypes(root.CollectUsedTypeResources());
			// Computed before the removal below so that the missing types are still found in the
			// tree and can be recorded as missing dependencies.
			Set<ResourceID>                     missingEntityTypes = EntityTemplateUtil.GetMissingEntityTypes(root, entityTypes);

			EntityTemplateUtil.RemoveEntitiesWithMissingType(root, entityTypes, context);

			util = new EntityTemplateUtil(root, entityTypes, propertyInfoHelper, context, true);

			if (util.DetectCyclicReference())
			{
				throw new ApplicationException("Packing failed because of cyclic references.");
			}

			EntityType entityTypeInfo = PackEntityTypeInfo(root, typeName, targetID);
			// Lowercased in the same way as the type name from CalculateTypeName.
			entityTypeInfo.TypeSourceTemplate = new ResourceID(typeSourceTemplate.ToString().ToLowerInvariant());

			using (Stream stream = Singleton<ResourceDatabase>.Instance.CreateResource(targetID))
			{
				// save entityTypeInfo
				EntityType.Serialize(stream, entityTypeInfo);
			}

			foreach (ResourceID includedResource in includes)
			{
				dynamicDependencies.Add(includedResource);
			}

			// references entity types of the hierarchy and platform specific types of the hierarchy
			foreach (ResourceID realEntityType in loadedEntityTypes.Keys)
			{
				// Each loaded type is recorded through its packed "pc_entitytypeinfo" resource,
				// not through its source ID.
				dynamicDependencies.Add(realEntityType.ReplaceExtension("pc_entitytypeinfo"));
			}

			// mark missing entity types as missing dependencies
			foreach (ResourceID missingType in missingEntityTypes)
			{
				missingDynamicDependencies.Add(missingType.ReplaceExtension("pc_entitytypeinfo"));
			}

			{
				List<ResourceID> bothDependencies = new List<ResourceID>();
				bothDependencies.AddRange(dynamicDependencies);
				bothDependencies.AddRange(missingDynamicDependencies);

				Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(bothDependencies);
			}
		}

		/// <summary>
		/// Returns propInfo unchanged unless the entity holds a non-default value (adds INIT) or
		/// the name is hidden (adds HIDDEN="True"); only then is a new PropertyInfo built with a
		/// copy of the attributes, so the inherited attribute dictionary is never modified.
		/// </summary>
		PropertyInfo PackPropertyInfo(EntityData entity, PropertyInfo propInfo, HashSet<string> hiddenProperties)
		{
			object propValue = entity.GetPropertyValue(propInfo.Name);
			Dictionary<string, string> customAttrs = null;

			if (propValue != null && propValue != propertyInfoHelper.GetDefaultValue(propInfo))
			{
				customAttrs = new Dictionary<string, string>(propInfo.Attributes);
				customAttrs["INIT"] = propertyInfoHelper.GetDataDynamicType(propInfo).ObjectToString(propValue);
			}

			if (hiddenProperties != null && hiddenProperties.Contains(propInfo.Name))
			{
				customAttrs = customAttrs ?? new Dictionary<string, string>(propInfo.Attributes);
				customAttrs["HIDDEN"] = "True";
			}

			if (customAttrs != null)
			{
				PropertyInfo propInfo2 = new PropertyInfo(
					propInfo.Name,
					propInfo.DataTypeID,
					customAttrs
				);
				return propInfo2;
			}

			return propInfo;
		}

		/// <summary>
		/// Adds each distinct type resource once, together with the types that type already lists
		/// as referenced, and always recurses into the children, so the set ends up holding the
		/// whole subtree's types plus their own references.
		/// </summary>
		void AddEntityReferencedTypes(EntityData entity, Set<ResourceID> referencedEntityTypes)
		{
			if (!referencedEntityTypes.Contains(entity.TypeResource))
			{
				referencedEntityTypes.Add(entity.TypeResource);

				EntityType entityTypeInfo = LoadEntityType(entity.TypeResource);

				referencedEntityTypes.AddRange(entityTypeInfo.ReferencedEntityTypes);
			}

			foreach (EntityData child in entity.Children)
			{
				AddEntityReferencedTypes(child, referencedEntityTypes);
			}
		}

		EntityType PackEntityTypeInfo(EntityData root, string typeName, ResourceID targetID)
		{
			Dictionary<ResourceID, EntityType> entityTypes = LoadEntityTypes(root.CollectUsedTypeResources());

			// load base entityTypeInfo
			EntityType entityTypeInfo = LoadEntityType(root.TypeResource).Clone();

			entityTypeInfo.TypeName = typeName;
			entityTypeInfo.SetRuntimeTypeAndBlueprint(targetID);

			if (root.AttributeOverrides.ContainsKey("BLUEPRINT_OVERRIDE"))
			{
				// Only the first value of the override is used, and it replaces the blueprint set
				// on the line above.
				entityTypeInfo.RuntimeBlueprint = new ResourceID(root.AttributeOverrides["BLUEPRINT_OVERRIDE"][0]);
			}

			// add referenced types
			Set<ResourceID> referencedEntityTypes = new Set<ResourceID>();
			AddEntityReferencedTypes(root, referencedEntityTypes);
			entityTypeInfo.ReferencedEntityTypes.Clear();
			entityTypeInfo.ReferencedEntityTypes.AddRange(referencedEntityTypes);

			// adding all subsets that aren't made public through exposeentity
			EntitySubsetUtil subsetUtil = new EntitySubsetUtil(root, entityTypes, null);
			MultiMap<string, string> attrs = new MultiMap<string, string>();
			foreach (EntitySubsetUtil.EntitySubset subset in subsetUtil.UncaughtSubsets.Values)
			{
				attrs.Add("+BELONGS_TO_SUBSET", subset.subsetName);
			}

			// Inherited subset entries are removed so that only this template's uncaught subsets
			// are merged in, and the root's own overrides are merged after them.
			entityTypeInfo.AttributeOverrides.Remove("+BELONGS_TO_SUBSET");
			EntityType.MergeAttributeOverrides(entityTypeInfo.AttributeOverrides, attrs);

			// add entity override attributes
			EntityType.MergeAttributeOverrides(entityTypeInfo.AttributeOverrides, root.AttributeOverrides);

			// This flattened view is read only to find HIDE_PROPERTY names.
			MultiMap<string, string> attrs2 = EntityType.FlattenAttributeOverrides(entityTypeInfo.AttributeOverrides);

			// clear properties and inject mutated versions
			{
				List<PropertyInfo> oldProperties = new List<PropertyInfo>(entityTypeInfo.PropertyInfos);

				entityTypeInfo.PropertyInfos.Clear();
				// Stays null when no HIDE_PROPERTY exists; PackPropertyInfo treats null as
				// "nothing hidden".
				HashSet<string> hidden = null;
				if (attrs2.ContainsKey("HIDE_PROPERTY"))
				{
					hidden = new HashSet<string>(attrs2["HIDE_PROPERTY"]);
				}
				foreach (PropertyInfo propInfo in oldProperties)
				{
					entityTypeInfo.PropertyInfos.Add(PackPropertyInfo(root, propInfo, hidden));
				}
			}

			// clear exposed properties and inject properties that are exposed in the current context
			{
				// The types were loaded in Pack, so this is served from the loadedEntityTypes
				// cache.
				Dictionary<ResourceID, EntityType> items2 = LoadEntityTypes(root.CollectUsedTypeResources());
				foreach (PropertyInfo propInfo in Util.GetExposedPropertyInfos(root, items2))
				{
					Dictionary<string, string> customAttrs = new Dictionary<string, string>(propInfo.Attributes);

					// Resolution order is the root's own value, then the first alias target, then
					// the type default; if none is found, INIT is the empty string.
					object val = GetEntityResolvedPropertyValue(root, propInfo.Name);
					if (val == null)
					{
						customAttrs["INIT"] = "";
					}
					else
					{
						customAttrs["INIT"] = propertyInfoHelper.GetDataDynamicType(propInfo).ObjectToString(val);
					}

					// Tells templates that use this type that a value is stored here;
					// HasStoredPropertyValueRecursive reads this attribute back from nested types.
					bool hasStoredValue = this.HasStoredPropertyValueRecursive(root, propInfo.Name);
					customAttrs["STORED_VALUE"] = hasStoredValue ? "True" : "False";
					PropertyInfo propInfo2 = new PropertyInfo(
						propInfo.Name,
						propInfo.DataTypeID,
						customAttrs
					);
					// The check also covers exposed properties added in earlier iterations; a
					// duplicate name aborts packing with SceneValidationException, which
					// PackResource reports.
					foreach (PropertyInfo otherPropInfo in entityTypeInfo.PropertyInfos)
					{
						if (otherPropInfo.Name == propInfo2.Name)
						{
							throw new SceneValidationException(string.Format("Duplicate property found: {0}", propInfo2.Name));
						}
					}
					entityTypeInfo.PropertyInfos.Add(propInfo2);
				}
			}

			foreach (KeyValuePair<string, EntityReference> showAs in root.ExposedInterfaces)
			{
				if (util.IsValidInterfaceExposing(showAs.Key, showAs.Value))
				{
					entityTypeInfo.SupportedTypes.Add(showAs.Key);
				}
			}

			// inject input pin infos
			foreach (PinInfo pinInfo in root.ExposedInputPins)
			{
				// Input pins are rebuilt so they can carry the placeholder flag; output pins are
				// copied as they are.
				bool isPlaceholder = util.IsPinPlaceholder(root, pinInfo);

				entityTypeInfo.InputPinInfos.Add(new PinInfo(pinInfo.Name, pinInfo.DisplayName, pinInfo.DataTypeID, pinInfo.HelpText, isPlaceholder));
			}

			// inject output pin infos
			foreach (PinInfo pinInfo in root.ExposedOutputPins)
			{
				entityTypeInfo.OutputPinInfos.Add(pinInfo);
			}

			foreach (ExposedEntityInfo exposedEntityInfo in root.ExposedEntityInfos)
			{
				// An invalid exposed entity is reported and left out, but packing continues.
				if (!util.IsValidEntityExposing(root, exposedEntityInfo.Name))
				{
					ErrorContextUtil.ReportError(context, "Exposed entity \"{0}\" is not valid. It will be removed.", exposedEntityInfo.Name);
				}
				else
				{
					entityTypeInfo.ExposedEntityInfos.Add(exposedEntityInfo);
				}
			}

			return entityTypeInfo;
		}

		/// <summary>
		/// Returns the types for the requested IDs: cached ones come from loadedEntityTypes, and
		/// the rest are loaded in a single batch by PackerUtility and added to both the cache and
		/// the result.
		/// </summary>
		Dictionary<ResourceID, EntityType> LoadEntityTypes(IEnumerable<ResourceID> ids)
		{
			Set<ResourceID> missingEntityTypes = new Set<ResourceID>();
			Dictionary<ResourceID, EntityType> loadedTypes = new Dictionary<ResourceID, EntityType>();
			EntityType entityTypeInfo;

			foreach (ResourceID id in ids)
			{
				if (loadedEntityTypes.TryGetValue(id, out entityTypeInfo))
				{
					loadedTypes.Add(id, entityTypeInfo);
				}
				else
				{
					missingEntityTypes.Add(id);
				}
			}

			if (missingEntityTypes.Count > 0)
			{
				Dictionary<ResourceID, EntityType> newTypes = PackerUtility.LoadEntityTypes(missingEntityTypes, context);

				CollectionUtil.AddRange(loadedEntityTypes, newTypes);
				CollectionUtil.AddRange(loadedTypes, newTypes);
			}

			return loadedTypes;
		}

		/// <summary>
		/// Returns null for any ID not already loaded through LoadEntityTypes.
		/// </summary>
		EntityType LoadEntityType(ResourceID id)
		{
			EntityType entityTypeInfo;
			if (!loadedEntityTypes.TryGetValue(id, out entityTypeInfo))
			{
				return null;
			}

			return entityTypeInfo;
		}

		/// <summary>
		/// Falls back from the entity's own value to its aliases and then to the default of its
		/// type's PropertyInfo; returns null if the type does not declare the property.
		/// </summary>
		public object GetEntityResolvedPropertyValue(EntityData entity, string propertyName)
		{
			object value = entity.GetPropertyValue(propertyName);
			if (value != null)
			{
				return value;
			}

			value = ResolvePropertyValueThroughAliases(entity, propertyName);
			if (value != null)
			{
				return value;
			}

			EntityType entityTypeInfo = LoadEntityType(entity.TypeResource);

			PropertyInfo propInfo;
			if (entityTypeInfo.TryGetPropertyInfo(propertyName, out propInfo))
			{
				return this.propertyInfoHelper.GetDefaultValue(propInfo);
			}

			return null;
		}

		/// <summary>
		/// Only the first alias is followed, because the loop returns on its first pass; null or
		/// empty alias lists give null.
		/// </summary>
		object ResolvePropertyValueThroughAliases(EntityData entity, string propertyName)
		{
			IEnumerable<PropertyReferenceData> aliases = entity.GetPropertyAliases(propertyName);
			if (aliases != null)
			{
				foreach (PropertyReferenceData propReference in aliases)
				{
					EntitySceneData scene = entity.Scene;

					EntityData targetEntity = scene.FindEntity(propReference.entityID);

					return this.GetEntityResolvedPropertyValue(targetEntity, propReference.propertyName);
				}
			}

			return null;
		}

		/// <summary>
		/// True when the entity sets the value itself, when any alias target has a stored value, or
		/// when its type declares STORED_VALUE="True" for the property.
		/// </summary>
		public bool HasStoredPropertyValueRecursive(EntityData entity, string propertyName)
		{
			object value = entity.GetPropertyValue(propertyName);
			if (value != null)
			{
				// it is overriden so it could have been overriden just to a default value
				return true;
			}

			if (HasStoredPropertyValueThroughAliases(entity, propertyName))
			{
				return true;
			}

			EntityType entityTypeInfo = LoadEntityType(entity.TypeResource);

			PropertyInfo propInfo;
			if (entityTypeInfo.TryGetPropertyInfo(propertyName, out propInfo) &&
				propInfo.Attributes.ContainsKey("STORED_VALUE") &&
				propInfo.Attributes["STORED_VALUE"] == "True")
			{
				return true;
			}


			return false;
		}

		/// <summary>
		/// Unlike ResolvePropertyValueThroughAliases, this checks every alias and stops at the
		/// first one that reports a stored value.
		/// </summary>
		private bool HasStoredPropertyValueThroughAliases(EntityData entity, string propertyName)
		{
			IEnumerable<PropertyReferenceData> aliases = entity.GetPropertyAliases(propertyName);
			if (aliases != null)
			{
				foreach (PropertyReferenceData propReference in aliases)
				{
					EntitySceneData scene = entity.Scene;

					EntityData targetEntity = scene.FindEntity(propReference.entityID);

					if (this.HasStoredPropertyValueRecursive(targetEntity, propReference.propertyName))
					{
						return true;
					}
				}
			}

			return false;
		}
	}
}
