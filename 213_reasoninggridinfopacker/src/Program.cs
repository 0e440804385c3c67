/*
 * Reads the expanded scene derived from the source resource, files its entities under the
 * streaming root or scene node above them, and writes comma-separated text lines to the
 * destination resource. Pack first loads entity types and resolves exposed properties, then
 * indexes pathfinder boxes and collision aspects by root. Once the output is open, it also indexes
 * rooms by root and room include and exclude volumes by their room. Output is grouped per root
 * that has rooms: a Root line, its Resource and Box lines, then each Room with its RoomExclude and
 * RoomInclude lines; GridGuide and PFResource lines for the whole scene follow. Main builds the
 * resource IDs from its two arguments, runs Pack, maps the result to an exit code and always shuts
 * down the resource database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;

using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.EntityModel.Serialization;
using RENNOTIX.Tools.EntityTemplate;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;

namespace reasoninggridinfopacker
{
	internal class Program
	{
		class CollisionObject
		{
			public Matrix43 ToWorldMatrix;
			public ResourceID ResourceID;
			public EntityData StreamingRootEntity;
			public int StreamingRootIndex;
			public CollisionObject(Matrix43 mat, ResourceID res, EntityData root)
			{
				ToWorldMatrix = mat;
				ResourceID = res;
				StreamingRootEntity = root;
				StreamingRootIndex = 0;
			}
		}
		
		private static ResourceID roomEntity = new ResourceID("[modules:/runtime.render.moduleinfo?ZRoomEntity.class].entitytype");
		private static ResourceID roomIncludeEntity = new ResourceID("[modules:/runtime.render.moduleinfo?ZRoomIncludeEntity.class].entitytype");
		private static ResourceID roomExcludeEntity = new ResourceID("[modules:/runtime.render.moduleinfo?ZRoomExcludeEntity.class].entitytype");

		private static ResourceID boxEntityType = new ResourceID("[modules:/runtime.pathfinder.moduleinfo?ZPFBoxEntity.class].entitytype");

		/// <summary>
		/// GridGuide and PFResource lines come from entities found by these two type IDs through
		/// GetEntitiesOfType, whereas the other searches below go by class name.
		/// </summary>
		private static ResourceID gridGuideType = new ResourceID("[modules:/runtime.reasoninggrid.moduleinfo?ZGridGuideEntity.class].entitytype");

		private static ResourceID pfConfigurationType = new ResourceID("[modules:/runtime.pathfinder.moduleinfo?ZPathfinderConfiguration.class].entitytype");

		/// <summary>
		/// Returns false when the expanded scene can't be loaded; otherwise it creates the
		/// destination resource, writes all lines and returns true.
		/// </summary>
		private static bool Pack(ResourceID source, ResourceID destination, string platform)
		{
			bool includeCollision = true;

			EntitySceneData expandedScene;
			// A SerializationException is treated like a null result, so both cases print the same
			// message and return false.
			try
			{
				expandedScene = EntityModelSerialization.DeserializeScene(source);
			}
			catch (SerializationException)
			{
				expandedScene = null;
			}
			if (expandedScene == null)
			{
				Console.WriteLine("Failed to load expanded scene: {0}", source);
				return false;
			}

			var usedTypes = expandedScene.CollectUsedTypeResources();
			var dummyEC = new ErrorContextUtil.DummyErrorContext();
			var entityTypes = PackerUtility.LoadEntityTypes(usedTypes, dummyEC);

			EntityTemplateUtil.GetMissingEntityTypes(expandedScene, entityTypes);
			EntityTemplateUtil.RemoveEntitiesWithMissingType(expandedScene, entityTypes, dummyEC);

			var usedEntityTypes = new Set<ResourceID>();
			var propertyHelper = new PropertyInfoHelper(usedEntityTypes);
			var etu = new EntityTemplateUtil(expandedScene, entityTypes, propertyHelper, dummyEC, true);
			// Exposed properties and transform-parent properties are applied before any search, so
			// the property reads and world transforms taken later work on the resolved scene.
			etu.RecursivelyApplyPropertyExposings(expandedScene);
			etu.RecursivelyResolveTransformParentPropertiesOnChildren(expandedScene);

			// Build index - Root - boxes
			Dictionary<EntityData, List<EntityData>> rootAndBoxes = new Dictionary<EntityData, List<EntityData>>();
			var boxIterator = etu.FindEntitiesSupportingType("ZPFBoxEntity");
			foreach (EntityData entity in boxIterator)
			{
				EntityData world = entity.Parent;
				while (world != null && (world.TypeResource != EntityType.SCENE_TYPE_RESOURCE) && (!etu.EntitySupportsInterface(world, "ZStreamingRootEntity"))) world = world.Parent;
				if (world != null)
				{
					List<EntityData> boxList;
					if (rootAndBoxes.TryGetValue(world, out boxList) == false)
					{
						boxList = new List<EntityData>();
						rootAndBoxes.Add(world, boxList);
					}
					boxList.Add(entity);
				}
			}

			// Build index - Root - collisions
			Dictionary<EntityData, List<EntityData>> rootAndCollisions = new Dictionary<EntityData, List<EntityData>>();
			if (includeCollision)
			{
				var dynamicCollisionIterator = etu.FindEntitiesSupportingType("ZDynamicPhysicsAspect");
				foreach (var entity in dynamicCollisionIterator)
				{
					ResourceID collision;
					// Both conditions must hold: the entity supports ZCollisionResourceShapeAspect
					// and has a readable m_CollisionResourceID.
					if (etu.EntitySupportsInterface(entity, "ZCollisionResourceShapeAspect") &&
						etu.TryGetPropertyValue(entity, "m_CollisionResourceID", out collision))
					{
						// get the parent entity that is of type IHM5Door
						EntityData ihm5door = entity.Parent;
						while (ihm5door != null && (ihm5door.TypeResource != EntityType.SCENE_TYPE_RESOURCE) && (!etu.EntitySupportsInterface(ihm5door, "IHM5Door"))) ihm5door = ihm5door.Parent;

						// The walk above also stops on the scene node or null, so the door test is
						// repeated here; only collisions with an IHM5Door below the scene node go
						// on.
						if (ihm5door != null && (ihm5door.TypeResource != EntityType.SCENE_TYPE_RESOURCE) && etu.EntitySupportsInterface(ihm5door, "IHM5Door"))
						{
							EntityData world = entity.Parent;
							while (world != null && (world.TypeResource != EntityType.SCENE_TYPE_RESOURCE) && (!etu.EntitySupportsInterface(world, "ZStreamingRootEntity"))) world = world.Parent;

							if (world != null)
							{
								// Only a non-empty derived collision ID is indexed, because the
								// output later writes its SourceResourceID. Here the list receives
								// the aspect's parent entity.
								if (!collision.IsEmpty && collision.IsDerived)
								{
									List<EntityData> collList;
									if (rootAndCollisions.TryGetValue(world, out collList) == false)
									{
										collList = new List<EntityData>();
										rootAndCollisions.Add(world, collList);
									}
									collList.Add(entity.Parent);
								}
								else
								{
									// Builds a backslash-separated path from the top ancestor
									// down, so that the error shows where the entity sits; entity
									// Col under Door under Scene gives Scene\Door\Col.
									string entityName = entity.Name;
									EntityData parent = entity.Parent;
									while (parent != null)
									{
										entityName = parent.Name + "\\" + entityName;
										parent = parent.Parent;
									}
									TraceSink.TraceError(
										"reasoninggridinfopacker",
										"Collision resource id \"{0}\" on entity {1} is either not derived or empty.",
										collision,
										entityName);
								}
							}
						}

					}
				}
			}

			// Static collisions are indexed whether or not includeCollision is set, and entities
			// whose m_bRemovePhysics reads true are left out.
			var staticCollisionIterator = etu.FindEntitiesSupportingType("ZStaticPhysicsAspect");
			foreach (var entity in staticCollisionIterator)
			{
				ResourceID collision;
				if (etu.EntitySupportsInterface(entity, "ZCollisionResourceShapeAspect") &&
					etu.TryGetPropertyValue(entity, "m_CollisionResourceID", out collision))
				{
					bool remove = false;
					// The return value is ignored; an out parameter is always assigned by the
					// callee, so remove holds whatever the call assigns, found or not.
					etu.TryGetPropertyValue(entity, "m_bRemovePhysics", out remove);
					if (remove == false)
					{
						EntityData world = entity.Parent;
						while (world != null && (world.TypeResource != EntityType.SCENE_TYPE_RESOURCE) && (!etu.EntitySupportsInterface(world, "ZStreamingRootEntity"))) world = world.Parent;

						if (world != null)
						{
							if (!collision.IsEmpty && collision.IsDerived)
							{
								List<EntityData> collList;
								if (rootAndCollisions.TryGetValue(world, out collList) == false)
								{
									collList = new List<EntityData>();
									rootAndCollisions.Add(world, collList);
								}
								collList.Add(entity);
							}
							else
							{
								string entityName = entity.Name;
								EntityData parent = entity.Parent;
								while (parent != null)
								{
									entityName = parent.Name + "\\" + entityName;
									parent = parent.Parent;
								}
								TraceSink.TraceError(
									"reasoninggridinfopacker",
									"Collision resource id \"{0}\" on entity {1} is either not derived or empty.",
									collision,
									entityName);
							}
						}
					}
				}
			}

			// Write indexed entities
			using (var stream = ResourceDatabase.Instance.CreateResource(destination))
			using (var writer = new StreamWriter(stream))
			{
				// Build index - Root - rooms
				Dictionary<EntityData, List<EntityData>> rootAndRooms = new Dictionary<EntityData, List<EntityData>>();
				bool roomCheck = false;
				var roomIterator = etu.FindEntitiesSupportingType("ZRoomEntity");
				foreach (EntityData entity in roomIterator)
				{
					EntityData world = entity;
					while (world != null && (world.TypeResource != EntityType.SCENE_TYPE_RESOURCE) && (!etu.EntitySupportsInterface(world, "ZStreamingRootEntity"))) world = world.Parent;
					if (world != null)
					{
						// roomCheck turns true once any room is indexed, and it gates the whole
						// per-root section below.
						roomCheck = true;
						List<EntityData> roomList;
						if (rootAndRooms.TryGetValue(world, out roomList) == false)
						{
							roomList = new List<EntityData>();
							rootAndRooms.Add(world, roomList);
						}
						roomList.Add(entity);
					}
				}

				// Build index - Root - room iEntities
				Dictionary<EntityData, List<EntityData>> rootAndIEntities = new Dictionary<EntityData, List<EntityData>>();
				var remIterator = etu.FindEntitiesSupportingType("ZRoomExcludeEntity");
				foreach (EntityData entity in remIterator)
				{
					EntityData world = entity;
					while (world != null && (world.TypeResource != EntityType.SCENE_TYPE_RESOURCE) && (!etu.EntitySupportsInterface(world, "ZRoomEntity"))) world = world.Parent;
					if (world != null)
					{
						List<EntityData> remList;
						if (rootAndIEntities.TryGetValue(world, out remList) == false)
						{
							remList = new List<EntityData>();
							rootAndIEntities.Add(world, remList);
						}
						remList.Add(entity);
					}
				}

				// Build index - Root - room iiEntities
				Dictionary<EntityData, List<EntityData>> rootAndiIEntities = new Dictionary<EntityData, List<EntityData>>();
				// Include volumes use the same room-keyed walk as the exclusions above.
				var iremIterator = etu.FindEntitiesSupportingType("ZRoomIncludeEntity");
				foreach (EntityData entity in iremIterator)
				{
					EntityData world = entity;
					while (world != null && (world.TypeResource != EntityType.SCENE_TYPE_RESOURCE) && (!etu.EntitySupportsInterface(world, "ZRoomEntity"))) world = world.Parent;
					if (world != null)
					{
						List<EntityData> remList;
						if (rootAndiIEntities.TryGetValue(world, out remList) == false)
						{
							remList = new List<EntityData>();
							rootAndiIEntities.Add(world, remList);
						}
						remList.Add(entity);
					}
				}

				if (roomCheck == true)
				{
					// Only roots that have at least one room are written, so collisions and boxes
					// indexed under any other root produce no lines.
					foreach (EntityData zRoot in rootAndRooms.Keys)
					{
						if (zRoot != null)
							writer.WriteLine("Root, {0}", zRoot.Name);
						else
							writer.WriteLine("Root, null");

						if (rootAndCollisions.TryGetValue(zRoot, out List<EntityData> entityCollision))
						{
							foreach (EntityData entity in entityCollision)
							{
								Matrix43 worldMat = etu.GetWorldTransformDirect(entity);

								ResourceID res;
								if (etu.TryGetPropertyValue(entity, "m_CollisionResourceID", out res))
								{
									// The matrix and the source of the collision ID are converted
									// with the neutral culture, so the text does not depend on the
									// machine's locale.
									string matrixString = TypeDescriptor.GetConverter(typeof(Matrix43)).ConvertToString(null, Culture.NeutralCulture, worldMat);
									string resourceIDString = TypeDescriptor.GetConverter(typeof(ResourceID)).ConvertToString(null, Culture.NeutralCulture, res.SourceResourceID);
									writer.WriteLine("Resource, {0}, {1}", matrixString, resourceIDString);
								}
							}
						}

						if (rootAndBoxes.TryGetValue(zRoot, out List<EntityData> entityBoxes))
						{
							foreach (EntityData entity in entityBoxes)
							{
								SerializedValue regionType;
								// A box whose m_vGlobalSize can't be read is skipped entirely,
								// even though its other fields have fallbacks.
								if (!etu.TryGetPropertyValue<SerializedValue>(entity, "m_eType", out regionType))
									regionType = new SerializedValue("EPathFinderBoxType", "PFBT_EXCLUDE_MESH_COLLISION"); // default

								Vector3 size;
								if (etu.TryGetPropertyValue(entity, "m_vGlobalSize", out size))
								{
									SerializedValue eRegionMask;
									if (!etu.TryGetPropertyValue<SerializedValue>(entity, "m_eRegionMask", out eRegionMask))
										eRegionMask = new SerializedValue("ERegionMask", "eRM_None"); // default

									Boolean affectNavmesh;
									if (!etu.TryGetPropertyValue<Boolean>(entity, "m_bAffectVisibility", out affectNavmesh))
										affectNavmesh = false; // default

									Matrix43 worldMat = etu.GetWorldTransformDirect(entity);
									string matrixString = TypeDescriptor.GetConverter(typeof(Matrix43)).ConvertToString(null, Culture.NeutralCulture, worldMat);
									string size32String = TypeDescriptor.GetConverter(typeof(Vector3)).ConvertToString(null, Culture.NeutralCulture, size);
									// Field order is type, world matrix, size, region mask, then
									// the m_bAffectVisibility flag as lowercase true or false.
									writer.WriteLine("Box, {0}, {1}, {2}, {3}, {4}", regionType.Content, matrixString, size32String, eRegionMask.Content, affectNavmesh ? "true" : "false");
								}
							}
						}

						foreach (EntityData room in rootAndRooms[zRoot])
						{
							// An out argument is always assigned by the callee, so these starting
							// extremes are replaced by whatever TryGetPropertyValue assigns, found
							// or not.
							Vector3 rMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
							Vector3 rMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

							etu.TryGetPropertyValue(room, "m_vRoomMin", out rMin);
							etu.TryGetPropertyValue(room, "m_vRoomMax", out rMax);

							Matrix43 worldMat = etu.GetWorldTransformDirect(room);
							string matrixString = TypeDescriptor.GetConverter(typeof(Matrix43)).ConvertToString(null, Culture.NeutralCulture, worldMat);
							string minString = TypeDescriptor.GetConverter(typeof(Vector3)).ConvertToString(null, Culture.NeutralCulture, rMin);
							string maxString = TypeDescriptor.GetConverter(typeof(Vector3)).ConvertToString(null, Culture.NeutralCulture, rMax);

							writer.WriteLine("Room, {0}, {1}, {2}", matrixString, minString, maxString);

							try
							{
								// A room with no exclude volumes has no key here, so the indexer
								// throws KeyNotFoundException and the empty catch leaves that room
								// with no RoomExclude lines. Any other exception in the loop also
								// ends that room's exclusion lines early.
								foreach (EntityData iEntity in rootAndIEntities[room])
								{
									Vector3 iScale = new Vector3();
									etu.TryGetPropertyValue(iEntity, "m_vGlobalSize", out iScale);
									// m_vGlobalSize is halved on each axis, so a size of (4, 2, 6)
									// is written as (2, 1, 3).
									iScale.x = iScale.x / 2;
									iScale.y = iScale.y / 2;
									iScale.z = iScale.z / 2;

									Matrix43 WorldMat = etu.GetWorldTransformDirect(iEntity);
									string matrixS = TypeDescriptor.GetConverter(typeof(Matrix43)).ConvertToString(null, Culture.NeutralCulture, WorldMat);
									string iSize = TypeDescriptor.GetConverter(typeof(Vector3)).ConvertToString(null, Culture.NeutralCulture, iScale);

									writer.WriteLine("RoomExclude, {0}, {1}", matrixS, iSize);
								}
							}
							catch(Exception e)
							{ }

							try
							{
								// Same lookup-and-catch pattern as the exclusions, writing
								// RoomInclude lines with halved sizes.
								foreach (EntityData iEntity in rootAndiIEntities[room])
								{
									Vector3 iScale = new Vector3();
									etu.TryGetPropertyValue(iEntity, "m_vGlobalSize", out iScale);
									iScale.x = iScale.x / 2;
									iScale.y = iScale.y / 2;
									iScale.z = iScale.z / 2;

									Matrix43 WorldMat = etu.GetWorldTransformDirect(iEntity);
									string matrixS = TypeDescriptor.GetConverter(typeof(Matrix43)).ConvertToString(null, Culture.NeutralCulture, WorldMat);
									string iSize = TypeDescriptor.GetConverter(typeof(Vector3)).ConvertToString(null, Culture.NeutralCulture, iScale);

									writer.WriteLine("RoomInclude, {0}, {1}", matrixS, iSize);
								}
							}
							catch (Exception e)
							{ }
						}
					}
				}

				// Grid Guide Entity
				var gridGEntities = etu.GetEntitiesOfType(gridGuideType);
				// Grid guides are written for the whole scene, outside any Root section and
				// whether or not rooms exist. Each of length, margin and priority takes whatever
				// TryGetPropertyValue assigns.
				foreach (EntityData entity in gridGEntities)
				{
					Matrix43 worldMat = etu.GetWorldTransformDirect(entity);

					float length;
					etu.TryGetPropertyValue(entity, "m_fLength", out length);

					float intersectMargin;
					etu.TryGetPropertyValue(entity, "m_fCellIntersectMargin", out intersectMargin);

					int priority;
					etu.TryGetPropertyValue(entity, "m_nPriority", out priority);

					string matrixString = TypeDescriptor.GetConverter(typeof(Matrix43)).ConvertToString(null, Culture.NeutralCulture, worldMat);
					// Formatting with the neutral culture keeps the float fields locale
					// independent, matching the converted matrix.
					writer.WriteLine(string.Format(Culture.NeutralCulture, "GridGuide, {0}, {1}, {2}, {3}", matrixString, length, intersectMargin, priority));
				}

				// Pathfinder resource entities in the room
				var pfEntities = etu.GetEntitiesOfType(pfConfigurationType);
				foreach (EntityData entity in pfEntities)
				{
					ResourceID res;
					// Only a valid navmesh ID is written, and the written value is its source ID.
					if (etu.TryGetPropertyValue(entity, "m_NavmeshResourceID", out res) && res.IsValid)
					{
						string resourceIDString = TypeDescriptor.GetConverter(typeof(ResourceID)).ConvertToString(null, Culture.NeutralCulture, res.SourceResourceID);
						writer.WriteLine("PFResource, {0}", resourceIDString);
					}
				}
				writer.Flush();
				writer.Close();
				stream.Close();

				return true;
			}
		}
	
		private static int Main(string[] args)
		{
			try
			{
				var app = new G2Application(args, "Code-AI", true);
				RemoteCallManager.SetMainDispatcher(new ManualDispatcher(Thread.CurrentThread));

				// The first argument names the source and the second the destination. Pack reads
				// the pc_expandedscene resource derived from the source, not the source itself.
				var sourceResource = new ResourceID(app.Args[0]);
				var destinationResource = new ResourceID(app.Args[1]);
				var expandedSceneResource = sourceResource.CreateDerivedResourceID("pc_expandedscene");

				// Pack runs inside the registrar's scope, which ends when this using block
				// disposes it after Pack returns.
				using (new ResourceDatabase.PerThreadAncestorRegistrar(destinationResource))
				{
					// Exit code 0 means the destination was written and 1 means the expanded scene
					// could not be loaded. Exceptions propagate after the finally block runs.
					return Pack(expandedSceneResource, destinationResource, destinationResource.PlatformFromExtension) ? 0 : 1;
				}
			}
			finally
			{
				// Ensure we shut down the resource DB so the work is committed, this is important so we know when the work done by this packer is complete
				// Resource database work is done in a thread and we also want it to happen truely async (i.e. we don't want to wait on it)
				// Build tools which depend on the resource database pool will know when this packer is complete by waiting for work from this resource database
				// in the resource pool to complete
				ResourceDatabase.Shutdown();
			}
		}
	}
}
