using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityModel.ToFromXML;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using GenericDelegates = RENNOTIX.Tools.G2Utility.GenericDelegates;

namespace RENNOTIX.Tools.EntityTemplate
{
	/// <summary>
	///     A resource packer that expands the <see cref="EntityType" /> of all <see cref="EntityData" />
	///     instances in a scene. This is used when a scene should contain no <tt>EntityType</tt> resources,
	///     because no license for that <tt>EntityType</tt> is present.
	/// </summary>
	public class SceneExpander : IResourcePacker
	{
		/// <summary>
		///     Caches the loaded template roots of all entity types. We do this on a per-type basis, not
		///     per-entity, because many entities share the same type and so it is more efficient to cache
		///     on a type basis.
		/// </summary>
		private readonly Dictionary<ResourceID, EntityData> loadedTemplateRoots =
			new Dictionary<ResourceID, EntityData>();

		/// <summary>
		///     Keeps track of the path to an entity, this can be used by callers to determine what entity
		///     is being expanded.
		/// </summary>
		private readonly Stack<object> currentEntityPath = new Stack<object>();

		/// <summary>Used internally to gather up the info for when the expansion fails.</summary>
		private readonly StringBuilder errorString = new StringBuilder();

		/// <summary>
		///     Used internally to create the string that is reported back to the user when expansion
		///     succeeds but with warnings.
		/// </summary>
		private readonly StringBuilder warningString = new StringBuilder();

		/// <summary>
		///     Keeps track of which EntityID has already been used to avoid duplicate IDs. Won't contain
		///     an entry for every EntityID in the scene as the method skips entities in the scene that
		///     have no type (are just plain primitive entities) as the ID only needs to be unique for
		///     entities that contain type info.
		/// </summary>
		private readonly Dictionary<EntityID, EntityID> entityIdMap = new Dictionary<EntityID, EntityID>();

		/// <summary>
		///     Stores the loaded entity types, this is used to cache results so that we don't continuous
		///     load the same type over and over.
		/// </summary>
		private readonly Dictionary<ResourceID, EntityType> loadedEntityTypes = new Dictionary<ResourceID, EntityType>();

		/// <summary>All loaded reading contexts. This is used to cache results.</summary>
		private readonly Dictionary<ResourceID, SceneReadingContext> readingContexts =
			new Dictionary<ResourceID, SceneReadingContext>();

		/// <summary>
		///     Flag that specifies whether we should handle errors/warnings of missing type resources in
		///     a forgiving way ("ignore" them, i.e. just print a warning and act as if the type resource
		///     did not exist).
		/// </summary>
		private bool ignoreTypeErrors;

		#region IResourcePacker Members
		/// <summary>A check to determine if the operation failed <c>true</c> if it did <c>false</c> if it did not.</summary>
		/// <returns>A check to determine if the operation failed <c>true</c> if it did <c>false</c> if it did not.</returns>
		public bool Failed { get; private set; }

		/// <summary>If msgPrint__ is true then this call allows you to retrieve the messages that were cached as a result of the operations.</summary>
		/// <returns>If msgPrint__ is true then this call allows you to retrieve the messages that were cached as a result of the operations.</returns>
		public string MessageString { get { return warningString.ToString(); } }

		/// <summary>If this function fails then this property will contain the resulting error message.</summary>
		/// <returns>If this function fails then this property will contain the resulting error message.</returns>
		public string ErrorString { get { return errorString.ToString(); } }

