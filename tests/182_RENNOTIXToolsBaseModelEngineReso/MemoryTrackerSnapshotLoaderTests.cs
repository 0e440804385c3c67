/*
 * Builds a memory-tracker allocation table for one texture in two pools and loads it as a resource
 * graph under a scene that has no streaming states. It then checks the graph and the runtime
 * resource list built from it. The runtime list needs a pool layout read from the budget
 * configuration file placed next to the test assembly, and a PC target platform, so the test
 * depends on that file being present.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile.MemoryTrackerAdapter;

namespace Tests.MemoryTrackerAdapter
{
	[TestFixture]
	public class MemoryTrackerSnapshotLoaderTests
	{
		const string Wall = "[assembly:/textures/wall.texture](AsColorMap).pc_tex";

		/// <summary>
		/// Memory outside streaming states becomes resources referenced by one non-streaming
		/// entity; the upgraded document describes the pool metrics, so its runtime list totals them.
		/// </summary>
		[Test]
		public void LoadAsResourceGraphDocument_GivesAGraphWhoseTotalsArePoolSizes()
		{
			// The loader reports progress, which the application's operations hold.
			CurrentOperations.Initialize();
			// The table is indexed by resource, a string key left empty here, and pool; two pool
			// entries for one resource give the single resource node asserted below.
			var table = new AllocationTable();
			table[Wall.AsResourceID(), "", MemoryTrackerPoolID.System] = new StorageSize(1000);
			table[Wall.AsResourceID(), "", MemoryTrackerPoolID.GPU] = new StorageSize(3000);
			var context = new CollectionErrorMessageContext(new StringOrigin("test"));

			ResourceGraphDocument document = MemoryTrackerSnapshotLoader.LoadAsResourceGraphDocument(table, "assembly:/scenes/town.entity".AsResourceID(), new FullStreamingStateName[0], true, context);

			Assert.AreEqual(11, document.Version);
			ResourceNode wall = document.Resources.Single();
			// Data size is the sum over the pools: 1000 System plus 3000 GPU gives 4000.
			Assert.AreEqual(4000, wall.DataSize);
			Assert.AreEqual(new StorageSize(3000), wall.Metrics["GPU"]);
			Assert.AreEqual(Wall.AsResourceID(), document.Entities.Single().References.Single().ID);
			// The metric descriptions name exactly the two pools that held allocations, in any
			// order.
			CollectionAssert.AreEquivalent(new[] { "System", "GPU" }, document.SerializableMetricDescriptions.Select(md => md.Name));

			var errors = new List<ErrorMessage>();
			var poolInfo = new ResourceTypePoolInfo(BudgetConfiguration.Load(errors, Path.Combine(TestContext.CurrentContext.TestDirectory, "editorsettings.project.xml")));
			// The runtime list is disposable, so the using block releases it once the metric
			// checks are done.
			using (RuntimeResourceList list = document.GetRuntimeResourceList(errors, poolInfo, Singleton<TargetPlatformFactory>.Instance["pc"]))
			{
				var metrics = list.GetMetrics(Wall.AsResourceID());
				Assert.AreEqual(new StorageSize(1000), metrics.Single(metric => metric.Key.Name == "System").Value);
				// The file-size metric carries the 4000 total, while the System metric keeps only
				// its own pool's 1000.
				Assert.AreEqual(new StorageSize(4000), metrics[RuntimeResourceNode.FILESIZE]);
			}
		}
	}
}
