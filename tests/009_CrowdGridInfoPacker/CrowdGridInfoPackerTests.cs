/*
 * Builds a plaza scene with a crowd and its flow, teleport and group volumes, plus a pathfinder
 * box, a collision wall and a chosen number of pathfinder configurations. It then runs
 * CrowdGridInfoPacker.exe through the project's server. With one configuration, the derived crowd
 * grid output holds the navmesh, crowd and collision IDs. With two, the packer exits with 1 and no
 * derived file appears. Project is the shared setup, and each test disposes what it returns.
 */
using System.IO;
using System.Text;
using NUnit.Framework;
using P = Tests.Packers.ScenePackerProject;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class CrowdGridInfoPackerTests
	{
		const string Crowd = "modules:/runtime.crowds.moduleinfo?ZCrowdEntity.class";
		const string Volume = "modules:/game.moduleinfo?ZVolumeEntity.class";
		const string Teleport = "modules:/game.moduleinfo?ZCrowdTeleportEntity.class";
		const string Box = "modules:/runtime.pathfinder.moduleinfo?ZPFBoxEntity.class";
		const string Wall = "modules:/game.moduleinfo?ZWallEntity.class";
		const string Config = "modules:/runtime.pathfinder.moduleinfo?ZPathfinderConfiguration.class";
		const string References = "System.Collections.Generic.List`1[RENNOTIX.Tools.EntityModel.EntityReference]";
		const string Target = "[assembly:/scenes/plaza.entity].pc_crowdgrid";

		static P Project(int configurations)
		{
			var project = new P();
			project.Type(Crowd, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_nGridCellSize", "m_vGlobalSize", "m_nGridGeneratorOffset", "m_aCrowdTeleports", "m_aFlowBoxes", "m_aCrowdExclusionBoxes", "m_aCrowdPanicOnlyBoxes", "m_aCrowdGroupBoxes");
			project.Type(Volume, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_vGlobalSize", "m_nPlacementRadius");
			project.Type(Teleport, "m_rEnterZone", "m_rExitZone");
			project.Type(Box, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_vGlobalSize");
			project.Type(Wall, "ZSpatialEntity", "ZStaticPhysicsAspect", "ZCollisionResourceShapeAspect", "m_eidParent", "m_mTransform", "m_CollisionResourceID");
			project.Type(Config, "m_NavmeshResourceID");
			string flow = project.Entity("Flow", Volume, null, "m_vGlobalSize", P.Vector3, "8,1,8");
			string zone = project.Entity("Zone", Volume, null, "m_vGlobalSize", P.Vector3, "2,2,2");
			string group = project.Entity("Group", Volume, null, "m_nPlacementRadius", P.Float, "1.5");
			// Entity references are written as the string Entity returned followed by a slash,
			// here and in the crowd's three list properties below.
			string teleport = project.Entity("Door", Teleport, null, "m_rEnterZone", "RENNOTIX.Tools.EntityModel.EntityReference", zone + "/");
			project.Entity("PlazaCrowd", Crowd, null, "m_nGridCellSize", P.Float, "0.5", "m_vGlobalSize", P.Vector3, "40,4,40",
				"m_aFlowBoxes", References, flow + "/", "m_aCrowdTeleports", References, teleport + "/", "m_aCrowdGroupBoxes", References, group + "/");
			project.Entity("Box", Box, null, "m_vGlobalSize", P.Vector3, "2,3,4");
			project.Entity("Wall", Wall, null, "m_CollisionResourceID", P.ResourceID, "[assembly:/geo/wall.prim].pc_coll");
			// This count alone separates the two tests: one configuration packs, and two make the
			// packer fail.
			for (int i = 0; i < configurations; i++)
				project.Entity("Config", Config, null, "m_NavmeshResourceID", P.ResourceID, "[assembly:/nav/plaza.navmesh].pc_navmesh");
			project.WriteScene("assembly:/scenes/plaza.entity");
			return project;
		}

		[Test]
		public void WritesTheCrowdsCollisionAndNavmeshOfTheExpandedScene()
		{
			using (var project = Project(1))
			{
				string output;
				Assert.AreEqual(0, project.Server.Run("CrowdGridInfoPacker.exe", "assembly:/scenes/plaza.entity \"" + Target + "\"", out output), output);
				string text = Encoding.ASCII.GetString(project.Server.PackedDerived(Target));
				// The output is decoded as ASCII so that the BIN1 tag and the embedded resource ID
				// and entity name strings can be matched as text.
				StringAssert.StartsWith("BIN1", text);
				StringAssert.Contains("[assembly:/nav/plaza.navmesh].pc_navmesh", text);
				StringAssert.Contains("PlazaCrowd", text);
				StringAssert.Contains("[assembly:/geo/wall.prim].pc_coll", text);
			}
		}

		[Test]
		public void NeedsExactlyOnePathfinderConfiguration()
		{
			using (var project = Project(2))
			{
				string output;
				Assert.AreEqual(1, project.Server.Run("CrowdGridInfoPacker.exe", "assembly:/scenes/plaza.entity \"" + Target + "\"", out output), output);
				// The derived file's path is the escaped target ID under the project's derived
				// folder; its absence shows the failed run left no output behind.
				Assert.IsFalse(File.Exists(Path.Combine(project.Server.Project, "derived", System.Uri.EscapeDataString(Target))));
			}
		}
	}
}