		/// <summary>
		///     The resource packer function call used to pack a given <paramref name="sourceID" /> resource and store the resulting
		///     information into the <paramref name="targetID" /> resource.  Both resource ID's are fully exploded /
		///     multi-path strings that follow the XSI spec. Along side that the <see cref="ResourcePackerContext" /> is passed in
		///     that contains access to all the required helper classes to perform the conversion operation. In version 1.2.5 the
		///     user passes in a series of <paramref name="options" /> specified as key/value pairs. Some options to consider are
		///     the platform <tt>-p pc,win32</tt> and list file <tt>@filename.txt</tt> parameters.
		/// </summary>
		/// <param name="packerContext"> All the associated tools for the <see cref="IResourcePacker" />. </param>
		/// <param name="sourceID"> The absolute path \ location of the source file. </param>
		/// <param name="targetID"> The absolute path and location of the target file. </param>
		/// <param name="options"> Specified as key/value pairs. Some options to consider are the platform <tt>-p pc,win32</tt> and list file <tt>@filename.txt</tt> parameters. </param>
		/// <returns> A check to determine of the function has passed with <c>true</c> or it has failed with <c>false</c>. </returns>
		public bool PackResource(IResourcePackerContext packerContext, ResourceID sourceID, ResourceID targetID,
		                         Dictionary<string, string> options)
		{
			HashSet<ResourceID> dependencies = new HashSet<ResourceID>();
			bool saveTypes = targetID.Parameters.Contains("IgnoreTypes", StringComparer.OrdinalIgnoreCase);

			// With this set, missing type resources and template roots are reported as warnings
			// and expansion goes on without that type.
			this.ignoreTypeErrors = true;
			EntitySceneData scene;
			try
			{
				scene = EntityModelSerialization.DeserializeScene(sourceID, dependencies);
			}
			catch (SerializationException e)
			{
				packerContext.ReportError(string.Concat("Failed loading scene ", sourceID, ":\n", e));
				return false;
			}

			// Collect all type resources that are used in the scene.
			Set<ResourceID> loadedTypes = new Set<ResourceID>();
			foreach (EntityData e in scene.AllEntitiesRecursive)
			{
				if (e.TypeResource == null || loadedTypes.Contains(e.TypeResource))
					continue;
				loadedTypes.Add(e.TypeResource);
			}

			scene = this.ExpandScene(scene, dependencies, saveTypes);
			if (Failed)
			{
				packerContext.ReportError(string.Concat("Failed to expand scene ", sourceID, "\n") + ErrorString);
				return false;
			}

			// Warnings are passed on through ReportError, but packing still succeeds and writes
			// the target.
			if (warningString.Length > 0)
			{
				packerContext.ReportError(warningString.ToString());
			}

			// Make sure that all resources loaded (such as type resources) are registered with the database.
			Singleton<ResourceDatabase>.Instance.RegisterDynamicDependencies(dependencies);

			using (Stream stream = Singleton<ResourceDatabase>.Instance.CreateResource(targetID))
			{
				EntityDataXMLWriter xmlWriter = new EntityDataXMLWriter();
				xmlWriter.WriteEntities(scene.AllEntitiesRecursive);
				xmlWriter.Save(stream);
				stream.Flush();
			}

			return true;
		}
		#endregion

		/// <summary>Performs the actual work of converting a scene to the 'expanded' format where primitives retain their entity templates.</summary>
		/// <param name="scene"> The scene to convert. </param>
		/// <param name="dependencies"> The set of dependencies of this packing that we should be recording. </param>
		/// <param name="ignoreTypes"> Flag that determines whether we should create entity templates from type resources. </param>
		/// <returns> The expanded scene. </returns>
		public EntitySceneData ExpandScene(EntitySceneData scene, ISet<ResourceID> dependencies, bool ignoreTypes)
		{
			EntitySceneData newScene = EntitySceneData.CreateScene();
			foreach (EntityData entityData in scene.Children)
			{
				// Top-level entity names start the path used by GetTypeError; push and pop must
				// stay balanced around each child.
				currentEntityPath.Push(entityData.Name);
				newScene.AddChild(ExpandEntityRecursive(entityData, dependencies, ignoreTypes));
				currentEntityPath.Pop();
			}

			foreach (PinConnectionData connection in scene.PinConnections)
			{
				// Scene-level connections are mapped only after all children are expanded, so IDs
				// registered during expansion are already in entityIdMap.
				newScene.AddPinConnection(MapPinConnection(connection));
			}

			return newScene;
		}

