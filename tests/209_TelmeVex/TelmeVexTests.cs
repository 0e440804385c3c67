/*
 * Exercises TelmeVex controls and helpers: NxButton press and switch behaviour, NxVScrollbar
 * clamping, NxCollection change batching and item checks, NxBezier evaluation, and the mixed-value
 * text of a context toolbar editor. The control tests put controls on a fresh 400 by 300 form and
 * show and paint it before acting. Several repaint at the end so the final states are drawn too.
 * Protected and internal members are reached through reflection.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using NUnit.Framework;
using TelmeVex;
using TelmeVex.Math2D;

namespace Tests.TelmeVexKit
{
	[TestFixture]
	public class TelmeVexControlTests
	{
		private Form form;

		[SetUp]
		public void SetUp()
		{
			form = new Form { Width = 400, Height = 300 };
		}

		[TearDown]
		public void TearDown()
		{
			// Disposing the form also disposes the controls each test added to it.
			form.Dispose();
		}

		/// <summary>
		/// Refresh paints at once and DoEvents runs the messages that showing the form queued, so
		/// controls are fully created before any click.
		/// </summary>
		private void ShowAndPaint()
		{
			form.Show();
			form.Refresh();
			Application.DoEvents();
		}

		[Test]
		public void SwitchButtonsInAGroupKeepOneDown()
		{
			// Both switches share group g, so only one stays down; only b1's clicks are counted.
			var b1 = new NxButton { ButtonType = NxButtonType.Switch, SwitchGroup = "g", Text = "One", Bounds = new Rectangle(5, 5, 80, 24) };
			var b2 = new NxButton { ButtonType = NxButtonType.Switch, SwitchGroup = "g", Text = "Two", Bounds = new Rectangle(90, 5, 80, 24) };
			int clicks = 0;
			b1.Click += (s, e) => clicks++;
			form.Controls.Add(b1);
			form.Controls.Add(b2);
			ShowAndPaint();

			b1.PerformClick();
			Assert.IsTrue(b1.IsDown);
			Assert.AreEqual(1, clicks);

			b2.PerformClick();
			Assert.IsTrue(b2.IsDown);
			Assert.IsFalse(b1.IsDown, "the other switch of the group is released");
			// b1 was released by b2's click, and that release must not count as a click of b1.
			Assert.AreEqual(1, clicks, "a released switch raises no click");

			b2.PerformClick();
			Assert.IsTrue(b2.IsDown, "the down switch of a group cannot be raised by clicking it");
			form.Refresh();
		}

		[Test]
		public void PressButtonIgnoresClicksWhenDisabled()
		{
			var b = new NxButton { Text = "Press", Bounds = new Rectangle(5, 5, 80, 24) };
			int clicks = 0;
			b.Click += (s, e) => clicks++;
			form.Controls.Add(b);
			ShowAndPaint();

			b.PerformClick();
			Assert.AreEqual(1, clicks);
			Assert.IsFalse(b.IsDown, "a press button holds no down state");

			// Once disabled, PerformClick must raise nothing and State must include the Disabled
			// flag.
			b.Enabled = false;
			b.PerformClick();
			Assert.AreEqual(1, clicks);
			Assert.AreNotEqual(0, (int)(b.State & NxButtonState.Disabled));
			form.Refresh();
		}

		[Test]
		public void PressReleasedOutsideTheButtonRaisesNoClick()
		{
			var b = new NxButton { Text = "Press", Bounds = new Rectangle(5, 5, 80, 24) };
			int clicks = 0;
			b.Click += (s, e) => clicks++;
			form.Controls.Add(b);
			ShowAndPaint();
			// OnMouseDown and OnMouseUp are protected on Control, so they are invoked through
			// reflection with client coordinates.
			MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
			MethodInfo up = typeof(Control).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);

			down.Invoke(b, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
			// x = 200 lies beyond the button's 80-pixel width, so the release falls outside it.
			up.Invoke(b, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 200, 10, 0) });
			Assert.AreEqual(0, clicks, "a press released outside the button is cancelled");

			down.Invoke(b, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0) });
			// x = 12 is inside the button, so this press and release make exactly one click.
			up.Invoke(b, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 12, 10, 0) });
			Assert.AreEqual(1, clicks);
		}

		[Test]
		public void ScrollbarPositionStaysInRange()
		{
			var sb = new NxVScrollbar { Bounds = new Rectangle(0, 0, 15, 200) };
			form.Controls.Add(sb);
			ShowAndPaint();
			int changes = 0;
			sb.PositionChanged += (s, e) => changes++;

			// The count is reset after the range is set, so only the assignments below are
			// counted.
			sb.SetMinMaxPos(0, 100, 50);
			changes = 0;
			// 500 is clamped to the maximum 100 with one change event; the -5 below is clamped to
			// the minimum 0.
			sb.Position = 500;
			Assert.AreEqual(100, sb.Position);
			Assert.AreEqual(1, changes);

			sb.Position = -5;
			Assert.AreEqual(0, sb.Position);

			sb.PageSize = 20;
			// From position 0, two pages of 20 move the position to 40.
			sb.ScrollPages(2);
			Assert.AreEqual(40, sb.Position);
			form.Refresh();
		}
	}

	[TestFixture]
	public class TelmeVexDataTests
	{
		[Test]
		public void CollectionReportsOneChangeWhileLocked()
		{
			var coll = new NxCollection<string>();
			int changes = 0;
			coll.Changed += c => changes++;
			// While locked, the three adds raise no Changed; Unlock raises a single one for all of
			// them.
			coll.Lock();
			coll.Add("a");
			coll.Add("b");
			coll.Add("c");
			Assert.AreEqual(0, changes);
			coll.Unlock();
			Assert.AreEqual(1, changes);
			Assert.AreEqual(3, coll.Count);
		}

		[Test]
		public void CollectionRejectsItemsTheCheckerRefuses()
		{
			var coll = new NxCollection<string>();
			// The checker refuses items of one character, so Add("x") throws ArgumentException and
			// the count stays 1.
			coll.CheckItem += (c, item) => item.Length > 1;
			coll.Add("ok");
			Assert.Throws<ArgumentException>(() => coll.Add("x"));
			Assert.AreEqual(1, coll.Count);
		}

		[Test]
		public void BezierIsEvaluatedAndClampedOnItsCurve()
		{
			using (var bez = new NxBezier(new PointF(0, 0), new PointF(0, 10), new PointF(10, 10), new PointF(10, 0)))
			{
				// With control points (0,0), (0,10), (10,10), (10,0) and cubic weights 1/8, 3/8,
				// 3/8, 1/8 at t = 0.5: x = 3.75 + 1.25 = 5, y = 3.75 + 3.75 = 7.5.
				PointF mid = bez.CalcAt(0.5f);
				Assert.AreEqual(5f, mid.X, 1e-4);
				Assert.AreEqual(7.5f, mid.Y, 1e-4);
				// t = 2 lies past the curve's end and must yield the end point (10, 0).
				Assert.AreEqual(new PointF(10, 0), bez.CalcAt(2f));
			}
		}
	}

	[TestFixture]
	public class ContextToolbarEditorTests
	{
		public class Target
		{
			public string Name { get; set; }
		}

		[Test]
		public void TargetsWithANullValueShowTheMixedMarker()
		{
			using (var toolbar = new TelmeVex.ContextTools.ContextToolbar())
			{
				// The editor type is found by name in the toolbar's assembly rather than
				// referenced directly.
				Type type = typeof(TelmeVex.ContextTools.ContextToolbar).Assembly.GetType("TelmeVex.ContextTools.ContextToolbarEditor");
				// Built for Target.Name; Initialize binds it to the toolbar before Update is
				// called.
				object editor = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance, null, new object[] { typeof(Target).GetProperty("Name") }, null);
				type.GetMethod("Initialize").Invoke(editor, new object[] { toolbar });

				// One target has Name "a" and the other null, so the values disagree and the
				// contained control must show <mixed>.
				type.GetMethod("Update").Invoke(editor, new object[] { new[] { new Target { Name = "a" }, new Target() } });
				Assert.AreEqual("<mixed>", ((Control)type.GetProperty("ContainedControl").GetValue(editor, null)).Text);
			}
		}
	}
}
