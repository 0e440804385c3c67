/*
 * Starts a monitored load, at priority 255, of a resource the loopback server serves. It checks
 * that the callback reports the same monitor ID that BeginLoadMonitoredResource returned.
 */
using System.Threading.Tasks;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace Tests.ResourceLoading.Resource
{
	// The monitored loads are answered by LoopbackResourceServer.
	[TestFixture, Timeout(60000)]
	public class ResourceDatabaseMonitorTests
	{
		[Test]
		public void AMonitoredLoadWithAPriorityHandsBackTheMonitorItLoadsUnder()
		{
			var id = new ResourceID("[assembly:/texts/monitored.textlist].pc_test");
			LoopbackResourceServer.Add(id, "<text />");
			var loaded = new TaskCompletionSource<ResourceLoadedCallbackInfo>();

			int monitorID = Singleton<ResourceDatabase>.Instance.BeginLoadMonitoredResource(id, loaded.SetResult, 255);

			// Waits at most 30 seconds, inside the fixture's 60-second timeout.
			Assert.IsTrue(loaded.Task.Wait(30000), "the load did not complete");
			Assert.AreEqual(monitorID, loaded.Task.Result.monitorID);
		}
	}
}
