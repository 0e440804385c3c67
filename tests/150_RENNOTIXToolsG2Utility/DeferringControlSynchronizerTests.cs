using System;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility.Threading;

namespace Tests.G2Utility
{
	[TestFixture]
	public class DeferringControlSynchronizerTests
	{
		[Test]
		public void ADeferredCallThatThrowsIsReportedCompletesAndTheCallsQueuedWithItRunOnce()
		{
			var synchronizer = new DeferringControlSynchronizer();
			using (var control = new Control())
			{
				int runs = 0;
				IAsyncResult failing = synchronizer.BeginInvoke(new Action(() => { throw new InvalidOperationException("deferred call failed"); }), new object[0]);
				IAsyncResult counting = synchronizer.BeginInvoke(new Action(() => runs++), new object[0]);

				// a control that already has its handle flushes the queue when it is handed in
				control.CreateControl();
				var reported = Assert.Throws<TargetInvocationException>(() => synchronizer.InnerSynchronizer = control);

				Assert.AreEqual("deferred call failed", reported.InnerException.Message);
				Assert.IsTrue(failing.AsyncWaitHandle.WaitOne(0), "the failed call's waiters were not released");
				Assert.IsTrue(counting.AsyncWaitHandle.WaitOne(0), "the call queued after the failed one did not complete");
				Assert.AreEqual(1, runs);

				// disposing flushes what is still queued: nothing runs again
				synchronizer.Dispose();
				Assert.AreEqual(1, runs);
			}
		}
	}
}