		/// <summary>Expands the given <paramref name="entity" /> to a template, but does not recursively expand its children.</summary>
		/// <param name="entity"> The entity to expand. </param>
		/// <param name="dependencies"> The set of dependencies of this packing that we should be recording. </param>
		/// <param name="ignoreTypes"> Flag that determines whether we should create entity templates from type resources. </param>
		/// <returns> A fully self contained entity. </returns>
		public EntityData ExpandEntityNonRecursive(EntityData entity, ISet<ResourceID> dependencies, bool ignoreTypes)
		{
			string path = entity.Path;
			// The full path is pushed as one element, so errors for a single entity show its whole
			// path after Root.
			currentEntityPath.Push(path);
			EntityData newEntity = ExpandEntityInternal(entity, dependencies, ignoreTypes, false);
			currentEntityPath.Pop();
			return newEntity;
		}

		/// <summary>
		///     Expands the given <paramref name="entity" /> to its expanded version by merging in the template it should have
		///     based on its type resource.
		/// </summary>
		/// <param name="entity"> The entity to expand. </param>
		/// <param name="dependencies"> The set of dependencies of this packing that we should be adding to. </param>
		/// <param name="ignoreTypes"> Flag that determines whether we should create entity templates from type resources. </param>
		/// <returns> A fully self contained entity. </returns>
		private EntityData ExpandEntityRecursive(EntityData entity, ISet<ResourceID> dependencies, bool ignoreTypes)
		{
			return ExpandEntityInternal(entity, dependencies, ignoreTypes, true);
		}

		// Helper to retrieves a descriptive error message for a type resource missing.
		private string GetTypeError()
		{
			StringBuilder errorString = new StringBuilder();
			// Callers push the type resource just before loading it, so the top of the stack is
			// the type that failed. Anything else on top gives null, which prints as empty.
			ResourceID typeResource = currentEntityPath.Peek() as ResourceID;
			errorString.AppendFormat("Failed to load type resource '{0}'\n", typeResource);
			errorString.Append("    Root");
			object[] pathElements = currentEntityPath.ToArray();
			// Stack.ToArray returns the top element first, so walking it backwards prints the path
			// from the scene root down to the failing type.
			for (int i = pathElements.Length - 1; i >= 0; i--)
			{
				object pathElement = pathElements[i];
				string pathString = pathElement as string;
				if (pathString != null)
				{
					errorString.AppendFormat("/{0}", pathString);
				}
				else
				{
					ResourceID resource = pathElement as ResourceID;
					if (resource != null)
						errorString.AppendFormat("  using type {0} \n    Root", resource);
				}
			}

			// Each type element on the path appends "  using type X \n    Root", so the text
			// always ends in a dangling "    Root" that is cut off here. For example, a stack of
			// "A", "B", typeX (bottom to top) yields "    Root/A/B  using type typeX \n". This
			// relies on a ResourceID being on top of the stack, which ExpandEntityInternal ensures
			// by pushing the type before LoadSubTemplate runs.
			errorString.Length -= "    Root".Length;
			errorString.AppendLine();
			errorString.AppendLine();
			return errorString.ToString();
		}

		/// <summary>
		///     Converts the given type resource ID to an entity type info resource, if one exists. This will return null if the
		///     given type id is the scene pseudo-type.
		/// </summary>
		private static ResourceID ConvertResourceId(ResourceID id)
		{
			if (id == EntityType.SCENE_TYPE_RESOURCE)
				return null;
			// The extension is compared in lower case, so "EntityType" and "entitytype" are both
			// converted. Type info is always read for the pc platform.
			if (id.PlatformNeutralExtension.ToLowerInvariant() == "entitytype")
				return id.ReplaceExtension("entitytypeinfo").ReplacePlatform("pc");
			return id;
		}

