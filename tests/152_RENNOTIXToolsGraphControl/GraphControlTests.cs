/*
 * Drives a GraphControl in a shown 700x500 form by calling its mouse, wheel and key handlers
 * directly. SetUp builds a context element holding A and B, with A's output pin on its right and
 * B's input pin on its left, seen at scale 1 from the origin. Hit points are not hard-coded: Find
 * hovers one point after another until the control reports the wanted pin or connection under the
 * mouse. The tests cover connections, selection, moving, renaming, zooming, removal, painting and
 * comment boxes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.GraphControl;

namespace Tests.GraphControlKit
{
	[TestFixture]
	public class GraphControlTests
	{
		/// <summary>Drives the control's own mouse and key handling as the window would.</summary>
		private sealed class DrivenGraphControl : GraphControl
		{
			/// <summary>
			/// These call the protected handlers, so no window messages or focus are involved. Down
			/// and Up pass a click count of one, while Move and Wheel pass zero.
			/// </summary>
			public void Down(Point p, MouseButtons b = MouseButtons.Left) { OnMouseDown(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
			public void Move(Point p, MouseButtons b = MouseButtons.None) { OnMouseMove(new MouseEventArgs(b, 0, p.X, p.Y, 0)); }
			public void Up(Point p, MouseButtons b = MouseButtons.Left) { OnMouseUp(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
			public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
			public void Wheel(Point p, int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, delta)); }

			/// <summary>
			/// Moves through the midpoint with the left button held before releasing at the target,
			/// so the control sees more than one move during the drag.
			/// </summary>
			public void Drag(Point from, Point to)
			{
				Down(from);
				Move(new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2), MouseButtons.Left);
				Move(to, MouseButtons.Left);
				Up(to);
			}

			/// <summary>The first view point, scanning the area, at which the condition holds after hovering it.</summary>
			public Point Find(RectangleF absArea, Func<bool> condition)
			{
				// Scans one absolute unit at a time, row by row from the top, and converts each
				// point to view pixels as (abs - TopLeftViewPos) * ViewScale. With SetUp's view at
				// the origin and scale 1, the two coordinate systems coincide.
				for (float y = absArea.Top; y <= absArea.Bottom; y += 1)
					for (float x = absArea.Left; x <= absArea.Right; x += 1)
					{
						Point p = Point.Round(new PointF((x - TopLeftViewPos.X) * ViewScale, (y - TopLeftViewPos.Y) * ViewScale));
						Move(p);
						if (condition())
							return p;
					}
				// AssertionException makes a point that is never found count as a test failure
				// rather than an error.
				throw new AssertionException("nothing found in " + absArea);
			}
		}

		private Form form;
		private DrivenGraphControl graph;
		private IElement context, a, b;
		private IPin aOut, bIn;

		[SetUp]
		public void SetUp()
		{
			// The form is shown so the control gets a handle and its docked size. The Refresh at
			// the end paints once before tests ask for frame bounds.
			form = new Form { ClientSize = new Size(700, 500) };
			graph = new DrivenGraphControl { Dock = DockStyle.Fill };
			form.Controls.Add(graph);
			form.Show();
			// The context element has no parent. A and B are created inside it on the same row,
			// 300 units apart.
			context = graph.CreateElement(null);
			context.Header = "Context";
			context.CreatePin(Placement.Left, "in");
			a = graph.CreateElement(context);
			a.Header = "A";
			a.LocalPosition = new PointD(50, 80);
			aOut = a.CreatePin(Placement.Right, "out");
			b = graph.CreateElement(context);
			b.Header = "B";
			b.LocalPosition = new PointD(350, 80);
			bIn = b.CreatePin(Placement.Left, "in");
			graph.ContextElement = context;
			graph.SetView(new PointF(0, 0), 1f);
			form.Refresh();
		}

		[TearDown]
		public void TearDown()
		{
			form.Dispose();
		}

		private RectangleF Frame(IElement e)
		{
			// Value throws when the control reports no frame for the element.
			return graph.GetElementFrameBounds(e).Value;
		}

		private Point PinPoint(IPin pin)
		{
			// The frame is widened by 15 units left and right so that pins on or past those edges
			// fall inside the scanned area.
			return graph.Find(RectangleF.Inflate(Frame(pin.Element), 15, 0), () => graph.CurrentMouseOverPin == pin);
		}

		[Test]
		public void DraggingFromAPinToAnotherCreatesAConnection()
		{
			var created = new List<IPinConnection>();
			graph.ConnectionCreated += created.Add;
			graph.Drag(PinPoint(aOut), PinPoint(bIn));
			Assert.AreEqual(1, created.Count);
			Assert.AreSame(aOut, created[0].From);
			Assert.AreSame(bIn, created[0].To);
			Assert.IsTrue(graph.HasPinConnection(aOut, bIn));
			form.Refresh();
		}

		[Test]
		public void RefusedOrExistingConnectionsAreNotCreatedByDragging()
		{
			bool accept = false;
			// The handler refuses the first drag. Later, with acceptance on, the pair already has
			// a connection made through the API, and dragging must neither add a second one nor
			// raise ConnectionCreated.
			graph.ValidateConnectionEnd += (from, to) => accept;
			var created = new List<IPinConnection>();
			graph.ConnectionCreated += created.Add;
			graph.Drag(PinPoint(aOut), PinPoint(bIn));
			Assert.IsFalse(graph.Connections.Any());

			accept = true;
			graph.CreatePinConnection(aOut, bIn);
			graph.Drag(PinPoint(aOut), PinPoint(bIn));
			Assert.AreEqual(1, graph.Connections.Count());
			Assert.IsEmpty(created);
		}

		[Test]
		public void DraggingAConnectionIntoEmptySpaceDeletesIt()
		{
			IPinConnection connection = graph.CreatePinConnection(aOut, bIn);
			form.Refresh();
			var deleted = new List<IPinConnection>();
			graph.ConnectionDeleted += deleted.Add;
			RectangleF fa = Frame(a), fb = Frame(b);
			// The search covers the gap between the two frames, keeping 20 units from each, so the
			// hit lands on the line and not on a pin.
			Point onLine = graph.Find(RectangleF.FromLTRB(fa.Right + 20, fa.Top, fb.Left - 20, fa.Bottom + 20), () => graph.CurrentMouseOverConnection == connection);
			// The drop at y 420 is below both elements, in empty space.
			graph.Drag(onLine, new Point(onLine.X, 420));
			CollectionAssert.AreEqual(new[] { connection }, deleted);
			Assert.IsFalse(graph.HasPinConnection(connection));
			form.Refresh();
		}

		[Test]
		public void RubberBandSelectsTheElementsItTouches()
		{
			int changes = 0;
			graph.SelectionChanged += (s, e) => changes++;
			RectangleF fa = Frame(a);
			// The band runs from 20 units right of A to 10 units inside its right edge, so it
			// covers only part of A. Touching A is enough to select it.
			graph.Drag(new Point((int)fa.Right + 20, (int)fa.Top - 10), new Point((int)fa.Right - 10, (int)fa.Bottom + 10));
			CollectionAssert.AreEqual(new[] { a }, graph.SelectedElements.ToList());
			Assert.Greater(changes, 0);

			// A click on empty space clears it.
			graph.Down(new Point(250, 400));
			graph.Up(new Point(250, 400));
			Assert.IsFalse(graph.SelectedElements.Any());
		}

		[Test]
		public void MovingElementsIsReportedAndEscapeOrARefusedModificationKeepsThemInPlace()
		{
			var moved = new List<IElement>();
			graph.ElementsMoved += els => moved.AddRange(els);
			RectangleF fa = Frame(a);
			// The point 15 units in and 5 down from A's top-left corner serves as a grab point
			// that moves the element.
			Point header = new Point((int)fa.Left + 15, (int)fa.Top + 5);
			graph.Drag(header, new Point(header.X + 40, header.Y + 30));
			CollectionAssert.AreEqual(new[] { a }, moved);
			// At scale 1 the drag of (+40,+30) moves A from (50,80) to about (90,110).
			Assert.AreEqual(90.0, a.LocalPosition.X, 1.0);
			Assert.AreEqual(110.0, a.LocalPosition.Y, 1.0);

			// Escape during the drag puts the element back.
			moved.Clear();
			Point now = new Point(header.X + 40, header.Y + 30);
			graph.Down(now);
			graph.Move(new Point(now.X + 60, now.Y), MouseButtons.Left);
			// Escape arrives while the left button is still held, before Up.
			graph.Key(Keys.Escape);
			graph.Up(new Point(now.X + 60, now.Y));
			Assert.AreEqual(90.0, a.LocalPosition.X, 1.0);
			Assert.IsEmpty(moved);

			// A refused modification never starts the move.
			graph.ValidateElementModification = els => false;
			graph.Drag(now, new Point(now.X + 60, now.Y));
			Assert.AreEqual(90.0, a.LocalPosition.X, 1.0);
			Assert.IsEmpty(moved);
		}

		[Test]
		public void WheelZoomKeepsThePointUnderTheMouse()
		{
			Point p = new Point(200, 150);
			PointF before = graph.ConvertViewToAbs(p);
			// One wheel notch of 120 zooms in. The absolute point under (200,150) must stay under
			// it, so the view origin has to shift with the scale.
			graph.Wheel(p, 120);
			Assert.Greater(graph.ViewScale, 1f);
			PointF after = graph.ConvertViewToAbs(p);
			Assert.AreEqual(before.X, after.X, 0.01);
			Assert.AreEqual(before.Y, after.Y, 0.01);
			graph.ZoomToAll();
			Assert.IsTrue(graph.ViewRectangle.Contains(Frame(a)) && graph.ViewRectangle.Contains(Frame(b)));
		}

		[Test]
		public void RemovingAnElementRemovesItsConnectionsAndSelection()
		{
			graph.CreatePinConnection(aOut, bIn);
			graph.SetSelection(new[] { a, b });
			// Removing A also removes its connection to B and takes A out of the selection,
			// leaving only B selected.
			graph.RemoveElement(a);
			Assert.IsFalse(graph.Connections.Any());
			CollectionAssert.AreEqual(new[] { b }, graph.SelectedElements.ToList());
			// A tag that no element carries gives null.
			Assert.IsNull(graph.FindElementFromTag("none"));
			form.Refresh();
		}

		[Test]
		public void F2RenamesTheSelectedElementOnlyWithAnAcceptedName()
		{
			var renamed = new List<string>();
			graph.ElementRenamed += (e, name) => renamed.Add(name);
			graph.CheckElementName += (e, name) => name != "bad";
			graph.SetSelection(new[] { a });
			graph.Key(Keys.F2);
			TextBox editor = graph.Controls.OfType<TextBox>().Single();
			Assert.IsTrue(graph.IsEditing);
			// OnKeyDown is protected on Control, so reflection calls it on the editor to deliver
			// Enter the way a key press would.
			Action<Keys> press = k => typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(editor, new object[] { new KeyEventArgs(k) });
			editor.Text = "bad";
			// CheckElementName refuses "bad", so no rename is reported and the single editor stays
			// open for another try.
			press(Keys.Enter);
			Assert.IsEmpty(renamed);
			Assert.AreEqual(1, graph.Controls.OfType<TextBox>().Count());
			editor.Text = "Renamed";
			press(Keys.Enter);
			CollectionAssert.AreEqual(new[] { "Renamed" }, renamed);
			Assert.AreEqual("Renamed", a.Header);
			Assert.IsFalse(graph.IsEditing);
		}

		[Test]
		public void ExternalConnectionsOfANestedElementSkipElementConnections()
		{
			IPinConnection connection = graph.CreatePinConnection(aOut, bIn);
			graph.CreateElementConnection(a, b);
			// The element connection between A and B is left out, so only the pin connection
			// counts among A's external connections.
			CollectionAssert.AreEqual(new[] { connection }, a.ExternalConnections.ToList());
		}

		[Test]
		public void AHighlightedConnectionWithoutArrowHeadIsPainted()
		{
			// There is no assertion: the test passes if painting this combination into a bitmap
			// does not throw.
			IPinConnection connection = graph.CreatePinConnection(aOut, bIn);
			connection.ShowArrowHead = false;
			connection.IsHighlighted = true;
			using (var bitmap = new Bitmap(graph.Width, graph.Height))
				graph.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
		}

		[Test]
		public void EditingTheTextOfACommentBoxKeepsItsForeColour()
		{
			var box = new ElementCommentBox(new RectangleF(120, 250, 100, 60), "T", "text", Color.Khaki, Color.Blue);
			EventHandler type = null;
			// EditCommentBox blocks while its dialog is open, so the typing and the OK click
			// happen from Application.Idle once the dialog exists. The handler unhooks itself so
			// it acts only once.
			type = (s, e) =>
			{
				Form dialog = Application.OpenForms.OfType<CommentBoxDialog>().FirstOrDefault();
				if (dialog == null) return;
				Application.Idle -= type;
				dialog.Controls.Find("edText", false)[0].Text += " more";
				((Button)dialog.Controls.Find("btnOK", false)[0]).PerformClick();
			};
			Application.Idle += type;
			Assert.IsTrue(CommentBoxDialog.EditCommentBox(ref box));
			Assert.AreEqual("text more", box.Text);
			// Only the text was edited, so the fore colour Blue must come back unchanged.
			Assert.AreEqual(Color.Blue, box.ForeColor);
		}

		[Test]
		public void CommentBoxesMoveWithTheMouseAndEscapeRestoresAResize()
		{
			var box = new ElementCommentBox(new RectangleF(120, 250, 100, 60), "T", "text", Color.Khaki, Color.Black);
			context.AddCommentBox(box);
			int changes = 0;
			graph.ElementCommentBoxesChanged += e => changes++;
			form.Refresh();
			// (150,270) lies inside the box at (120,250) of size 100x60. The drag shifts it by
			// (30,20) to (150,270,100,60) and raises one change event.
			graph.Drag(new Point(150, 270), new Point(180, 290));
			Assert.AreEqual(new RectangleF(150, 270, 100, 60), context.CommentBoxes.Single().Bounds);
			Assert.AreEqual(1, changes);

			// The bottom-right corner resizes; Escape puts the size back.
			graph.Move(new Point(248, 328));
			graph.Down(new Point(248, 328));
			graph.Move(new Point(290, 360), MouseButtons.Left);
			// The 42-unit move from 248 to 290 widens the box from 100 to 142.
			Assert.AreEqual(142, context.CommentBoxes.Single().Bounds.Width, 1);
			graph.Key(Keys.Escape);
			graph.Up(new Point(290, 360));
			Assert.AreEqual(new RectangleF(150, 270, 100, 60), context.CommentBoxes.Single().Bounds);
			// Escape put the bounds back, and the cancelled resize raised no further change event.
			Assert.AreEqual(1, changes);
		}
	}
}
