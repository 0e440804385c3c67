/*
 * Exercises progress reporting. Nested phases raise a single load start and finish, and log their
 * counter at fixed intervals. The log window stays shown while any show scope is open, and the
 * text view adds, overwrites and clears lines.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Base.Model.Progress;

namespace Tests.ModelProgress
{
	[TestFixture]
	public class ProgressTests
	{
		[SetUp]
		public void SetUp()
		{
			// Progress counts the phases through the operation registry, which the programs set up
			// at start.
			RENNOTIX.Tools.G2Utility.CurrentOperations.Initialize();
		}

		[Test]
		public void NestedPhasesLoadOnceAndLogEveryNthStep()
		{
			var events = new List<string>();
			// The handlers record every event in order. They are removed in the finally block
			// because the events are subscribed on the Progress type itself and would outlive the
			// test.
			RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc started = () => events.Add("started");
			RENNOTIX.Tools.G2Utility.GenericDelegates.VoidFunc finished = () => events.Add("finished");
			LogCounterEventHandler counter = (name, done, total) => events.Add(string.Format("{0} {1}/{2}", name, done, total));
			Progress.LoadStarted += started;
			Progress.LoadFinished += finished;
			Progress.CounterChanged += counter;
			try
			{
				using (var outer = Progress.Start("Loading"))
				{
					// This is a phase of 25 steps logged every 10. Advance(5) reaches 5, below the
					// next mark, and the jump to 25 passes the marks 10 and 20.
					using (var inner = Progress.Start("Files", 25, 10))
					{
						inner.Advance(5);
						inner.CurrentStep = 25;
						Assert.AreEqual(25, inner.CurrentStep);
					}
					CollectionAssert.AreEqual(new[] { "started", "Files 0/25", "Files 10/25", "Files 20/25" }, events,
						"one load for both phases; steps 0, 10 and 20 are logged, not the new value 25");
				}
				Assert.AreEqual("finished", events[events.Count - 1]);
				// Five events in all: started, the three counter lines and finished.
				Assert.AreEqual(5, events.Count);
			}
			finally
			{
				Progress.LoadStarted -= started;
				Progress.LoadFinished -= finished;
				Progress.CounterChanged -= counter;
			}
		}

		[Test]
		public void LogWindowStaysVisibleUntilTheLastScopeEnds()
		{
			using (var owner = new Form())
			{
				owner.Show();
				Assert.IsFalse(ProgressLogWindow.IsVisible.Value);
				// Each ShowIfHidden call returns its own scope, and the window hides only after
				// both are disposed.
				var first = ProgressLogWindow.ShowIfHidden(owner);
				var second = ProgressLogWindow.ShowIfHidden(owner);
				Assert.IsTrue(ProgressLogWindow.IsVisible.Value);
				using (var phase = Progress.Start("Shown", 2))
					phase.Advance(2);
				Application.DoEvents();
				first.Dispose();
				first.Dispose();
				Assert.IsTrue(ProgressLogWindow.IsVisible.Value, "a second dispose of one scope does not count again");
				second.Dispose();
				Assert.IsFalse(ProgressLogWindow.IsVisible.Value);
			}
		}

		[Test]
		public void TextViewOverwritesAndClearsLines()
		{
			using (var form = new Form())
			{
				var view = new TextProgressView { Dock = DockStyle.Fill };
				form.Controls.Add(view);
				form.Show();
				view.AddLine("one");
				view.AddLine("two", System.Drawing.Color.Red);
				// The test only requires these edits and the repaints after them to run without an
				// exception.
				view.OverwriteLast("three");
				view.AppendToLast("!");
				form.Refresh();
				view.Clear();
				form.Refresh();
			}
		}
	}
}