		/// <summary>Loads the given entity type using a cache.</summary>
		private EntityType LoadEntityType(ResourceID typeId)
		{
			EntityType entityType;
			if (loadedEntityTypes.TryGetValue(typeId, out entityType))
				return entityType;

			ResourceID typeInfoId = ConvertResourceId(typeId);

			// In the case of the scene pseudotype, no type info will be found
			if (typeInfoId == null)
			{
				// The scene pseudo-type is cached as null so ConvertResourceId and the database
				// are skipped next time.
				loadedEntityTypes.Add(typeId, null);
				return null;
			}

			using (Stream stream = Singleton<ResourceDatabase>.Instance.LoadResource(typeInfoId, 100))
			{
				entityType = EntityType.Deserialize(stream);
				loadedEntityTypes.Add(typeId, entityType);
				return entityType;
			}
		}

		/// <summary>Maps an entity reference using the loaded IDs.</summary>
		private EntityReference MapEntityReference(EntityReference reference)
		{
			return new EntityReference(MapEntityId(reference.entityID), reference.exposedEntity);
		}

		/// <summary>
		///     Maps a given property, if it is an EntityReference or list of entity references it will return a property that has
		///     remapped all its entity ids.
		/// </summary>
		private object MapProperty(object property)
		{
			if (property is EntityReference)
			{
				return MapEntityReference((EntityReference) property);
			}

			if (property is List<EntityReference>)
			{
				List<EntityReference> oldList = (List<EntityReference>) property;
				List<EntityReference> newList = new List<EntityReference>(oldList.Count);
				// A new list is built so the cached template's list is never changed by remapping.
				newList.AddRange(oldList.Select(MapEntityReference));
				return newList;
			}

			return property;
		}

