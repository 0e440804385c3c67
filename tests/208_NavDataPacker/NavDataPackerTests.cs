/*
 * Packs scene files with the NavDataPacker through ScenePackerProject and checks the navigation
 * JSON it derives. Each test declares entity types and entities, writes a scene, and runs Pack
 * with a bracketed target URI and -t:pc, passing the packer output as the failure message. Json
 * unwraps the derived resource: a header whose type must be NVDT, followed by DataSize bytes of
 * UTF-8 text.
 */
using System.IO;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Tools.Resource;
using P = Tests.Packers.ScenePackerProject;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class NavDataPackerTests
	{
		const string Packer = "NavDataPacker.dll,NavDataPacker.NavDataPacker";
		const string Box = "modules:/runtime.pathfinder.moduleinfo?ZPFBoxEntity.class";
		const string Seed = "modules:/runtime.pathfinder.moduleinfo?ZPFSeedPoint.class";
		const string Wall = "modules:/game.moduleinfo?ZWallEntity.class";
		const string Crate = "assembly:/templates/crate.entitytemplate";
		const string Config = "modules:/runtime.pathfinder.moduleinfo?ZPathfinderConfiguration.class";

		static string Json(P project, string target)
		{
			using (var stream = new MemoryStream(project.Server.PackedDerived(target)))
			{
				var header = new ResourceHeader(stream, true);
				Assert.AreEqual("NVDT", header.Type);
				var data = new byte[header.DataSize];
				// A MemoryStream hands back every available requested byte in one Read, so a short
				// count means DataSize runs past the packed data.
				Assert.AreEqual(data.Length, stream.Read(data, 0, data.Length));
				return Encoding.UTF8.GetString(data);
			}
		}

		[Test]
		public void PacksASceneMergingTheNavDataOfItsTemplates()
		{
			using (var project = new P())
			{
				project.Type(Box, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_vGlobalSize");
				project.Type(Seed, "ZSpatialEntity", "m_eidParent", "m_mTransform");
				project.Type(Wall, "ZSpatialEntity", "ZStaticPhysicsAspect", "m_eidParent", "m_mTransform", "m_CollisionResourceID", "m_bRemovePhysics", "m_bDisableNavmeshExport");
				project.Type(Crate, "ZSpatialEntity", "m_eidParent", "m_mTransform", "m_bDisableNavmeshExport");

				// The crate template's own scene, one wall with physics removal set, is packed
				// first so its nav data exists before the level uses the crate.
				project.Entity("Side", Wall, null, "m_CollisionResourceID", P.ResourceID, "[assembly:/geo/crate.prim].pc_coll", "m_bRemovePhysics", P.Bool, "True");
				project.Server.Files["assembly:/scenes/crate.entity"] = project.WriteScene("assembly:/scenes/crate.entity");
				const string crateTarget = "[assembly:/scenes/crate.entity].pc_navdata";
				string output;
				Assert.AreEqual(0, project.Server.Pack(Packer, "\"" + crateTarget + "\"", "assembly:/scenes/crate.entity", "-t:pc", out output), output);
				// Derived outputs sit under derived with the escaped target URI as file name; the
				// .packer_output name is used when the plain one is absent.
				string crateNavData = Path.Combine(project.Server.Project, "derived", System.Uri.EscapeDataString(crateTarget));
				// Registering the result under the crate template's pc_navdata URI lets the
				// level's Crate entity pick it up as a dependency.
				project.Server.Files["[" + Crate + "].pc_navdata"] = File.Exists(crateNavData) ? crateNavData : crateNavData + ".packer_output";

				project.Entity("Box", Box, null, "m_vGlobalSize", P.Vector3, "2,3,4");
				project.Entity("Seed", Seed, null);
				project.Entity("Wall", Wall, null, "m_CollisionResourceID", P.ResourceID, "[assembly:/geo/wall.prim].pc_coll");
				// m_bDisableNavmeshExport set to True must keep hidden.prim out of the JSON.
				project.Entity("Hidden", Wall, null, "m_CollisionResourceID", P.ResourceID, "[assembly:/geo/hidden.prim].pc_coll", "m_bDisableNavmeshExport", P.Bool, "True");
				// Nine values for an identity rotation, then the translation 10, 20, 30 that the
				// merged crate wall must carry.
				project.Entity("Crate", Crate, null, "m_mTransform", P.Matrix43, "1,0,0,0,1,0,0,0,1,10,20,30");
				project.Server.Files["assembly:/scenes/level.entity"] = project.WriteScene("assembly:/scenes/level.entity");
				const string target = "[assembly:/scenes/level.entity].pc_navdata";
				Assert.AreEqual(0, project.Server.Pack(Packer, "\"" + target + "\"", "assembly:/scenes/level.entity", "-t:pc", out output), output);

				string json = Json(project, target);
				StringAssert.Contains("PFBT_EXCLUDE_MESH_COLLISION", json);
				// The JSON escapes forward slashes, so the URI appears as
				// assembly:\/geo\/wall.prim.
				StringAssert.Contains("assembly:\\/geo\\/wall.prim", json);
				StringAssert.DoesNotContain("hidden.prim", json);
				// The crate's wall, moved to where the scene places the crate.
				StringAssert.IsMatch("\\{\"disablePhysics\":true,\"transform\":\\{\"Trans\":\\{\"x\":10,\"y\":20,\"z\":30\\}[^]]*crate\\.prim", json);
				// The level must record the contracts file, the crate's nav data and the box
				// type's entitytypeinfo among its dependencies.
				CollectionAssert.IsSupersetOf(project.Server.Dependencies, new[] { "applications:/EntityContracts.xml", "[" + Crate + "].pc_navdata", "[" + Box + "].pc_entitytypeinfo" });
			}
		}

		[Test]
		public void WritesTheNavmeshOfThePathfinderConfiguration()
		{
			using (var project = new P())
			{
				project.Type(Config, "m_NavmeshResourceID");
				project.Entity("Config", Config, null, "m_NavmeshResourceID", P.ResourceID, "[assembly:/nav/level.navmesh].pc_navmesh");
				project.Server.Files["assembly:/scenes/level.entity"] = project.WriteScene("assembly:/scenes/level.entity");
				const string target = "[assembly:/scenes/level.entity].pc_navdata";
				string output;
				Assert.AreEqual(0, project.Server.Pack(Packer, "\"" + target + "\"", "assembly:/scenes/level.entity", "-t:pc", out output), output);

				// The extra backslashes in the pattern match the slash escapes in the JSON, as in
				// [assembly:\/nav\/level.navmesh].pc_navmesh under config.navmeshResource.uri.
				StringAssert.IsMatch("\"config\":\\{\"navmeshResource\":\\{[^}]*\"uri\":\"\\[assembly:\\\\/nav\\\\/level\\.navmesh\\]\\.pc_navmesh\"", Json(project, target));
			}
		}

		[Test]
		public void AnUnreadableSceneFails()
		{
			using (var project = new P())
			{
				// Only an unclosed root element, so the scene cannot be parsed; Write takes the
				// file path while Pack is given the assembly: URI.
				project.Server.Write("assembly/scenes/broken.entity", "<EntityGraphData>");
				string output;
				// Exit code 1 and an output naming the scene are what the failure must produce.
				Assert.AreEqual(1, project.Server.Pack(Packer, "\"[assembly:/scenes/broken.entity].pc_navdata\"", "assembly:/scenes/broken.entity", "-t:pc", out output), output);
				StringAssert.Contains("assembly:/scenes/broken.entity", output);
			}
		}
	}
}
