/*
 * Diffs two runtime resource lists built from the shared test graph. The old graph lacks Roof and
 * the reference to it and gives Wall 700 bytes; the new one is the unchanged graph. List turns a
 * document into a runtime list for the pc platform, using the pool info from
 * editorsettings.project.xml.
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
using Tests.EngineResourceGraphFile;

namespace Tests.EngineResourceGraph
{
	[TestFixture]
	public class DiffRuntimeResourceManagerTests
	{
		static RuntimeResourceList List(ResourceGraphDocument document)
		{
			var errors = new List<ErrorMessage>();
			// Errors from loading and listing are collected here but not checked.
			var poolInfo = new ResourceTypePoolInfo(BudgetConfiguration.Load(errors, Path.Combine(TestContext.CurrentContext.TestDirectory, "editorsettings.project.xml")));
			return document.GetRuntimeResourceList(errors, poolInfo, Singleton<TargetPlatformFactory>.Instance["pc"]);
		}

		/// <summary>
		/// The diff holds every resource of either version once, with the old version's metrics
		/// under "(old)" names, and follows a resource leaving the new list.
		/// </summary>
		[Test]
		public void SetVersionContents_DiffsTwoGraphsResourceByResource()
		{
			CurrentOperations.Initialize();
			var oldDocument = ResourceGraphFileTests.MakeDocument();
			oldDocument.Resources.RemoveAll(node => node.ID == ResourceGraphFileTests.Roof.AsResourceID());
			// The reference from the first resource to Roof is removed too, so nothing in the old
			// graph refers to the removed Roof.
			oldDocument.Resources[0].References.RemoveAll(reference => reference.ID == ResourceGraphFileTests.Roof.AsResourceID());
			oldDocument.Resources[1].DataSize = 700;
			using (RuntimeResourceList oldList = List(oldDocument))
			using (RuntimeResourceList newList = List(ResourceGraphFileTests.MakeDocument()))
			using (var diff = new DiffRuntimeResourceManager())
			{
				diff.SetVersionContents(oldList, newList);

				// Each resource of either list appears once; Roof, found only in the new list,
				// makes the third.
				Assert.AreEqual(3, diff.List.Count);
				var wall = diff.List.GetMetrics(ResourceGraphFileTests.Wall.AsResourceID()).ToDictionary(metric => metric.Key.Name, metric => metric.Value);
				Assert.AreEqual(new StorageSize(700), wall["Filesize (old)"]);
				Assert.AreEqual(new StorageSize(1000), wall["Filesize"]);
				var roof = diff.List.GetMetrics(ResourceGraphFileTests.Roof.AsResourceID()).ToDictionary(metric => metric.Key.Name, metric => metric.Value);
				// Roof has no old version, so its old metric is DBNull rather than a size.
				Assert.AreEqual(System.DBNull.Value, roof["Filesize (old)"]);

				IRuntimeResourceListItem roofNode = newList[ResourceGraphFileTests.Roof.AsResourceID()];
				// Removing Roof from the new list and disposing it takes it out of the diff as
				// well, so the diff follows changes made to the new list.
				newList.Remove(roofNode);
				roofNode.Dispose();
				Assert.AreEqual(2, diff.List.Count);
				Assert.IsNull(diff.List[ResourceGraphFileTests.Roof.AsResourceID()]);
			}
		}
	}
}
