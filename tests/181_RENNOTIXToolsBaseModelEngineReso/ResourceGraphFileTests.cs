/*
 * The tests cover resource graph files. ResourceInfoMap saves and loads them, choosing gzip from
 * the file name. GraphSnapshotManager finds a scene's files by parsing their names. DFSCycleFixer
 * breaks reference cycles, and GetRuntimeResourceList sums per-platform totals. SetUp gives every
 * test its own temp folder and TearDown deletes it recursively. Node and MakeDocument are internal
 * builders that every test here uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using ResourceReference = RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.ResourceReference;
using EntityNode = RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.EntityNode;

namespace Tests.EngineResourceGraphFile
{
	[TestFixture]
	public class ResourceGraphFileTests
	{
		internal const string Scene = "[assembly:/levels/town.entity].pc_entitytemplate";
		internal const string Wall = "[assembly:/textures/wall.texture](AsColorMap).pc_tex";
		internal const string Roof = "[assembly:/textures/roof.texture](AsColorMap).pc_tex";

		private string folder;

		[SetUp]
		public void SetUp()
		{
			// The "N" format gives 32 hex digits with no dashes, so each test gets its own folder
			// name.
			folder = Path.Combine(Path.GetTempPath(), "resourcegraph_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Every node is marked successful, with type "tex" and a pack time of 1.5 s, and each of
		/// its references is streamable.
		/// </summary>
		internal static ResourceNode Node(string id, int size, params string[] references)
		{
			var node = new ResourceNode { ID = id.AsResourceID(), DataSize = size, Success = true, Type = "tex", PackTime = TimeSpan.FromSeconds(1.5) };
			node.References.AddRange(references.Select(r => new ResourceReference { ID = r.AsResourceID(), StreamingPolicy = StreamingPolicy.Streamable }));
			return node;
		}

		/// <summary>
		/// A scene template referencing two textures, and an entity referencing the wall.
		/// </summary>
		internal static ResourceGraphDocument MakeDocument()
		{
			var scene = Node(Scene, 2048, Wall, Roof);
			scene.IsRoot = true;
			var wall = Node(Wall, 1000);
			// Only the wall carries a GPU metric, so the GPU total further down is 4096.
			wall.Metrics["GPU"] = new StorageSize(4096);
			// The entity references the wall as install-time, which the loaded graph must keep.
			var entity = new EntityNode { ID = new EntityID("8d0c3f1e-wall"), Path = "Town\\Market\\Wall" };
			entity.References.Add(new ResourceReference { ID = Wall.AsResourceID(), IsInstallTime = true });
			return new ResourceGraphDocument
			{
				Version = 11,
				SceneID = "assembly:/levels/town.entity".AsResourceID(),
				Resources = new List<ResourceNode> { scene, wall, Node(Roof, 500) },
				Entities = new List<EntityNode> { entity },
				SerializableMetricDescriptions = new List<SerializableMetricDescription> { new SerializableMetricDescription(new MetricDescription("GPU", "GPU mem", typeof(StorageSize))) }
			};
		}

		/// <summary>
		/// A name ending in .gz gives a file that starts with the gzip magic bytes 1f 8b. A plain
		/// .xml name gives text that starts with "&lt;?".
		/// </summary>
		[TestCase("town_pc-2026-12-13 10.00.00.info.gz", new byte[] { 0x1f, 0x8b })]
		[TestCase("town.xml", new byte[] { (byte)'<', (byte)'?' })]
		public void SaveThenLoad_GivesBackTheGraph_GzippedByName(string name, byte[] head)
		{
			string path = Path.Combine(folder, name);
			ResourceInfoMap.Save(MakeDocument(), path);
			CollectionAssert.AreEqual(head, File.ReadAllBytes(path).Take(2).ToArray());

			ResourceGraphDocument read = ResourceInfoMap.Load(path);
			Assert.AreEqual(11, read.Version);
			Assert.AreEqual("assembly:/levels/town.entity".AsResourceID(), read.SceneID);
			var nodes = read.GetNodeMap();
			Assert.IsTrue(nodes[Scene.AsResourceID()].IsRoot);
			// References come back in the order they were saved.
			CollectionAssert.AreEqual(new[] { Wall.AsResourceID(), Roof.AsResourceID() }, nodes[Scene.AsResourceID()].References.Select(r => r.ID));
			Assert.AreEqual(StreamingPolicy.Streamable, nodes[Scene.AsResourceID()].References[0].StreamingPolicy);
			Assert.AreEqual(1000, nodes[Wall.AsResourceID()].DataSize);
			Assert.AreEqual(TimeSpan.FromSeconds(1.5), nodes[Wall.AsResourceID()].PackTime);
			Assert.AreEqual(new StorageSize(4096), nodes[Wall.AsResourceID()].Metrics["GPU"]);
			Assert.AreEqual("Town\\Market\\Wall", read.BuildReferencingEntitiesMap()[Wall.AsResourceID()].Single().Path);
			Assert.IsTrue(read.Entities[0].References[0].IsInstallTime);
			Assert.AreEqual(new EntityID("8d0c3f1e-wall"), read.Entities[0].ID);
			Assert.AreEqual(typeof(StorageSize), read.SerializableMetricDescriptions[0].ToMetricDescription(null).Type);
		}

		[Test]
		public void Load_OfAMissingOrBrokenFile_IsNull()
		{
			string broken = Path.Combine(folder, "broken.info");
			// The XML is cut off in the middle of an element.
			File.WriteAllText(broken, "<ResourceGraph><Node");
			Assert.IsNull(ResourceInfoMap.Load(broken));
			// A missing file also gives null rather than an exception.
			Assert.IsNull(ResourceInfoMap.Load(Path.Combine(folder, "missing.info")));
		}

		[Test]
		public void GetSnapshots_ListsTheScenesGraphFilesByName()
		{
			// Two town files (pc and ps4, the second spelled "Town"), one harbour file, and
			// notes.info.txt, which no lookup returns.
			foreach (string name in new[] { "town_pc-2026-12-13 10.00.00.info.gz", "Town_ps4-2026-12-13 11.30.05.info", "harbour_pc-2026-12-13 10.00.00.info.gz", "notes.info.txt" })
			{
				File.WriteAllText(Path.Combine(folder, name), "");
			}
			// The ps4 file is found even though its name is capitalised, and the time is parsed
			// from the name. Ordering by platform makes index 0 pc and index 1 ps4.
			var matches = new GraphSnapshotManager(folder).GetSnapshots("town", null).OrderBy(m => m.Platform).ToList();
			CollectionAssert.AreEqual(new[] { "pc", "ps4" }, matches.Select(m => m.Platform));
			Assert.AreEqual(new DateTime(2026, 12, 13, 11, 30, 5), matches[1].Time);
			Assert.AreEqual(Path.Combine(folder, "town_pc-2026-12-13 10.00.00.info.gz"), matches[0].Path);
			// With no filter all three graph files are listed and the .txt file is skipped.
			Assert.AreEqual(3, new GraphSnapshotManager(folder).GetSnapshots().Count());
		}

		[Test]
		public void DFSCycleFixer_DropsTheReferenceThatClosesACycle()
		{
			// The nodes form the cycle Scene → Wall → Roof → Scene. Roof also references a texture
			// that is not in the map.
			var nodes = new[] { Node(Scene, 1, Wall), Node(Wall, 1, Roof), Node(Roof, 1, Scene, "[assembly:/elsewhere.texture].pc_tex") }.ToDictionary(n => n.ID);
			ResourceNode dummy;
			// The lookup returns null for any ID not in the dictionary. The constructor does all
			// the work from the Scene root, since the assertions come straight after it.
			var fixer = new DFSCycleFixer(new[] { Scene.AsResourceID() }, id => nodes.TryGetValue(id, out dummy) ? dummy : null);

			// Roof's reference back to Scene is removed and its outside reference stays. One error
			// names the removed reference.
			CollectionAssert.AreEqual(new[] { "[assembly:/elsewhere.texture].pc_tex".AsResourceID() }, nodes[Roof.AsResourceID()].References.Select(r => r.ID));
			Assert.AreEqual(1, nodes[Wall.AsResourceID()].References.Count);
			StringAssert.Contains("Reference " + Scene + " was removed", fixer.Errors.Single().Description);
		}

		[Test]
		public void GetRuntimeResourceList_SumsTheSizesOfThePlatformsResources()
		{
			var errors = new List<ErrorMessage>();
			// The budget configuration is loaded from a file next to the test assembly, and any
			// load messages go into errors.
			var poolInfo = new ResourceTypePoolInfo(BudgetConfiguration.Load(errors, Path.Combine(TestContext.CurrentContext.TestDirectory, "editorsettings.project.xml")));
			var pc = Singleton<TargetPlatformFactory>.Instance["pc"];
			using (RuntimeResourceList list = MakeDocument().GetRuntimeResourceList(errors, poolInfo, pc))
			{
				Assert.AreEqual(3, list.Count);
				Assert.AreEqual(new StorageSize(1000), list.GetMetrics(Wall.AsResourceID())[RuntimeResourceNode.FILESIZE]);
				var defaultPartition = list.Totals.Partitions.Single();
				var totals = list.Totals[pc.ID, defaultPartition, null, null];
				// The file sizes add up to 2048 + 1000 + 500 = 3548.
				Assert.AreEqual(new StorageSize(2048 + 1000 + 500), totals[RuntimeResourceNode.FILESIZE.Name]);
				Assert.AreEqual(new StorageSize(4096), totals["GPU"]);
			}
			// Warnings are tolerated, but no other severity may have been reported.
			CollectionAssert.IsEmpty(errors.Where(error => error.Severity != Severity.Warning));
		}
	}
}
