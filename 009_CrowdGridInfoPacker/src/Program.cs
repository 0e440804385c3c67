/*
 * Loads the expanded scene derived from an input resource and gathers crowd data from its entity
 * tree: pathfinder box volumes, static collision meshes, the pathfinder navmesh id, and
 * per-crowd-entity grid settings with their teleports, flow, exclusion, panic-only and actor-group
 * boxes. Main turns the two arguments into resource ids, derives the scene id and calls Pack under
 * a registrar scoped to the output. Pack fills one CrowdEntityInfoCollection and writes it with a
 * BinarySerializer. The private structs carry G2Type names for that serializer. The exit code is 0
 * on success and 1 when Pack fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;

namespace CrowdGridInfoPacker
{
	class Program
	{
		private static ResourceID roomEntity = new ResourceID("[modules:/runtime.render.moduleinfo?ZRoomEntity.class].entitytype");
		private static ResourceID roomIncludeEntity = new ResourceID("[modules:/runtime.render.moduleinfo?ZRoomIncludeEntity.class].entitytype");
		private static ResourceID roomExcludeEntity = new ResourceID("[modules:/runtime.render.moduleinfo?ZRoomExcludeEntity.class].entitytype");
		/// <summary>
		/// Every entity of this type with a readable m_vGlobalSize becomes an entry in
		/// collisionBoxes.
		/// </summary>
		private static ResourceID boxEntityType = new ResourceID("[modules:/runtime.pathfinder.moduleinfo?ZPFBoxEntity.class].entitytype");
		private static ResourceID gridGuideType = new ResourceID("[modules:/runtime.reasoninggrid.moduleinfo?ZGridGuideEntity.class].entitytype");
		/// <summary>
		/// Pack requires exactly one entity of this type in the scene.
		/// </summary>
		private static ResourceID pfConfigurationType = new ResourceID("[modules:/runtime.pathfinder.moduleinfo?ZPathfinderConfiguration.class].entitytype");
		private static ResourceID crowdEntityType = new ResourceID("[modules:/runtime.crowds.moduleinfo?ZCrowdEntity.class].entitytype");

		/// <summary>
		/// Returns the property's content only when the value is a SerializedValue whose TypeName
		/// equals enumTypeName exactly; a missing property, another value type or another enum type
		/// all give "".
		/// </summary>
		private static string GetEnumPropertyValue(EntityTemplateUtil util, EntityData entity, string propertyName, string enumTypeName)
		{
			var serializedValue = util.GetPropertyValue(entity, propertyName) as SerializedValue;
			if(serializedValue != null && serializedValue.TypeName == enumTypeName)
			{
				return serializedValue.Content;
			}

			return "";
		}

		/// <summary>
		/// Returns false without creating the output when the scene cannot be loaded or the
		/// pathfinder config count is not one; otherwise it writes the collection and returns true.
		/// </summary>
		private static bool Pack(ResourceID source, ResourceID destination, string platform)
		{
			EntitySceneData scene;
			// A SerializationException is handled like a null scene; any other exception
			// propagates to Main, where the finally still shuts the database down.
			try
			{
				scene = EntityModelSerialization.DeserializeScene(source);
			}
			catch (SerializationException)
			{
				scene = null;
			}
			if (scene == null)
			{
				Console.WriteLine("Failed to load expanded scene: {0}", source);
				return false;
			}

			CrowdEntityInfoCollection crowdInfo = new CrowdEntityInfoCollection();

			// Load resource types.
			var usedTypes = scene.CollectUsedTypeResources();
			// The same error context is passed to type loading, entity removal and the template
			// utility.
			var errorContext = new ErrorContextUtil.DummyErrorContext();
			Dictionary<ResourceID, EntityType> types = PackerUtility.LoadEntityTypes(usedTypes, errorContext);

			// Remove entities for which we failed to load the TypeInfo. These also can't really be searched on later.
			EntityTemplateUtil.RemoveEntitiesWithMissingType(scene, types, errorContext);

			// Create an entity template utility for easy manipulation of the entity tree.
			Set<ResourceID> referencedResources = new Set<ResourceID>();
			PropertyInfoHelper propertyInfoHelper = new PropertyInfoHelper(referencedResources);
			// The utility is built only after entities with unloaded types are removed, and both
			// recursive passes run over the whole scene before any property is read, so later
			// lookups see their results.
			var util = new EntityTemplateUtil(scene, types, propertyInfoHelper, errorContext, true);
			util.RecursivelyApplyPropertyExposings(scene);
			util.RecursivelyResolveTransformParentPropertiesOnChildren(scene);

			// Check if a collision resource id is set in the ZStaticPhysicsAspect.
			foreach (var boxEnt in util.GetEntitiesOfType(boxEntityType))
			{
				Vector3 vSize;
				// Boxes whose size cannot be read are skipped; the transform stored is the world
				// transform.
				if (util.TryGetPropertyValue(boxEnt, "m_vGlobalSize", out vSize))
				{
					crowdInfo.collisionBoxes.Add(new BoxVolume {vSize = vSize, mTrans = util.GetWorldTransformDirect(boxEnt)});
				}
			}
			// Only entities that support ZStaticPhysicsAspect and also implement
			// ZCollisionResourceShapeAspect are considered.
			foreach (var entity in util.FindEntitiesSupportingType("ZStaticPhysicsAspect").Where(e => util.EntitySupportsInterface(e, "ZCollisionResourceShapeAspect")))
			{
				ResourceID crc;
				if (util.TryGetPropertyValue(entity, "m_CollisionResourceID", out crc))
				{
					// Empty or non-derived ids are reported and skipped without failing the pack.
					// The reported name is the full parent path, e.g. entity "Wall" under "Room"
					// under "Root" gives "Root\Room\Wall".
					if (crc.IsEmpty || !crc.IsDerived)
					{
						string entName = entity.Name;
						for (EntityData parent = entity.Parent; parent != null; parent = parent.Parent)
						{
							entName = parent.Name + "\\" + entName;
						}

						TraceSink.TraceError("reasoninggridinfopacker", "Collision resource id \"{0}\" on entity {1} is either not derived or empty.", crc, entName);
						continue;
					}

					crowdInfo.collisionMeshes.Add(new CollisionMesh {collisionResourceID = crc, objectToWorld = util.GetWorldTransformDirect(entity)});
				}
			}
			var pfConfigEnts = util.GetEntitiesOfType(pfConfigurationType);
			// Both zero and several config entities stop the pack here, before any output is
			// created.
			if (pfConfigEnts.Count() != 1)
			{
				TraceSink.TraceError("reasoninggridinfopacker", "Scene must contain exactily one pathfinder config entity");
				return false;
			}
			ResourceID navMesh;
			// The navmesh id is stored only if the property is read and valid; otherwise the
			// collection keeps its default value.
			if (util.TryGetPropertyValue(pfConfigEnts.First(), "m_NavmeshResourceID", out navMesh))
			{
				if (navMesh.IsValid)
				{
					crowdInfo.pathfinderNavMesh = navMesh;
				}
			}

			// Get crowd config
			foreach (var entity in util.GetEntitiesOfType(crowdEntityType))
			{
				var ent = new CrowdEntityInfo();
				ent.objectToWorld = util.GetWorldTransformDirect(entity);

				// Results of these reads are ignored, so a missing property leaves the field at
				// its default, 0 for the floats.
				util.TryGetPropertyValue(entity, "m_nGridCellSize", out ent.nGridCellSize);
				util.TryGetPropertyValue(entity, "m_vGlobalSize", out ent.vGlobalSize);
				util.TryGetPropertyValue(entity, "m_nGridGeneratorOffset", out ent.nGridGeneratorOffset);

				ent.name = entity.Name;

				ent.crowdTeleports = new List<CrowdTeleport>();
				// A missing property or a value that is not a List<EntityReference> becomes an
				// empty list, so the loop simply does nothing.
				var tpEntReferences = util.GetPropertyValue(entity, "m_aCrowdTeleports") as List<EntityReference> ?? new List<EntityReference>();
				foreach (var tpEntRef in tpEntReferences)
				{
					var tpEnt = util.ResolveEntityReference(tpEntRef);
					var tp = new CrowdTeleport();

					// A missing zone reference is replaced by an empty reference before resolving.
					var enterZoneEnt = util.ResolveEntityReference(util.GetPropertyValue(tpEnt, "m_rEnterZone") as EntityReference ?? new EntityReference());
					var exitZoneEnt = util.ResolveEntityReference(util.GetPropertyValue(tpEnt, "m_rExitZone") as EntityReference ?? new EntityReference());

					// When the zone does not resolve, the zone is stored as a zero-size box at the
					// identity transform.
					if(enterZoneEnt != null)
					{
						// A size that is not a Vector3 falls back to zero size.
						tp.enterZone.vSize = util.GetPropertyValue(enterZoneEnt, "m_vGlobalSize") as Vector3? ?? new Vector3(0, 0, 0);
						tp.enterZone.mTrans = util.GetWorldTransformDirect(enterZoneEnt);
					}
					else
					{
						tp.enterZone.vSize = new Vector3(0, 0, 0);
						tp.enterZone.mTrans = Matrix43.Identity;
					}

					if(exitZoneEnt != null)
					{
						tp.exitZone.vSize = util.GetPropertyValue(exitZoneEnt, "m_vGlobalSize") as Vector3? ?? new Vector3(0, 0, 0);
						tp.exitZone.mTrans = util.GetWorldTransformDirect(exitZoneEnt);
					}
					else
					{
						tp.exitZone.vSize = new Vector3(0, 0, 0);
						tp.exitZone.mTrans = Matrix43.Identity;
					}

					// Exit actions are stored as the enum's serialized content string, or "" when
					// unset or of another type.
					tp.exitActionAmbient = GetEnumPropertyValue(util, tpEnt, "m_eExitActionAmbient", "TeleportActionType");
					tp.exitActionScared = GetEnumPropertyValue(util, tpEnt, "m_eExitActionScared", "TeleportActionType");

					ent.crowdTeleports.Add(tp);
				}

				ent.flowBoxes = new List<BoxVolume>();
				var flowBoxEntRefs = util.GetPropertyValue(entity, "m_aFlowBoxes") as List<EntityReference> ?? new List<EntityReference>();
				foreach (var flowBoxEntRef in flowBoxEntRefs)
				{
					var flowBoxEnt = util.ResolveEntityReference(flowBoxEntRef);
					var flowBox = new BoxVolume();
					flowBox.vSize = util.GetPropertyValue(flowBoxEnt, "m_vGlobalSize") as Vector3? ?? new Vector3(0, 0, 0);
					flowBox.mTrans = util.GetWorldTransformDirect(flowBoxEnt);
					ent.flowBoxes.Add(flowBox);
				}

				ent.crowdExclusionBoxes = new List<BoxVolume>();
				var crowdExclusionBoxEntRefs = util.GetPropertyValue(entity, "m_aCrowdExclusionBoxes") as List<EntityReference> ?? new List<EntityReference>();
				foreach (var crowdExclusionBoxEntRef in crowdExclusionBoxEntRefs)
				{
					var crowdExclusionBoxEnt = util.ResolveEntityReference(crowdExclusionBoxEntRef);
					var crowdExclusionBox = new BoxVolume();
					crowdExclusionBox.vSize = util.GetPropertyValue(crowdExclusionBoxEnt, "m_vGlobalSize") as Vector3? ?? new Vector3(0, 0, 0);
					crowdExclusionBox.mTrans = util.GetWorldTransformDirect(crowdExclusionBoxEnt);
					ent.crowdExclusionBoxes.Add(crowdExclusionBox);
				}

				ent.crowdPanicOnlyBoxes = new List<BoxVolume>();
				var crowdPanicOnlyBoxEntRefs = util.GetPropertyValue(entity, "m_aCrowdPanicOnlyBoxes") as List<EntityReference> ?? new List<EntityReference>();
				foreach (var crowdPanicOnlyBoxEntRef in crowdPanicOnlyBoxEntRefs)
				{
					var crowdPanicOnlyBoxEnt = util.ResolveEntityReference(crowdPanicOnlyBoxEntRef);
					var crowdPanicOnlyBox = new BoxVolume();
					crowdPanicOnlyBox.vSize = util.GetPropertyValue(crowdPanicOnlyBoxEnt, "m_vGlobalSize") as Vector3? ?? new Vector3(0, 0, 0);
					crowdPanicOnlyBox.mTrans = util.GetWorldTransformDirect(crowdPanicOnlyBoxEnt);
					ent.crowdPanicOnlyBoxes.Add(crowdPanicOnlyBox);
				}

				ent.actorGroups = new List<CrowdActorGroupInfo>();
				var actorGroupRefs = util.GetPropertyValue(entity, "m_aCrowdGroupBoxes") as List<EntityReference> ?? new List<EntityReference>();
				foreach (var actorGroupRef in actorGroupRefs)
				{
					var actorGroupEnt = util.ResolveEntityReference(actorGroupRef);
					var actorGroup = new CrowdActorGroupInfo();
					actorGroup.box.vSize = util.GetPropertyValue(actorGroupEnt, "m_vGlobalSize") as Vector3? ?? new Vector3(0, 0, 0);
					actorGroup.box.mTrans = util.GetWorldTransformDirect(actorGroupEnt);
					// A radius that is not a float becomes 0.
					actorGroup.placementRadius = (float) (util.GetPropertyValue(actorGroupEnt, "m_nPlacementRadius") as float? ?? 0);
					ent.actorGroups.Add(actorGroup);
				}

				// CrowdEntityInfo is a struct, so the list receives a copy; it is added only after
				// every field has been filled.
				crowdInfo.crowdEntities.Add(ent);
			}

			// It's time to write some crowd pathfinder info!
			Stream outputFile = Singleton<ResourceDatabase>.Instance.CreateResource(destination);
			BinarySerializer serializer = new BinarySerializer();
			// Both custom serializers are registered before Serialize, so they are available for
			// the whole object graph, including nested lists and strings.
			serializer.RegisterCustomSerializer(new ListToTArrayCustomSerializer());
			serializer.RegisterCustomSerializer(new StringToZStringCustomSerializer());
			serializer.Serialize(crowdInfo, outputFile);
			outputFile.Close();

			return true;
		}

		/// <summary>
		/// A box as its size plus world transform; used for collision, flow, exclusion, panic-only,
		/// teleport-zone and actor-group boxes.
		/// </summary>
		[G2Type("SCrowdBoxVolume")]
		[Serializable]
		private struct BoxVolume
		{
			public Vector3 vSize;
			public Matrix43 mTrans;
		}

		/// <summary>
		/// A collision resource id paired with the world transform of the entity that names it;
		/// only derived, non-empty ids are stored.
		/// </summary>
		[G2Type("SCrowdCollisionMesh")]
		[Serializable]
		private struct CollisionMesh
		{
			public Matrix43 objectToWorld;
			public ResourceID collisionResourceID;
		}

		/// <summary>
		/// Grid settings and box lists of one crowd entity; each list is set to a non-null list in
		/// Pack, possibly empty.
		/// </summary>
		[G2Type("SCrowdEntityInfo")]
		[Serializable]
		private struct CrowdEntityInfo
		{
			public string name;
			public Matrix43 objectToWorld;
			public float nGridCellSize;
			public Vector3 vGlobalSize;
			public float nGridGeneratorOffset;
			public List<BoxVolume> crowdExclusionBoxes;
			public List<BoxVolume> crowdPanicOnlyBoxes;
			public List<CrowdTeleport> crowdTeleports;
			public List<BoxVolume> flowBoxes;
			public List<CrowdActorGroupInfo> actorGroups;
		}

		/// <summary>
		/// The lists start non-null so Pack can add to them directly and empty lists are still
		/// written.
		/// </summary>
		[G2Type("SCrowdEntityInfoCollection")]
		[Serializable]
		private class CrowdEntityInfoCollection
		{
			public ResourceID pathfinderNavMesh;
			public List<CrowdEntityInfo> crowdEntities = new List<CrowdEntityInfo>();
			public List<CollisionMesh> collisionMeshes = new List<CollisionMesh>();
			public List<BoxVolume> collisionBoxes = new List<BoxVolume>();
		};

		/// <summary>
		/// Both zones are always filled: a zone that does not resolve is stored as a zero-size box
		/// at the identity transform.
		/// </summary>
		[G2Type("SCrowdTeleport")]
		[Serializable]
		private struct CrowdTeleport
		{
			public BoxVolume exitZone;
			public BoxVolume enterZone;
			public string exitActionAmbient;
			public string exitActionScared;
		}

		/// <summary>
		/// Box of an actor group plus its placement radius, 0 when the property is not a float.
		/// </summary>
		[G2Type("SCrowdActorGroupInfo")]
		[Serializable]
		private struct CrowdActorGroupInfo
		{
			public BoxVolume box;
			public float placementRadius;
		}

		/// <summary>
		/// Args[0] is the input resource and Args[1] the output; the scene read is always the
		/// input's "pc_expandedscene" derived resource.
		/// </summary>
		static int Main(string[] args)
		{
			try
			{
				G2Application app = new G2Application(args, "Code-Tools", true);
				// Remote calls are dispatched on the current thread.
				RENNOTIX.Tools.Connection.RemoteCallManager.SetMainDispatcher(new RENNOTIX.Tools.Connection.ManualDispatcher(Thread.CurrentThread));
				ResourceID resInput = new ResourceID(app.Args[0]);
				ResourceID resOutput = new ResourceID(app.Args[1]);
				ResourceID resSource = resInput.CreateDerivedResourceID("pc_expandedscene");

				// The registrar lives only for the duration of Pack and is disposed before the
				// finally block runs.
				using (new ResourceDatabase.PerThreadAncestorRegistrar(resOutput))
				{
					return Pack(resSource, resOutput, resOutput.PlatformFromExtension) ? 0 : 1;
				}
			}
			finally
			{
				// Runs on success, on a false result and on any exception, including missing
				// arguments.
				ResourceDatabase.Shutdown();
			}
		}

		
	}
}