		/// <summary>
		///     Loads all entity templates from type files.
		/// </summary>
		/// <param name="typeResource"> The scene type to load. </param>
		/// <param name="dependencies"> The set of dependencies of this packing that we should be recording. </param>
		/// <param name="ignoreTypes">
		///     Flag that determines whether we should create entity templates from type resources.
		///     Will just ignore any resource \ load error and assume that the type file contains a primitive entity without a type.
		/// </param>
		/// <returns> The entity that is the template root of the given type resource id. </returns>
		private EntityData LoadSubTemplate(ResourceID typeResource, ISet<ResourceID> dependencies, bool ignoreTypes)
		{
			EntityData subTemplate;
			if (loadedTemplateRoots.TryGetValue(typeResource, out subTemplate))
				return subTemplate;

			ResourceID sourceTemplate = ResourceID.Empty;
			if (!ignoreTypes)
			{
				// Type info is looked up for the pc platform whatever platform the scene uses.
				ResourceID typeResourceId = typeResource.ReplacePlatform("pc");
				EntityType entityType = LoadEntityType(typeResourceId);
				if (entityType == null)
				{
					if (this.ignoreTypeErrors)
					{
						this.warningString.Append("Warning: " + GetTypeError());
					}
					else
					{
						Failed = true;
						this.errorString.Append(GetTypeError());
					}

					return null;
				}

				sourceTemplate = entityType.TypeSourceTemplate;
			}
			else
			{
				sourceTemplate = GetTypeSourceTemplateFromTypeResourceId(typeResource);
			}

			if (sourceTemplate.IsEmpty)
			{
				// Caching null means later entities of this type return early without merging and
				// without repeating a warning.
				loadedTemplateRoots.Add(typeResource, null);
				return null;
			}

			ResourceID templateRootResource;
			// The comparison is case-sensitive, unlike the extension checks in
			// GetTypeSourceTemplateFromTypeResourceId.
			if (sourceTemplate.Extension == "pc_entity")
			{
				// This is an entity typeinfo, but should be treated as an entity because it is a template.
				templateRootResource = sourceTemplate;
			}
			else
			{
				// Non-entity templates are read from the root file of the innermost source, and
				// the template root is then found by path within it.
				templateRootResource = sourceTemplate.InnermostSourceResourceID.Root;
			}

			SceneReadingContext readingContext;
			if (!readingContexts.TryGetValue(templateRootResource, out readingContext))
			{
				readingContext = new SceneReadingContext();

				try
				{
					EntityModelSerialization.Read(templateRootResource, readingContext, null, false);
					// Parents must be resolved before the unresolved entities are attached, or
					// SceneRoot could not find template roots by path.
					readingContext.ResolveParentsInAllFiles();

					// Add all entities as children of a container now that its all read, this way we can just ask
					// for the SceneRoot 
					readingContext.SceneRoot.AddChildrenTemporary(readingContext.AllUnresolvedEntities);
				}
				catch (Exception e)
				{
					if (ignoreTypes)
					{
						readingContext = null;
					}
					else
					{
						throw e;
					}
				}

				// Failures are cached as null too, so a template file that could not be read is
				// not read again for every entity that uses it.
				readingContexts.Add(templateRootResource, readingContext);
			}

			if (readingContext == null)
			{
				loadedTemplateRoots.Add(typeResource, null);
				return null;
			}

			// Include resources are added on every call, not only the first load, so every packing
			// that uses a cached context records its dependencies.
			dependencies.AddRange(readingContext.AllIncludeResources);
			// Keeps the text between the first character and the last '.', e.g. "#Foo.bar" gives
			// "Foo". Empty or null parameters select the scene root itself.
			var templateRootPath = sourceTemplate.RootParameters.IsNullOrEmpty()
				? ""
				: sourceTemplate.RootParameters.Substring(1, sourceTemplate.RootParameters.LastIndexOf('.') - 1);
			EntityData templateRoot = EntityTemplateUtil.FindTemplateRoot(readingContext.SceneRoot, templateRootPath);
			if (templateRoot == null)
			{
				if (this.ignoreTypeErrors)
				{
					this.warningString.Append("Warning: " + GetTypeError());
				}
				else
				{
					Failed = true;
					this.errorString.Append(GetTypeError());
				}

				// The missing-root warning is therefore reported once per type resource, not once
				// per entity.
				loadedTemplateRoots.Add(typeResource, null);
				return null;
			}

			// If this resource is an aspect, we need to replace the type that matches the template type with the template scene type
			if (AspectUtil.IsAspectTypeResource(typeResource))
			{
				// For a derived template, the aspect lists the resource it derives from, so that
				// is what must be matched.
				var resourceToReplace = (sourceTemplate.IsDerived ? sourceTemplate.SourceResourceID : sourceTemplate);
				var updated = ReplaceTemplateResourceInAspectRecursive(typeResource, resourceToReplace, templateRoot.TypeResource);
				// This changes the cached template root itself. It happens once, before the root
				// is cached, so every later entity of this type sees the replaced type.
				templateRoot.TypeResource = updated;
			}

			loadedTemplateRoots.Add(typeResource, templateRoot);
			return templateRoot;
		}

		/// <summary>
		///     Given a resource identifier, return the source template. 
		///		
		///		The source template of a type is a reference 'up the source chain' to the type resource that defines the template.
		/// </summary>
		/// <param name="typeResource">The resource to examine for the source template file.</param>
		/// <returns>The <see cref="ResourceID" /> of the source template.</returns>
		static ResourceID GetTypeSourceTemplateFromTypeResourceId(ResourceID typeResource)
		{
			var sourceTemplate = typeResource.SourceResourceID;
			if (typeResource.InnermostSourceResourceID.Extension.Equals("prim", StringComparison.OrdinalIgnoreCase) ||
			    typeResource.InnermostSourceResourceID.Extension.Equals("linkedprim", StringComparison.OrdinalIgnoreCase) ||
			    typeResource.InnermostSourceResourceID.Extension.Equals("weightedprim", StringComparison.OrdinalIgnoreCase))
			{
				// prims can't be templates
				sourceTemplate = ResourceID.Empty;
			}
			else if (AspectUtil.IsAspectTypeResource(typeResource))
			{
				// get the template from the first type in the aspect type
				sourceTemplate = GetTypeSourceTemplateFromTypeResourceId(AspectUtil.GetFirstType(typeResource));
			}
			else if (!typeResource.InnermostSourceResourceID.Root.Extension.Equals("template", StringComparison.OrdinalIgnoreCase))
			{
				// the type is not a template 
				sourceTemplate = ResourceID.Empty;
			}
			return sourceTemplate;
		}

