/*
 * Reads an expanded entity scene, resolves its entity types and transforms, and writes a
 * plain-text list of pathfinding inputs to a destination resource. Main derives the expanded-scene
 * ID from the first argument and registers the destination as the per-thread ancestor. It then
 * calls Pack and returns 0 on success or 1 on failure, and the resource database is shut down in
 * every case. Pack loads the scene and drops entities whose type is missing. It applies property
 * exposings and resolves transform parents, then writes collision resource, box, seed point, grid
 * point and navmesh resource lines, in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using DummyErrorContext = RENNOTIX.Tools.G2Utility.ErrorContextUtil.DummyErrorContext;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Trace;

namespace pathfindinginfopacker
{
	class Program
	{
		/// <summary>
		/// Entity type IDs matched by GetEntitiesOfType in Pack; each one selects the kind of
		/// output line written for its entities.
		/// </summary>
		private static readonly ResourceID boxEntityType = new ResourceID("[modules:/runtime.pathfinder.moduleinfo?ZPFBoxEntity.class].entitytype");
		private static readonly ResourceID seedPointType = new ResourceID("[modules:/runtime.pathfinder.moduleinfo?ZPFSeedPoint.class].entitytype");
		private static readonly ResourceID gridPointType = new ResourceID("[modules:/runtime.reasoninggrid.moduleinfo?ZGridPoint.class].entitytype");
		private static readonly ResourceID pfConfigurationType = new ResourceID("[modules:/runtime.pathfinder.moduleinfo?ZPathfinderConfiguration.class].entitytype");

		/// <summary>
		/// Returns false only when the scene cannot be loaded; otherwise it writes the destination
		/// and returns true, and exceptions from later steps propagate to Main.
		/// </summary>
		private static bool Pack(ResourceID source, ResourceID destination, string platform)
		{
			EntitySceneData scene;
			try
			{
				scene = EntityModelSerialization.DeserializeScene(source);
			}
			catch (Exception e)
			{
				// A deserialization exception is reported by its message only and folded into the
				// null-scene path below, so both failures return false.
				Console.WriteLine(e.Message);
				scene = null;
			}

			if (null == scene)
			{
				Console.WriteLine("Failed to load expanded scene: {0}", source);
				return false;
			}

			Set<ResourceID> usedTypes = scene.CollectUsedTypeResources();

			DummyErrorContext errorContext = new DummyErrorContext();

			// Load the entity types.
			Dictionary<ResourceID, EntityType> allTypes = PackerUtility.LoadEntityTypes(usedTypes, errorContext);

			EntityTemplateUtil.GetMissingEntityTypes(scene, allTypes);
			EntityTemplateUtil.RemoveEntitiesWithMissingType(scene, allTypes, errorContext);

			// These are not actually needed, since we don't care about the property info!
			Set<ResourceID> typeResourcesToIgnore = new Set<ResourceID>();
			PropertyInfoHelper propInfoHelper = new PropertyInfoHelper(typeResourcesToIgnore);

			EntityTemplateUtil util = new EntityTemplateUtil(scene, allTypes, propInfoHelper, errorContext, true);

			// We need to do some work before continuing.
			util.RecursivelyApplyPropertyExposings(scene);
			util.RecursivelyResolveTransformParentPropertiesOnChildren(scene);

			// Collision entries are gathered before the output is opened and become the first
			// lines of the file.
			List<KeyValuePair<Matrix43, ResourceID>> colResources = new List<KeyValuePair<Matrix43, ResourceID>>();

			foreach (EntityData physicsAspect in util.FindEntitiesSupportingType("ZStaticPhysicsAspect"))
			{
				ResourceID colResourceId;
				if (util.TryGetPropertyValue(physicsAspect, "m_CollisionResourceID", out colResourceId))
				{
				    bool removePhysics;
				    util.TryGetPropertyValue(physicsAspect, "m_bRemovePhysics", out removePhysics);

				    // Only aspects not flagged for physics removal contribute a collision entry.
				    if (removePhysics == false)
				    {
				        Matrix43 worldTrans = util.GetWorldTransformDirect(physicsAspect);
				        // Only non-empty, derived IDs are kept, and the entry records the
				        // SourceResourceID the ID is derived from rather than the ID itself.
				        if (!colResourceId.IsEmpty && colResourceId.IsDerived)
				        {
				            colResources.Add(new KeyValuePair<Matrix43, ResourceID>(worldTrans, colResourceId.SourceResourceID));
				        }
				        else
				        {
				            string entityName = physicsAspect.Name;

				            // Prefixes each ancestor name so the error names the full path, e.g.
				            // parent "Level" and entity "Wall" give "Level\Wall".
				            for (EntityData parent = physicsAspect.Parent; parent != null; parent = parent.Parent)
				            {
				                entityName = parent.Name + "\\" + entityName;
				            }

				            TraceSink.TraceError("pathfindinginfopacker",
				                "Collision resource id \"{0}\" on entity {1} is either not derived or empty.", colResourceId,
				                entityName);
				        }
				    }
				}
			}

			// Each record is one line: a kind tag followed by comma-separated fields. Matrices,
			// vectors and IDs go through their TypeDescriptor converters with the neutral culture,
			// so the text does not vary with the machine's locale.
			using (Stream resourceFileStream = Singleton<ResourceDatabase>.Instance.CreateResource(destination))
			using (TextWriter writer = new StreamWriter(resourceFileStream))
			{
				foreach (KeyValuePair<Matrix43, ResourceID> colResource in colResources)
				{
					string matrixAsString = TypeDescriptor.GetConverter(typeof(Matrix43)).ConvertToString(null, Culture.NeutralCulture, colResource.Key);
					string resourceString = TypeDescriptor.GetConverter(typeof(ResourceID)).ConvertToString(null, Culture.NeutralCulture, colResource.Value);

					writer.WriteLine("Resource, {0}, {1}", matrixAsString, resourceString);
				}

				foreach (EntityData box in util.GetEntitiesOfType(boxEntityType))
				{
					SerializedValue type;
					if (!util.TryGetPropertyValue(box, "m_eType", out type))
					{
						// A box without m_eType defaults to the exclusion-mesh-collision type, and
						// the region mask and visibility flag below also get defaults, but a box
						// lacking m_vGlobalSize writes no line at all.
						type = new SerializedValue("EPathFinderBoxType", "PFBT_EXCLUDE_MESH_COLLISION");
					}

					Vector3 globalSize;

					if (util.TryGetPropertyValue(box, "m_vGlobalSize", out globalSize))
					{
						SerializedValue regionMask;
						if (!util.TryGetPropertyValue(box, "m_eRegionMask", out regionMask))
						{
							regionMask = new SerializedValue("ERegionMask", "eRM_None");
						}

						bool affectVisibility;
						if (!util.TryGetPropertyValue(box, "m_bAffectVisibility", out affectVisibility))
						{
							affectVisibility = false;
						}

						Matrix43 worldTrans = util.GetWorldTransformDirect(box);

						string matrixAsString = TypeDescriptor.GetConverter(typeof(Matrix43)).ConvertToString(null, Culture.NeutralCulture, worldTrans);
						string sizeAsString = TypeDescriptor.GetConverter(typeof(Vector3)).ConvertToString(null, Culture.NeutralCulture, globalSize);
						writer.WriteLine("Box, {0}, {1}, {2}, {3}, {4}", type.Content, matrixAsString, sizeAsString, regionMask.Content, affectVisibility ? "true" : "false");
					}
				}

				foreach (EntityData seedPoint in util.GetEntitiesOfType(seedPointType))
				{
					Matrix43 worldTrans = util.GetWorldTransformDirect(seedPoint);
					// Seed points, like grid points below, record only the translation of the
					// world transform, formatted as a Vector3.
					string transAsString = TypeDescriptor.GetConverter(typeof(Vector3)).ConvertToString(null, Culture.NeutralCulture, worldTrans.Trans);

					writer.WriteLine("Seed, {0}", transAsString);
				}

				foreach (EntityData gridPoint in util.GetEntitiesOfType(gridPointType))
				{
					Matrix43 worldTrans = util.GetWorldTransformDirect(gridPoint);
					string transAsString = TypeDescriptor.GetConverter(typeof(Vector3)).ConvertToString(null, Culture.NeutralCulture, worldTrans.Trans);

					writer.WriteLine("GridPoint, {0}", transAsString);
				}

				foreach (EntityData pfConfiguration in util.GetEntitiesOfType(pfConfigurationType))
				{
					ResourceID navmeshResource;
					if (util.TryGetPropertyValue(pfConfiguration, "m_NavmeshResourceID", out navmeshResource))
					{
						// Only valid navmesh IDs are written, and as their SourceResourceID,
						// matching how collision resources are stored.
						if (navmeshResource.IsValid)
						{
							string resourceString = TypeDescriptor.GetConverter(typeof(ResourceID)).ConvertToString(null, Culture.NeutralCulture, navmeshResource.SourceResourceID);

							writer.WriteLine("PFResource, {0}", resourceString);
						}
					}
				}

				writer.Flush();
				writer.Close();
				resourceFileStream.Close();

				return true;
			}
		}

		private static int Main(string[] args)
		{
			try
			{
				G2Application app = new G2Application(args, "Code-AI", true);

				RemoteCallManager.SetMainDispatcher(new ManualDispatcher(Thread.CurrentThread));

				// Two positional arguments are expected, source scene then destination; if either
				// is missing the index throws, and the finally block still shuts the database
				// down.
				ResourceID source = new ResourceID(app.Args[0]);
				ResourceID destination = new ResourceID(app.Args[1]);

				// Pack reads the scene from this derived "pc_expandedscene" resource, not from the
				// source ID itself.
				ResourceID expandedScene = source.CreateDerivedResourceID("pc_expandedscene");

				// The registrar stays active until Pack returns, so the destination is the
				// registered ancestor for all resource access during packing.
				using (new ResourceDatabase.PerThreadAncestorRegistrar(destination))
				{
					return Pack(expandedScene, destination, destination.PlatformFromExtension) ? 0 : 1;
				}
			}
			finally
			{
				// Runs after success, failure and exceptions alike, after the registrar has been
				// disposed.
				ResourceDatabase.Shutdown();
			}
		}
	}
}
