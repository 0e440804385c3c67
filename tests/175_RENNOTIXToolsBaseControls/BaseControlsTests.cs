/*
 * Each test puts one control from the controls library on a new 500×300 form, shows it, and then
 * checks the values, change events and painting that follow. SetUp creates the form before every
 * test and TearDown disposes it, together with every control that Show added to it. Show has to
 * run before any assertion that depends on handles, layout or a first paint. ErrorsWhile collects
 * the exceptions that reach Application.ThreadException while an action runs and the message queue
 * is pumped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Controls.ValueEditor;

namespace Tests.BaseControls
{
	[TestFixture]
	public class BaseControlsTests
	{
		/// <summary>
		/// Each test gets a new form from SetUp. Controls added to it are disposed when TearDown
		/// disposes the form.
		/// </summary>
		private Form form;

		[SetUp]
		public void SetUp()
		{
			form = new Form { Width = 500, Height = 300 };
		}

		[TearDown]
		public void TearDown()
		{
			form.Dispose();
		}

		/// <summary>
		/// Returns its argument, so a control can be built with an object initializer and shown in
		/// one expression. DoEvents handles the pending paint messages before the test goes on.
		/// </summary>
		private T Show<T>(T control) where T : Control
		{
			form.Controls.Add(control);
			form.Show();
			form.Refresh();
			Application.DoEvents();
			return control;
		}

		[Test]
		public void NumericSpinnerClampsOnlyWithAValidRange()
		{
			// The default range is min = max = 0, and the next assertion shows that this range
			// does no clamping.
			var spinner = Show(new NumericSpinner { Bounds = new Rectangle(5, 5, 120, 20) });
			int changes = 0;
			spinner.ValueChanged += (s, e) => changes++;

			spinner.Value = 1234.5m;
			Assert.AreEqual(1234.5m, spinner.Value, "min = max = 0 leaves the value free");

			spinner.MinValue = 0;
			spinner.MaxValue = 100;
			Assert.AreEqual(100m, spinner.Value);
			// The single change counted so far comes from the 1234.5 assignment. Clamping it down
			// to 100 raised no event.
			Assert.AreEqual(1, changes, "a new range clamps the value without an event");
			// -3 is clamped to the minimum 0, and unlike a range change this raises the second
			// event.
			spinner.Value = -3;
			Assert.AreEqual(0m, spinner.Value);
			Assert.AreEqual(2, changes);

			spinner.Value = 0;
			Assert.AreEqual(2, changes, "an unchanged value raises nothing");
		}

		[Test]
		public void SliderKeepsItsValueInRange()
		{
			var slider = Show(new Slider { Bounds = new Rectangle(5, 30, 200, 24), MinimumValue = 10, MaximumValue = 20 });
			int changes = 0;
			slider.ValueChanged += (s, e) => changes++;

			slider.Value = 15;
			Assert.AreEqual(15f, slider.Value);
			// 50 is clamped to the maximum 20.
			slider.Value = 50;
			Assert.AreEqual(20f, slider.Value);
			slider.MaximumValue = 12;
			Assert.AreEqual(12f, slider.Value, "narrowing the range moves the value in");
			// The three events are 15, then 20, then 12. Unlike the spinner, the slider raises an
			// event when a range change moves its value.
			Assert.AreEqual(3, changes);
			form.Refresh();
		}

		[Test]
		public void VectorSpinnersReportTheChangedComponent()
		{
			// The ValueChanged handler receives the index of the component that changed.
			var vector = Show(new VectorSpinners { Bounds = new Rectangle(5, 60, 300, 20), SpinnerCount = 3 });
			var changed = new List<int>();
			vector.ValueChanged += (sender, index) => changed.Add(index);
			// Limits only component 1 to 0..10. Components 0 and 2 keep their free range.
			vector.SetRange(1, 0, 10);

			// Assigning the whole array raises one event per component in index order, including
			// the clamped one (20 becomes 10).
			vector.Value = new decimal[] { 1, 20, 3 };
			CollectionAssert.AreEqual(new decimal[] { 1, 10, 3 }, vector.Value);
			CollectionAssert.AreEqual(new[] { 0, 1, 2 }, changed);
		}

		[Test]
		public void CopyAllThenPasteUnderACommaCultureGivesBackTheVector()
		{
			// The thread culture is saved here and put back in finally, so the tests that follow
			// do not run under German formatting.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE writes decimals with a comma, so the copied text has to be parsed under the
			// same culture it was written in.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var vector = Show(new VectorSpinners { Bounds = new Rectangle(5, 60, 300, 20), SpinnerCount = 3, DecimalPlaces = 3 });
				vector.Value = new[] { 1.5m, 2.25m, 3m };
				// The menu of the first child spinner. Its items are found by the keys "Copy All"
				// and "Paste".
				ContextMenuStrip menu = vector.Controls[0].ContextMenuStrip;
				menu.Items["Copy All"].PerformClick();

				// Zeroing the vector first means the paste has to restore all three components.
				vector.Value = new decimal[] { 0, 0, 0 };
				menu.Items["Paste"].PerformClick();
				CollectionAssert.AreEqual(new[] { 1.5m, 2.25m, 3m }, vector.Value);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Test]
		public void TimeLineFollowsTheCursor()
		{
			var timeline = Show(new TimeLineControl { Bounds = new Rectangle(0, 100, 500, 40), FollowCursor = true });
			// At the default scale one second is 75 px.
			Assert.AreEqual(75, timeline.SecondsToPixels(1.0));

			timeline.CursorPosition = 10;
			// 80% of 500 px is 400 px = 5.33 s, so the view scrolls to keep the cursor there.
			Assert.AreEqual(10 - 400 / 75.0, timeline.TimelineOffset, 1e-9);
			// The cursor is now left of the view, so the offset scrolls back to the cursor itself.
			timeline.CursorPosition = 1;
			Assert.AreEqual(1, timeline.TimelineOffset, 1e-9);
			form.Refresh();
		}

		private sealed class Row
		{
			public string Name;
			public int Size;
		}

		/// <summary>
		/// Column names are the keys that SetColumnVisible, HiddenColumns, ColumnOrder and
		/// ColumnWidths use. GetColumns returns one cell per name, in the same order.
		/// </summary>
		private sealed class RowColumns : IColumnsProvider
		{
			public IEnumerable<string> GetColumnTitles() { return new[] { "Name", "Size" }; }
			public IEnumerable<string> GetColumnNames() { return new[] { "Name", "Size" }; }
			/// <summary>
			/// The Size column has a fixed 60 px width, which the test reads back through
			/// ColumnWidths.
			/// </summary>
			public IEnumerable<ColumnWidthConstraint> GetColumnWidthConstraints() { return new[] { new ColumnWidthConstraint("Some name"), new ColumnWidthConstraint(60, false) }; }
			public IEnumerable<string> GetColumns(object item) { var row = (Row)item; return new[] { row.Name, row.Size.ToString() }; }
			public void GetStyle(object item, IItemStyle style) { }
		}

		[Test]
		public void VirtualListShowsItsDataSourceAndHidesColumns()
		{
			// The list is an ObservableCollection, so adding a row later changes VirtualListSize
			// without resetting DataSource.
			var rows = new ObservableCollection<Row> { new Row { Name = "a", Size = 1 }, new Row { Name = "b", Size = 2 } };
			var list = Show(new VirtualListViewEx { Dock = DockStyle.Fill });
			list.ColumnsProvider = new RowColumns();
			list.DataSource = rows;
			var listView = list.Controls.OfType<ListViewEx>().Single();
			Assert.AreEqual(2, listView.VirtualListSize);
			Assert.AreEqual(2, listView.Columns.Count);
			Assert.AreEqual("b", listView.Items[1].Text);
			Assert.AreEqual("2", listView.Items[1].SubItems[1].Text);

			rows.Add(new Row { Name = "c", Size = 3 });
			Assert.AreEqual(3, listView.VirtualListSize);

			// With Name hidden, row 2's first visible cell is its Size "3". ColumnOrder still
			// lists both names.
			list.SetColumnVisible("Name", false);
			Assert.AreEqual(1, listView.Columns.Count);
			Assert.AreEqual("3", listView.Items[2].Text, "the shown columns are mapped to the rows");
			CollectionAssert.AreEqual(new[] { "Name" }, list.HiddenColumns);
			CollectionAssert.AreEqual(new[] { "Name", "Size" }, list.ColumnOrder);
			Assert.AreEqual(60, list.ColumnWidths["Size"]);
			form.Refresh();
		}

		/// <summary>
		/// Mono hands an error raised while painting to Application.ThreadException.
		/// </summary>
		private static List<Exception> ErrorsWhile(Action action)
		{
			var errors = new List<Exception>();
			// The handler is kept in a local so that the same delegate can be removed in finally.
			ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
			Application.ThreadException += onError;
			try
			{
				action();
				// Pumping while the handler is still attached catches errors from paints that the
				// action queued.
				Application.DoEvents();
			}
			finally
			{
				Application.ThreadException -= onError;
			}
			return errors;
		}

		[Test]
		public void ValueEditorWithoutColumnsPaints()
		{
			CollectionAssert.IsEmpty(ErrorsWhile(() => Show(new ValueEditorControl { Dock = DockStyle.Fill })));
		}

		[Test]
		public void ValueEditorPaintsAfterItsHeaderFontIsResetTwice()
		{
			// The editor is not shown yet, so the header font is reset, replaced and reset again
			// before its first paint.
			var editor = new ValueEditorControl { Dock = DockStyle.Fill };
			editor.Columns.Add(new ValueColumn("Name", "Name"));
			editor.ResetHeaderFont();
			editor.HeaderFont = new Font("Arial", 12.0f);
			editor.ResetHeaderFont();
			CollectionAssert.IsEmpty(ErrorsWhile(() => Show(editor)));
		}
	}
}
