/*
 * Exercises the curve editor through its own protected mouse and key handlers rather than real
 * window input. Each test starts from one curve named "c" with keys at (0,0) and (1,1), zoomed so
 * that both axes span 0 to 1. Begin, change and end notifications are recorded as strings in
 * order, so a test can check the whole notification sequence of one gesture. Later tests also
 * cover the colour-correction editor and the key-value form, which work on the same curve model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Editor.View.SequenceEditor.Forms;
using RENNOTIX.Tools.CurveEditor;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.CurveModel;

namespace Tests.CurveEditorKit
{
	/// <summary>
	/// Each test gets a new form, editor, curve and log from SetUp, and TearDown disposes the form.
	/// </summary>
	[TestFixture]
	public class CurveEditorTests
	{
		/// <summary>Drives the editor's own mouse and key handling as the window would.</summary>
		private sealed class DrivenCurveEditor : CurveEditor
		{
			/// <summary>
			/// A press reports one click, as the window would for a single press.
			/// </summary>
			public void Down(Point p, MouseButtons b = MouseButtons.Left) { OnMouseDown(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
			/// <summary>
			/// A move reports zero clicks and, by default, a held left button, so it counts as a
			/// drag between Down and Up.
			/// </summary>
			public void Move(Point p, MouseButtons b = MouseButtons.Left) { OnMouseMove(new MouseEventArgs(b, 0, p.X, p.Y, 0)); }
			public void Up(Point p, MouseButtons b = MouseButtons.Left) { OnMouseUp(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
			/// <summary>
			/// A click count of 2 is what sends the event down the double-click path.
			/// </summary>
			public void DoubleClick(Point p) { OnMouseDoubleClick(new MouseEventArgs(MouseButtons.Left, 2, p.X, p.Y, 0)); }
			public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
			/// <summary>
			/// Rounds the editor's curve-to-client mapping to a whole pixel, so the hit points
			/// depend on the zoom set in SetUp.
			/// </summary>
			public Point At(double t, double v) { return Point.Round(CurveToClient(t, v)); }
		}

		/// <summary>
		/// Owns the editor, and disposing it in TearDown frees the editor too.
		/// </summary>
		private Form form;
		private DrivenCurveEditor editor;
		private Curve curve;
		/// <summary>
		/// Collects "begin", "changed &lt;name&gt;", "end" or "cancel" in the order the editor
		/// raises them.
		/// </summary>
		private List<string> log;

		[SetUp]
		public void SetUp()
		{
			// A fixed client size makes the pixel positions from At the same on every run.
			form = new Form { ClientSize = new Size(440, 340) };
			editor = new DrivenCurveEditor { Dock = DockStyle.Fill };
			form.Controls.Add(editor);
			// The curve spans 0 to 1, and its two keys are its end keys at times 0 and 1.
			curve = new Curve("c", 0, 1);
			curve.AddKey(0, 0);
			curve.AddKey(1, 1);
			editor.Curves.Add(curve);
			log = new List<string>();
			editor.BeginChanges += (s, d) => log.Add("begin");
			// The flag passed to EndChanges tells a cancelled change apart from a committed one.
			editor.EndChanges += (s, cancel) => log.Add(cancel ? "cancel" : "end");
			editor.CurveChanged += (s, c) => log.Add("changed " + c.Name);
			// The form must be shown before zooming, so that the docked editor already has its
			// real size.
			form.Show();
			// Maps 0 to 1 on both axes onto the client area, so At(0.5, 0.25) lands inside the
			// control.
			editor.ZoomToRange(0, 1, 0, 1);
			form.Refresh();
			// Runs the pending layout and paint messages before any test sends input.
			Application.DoEvents();
		}

		[TearDown]
		public void TearDown()
		{
			form.Dispose();
		}

		[Test]
		public void DoubleClickAddsAKeyOnTheActiveCurveAndSelectsIt()
		{
			// Double-click edits only the active curve, so this checks that the single added curve
			// became active.
			Assert.AreSame(curve, editor.ActiveCurve);
			editor.DoubleClick(editor.At(0.5, 0.25));
			// A count of 3 and the new key at index 1 show that the key was placed between times 0
			// and 1.
			Assert.AreEqual(3, curve.Count);
			Assert.AreEqual(0.5, curve[1].Time, 0.01);
			Assert.AreEqual(0.25, curve[1].Value, 0.01);
			Assert.IsTrue(editor.Selection.Contains(curve[1]));
			// One double-click is one change: a single begin/changed/end triple.
			CollectionAssert.AreEqual(new[] { "begin", "changed c", "end" }, log);
		}

		[Test]
		public void DraggingKeysMovesThemAndEndKeysKeepTheirTimeWhenLocked()
		{
			// With end keys locked, the key at time 1 may change its value but not its time.
			editor.LockEndKeys = true;
			editor.Down(editor.At(1, 1));
			editor.Move(editor.At(0.6, 0.5));
			editor.Up(editor.At(0.6, 0.5));
			// The drag aimed at time 0.6, but the time stays 1.0 exactly, while the value follows
			// the pointer to 0.5.
			Assert.AreEqual(1.0, curve[1].Time, 1e-9);
			Assert.AreEqual(0.5, curve[1].Value, 0.01);
			CollectionAssert.AreEqual(new[] { "begin", "changed c", "end" }, log);

			// A click on a key without moving is a cancelled change.
			log.Clear();
			// Press and release on the same pixel, with no move in between.
			editor.Down(editor.At(0, 0));
			editor.Up(editor.At(0, 0));
			CollectionAssert.AreEqual(new[] { "begin", "cancel" }, log);
		}

		[Test]
		public void RubberBandSelectsAndDeleteSparesLockedEndKeys()
		{
			curve.AddKey(0.5, 0.5);
			// The band starts just below and left of (0,0), so that key lies inside it, and it
			// ends at 0.7, so the new key at 0.5 is caught but the key at 1 is not.
			editor.Down(editor.At(-0.05, -0.05));
			editor.Move(editor.At(0.7, 0.7));
			editor.Up(editor.At(0.7, 0.7));
			// After the band, index 1 is the key at 0.5, because the keys stay sorted by time.
			CollectionAssert.AreEquivalent(new[] { curve[0], curve[1] }, editor.Selection.ToList());

			editor.LockEndKeys = true;
			editor.Key(Keys.Delete);
			// Of the two selected keys, Delete removes only the middle one, because the locked end
			// key at time 0 is kept.
			Assert.AreEqual(2, curve.Count);
			Assert.AreEqual(0.0, curve[0].Time);
			Assert.AreEqual(1.0, curve[1].Time);
		}

		[Test]
		public void LockedCurveCannotBeEdited()
		{
			Curve locked = null;
			editor.CurveLockingChanged += (s, c) => locked = c;
			// Toggles the lock of the curve at index 0 and raises CurveLockingChanged with that
			// curve.
			editor.SwitchCurveLock(0);
			Assert.AreSame(curve, locked);
			Assert.IsTrue(editor.IsCurveLocked(0));
			editor.DoubleClick(editor.At(0.5, 0.5));
			// The count is still 2, so the double-click on the locked curve added no key.
			Assert.AreEqual(2, curve.Count);
			editor.SwitchCurveLock(0);
			Assert.IsFalse(editor.IsCurveLocked(0));
		}

		[Test]
		public void RemovingTheActiveCurveMovesTheActiveIndexAndDropsItsSelection()
		{
			Curve second = new Curve("d", 0, 1);
			second.AddKey(0, 1);
			editor.Curves.Add(second);
			// Makes the second curve active so that the click selects its key at (0,1), not the
			// first curve's key at (0,0).
			editor.ActiveCurveIndex = 1;
			editor.Down(editor.At(0, 1));
			editor.Up(editor.At(0, 1));
			Assert.AreEqual(1, editor.Selection.Count);
			editor.Curves.RemoveAt(1);
			// Removing the active curve at index 1 moves the active index down to 0.
			Assert.AreEqual(0, editor.ActiveCurveIndex);
			Assert.IsTrue(editor.Selection.IsEmpty);
		}

		[Test]
		public void ColorCorrectionEditorReportsTheChannelOfAnEditedCurve()
		{
			// Swaps the plain editor for a colour-correction editor in the same form.
			var cc = new ColorCorrectionEditor { Dock = DockStyle.Fill };
			form.Controls.Clear();
			form.Controls.Add(cc);
			form.Refresh();
			var channels = new List<ColorCorrectionChannel>();
			cc.ColorCorrectionChanged += (s, ch) => channels.Add(ch);

			// The third child control is taken as the curve editor for the green-of-red channel.
			var greenOfRed = (CurveEditor)cc.Controls[2];
			// A drag of the end key: it keeps its time and takes the new value.
			Mouse(greenOfRed, "OnMouseDown", greenOfRed.CurveToClient(1, 1));
			Mouse(greenOfRed, "OnMouseMove", greenOfRed.CurveToClient(0.5, 0.5));
			Mouse(greenOfRed, "OnMouseUp", greenOfRed.CurveToClient(0.5, 0.5));

			// Only the edited channel is reported, once for the whole drag.
			CollectionAssert.AreEqual(new[] { ColorCorrectionChannel.GreenOfRed }, channels);
			// The curve is read back from the colour-correction editor rather than from the child,
			// so this checks what the editor hands out.
			Curve copy = cc.GetCurve(ColorCorrectionChannel.GreenOfRed);
			Assert.AreEqual(1.0, copy[1].Time, 1e-9);
			Assert.AreEqual(0.5, copy[1].Value, 0.02);
			// The gray channel still ends at value 1, so the drag did not reach other channels.
			Assert.AreEqual(1.0, cc.GetCurve(ColorCorrectionChannel.Gray)[1].Value, 1e-9);
		}

		/// <summary>
		/// Invokes a protected handler such as OnMouseDown by name through reflection on Control,
		/// for editors that the test cannot subclass; the reflected call still runs the control's
		/// override.
		/// </summary>
		private static void Mouse(Control control, string handler, PointF at)
		{
			// Client coordinates are floats, while MouseEventArgs needs whole pixels.
			Point p = Point.Round(at);
			typeof(Control).GetMethod(handler, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0) });
		}

		[Test]
		public void SetKeyValueFormClampsToTheCurveLimits()
		{
			// Limits values to 0 to 1, the range that the form clamps to.
			curve.SetValueRange(0, 1);
			using (var f = new SetKeyValueForm())
			{
				int set = 0;
				f.KeyValueSet += () => set++;
				// Loads the key at time 1 into the form as the key to be edited.
				f.SetValues(curve, new[] { curve[1] });
				f.Show();
				// A value of 7 lies above the range and is expected to become 1.
				f.Controls["valueBox"].Text = "7";
				// A new time of 0.5 is accepted as typed.
				f.Controls["timeBox"].Text = "0.5";
				((Button)f.Controls["OK_button"]).PerformClick();
				// One OK press raises KeyValueSet once.
				Assert.AreEqual(1, set);
				Assert.AreEqual(1.0, curve[1].Value, 1e-9);
				Assert.AreEqual(0.5, curve[1].Time, 1e-9);
			}
		}

		[Test]
		public void SetKeyValueFormKeepsTheKeyWhenOkIsPressedUnderACommaCulture()
		{
			// Saves the culture, so that the finally block can put it back for the tests that
			// follow.
			var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			// German formatting uses a comma as the decimal separator, so the form's own text has
			// to survive a round trip through that culture.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				// AddKey returns the index at which the new key was inserted.
				int index = curve.AddKey(0.5, 0.25);
				using (var f = new SetKeyValueForm())
				{
					f.KeyValueSet += () => { };
					f.SetValues(curve, new[] { curve[index] });
					f.Show();
					((Button)f.Controls["OK_button"]).PerformClick();
					// Pressing OK without editing must leave time and value as they were, not
					// misread them.
					Assert.AreEqual(0.5, curve[index].Time, 1e-9);
					Assert.AreEqual(0.25, curve[index].Value, 1e-9);
				}
			}
			finally
			{
				// Restores the thread culture even when an assertion has failed.
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
