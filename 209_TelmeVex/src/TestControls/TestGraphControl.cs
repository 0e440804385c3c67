/*
 * A Windows Forms test control that draws fifty rounded boxes and joins each even-indexed box to
 * the next with a Bezier connector. The user can hover, drag and zoom. Box rectangles are stored
 * in model space; mTrans holds the uniform scale used for painting, and Box maps a rectangle to
 * screen space for hit tests. Mouse moves update the hovered box and connector, a left press on a
 * hovered box starts a drag that captures the mouse, and the keypad plus and minus keys change the
 * zoom.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;


namespace TelmeVex.TestControls
{
	public class TestGraphControl : Control
	{
		/// <summary>
		/// Rectangles in model space, paired as (n, n+1) for connectors, so the length must stay
		/// even.
		/// </summary>
		RectangleF[] mBoxes;
		float mTestProp = 1.234f;
		float mScale = 1.0f;
		PointF mTranslate = new PointF(0, 0);
		Matrix mTrans = new Matrix();
		/// <summary>
		/// -1 means no box, connector or drag is active; mOverConnector holds the even index of the
		/// first box in a pair.
		/// </summary>
		int mOverBox = -1;
		int mOverConnector = -1;
		Point mDragLoc = Point.Empty;
		int mDraggedBox = -1;
		RectangleF mDragRect = Rectangle.Empty;


		public TestGraphControl()
		{
			// Opaque together with AllPaintingInWmPaint means OnPaint must cover the whole client
			// area, which it does with the silver fill.
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.Selectable, true);
			SetStyle(ControlStyles.Opaque, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, false);
			InitData();
		}
		void InitData()
		{
			mBoxes = new RectangleF[50];
			for (int n = 0; n < mBoxes.Length; n++)
			{
				int x = NxCommon.Rnd(700) + 10;
				int y = NxCommon.Rnd(500) + 10;
				int w = NxCommon.Rnd(50) + 80;
				int h = NxCommon.Rnd(50) + 80;
				mBoxes[n] = new Rectangle(x, y, w, h);
			}
		}

		protected override Size DefaultSize
		{
			get { return new Size(800, 600); }
		}

		/// <summary>
		/// Gets and sets the test property.
		/// </summary>
		public float TestProp
		{
			get { return mTestProp; }
			set { mTestProp = value; }
		}

		/// <summary>
		/// The designer serializes the value, and can reset it, only when it differs from 1.234.
		/// </summary>
		public bool ShouldSerializeTestProp()
		{
			return mTestProp != 1.234F;
		}

		public void ResetTestProp()
		{
			mTestProp = 1.234F;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			var cr = (NxRect)ClientRectangle;
			Graphics g = e.Graphics;
			NxPaint.FillRect(g, cr, Color.Silver);
			NxPaint.DrawRect(g, cr, Color.Black);
			g.SmoothingMode = SmoothingMode.AntiAlias;

			g.Transform = mTrans;
			var pen = new Pen(Color.Maroon, 2);
			
			// The connector curve is built, coloured and drawn.
			for (int n = 0; n < mBoxes.Length; n += 2)
			{
				// A connector leaves the midpoint of box n's right edge and enters the midpoint of
				// box n+1's left edge. Its control points sit 60 units outward, so the curve
				// starts and ends horizontally.
				var r1 = mBoxes[n];
				var r2 = mBoxes[n + 1];
				var pt1 = new PointF(r1.Right, r1.Y + r1.Height / 2);
				var pt2 = new PointF(r2.Left, r2.Y + r2.Height / 2);

				var pt3 = pt1;
				pt3.X += 60;

				var pt4 = pt2;
				pt4.X -= 60;

				var bez = new Math2D.NxBezier(pt1, pt3, pt4, pt2);
				pen.Color = (mOverConnector == n) ? Color.Yellow : Color.Maroon;
				g.DrawBezier(pen, pt1, pt3, pt4, pt2);
			}

			//draw the boxes in reverse order
			pen.Width = 1;
			var sf = new StringFormat(StringFormatFlags.NoWrap);
			sf.Alignment = StringAlignment.Center;
			sf.LineAlignment = StringAlignment.Center;
			sf.Trimming = StringTrimming.EllipsisCharacter;
			var brush = new SolidBrush(Color.FromArgb(160, Color.White));
			// Painting in reverse puts lower indices on top, which matches the hover loop picking
			// the lowest index under the cursor.
			for (int n = mBoxes.Length - 1; n >= 0; n--)
			{
				var path = NxPaint.RoundedRectPath(mBoxes[n], 5);
				brush.Color = Color.FromArgb(192, Color.White);
				g.FillPath(brush, path);
				var rgn = new Region(path);
				var titleRect = mBoxes[n];
				// The title band is the top 20 units of the box, clipped to the rounded shape by
				// the region intersection.
				titleRect.Height = 20;
				rgn.Intersect(titleRect);
				brush.Color = Color.FromArgb(160, Color.LightBlue);
				g.FillRegion(brush, rgn);
				rgn.Dispose();
				brush.Color = Color.Black;
				g.DrawString(String.Format("Box #{0}", n + 1), Font, brush, titleRect, sf);
				bool isover = mOverBox == n || mDraggedBox == n;
				pen.Color = isover ? Color.White : Color.Blue;
				g.DrawPath(pen, path);
				path.Dispose();
			}
			brush.Dispose();
			pen.Dispose();
		}

		/// <summary>
		/// Transforming two corners is enough because mTrans is only ever a scale. For example, at
		/// scale 1.5 a box at (10,10) sized 80x80 maps to (15,15) sized 120x120.
		/// </summary>
		RectangleF Box(int index)
		{
			var rect1 = (NxRectF)mBoxes[index];
			var pts = new PointF[] { rect1.TopLeft, rect1.BottomRight };
			mTrans.TransformPoints(pts);
			return new NxRectF(pts[0], pts[1]);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!Focused) Focus();
			if (e.Button == MouseButtons.Left && mOverBox >= 0)
			{
				StartDragBox(mOverBox, e.Location);
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (mDraggedBox >= 0)
			{
				DoDragBox(e.Location);
			}
			else
			{
				int connector = mOverConnector;
				mOverConnector = -1;
				for (int n = 0; n < mBoxes.Length; n += 2)
				{
					var r1 = mBoxes[n];
					var r2 = mBoxes[n + 1];
					var pt1 = new Math2D.NxVector2F(r1.Right, r1.Y + r1.Height / 2);
					var pt2 = new Math2D.NxVector2F(r2.Left, r2.Y + r2.Height / 2);

					var pt3 = pt1;
					pt3.X += 60;
					var pt4 = pt2;
					pt4.X -= 60;
					// The points are in model space, so they are scaled to screen coordinates whenever
					// zoom is not 1.
					if (mScale != 1.0f)
					{
						pt1 *= mScale;
						pt2 *= mScale;
						pt3 *= mScale;
						pt4 *= mScale;
					}
					var bez = new Math2D.NxBezier((PointF)pt1, (PointF)pt3, (PointF)pt4, (PointF)pt2);
					if (bez.IsOver(new PointF(e.Location.X, e.Location.Y), 2))
					{
						mOverConnector = n;
						break;
					}
				}

				//check for over box
				int oldoverbox = mOverBox;
				mOverBox = -1;
				for (int n = 0; n < mBoxes.Length; n++)
				{
					if (Box(n).Contains(e.Location))
					{
						mOverBox = n;
						break;
					}
				}
				// Repaints only when the hovered box or connector has changed.
				if (mOverBox != oldoverbox || connector != mOverConnector) Invalidate();
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (mDraggedBox >= 0 && e.Button == MouseButtons.Left)
			{
				EndDragBox();
			}
			base.OnMouseUp(e);
		}

		protected override void OnMouseCaptureChanged(EventArgs e)
		{
			// Ends the drag when capture is lost some other way, so the control does not stay in
			// the drag state.
			if (mDraggedBox >= 0 && !Capture)
			{
				EndDragBox();
			}
			base.OnMouseCaptureChanged(e);
		}

		void StartDragBox(int box, Point p)
		{
			mDraggedBox = box;
			mDragLoc = p;
			mDragRect = Box(mDraggedBox);
			Capture = true;
			Invalidate();
		}

		/// <summary>
		/// The mouse offset is added to the screen rectangle saved at the start of the drag, then
		/// divided by the scale to get back to model space. For example, at scale 2 a box starting
		/// at screen x 200 and dragged 40 pixels right gets model x 120.
		/// </summary>
		void DoDragBox(Point p)
		{
			RectangleF r = mDragRect;
			r.Offset(p.X - mDragLoc.X, p.Y - mDragLoc.Y);
			// adjust for scaling
			r.X /= mScale;
			r.Y /= mScale;
			r.Width /= mScale;
			r.Height /= mScale;
			// keep the box within the client area
			if (r.Left < 5) r.X = 5;
			if (r.Top < 5) r.Y = 5;
			if (r.Right > ClientSize.Width - 5)
			{
				var s = ClientSize;
				r.X = s.Width - 5 - r.Width;
			}
			if (r.Bottom > ClientSize.Height - 5) r.Y = ClientSize.Height - 5 - r.Height;
			// set the new currently dragged box rect
			mBoxes[mDraggedBox] = r;
			Invalidate();
		}

		void EndDragBox()
		{
			mDraggedBox = -1;
			Capture = false;
			Invalidate();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Add)
			{
				// The matrix is rebuilt from identity, so each press sets an absolute scale 0.1
				// apart instead of compounding.
				mScale += 0.1f;
				mTrans = new Matrix();
				mTrans.Scale(mScale, mScale);
				Invalidate();
				e.Handled = true;
			}
			else if (e.KeyCode == Keys.Subtract)
			{
				// Shrinking is refused once the scale is not above 0.1, which keeps it above zero
				// for the division in DoDragBox.
				if (mScale > 0.1f)
				{
					mScale -= 0.1f;
					mTrans = new Matrix();
					mTrans.Scale(mScale, mScale);
					Invalidate();
				}
				e.Handled = true;
			}
			if (!e.Handled)
			{
				base.OnKeyDown(e);
			}
		}




	}




}
