/*
 * Implements a rubber-band drag that picks edit handles inside track items. The constructor stores
 * the anchor as a time and a scroll-adjusted Y. Each mouse move rebuilds a normalised time/Y
 * rectangle in the base class fields and repaints. On release the rectangle is turned back into
 * pixels and tested against each track item's area. Each intersecting item's editor returns the
 * handles hit, and Ctrl/Shift decide how they merge into the editor selection.
 */
namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using System.Drawing;
	using static RENNOTIX.Tools.G2Utility.DisposableUtil;
	using RENNOTIX.Tools.UserDialog;

	using TelmeVex;

	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Base;
	using System.Diagnostics;


	/// <summary>
	/// Class Selecting Handles State.
	/// </summary>
	#region Class SelectingHandlesState
	internal sealed class SelectingHandlesState : SelectingStateBase
	{
		SequenceEditorControl editor;
		Point dragPos;

		public SelectingHandlesState(SequenceEditorControl editor, Point pos)
		{
			this.editor = editor;
			this.dragPos = pos;

			Rectangle r = editor.TrackLayout.TracksRect;

			// The anchor is kept in seconds rather than pixels, and Y is measured from the top of
			// the tracks area plus the scroll offset, so the rectangle stays fixed to the content
			// while zooming or scrolling.
			selRectDragT = editor.Time.ClientPixelXToSeconds(pos.X);
			selRectDragY = pos.Y - r.Top;
			if (editor.VScrollbar.Enabled)
			{
				selRectDragY += editor.VScrollbar.Value;
			}
		}

		public override void OnMouseMove(MouseEventArgs e)
		{
			// Below the 5 pixel threshold nothing happens, so a plain click never becomes a
			// rectangle; at exactly 5 the drag starts.
			if (this.itemSelecting == ItemSelecting.None && NxCommon.Distance(e.Location, dragPos) < 5)
			{
				return;	// don't start dragging until we've moved more than 5 pixels
			}

			double t = editor.Time.ClientPixelXToSeconds(e.X);

			// The rectangle is normalised so that T1 is always the earlier time and the length is
			// never negative; for example, an anchor at 3.0s with the mouse at 2.0s gives T1 = 2.0
			// and length 1.0.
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

			// Y is normalised in the same way, so the height is never negative whichever way the
			// user drags.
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
			this.editor.Invalidate();
		}

		public override void OnMouseUp()
		{
			// Without a real drag no handle selection runs.
			if (this.itemSelecting == ItemSelecting.Rectangle)
			{
				SelectHandlesInRectangle();
			}
		}

		public override string CommandName
		{
			get
			{
				return "Select handle";
			}
		}

		/// Clean up any resources being used.
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void SelectHandlesInRectangle()
		{
			List<ITrackItemHandle> handles = new List<ITrackItemHandle>();

			int y1 = selRectY1;
			int x1 = this.editor.Time.SecondsToClientPixelXFloor(selRectT1);
			int x2 = this.editor.Time.SecondsToClientPixelXFloor(selRectT1 + selRectLength);
			Rectangle selectionRect = new Rectangle(x1, y1, x2 - x1, selRectHeight);
			// The clamp happens after the rectangle is built, so only the row walk starts at 0;
			// the rectangle keeps its original top.
			y1 = System.Math.Max(y1, 0);

			while (y1 < selectionRect.Bottom)
			{
				// Walks row by row until the rectangle's bottom or until no node is found, moving
				// to the next row by its position plus its height.
				ISequenceNode node = this.editor.TrackLayout.GetNodeAtY(y1);
				if (node == null)
				{
					break;
				}
				int nodePos = this.editor.TrackLayout.GetVisiblePos(node);
				int nodeHeight = this.editor.TrackLayout.GetHeight(node);

				if (node is ITrack)
				{
					var track = node as ITrack;

					foreach (ITrackItem item in this.editor.TrackItems.Items[track])
					{
						var itemEditor = item.Editor;
						if (itemEditor == null)
						{
							continue;
						}

						int x1i = this.editor.Time.SecondsToClientPixelXFloor(item.Start);
						int x2i = this.editor.Time.SecondsToClientPixelXFloor(item.Start + item.Length);
						// The item area is inset by 1 pixel at the top and shortened by 3, so the
						// row's edges do not count as hits.
						Rectangle itemRect = new Rectangle(x1i, nodePos + 1, x2i - x1i, nodeHeight - 3);

						if (itemRect.IntersectsWith(selectionRect))
						{
							Rectangle hitRect = selectionRect;
							// The selection is shifted into item-local coordinates before the
							// item's editor picks the handles that lie inside it.
							hitRect.Offset(-itemRect.Left, -itemRect.Top);
							handles.AddRange(itemEditor.Select(hitRect));
						}
					}
				}

				y1 = nodePos + nodeHeight;
			}

			SelectHandleList(handles);
		}

		private void SelectHandleList(List<ITrackItemHandle> handles)
		{
			bool ctrl = !((Control.ModifierKeys & Keys.Control) == 0);
			bool shift = !((Control.ModifierKeys & Keys.Shift) == 0);

			// With no modifier the old selection is cleared first, so an empty result deselects
			// everything.
			if (!ctrl && !shift)
			{
				editor.Selection.Clear();
			}

			if (handles.Count > 0)
			{
				// Ctrl wins over Shift: Ctrl toggles the found handles, Shift adds them, and no
				// modifier replaces the selection.
				if (ctrl)
				{
					editor.Selection.Switch(handles);
				}
				else if (shift)
				{
					editor.Selection.Add(handles);
				}
				else
				{
					editor.Selection.Set(handles);
				}
			}
		}
	} 
	#endregion
}
