/*
 * Runs the reasoning grid info packer through the project's resource server on scenes built in
 * memory, and checks its packed text lines in exact order. The main test puts a room with an
 * exclusion, a box, a wall and a door under a moved streaming-root level. It adds a guide and a
 * navmesh configuration at scene level. It pins the order: root, resources, boxes, rooms, room
 * exclusions, then guides and the navmesh. A second test runs the packer under a German locale and
 * checks that the guide's decimals still use a point. The last test shows the failure when no
 * expanded scene was written.
 */
using System;
using NUnit.Framework;
using P = Tests.Packers.ScenePackerProject;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class ReasoningGridInfoPackerTests
	{
		const string Level = "modules:/game.moduleinfo?ZLevelEntity.class";
		const string Room = "modules:/runtime.render.moduleinfo?ZRoomEntity.class";
		const string Exclude = "modules:/runtime.render.moduleinfo?ZRoomExcludeEntity.class";
		const string Box = "modules:/runtime.pathfinder.moduleinfo?ZPFBoxEntity.class";
		const string Wall = "modules:/game.moduleinfo?ZWallEntity.class";
		const string Door = "modules:/game.moduleinfo?ZDoorEntity.class";
		const string DoorPhysics = "modules:/game.moduleinfo?ZDoorPhysicsEntity.class";
		const string GridGuide = "modules:/runtime.reasoninggrid.moduleinfo?ZGridGuideEntity.class";
		const string Config = "modules:/runtime.pathfinder.moduleinfo?ZPathfinderConfiguration.class";
		const string Moved = "1,0,0,0,1,0,0,0,1,10,20,30";

		[Test]
		public void WritesEachStreamingRootWithItsRoomsThenGuidesAndTheNavmesh()
		{
			using (var project = new P())
			{
				// Listing ZStreamingRootEntity among the supported types makes Level a root, and
				// its moved transform carries through to the lines of its children.
				project.Type(Level, "ZSpatialEntity", "ZStreamingRootEntity", "m_eidParent", "m_mTransform");
				project.Type(Room, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_vRoomMin", "m_vRoomMax");
				project.Type(Exclude, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_vGlobalSize");
				project.Type(Box, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_vGlobalSize");
				project.Type(Wall, "ZSpatialEntity", "ZStaticPhysicsAspect", "ZCollisionResourceShapeAspect", "m_eidParent", "m_mTransform", "m_CollisionResourceID");
				project.Type(Door, "ZSpatialEntity", "IHM5Door", "m_eidParent", "m_mTransform", "m_CollisionResourceID");
				project.Type(DoorPhysics, "ZDynamicPhysicsAspect", "ZCollisionResourceShapeAspect", "m_CollisionResourceID");
				project.Type(GridGuide, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_fLength", "m_fCellIntersectMargin", "m_nPriority");
				project.Type(Config, "m_NavmeshResourceID");
				string level = project.Entity("Level", Level, null, "m_mTransform", P.Matrix43, Moved);
				string hall = project.Entity("Hall", Room, level, "m_vRoomMin", P.Vector3, "-1,-1,-1", "m_vRoomMax", P.Vector3, "1,1,1");
				// Pillar's size 4,2,6 appears as 2, 1, 3 in the RoomExclude line, half of each
				// axis.
				project.Entity("Pillar", Exclude, hall, "m_vGlobalSize", P.Vector3, "4,2,6");
				project.Entity("Box", Box, level, "m_vGlobalSize", P.Vector3, "2,3,4");
				project.Entity("Wall", Wall, level, "m_CollisionResourceID", P.ResourceID, "[assembly:/geo/wall.prim].pc_coll");
				string door = project.Entity("Door", Door, level, "m_CollisionResourceID", P.ResourceID, "[assembly:/geo/door.prim].pc_coll");
				// Its own resource door_aspect.prim never appears among the expected lines.
				project.Entity("DoorPhysics", DoorPhysics, door, "m_CollisionResourceID", P.ResourceID, "[assembly:/geo/door_aspect.prim].pc_coll");
				// Guide has no parent and no transform, so its line carries the identity matrix
				// with zero translation, then length 5, margin 0.5 and priority 2.
				project.Entity("Guide", GridGuide, null, "m_fLength", P.Float, "5", "m_fCellIntersectMargin", P.Float, "0.5", "m_nPriority", "System.Int32", "2");
				project.Entity("Config", Config, null, "m_NavmeshResourceID", P.ResourceID, "[assembly:/nav/level.navmesh].pc_navmesh");
				project.WriteScene("assembly:/scenes/level.entity");

				const string target = "[assembly:/scenes/level.entity].pc_reasoninggrid";
				string output;
				// Exit code 0 is required, and the output is the assertion message.
				Assert.AreEqual(0, project.Server.Run("reasoninggridinfopacker.exe", "assembly:/scenes/level.entity \"" + target + "\"", out output), output);
				// A door's dynamic collision is written with the door's own transform and resource.
				CollectionAssert.AreEqual(new[]
				{
					"Root, Level",
					"Resource, " + Moved + ", assembly:/geo/door.prim",
					"Resource, " + Moved + ", assembly:/geo/wall.prim",
					"Box, PFBT_EXCLUDE_MESH_COLLISION, " + Moved + ", 2, 3, 4, eRM_None, false",
					"Room, " + Moved + ", -1, -1, -1, 1, 1, 1",
					"RoomExclude, " + Moved + ", 2, 1, 3",
					"GridGuide, 1,0,0,0,1,0,0,0,1,0,0,0, 5, 0.5, 2",
					"PFResource, assembly:/nav/level.navmesh",
				}, project.PackedLines(target));
			}
		}

		[Test]
		public void GridGuideNumbersKeepTheirPointUnderACommaLocale()
		{
			// Saves the locale variables so the finally block can restore them; restoring a null
			// value removes the variable again.
			string lang = Environment.GetEnvironmentVariable("LANG");
			string all = Environment.GetEnvironmentVariable("LC_ALL");
			using (var project = new P())
			{
				project.Type(GridGuide, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_fLength", "m_fCellIntersectMargin", "m_nPriority");
				project.Entity("Guide", GridGuide, null, "m_fLength", P.Float, "5", "m_fCellIntersectMargin", P.Float, "0.5", "m_nPriority", "System.Int32", "2");
				project.WriteScene("assembly:/scenes/guide.entity");

				const string target = "[assembly:/scenes/guide.entity].pc_reasoninggrid";
				string output;
				try
				{
					// The packer takes its culture from the locale of its process.
					Environment.SetEnvironmentVariable("LANG", "de_DE.UTF-8");
					Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
					// The locale is changed only around this run, so the rest of the test process
					// keeps its original values.
					Assert.AreEqual(0, project.Server.Run("reasoninggridinfopacker.exe", "assembly:/scenes/guide.entity \"" + target + "\"", out output), output);
				}
				finally
				{
					Environment.SetEnvironmentVariable("LANG", lang);
					Environment.SetEnvironmentVariable("LC_ALL", all);
				}
				// Under a comma-decimal locale 0.5 would print as 0,5, so the expected line
				// requires the point.
				CollectionAssert.AreEqual(new[] { "GridGuide, 1,0,0,0,1,0,0,0,1,0,0,0, 5, 0.5, 2" }, project.PackedLines(target));
			}
		}

		[Test]
		public void FailsWithoutTheExpandedScene()
		{
			using (var project = new P())
			{
				string output;
				// Nothing was written, so loading the expanded scene for this source fails and the
				// packer exits with 1.
				Assert.AreEqual(1, project.Server.Run("reasoninggridinfopacker.exe", "assembly:/scenes/none.entity \"[assembly:/scenes/none.entity].pc_reasoninggrid\"", out output));
				StringAssert.Contains("Failed to load expanded scene: [assembly:/scenes/none.entity].pc_expandedscene", output);
			}
		}
	}
}
