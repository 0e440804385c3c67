/*
 * Tests a synchronizer that queues BeginInvoke and Invoke calls until a WinForms control is
 * assigned as its inner synchronizer. Assigning a control that already has a handle runs the
 * queued calls. The tests cover a queued call that throws, a worker blocked in EndInvoke until the
 * queue is run, and Invoke made on the synchronizer's own thread when no control is ever assigned.
 */
using System;
using System.Reflection;
using System.Threading;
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
				// The first call's exception comes out of the property setter wrapped in
				// TargetInvocationException. The following assertions still expect both wait
				// handles to be signalled and the second call to have run, so running the queue
				// must carry on past a failure.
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

		[Test]
		public void EndingADeferredCallFromAWorkerWaitsForItsResult()
		{
			var synchronizer = new DeferringControlSynchronizer();
			using (var control = new Control())
			{
				object result = null;
				var worker = new Thread(() => result = synchronizer.EndInvoke(synchronizer.BeginInvoke(new Func<int>(() => 42), new object[0]))) { IsBackground = true };
				worker.Start();
				// The Join result is ignored. It only gives the worker time to queue its call and
				// block in EndInvoke before the control arrives.
				worker.Join(500);

				// the window gets its handle while the worker is ending the deferred call
				control.CreateControl();
				synchronizer.InnerSynchronizer = control;

				// EndInvoke may return only after the queued delegate has run on the control, so
				// the worker needs this second, longer Join.
				Assert.IsTrue(worker.Join(5000), "EndInvoke did not return once the call ran");
				Assert.AreEqual(42, result);
				synchronizer.Dispose();
			}
		}

		[Test]
		public void InvokeOnTheThreadThatMadeTheSynchronizerRunsTheCallThere()
		{
			object result = null;
			// No control is ever assigned, so nothing would ever run a queued call. The test
			// expects Invoke on the creating thread to run the delegate directly, and the 5-second
			// Join turns a hang into a failure.
			var ui = new Thread(() =>
			{
				using (var synchronizer = new DeferringControlSynchronizer())
					result = synchronizer.Invoke(new Func<int>(() => 42), new object[0]);
			}) { IsBackground = true };
			ui.Start();

			Assert.IsTrue(ui.Join(5000), "Invoke on the synchronizer's own thread did not return");
			Assert.AreEqual(42, result);
		}
	}
}