		/// <summary>
		/// Replace the templateSourceResourceId with the templateSceneTypeResourceId.
		/// </summary>
		private ResourceID ReplaceTemplateResourceInAspectRecursive(ResourceID sourceId, ResourceID templateSourceResourceId, ResourceID templateSceneTypeResourceId)
		{
			if (AspectUtil.IsAspectTypeResource(sourceId))
			{
				// The source id is an aspect, replace the children
				var resourceToReplace = AspectUtil.GetTypeList(sourceId, false)
					.Select(r => ReplaceTemplateResourceInAspectRecursive(r, templateSourceResourceId, templateSceneTypeResourceId)).ToList();

				// Children are rebuilt in their original order, so the aspect keeps its type order
				// with only the matching entry swapped.
				return AspectUtil.CreateAspectResourceID(resourceToReplace);
			}
			else if (sourceId.SourceResourceID == templateSourceResourceId)
			{
				// this is the resource we want to replace so return the template scene type resource
				return templateSceneTypeResourceId;
			}

			// this wasn't a match, don't replace it
			return sourceId;
		}

		/// <summary>Given the entity and its type resource, expands the entity by adding the child entities of its type's template resource to the entity recursively.</summary>
		/// <param name="entity"> The entity that is to be expanded. </param>
		/// <param name="dependencies"> The set of dependencies of this packing that we should be recording. </param>
		/// <param name="ignoreTypes"> Flag that determines whether we should create entity templates from type resources. </param>
		/// <param name="expandChildrenRecursively">
		///     Flag that determines whether we should continue to expand typed entities
		///     under entities as children, true by default.
		/// </param>
		/// <returns> The new entity expanded. </returns>
		private EntityData ExpandEntityInternal(EntityData entity, ISet<ResourceID> dependencies, bool ignoreTypes, bool expandChildrenRecursively)
		{
			EntityData expandedEntity =
				MergeEntityAndTypeTemplate(entity, null, dependencies, ignoreTypes, expandChildrenRecursively);

			// Expand all entities that have a type.
			int typeCount = 0;
			// Each pass merges one level of the type chain: the template root may itself have a
			// type, which is merged in turn. The loop ends when the entity has no type, or when
			// LoadSubTemplate returns null, meaning an empty source template, the scene pseudo-type,
			// or a load failure.
			while (true)
			{
				if (expandedEntity.TypeResource == null)
					break;
				// Pushed before loading so GetTypeError can see the type, and counted so exactly
				// as many entries are popped after the loop, including the pass that breaks out.
				currentEntityPath.Push(expandedEntity.TypeResource);
				typeCount++;
				EntityData typeEntity = LoadSubTemplate(expandedEntity.TypeResource, dependencies, ignoreTypes);
				if (typeEntity == null)
					break;
				expandedEntity =
					MergeEntityAndTypeTemplate(expandedEntity, typeEntity, dependencies, ignoreTypes, expandChildrenRecursively);
			}

			for (int i = 0; i < typeCount; i++)
			{
				currentEntityPath.Pop();
			}

			return expandedEntity;
		}

