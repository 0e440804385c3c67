/*
 * Implements a rubber-band drag that selects whole track items. A click without a drag opens the
 * context menu instead. Moves build a normalised time/Y rectangle, as in handle selection, then
 * stretch its vertical extent to cover complete track rows before repainting. On release the
 * tracks under the rectangle are walked, and items overlapping its time span are collected
 * together with their groups. Ctrl/Shift then decide how the result merges into the selection.
 */
namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using System.Drawing;
	using static RENNOTIX.Tools.G2Utility.DisposableUtil;
	using RENNOTIX.Tools.UserDialog;

	using TelmeVex;

	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Base;


	/// <summary>
	/// Class Selecting Items State.
	/// </summary>
	#region Class SelectingItemsState
	internal sealed class SelectingItemsState : SelectingStateBase
	{
		SequenceEditorControl editor;
		Point dragPos;

		public SelectingItemsState(SequenceEditorControl editor, Point pos)
		{
			this.editor = editor;
			this.dragPos = pos;

			Rectangle r = editor.TrackLayout.TracksRect;

			selRectDragT = editor.Time.ClientPixelXToSeconds(pos.X);
			selRectDragY = pos.Y - r.Top;
			if (editor.VScrollbar.Enabled)
			{
				selRectDragY += editor.VScrollbar.Value;
			}
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			if (this.ItemSelecting == ItemSelecting.None && NxCommon.Distance(e.Location, dragPos) < 5)
			{
				return;	// don't start dragging until we've moved more than 5 pixels
			}

			double t = editor.Time.ClientPixelXToSeconds(e.X);

			if (t < selRectDragT)
			{
				selRectT1 = t;
				selRectLength = selRectDragT - t;
			}
			else
			{
				selRectT1 = selRectDragT;
				selRectLength = t - selRectDragT;
			}

			int y = e.Y - editor.TrackLayout.TracksRect.Top;
			if (editor.VScrollbar.Enabled)
			{
				y += editor.VScrollbar.Value;
			}

			if (y < selRectDragY)
			{
				selRectY1 = y;
				selRectHeight = selRectDragY - y;
			}
			else
			{
				selRectY1 = selRectDragY;
				selRectHeight = y - selRectDragY;
			}

			this.itemSelecting = ItemSelecting.Rectangle;

			// Snaps the rectangle to whole rows: the top moves to the top of the node under it,
			// and the bottom to the bottom of the node under y2. If GetNodeAtY(40) gives a row at
			// 30 with height 30, and y2 = 70 falls in a row at 60 with height 30, the result is
			// top 30 and height 60.
			int y2 = selRectY1 + selRectHeight;
			ISequenceNode node = editor.TrackLayout.GetNodeAtY(selRectY1);
			if (node != null)
			{
				selRectY1 = editor.TrackLayout.GetVisiblePos(node);
			}
			node = editor.TrackLayout.GetNodeAtY(y2);
			if (node != null)
			{
				y2 = editor.TrackLayout.GetVisiblePos(node)
					+ editor.TrackLayout.GetHeight(node);
			}
			selRectHeight = y2 - selRectY1;

			editor.Invalidate();
		}

		public override void OnMouseUp()
		{
			switch (itemSelecting)
			{
				// The state never left None, so no drag happened and the context menu opens at the
				// original press point.
				case ItemSelecting.None:	// right click
				  {
						editor.PopupContextMenu(dragPos);
						break;
					}

				case ItemSelecting.Rectangle:
					{
						SelectItemsInRectangle();
						break;
					}
			}
		}

		public override string CommandName
		{
			get
			{
				return "Select Track Item";
			}
		}

		/// <summary>
		/// Exposes the press point, which is both the drag threshold origin and the context-menu
		/// position.
		/// </summary>
		public Point DragPos
		{
			get
			{
				return dragPos;
			}
			set
			{
				dragPos = value;
			}
		}

		private void SelectItemsInRectangle()
		{
			List<ITrackItem> items = new List<ITrackItem>();

			int y1 = selRectY1;
			int y2 = selRectY1 + selRectHeight;
			double t1 = selRectT1;
			double t2 = selRectT1 + selRectLength;

			// Only the start of the row walk is clamped to 0; rows above the content cannot be
			// looked up.
			if (y1 < 0)
			{
				y1 = 0;
			}

			while (y1 < y2)
			{
				ISequenceNode n = editor.TrackLayout.GetNodeAtY(y1);
				if (n is ITrack)
				{
					var t = n as ITrack;

					foreach (ITrackItem item in
						editor.TrackItems.Items[t])
					{
						var start = item.Start;
						var end = editor.TrackItems.CalcItemEndTime(item);
						// item intersects selection rectangle ?
						if (start < t2 && end > t1)
						{
							// Selecting one member pulls in its whole group, and Contains keeps
							// each item only once even when several members overlap.
							List<ITrackItem> itemGroup = editor.TrackItems.GetItemGroupIncl(item);
							foreach (ITrackItem i in itemGroup)
							{
								if (!items.Contains(i))
								{
									items.Add(i);
								}
							}
						}
					}
				}

				// Non-track rows are still stepped over by their height; a missing node ends the
				// walk.
				if (n != null)
				{
					y1 += editor.TrackLayout.GetHeight(n);
				}
				else
				{
					break;
				}
			}

			SelectItemList(items);
		}

		private void SelectItemList(List<ITrackItem> items)
		{
			bool ctrl = !((Control.ModifierKeys & Keys.Control) == 0);
			bool shift = !((Control.ModifierKeys & Keys.Shift) == 0);

			// No modifier clears first, so an empty result deselects everything; Ctrl toggles and
			// takes precedence over Shift, which adds.
			if (!ctrl && !shift)
			{
				editor.Selection.Clear();
			}

			if (items.Count > 0)
			{
				if (ctrl)
				{
					editor.Selection.Switch(items);
				}
				else if (shift)
				{
					editor.Selection.Add(items);
				}
				else
				{
					editor.Selection.Set(items);
				}
			}
		}

		/// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
	} 
	#endregion
}
