/*
 * Runs the pathfinding info packer as a separate tool through the project's resource server
 * against a scene built in memory, and checks the text lines it packs. The success test declares
 * entity types and adds entities, several under a moved seed-point parent. It writes the scene as
 * the expanded scene of the source ID, runs the tool and compares the packed lines. The failure
 * test writes no scene, so the expanded-scene lookup misses and the tool exits with 1 and an error
 * naming that resource.
 */
using NUnit.Framework;
using P = Tests.Packers.ScenePackerProject;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class PathfindingInfoPackerTests
	{
		const string Box = "modules:/runtime.pathfinder.moduleinfo?ZPFBoxEntity.class";
		const string Seed = "modules:/runtime.pathfinder.moduleinfo?ZPFSeedPoint.class";
		const string GridPoint = "modules:/runtime.reasoninggrid.moduleinfo?ZGridPoint.class";
		const string Config = "modules:/runtime.pathfinder.moduleinfo?ZPathfinderConfiguration.class";
		const string Wall = "modules:/game.moduleinfo?ZWallEntity.class";
		const string Moved = "1,0,0,0,1,0,0,0,1,10,20,30";

		[Test]
		public void WritesCollisionBoxesPointsAndTheNavmeshOfTheExpandedScene()
		{
			using (var project = new P())
			{
				foreach (string type in new[] { Box, Seed, GridPoint })
					project.Type(type, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_vGlobalSize", "m_bAffectVisibility");
				project.Type(Config, "m_NavmeshResourceID");
				project.Type(Wall, "ZSpatialEntity", "ZStaticPhysicsAspect", "m_eidParent", "m_mTransform", "m_CollisionResourceID", "m_bRemovePhysics");
				// Room is the parent of Box, NoSize, Wall and Plain, so its translation 10,20,30
				// shows up in their expected lines, while the seed itself is reported by its
				// position only.
				string room = project.Entity("Room", Seed, null, "m_mTransform", P.Matrix43, Moved);
				project.Entity("Box", Box, room, "m_vGlobalSize", P.Vector3, "2,3,4", "m_bAffectVisibility", P.Bool, "True");
				// No expected line belongs to this size-less box, so the packer must drop it.
				project.Entity("NoSize", Box, room);
				project.Entity("Grid", GridPoint, null, "m_mTransform", P.Matrix43, "1,0,0,0,1,0,0,0,1,5,6,7");
				project.Entity("Wall", Wall, room, "m_CollisionResourceID", P.ResourceID, "[assembly:/geo/wall.prim].pc_coll");
				// Removed has m_bRemovePhysics set and no Resource line for gone.prim is expected,
				// so physics-removed walls are left out.
				project.Entity("Removed", Wall, null, "m_CollisionResourceID", P.ResourceID, "[assembly:/geo/gone.prim].pc_coll", "m_bRemovePhysics", P.Bool, "True");
				project.Entity("Plain", Wall, room, "m_CollisionResourceID", P.ResourceID, "assembly:/geo/plain.prim"); // not derived: traced, left out
				project.Entity("Config", Config, null, "m_NavmeshResourceID", P.ResourceID, "[assembly:/nav/level.navmesh].pc_navmesh");
				project.WriteScene("assembly:/scenes/level.entity");

				const string target = "[assembly:/scenes/level.entity].pc_pathfinding";
				string output;
				// Exit code 0 is required, and the tool's output is the assertion message so a
				// failure shows why.
				Assert.AreEqual(0, project.Server.Run("pathfindinginfopacker.exe", "assembly:/scenes/level.entity \"" + target + "\"", out output), output);
				// AreEquivalent ignores order, so only the set of lines is pinned, not the order
				// the packer writes them in.
				CollectionAssert.AreEquivalent(new[]
				{
					"Resource, " + Moved + ", assembly:/geo/wall.prim",
					"Box, PFBT_EXCLUDE_MESH_COLLISION, " + Moved + ", 2, 3, 4, eRM_None, true",
					"Seed, 10, 20, 30",
					"GridPoint, 5, 6, 7",
					"PFResource, assembly:/nav/level.navmesh",
				}, project.PackedLines(target));
			}
		}

		[Test]
		public void FailsWithoutTheExpandedScene()
		{
			using (var project = new P())
			{
				string output;
				Assert.AreEqual(1, project.Server.Run("pathfindinginfopacker.exe", "assembly:/scenes/none.entity \"[assembly:/scenes/none.entity].pc_pathfinding\"", out output));
				StringAssert.Contains("Failed to load expanded scene: [assembly:/scenes/none.entity].pc_expandedscene", output);
			}
		}
	}
}