		/// <summary>
		///     Merges the entity and type template into a new EntityData instance. The type template always wins in terms of
		///     unique property naming when it comes to property values. This method does not take or assume any ownership of the
		///     given <paramref name="entity" /> nor the given <paramref name="typeEntity" /> but returns an entirely self
		///     contained new instance where all entity and property references have been remapped to new IDs.
		/// </summary>
		/// <param name="entity"> The entity to merge. </param>
		/// <param name="typeEntity"> The type template to merge with the given <paramref name="entity" />. </param>
		/// <param name="dependencies"> The set of dependencies of this packing that we should be recording. </param>
		/// <param name="ignoreTypes"> Flag that determines whether we should create entity templates from type resources. </param>
		/// <param name="expandChildrenRecursively">
		///     Flag that determines whether we should continue to expand typed entities
		///     under entities as children. If this is false then only children of the template are expanded.
		/// </param>
		/// <returns> The new entity created by taking the type template and merging the entity into it. </returns>
		[SuppressMessage("ReSharper", "SuggestUseVarKeywordExceptPredefined")]
		private EntityData MergeEntityAndTypeTemplate(EntityData entity, EntityData typeEntity, ISet<ResourceID> dependencies,
		                                              bool ignoreTypes, bool expandChildrenRecursively)
		{
			// When merging a template, the result takes the template root's type, which drives the
			// next pass of the loop in ExpandEntityInternal.
			ResourceID typeId = typeEntity != null ? typeEntity.TypeResource : entity.TypeResource;
			// Untyped entities keep their ID unless a template registered a mapping for it.
			EntityData newEntity = new EntityData(entity.Name, typeId) {ID = MapEntityId(entity.ID)};

			GenericDelegates.Func<EntityData, EntityData> expandChild = child =>
				                                                            {
					                                                            // With recursion off, children are still copied and
					                                                            // remapped, but their types are not expanded.
					                                                            if (expandChildrenRecursively)
						                                                            return ExpandEntityRecursive(child,
							                                                            dependencies, ignoreTypes);
					                                                            else
						                                                            return MergeEntityAndTypeTemplate(child,
							                                                            null, dependencies, ignoreTypes, false);
				                                                            };

			if (typeEntity != null)
			{
				// Register a new ID for the root entity of the typeEntity.
				entityIdMap[typeEntity.ID] = newEntity.ID;
				foreach (EntityData child in typeEntity.Children)
				{
					// Each use of a shared, cached template gets fresh GUIDs. The indexer
					// overwrites the mapping left by an earlier entity of the same type, which is
					// fine because each mapping is used right away for this instance only.
					RegisterNewEntityIds(child);
				}

				// Merge the property values
				newEntity.PropertyValues.MergeDictionary(entity.PropertyValues, typeEntity.PropertyValues,
				                                         MapProperty);

				// Merge all exposed pins
				newEntity.ExposedPropertyInfos.MergeCollection(entity.ExposedPropertyInfos, typeEntity.ExposedPropertyInfos);
				newEntity.ExposedInputPins.MergeCollection(entity.ExposedInputPins, typeEntity.ExposedInputPins);
				newEntity.ExposedOutputPins.MergeCollection(entity.ExposedOutputPins, typeEntity.ExposedOutputPins);
				newEntity.PinConnections.MergeCollection(entity.PinConnections, typeEntity.PinConnections,
				                                         MapPinConnection);
				newEntity.ExposedEntityInfos.MergeCollection(entity.ExposedEntityInfos, typeEntity.ExposedEntityInfos);
				newEntity.ExposedEntities.MergeDictionary(entity.ExposedEntities, typeEntity.ExposedEntities, MapEntityReference);
				newEntity.ExposedInterfaces.MergeDictionary(entity.ExposedInterfaces, typeEntity.ExposedInterfaces,
				                                            MapEntityReference);
				newEntity.PropertyAliases.MergeCollection(entity.PropertyAliases, typeEntity.PropertyAliases,
				                                          MapPropertyAlias);

				// Merge children of template followed by children of entity-
				foreach (EntityData child in typeEntity.Children)
				{
					// Template children are pushed by name so errors inside a template show where
					// in the template the missing type is used.
					currentEntityPath.Push(child.Name);
					newEntity.AddChild(expandChild(child));
					currentEntityPath.Pop();
				}
			}
			else
			{
				// Just need to copy all properties efficiently. Given that we do this for EVERY entity in a scene, 
				// making this efficiently hugely matters.
				newEntity.PropertyValues.MergeDictionary(entity.PropertyValues, null, MapProperty);

				// Merge all exposed pins
				newEntity.ExposedPropertyInfos.MergeCollection(entity.ExposedPropertyInfos, null);
				newEntity.ExposedInputPins.MergeCollection(entity.ExposedInputPins, null);
				newEntity.ExposedOutputPins.MergeCollection(entity.ExposedOutputPins, null);
				newEntity.PinConnections.MergeCollection(entity.PinConnections, null, MapPinConnection);
				newEntity.ExposedEntityInfos.MergeCollection(entity.ExposedEntityInfos, null);
				newEntity.ExposedEntities.MergeDictionary(entity.ExposedEntities, null, MapEntityReference);
				newEntity.ExposedInterfaces.MergeDictionary(entity.ExposedInterfaces, null, MapEntityReference);
				newEntity.PropertyAliases.MergeCollection(entity.PropertyAliases, null, MapPropertyAlias);
			}

			// The entity's own children come after the template's children, so the template's
			// children come first in the merged order.
			foreach (EntityData child in entity.Children)
			{
				currentEntityPath.Push(child.Name);
				newEntity.AddChild(expandChild(child));
				currentEntityPath.Pop();
			}

			return newEntity;
		}

