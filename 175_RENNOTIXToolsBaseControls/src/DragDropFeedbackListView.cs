/*
 * A list view that shows where a dragged item would land by drawing a 2-pixel black line between
 * rows while a drag is over it. Drag enter, over, leave and drop all invalidate the control, and
 * after each WM_PAINT the line is painted on top at the current mouse position, so it follows the
 * pointer and disappears once the drag ends.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Controls
{
	public sealed class DragDropFeedbackListView : ListView
	{
		private static int WM_PAINT = 0x000F;

		/// <summary>
		/// True from DragEnter until DragLeave or DragDrop; it gates the extra painting.
		/// </summary>
		private bool dragging;

		public DragDropFeedbackListView()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			DragOver += new DragEventHandler(DragDropFeedbackListView_DragOver);
		}

		private void DragDropFeedbackListView_DragOver(object sender, DragEventArgs e)
		{
			Invalidate();
		}

		protected override void OnDragEnter(DragEventArgs drgevent)
		{
			base.OnDragEnter(drgevent);

			dragging = true;

			Invalidate();
		}

		protected override void OnDragLeave(EventArgs e)
		{
			base.OnDragLeave(e);

			dragging = false;

			Invalidate();
		}

		protected override void OnDragDrop(DragEventArgs drgevent)
		{
			base.OnDragDrop(drgevent);

			dragging = false;

			Invalidate();
		}

		/// <summary>
		/// Places the line at the top or bottom edge of the item under the pointer, depending on
		/// which half the pointer is in. For example, an item at Top 40 with Height 20 has its
		/// midpoint at 50, so pointer Y 55 draws the line at 60..62. Over no item the line goes
		/// below the last item, or at Y 18 when the list is empty.
		/// </summary>
		private void DrawDragDropSeparator()
		{
			Point pt = PointToClient(MousePosition);
			ListViewItem item = GetItemAt(pt.X, pt.Y);

			Rectangle rcSep;
			if (item == null)
			{
				if (Items.Count > 0)
				{
					rcSep = Items[Items.Count - 1].Bounds;
				}
				else
				{
					rcSep = new Rectangle(0, 0, Width, 18);
				}
				rcSep.Offset(0, rcSep.Height);
			}
			else
			{
				int midPointY = item.Bounds.Top + item.Bounds.Height / 2;

				// point before midpoint(above insertion) point after midpoint(below insertion)
				rcSep = item.Bounds;
				if (pt.Y > midPointY)
				{
					rcSep.Offset(0, rcSep.Height);
				}
			}

			rcSep.Height = 2;

			using (Graphics g = CreateGraphics())
			{
				g.FillRectangle(new SolidBrush(Color.Black), rcSep);
			}
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Base painting runs first so the line is drawn over the finished list rather than
			// under it.
			base.WndProc(ref m);
			if (m.Msg == WM_PAINT && dragging)
			{
				DrawDragDropSeparator();
			}
		}
	}
}