		/// <summary>Maps a pin connection using the loaded IDs.</summary>
		private PinConnectionData MapPinConnection(PinConnectionData connection)
		{
			return new PinConnectionData(MapEntityId(connection.FromEntity), connection.FromPinName,
				MapEntityId(connection.ToEntity), connection.ToPinName);
		}

		/// <summary>Maps a property alias using the loaded IDs.</summary>
		private KeyValuePair<string, PropertyReferenceData> MapPropertyAlias(KeyValuePair<string, PropertyReferenceData> alias)
		{
			return new KeyValuePair<string, PropertyReferenceData>(alias.Key,
				new PropertyReferenceData(MapEntityId(alias.Value.entityID), alias.Value.propertyName));
		}

		/// <summary>Creates a new EntityId.</summary>
		/// <returns> EntityId that is being generated. </returns>
		private static EntityID CreateNewEntityId()
		{
			// Fresh GUIDs cannot collide with IDs already in the scene or with IDs made for other
			// instances of the same template.
			return new EntityID(Guid.NewGuid().ToString());
		}

		/// <summary>
		///     Recursively updates the <see cref="entityIdMap" /> to contain new IDs for the given template root and all entities
		///     recursively contained inside it.
		/// </summary>
		private void RegisterNewEntityIds(EntityData templateRoot)
		{
			// The indexer, not Add, is required here: the same template IDs are registered again
			// for every entity that uses the type, and Add would throw on the second use.
			entityIdMap[templateRoot.ID] = CreateNewEntityId();
			foreach (EntityData child in templateRoot.Children)
			{
				RegisterNewEntityIds(child);
			}
		}

		/// <summary>Looks up an EntityID in the <see cref="entityIdMap" />, returning the original ID if it is not found.</summary>
		/// <param name="id"> The entity identifier to retrieve. </param>
		/// <returns> The mapped id if it was found originally else the value you passed in. </returns>
		private EntityID MapEntityId(EntityID id)
		{
			EntityID newId;
			// IDs with no mapping are kept as they are, so untyped entities and references outside
			// any template keep their original IDs.
			return entityIdMap.TryGetValue(id, out newId) ? newId : id;
		}
	}
}
