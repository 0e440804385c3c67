/*
 * Drags a track header to a new place in the sequence tree. The constructor arms the drag only for
 * a node that has a parent, when that parent is a track group or has at least two children, and
 * only if exactly one item is selected. Otherwise draggedNode stays null and every mouse event is
 * ignored. Mouse moves first wait for a 5-pixel threshold. Beyond a 10-pixel margin above or below
 * the header area, the view auto-scrolls and the target is cleared. Otherwise the code works out a
 * clamped destination rectangle and sets insertUnder and insertBefore through TryInsertAfter and
 * then TryInsertBefore. The public properties expose this for painting, and OnMouseUp commits the
 * move.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TelmeVex;

namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	internal sealed class MovingTrackHeaderState : IActiveState, IDisposable
	{
		#region Fields

		SequenceEditorControl editor;

		bool draggingNodeHeader;
		int dragHeaderDelta;
		int draggedNodeHeight;
		Rectangle draggedNodeDestRect = Rectangle.Empty;

		ISequenceNode insertUnder, insertBefore;

		ISequenceNode draggedNode;

		Point dragPos;

		#endregion Fields

		#region Constructors

		public MovingTrackHeaderState(SequenceEditorControl editor, Point pos)
		{
			this.editor = editor;

			if (editor.HitTestInfo.Node != null && editor.HitTestInfo.Node.Parent != null)
			{
				if (editor.HitTestInfo.Node.Parent.IsTrackGroup || NxEnum.Count(editor.HitTestInfo.Node.Parent.SubNodes) >= 2)
				{
					// NOTE: dragging multiple nodes is currently not supported
					if (editor.Selection.Count != 1)
						return;

					dragPos = pos;

					draggedNode = editor.HitTestInfo.Node;
					Rectangle headerRect = editor.TrackLayout.GetNodeHeaderRect(draggedNode, false);
					// Keeps the header at the same offset under the mouse while it is dragged.
					dragHeaderDelta = headerRect.Top - pos.Y;
					draggedNodeHeight = headerRect.Height;
				}
			}
		}

		#endregion Constructors

		public void OnMouseMove(MouseEventArgs e)
		{
			if (draggedNode == null)
			{
				return;
			}

			if (!draggingNodeHeader)
			{
				// Small jitters on click don't start a drag.
				if (NxCommon.Distance(e.Location, dragPos) < 5)
				{
					return;
				}
				draggingNodeHeader = true;
			}

			Rectangle trackHeaderRect = editor.TrackLayout.TrackHeadersRect;

			// Which sequence node are we currently over?
			if (e.Y < trackHeaderRect.Top - 10)
			{
				if (!editor.DragScrolling.Enabled)
				{
					editor.DragScrolling.StartDragScrolling(0, -4);
					// Clears the target while auto-scrolling, so no drop indicator is painted and
					// a mouse-up here only stops the scrolling.
					draggedNodeDestRect = Rectangle.Empty;
					insertUnder = insertBefore = null;

					editor.Invalidate();
				}
			}
			else if (e.Y > trackHeaderRect.Bottom + 10)
			{
				if (!editor.DragScrolling.Enabled)
				{
					editor.DragScrolling.StartDragScrolling(0, 4);
					draggedNodeDestRect = Rectangle.Empty;
					insertUnder = insertBefore = null;

					editor.Invalidate();
				}
			}
			else
			{
				editor.DragScrolling.StopDragScrolling(true, true);

				if (editor.VScrollbar.Enabled)
				{
					// Shifts the rectangle by the scroll value, so newRect.Y - trackHeaderRect.Y
					// becomes an offset into the layout rather than into the client area.
					trackHeaderRect.Y -= editor.VScrollbar.Value;
				}
				trackHeaderRect.Height = editor.TrackLayout.VisibleHeight;

				Rectangle newRect = trackHeaderRect;
				newRect.Height = draggedNodeHeight;
				newRect.Y = e.Y + dragHeaderDelta;
				// The dragged header may overhang the top by at most half its height. For example,
				// with height 20 and top 100 its Y is clamped to at least 90, and to at most the
				// bottom.
				if (newRect.Y < trackHeaderRect.Y - newRect.Height / 2)
				{
					newRect.Y = trackHeaderRect.Y - newRect.Height / 2;
				}
				else if (newRect.Y > trackHeaderRect.Bottom)
				{
					newRect.Y = trackHeaderRect.Bottom;
				}

				// Recomputes the target only when the vertical position changes, or on the first
				// pass after a reset.
				if (newRect.Y != draggedNodeDestRect.Y || draggedNodeDestRect.IsEmpty)
				{
					draggedNodeDestRect = newRect;

					// Tries to place the node after the one at this Y first. If that fails, it
					// falls back to inserting before the node just below.
					ISequenceNode newInsertAfter = editor.TrackLayout.GetNodeAtYForInsertAfter(newRect.Y - trackHeaderRect.Y);
					if (newInsertAfter == null || !TryInsertAfter(draggedNode, newInsertAfter))
					{
						ISequenceNode newBefore = editor.TrackLayout.GetNodeAfterY(newRect.Y - trackHeaderRect.Y + 1);
						TryInsertBefore(draggedNode, newBefore);
					}

					// don't allow destination to be the node's old location
					if (insertUnder != null)
					{
						// The target parent must accept the node, and its current parent must
						// allow removing it.
						if (!insertUnder.CanInsertNode(draggedNode) || (draggedNode.Parent != null && !draggedNode.Parent.CanDeleteChildNode(draggedNode)))
						{
							insertUnder = null;
							insertBefore = null;
						}
						else if (insertUnder == draggedNode.Parent && insertBefore == editor.TrackLayout.NextVisibleSibling(draggedNode))
						{
							// Dropping just before its own next visible sibling in the same parent
							// would leave the order unchanged, so there is no target.
							insertUnder = null;
							insertBefore = null;
						}
					}

					editor.Invalidate();
				}
			}
		}

		public string CommandName
		{
			get { return "Move Track"; }
		}

		public ISequenceNode DraggedNode
		{
			get { return draggedNode; }
		}

		public Rectangle DraggedNodeDestRect
		{
			get { return draggedNodeDestRect; }
		}

		public bool DraggingNodeHeader
		{
			get { return draggingNodeHeader; }
		}

		public ISequenceNode InsertUnder
		{
			get { return insertUnder; }
		}

		public ISequenceNode InsertBefore
		{
			get { return insertBefore; }
		}

		public void OnMouseUp()
		{
			// Commits only if the drag passed the threshold and a valid target remains; otherwise
			// it just stops any auto-scroll.
			if (draggingNodeHeader && insertUnder != null)
			{
				insertUnder.MoveTrackHeader(draggedNode, insertBefore);
				editor.TrackLayout.NodesChanged();
			}
			else
			{
				editor.DragScrolling.StopDragScrolling(true, true);
			}
		}

		#region IDisposable Implementation

		void Dispose(bool disposing)
		{ }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~MovingTrackHeaderState()
		{
			RENNOTIX.Tools.Base.G2Debug.Fail("Dispose() was not called on this object");
		}

		#endregion IDisposable Implementation

		/// <summary>
		/// Rejects the node itself and nodes under it. An empty track group becomes the new parent.
		/// After the last visible node of a track group, which has no next node or a shallower one,
		/// the drop appends to that group. In every other case it returns false, and the caller
		/// uses the insert-before path.
		/// </summary>
		bool TryInsertAfter(ISequenceNode node, ISequenceNode after)
		{
			if (after == node)
			{
				return false;
			}

			if (editor.TrackLayout.IsUnder(after, node))
			{
				return false;
			}

			if (after.IsTrackGroup && NxEnum.IsEmpty(after.SubNodes))
			{
				insertUnder = after;
				insertBefore = null;
				return true;
			}

			if (after.Parent.IsTrackGroup)
			{
				ISequenceNode nextNode = editor.TrackLayout.NextVisibleNode(after);
				int nextLevel = nextNode != null ? editor.TrackLayout.GetLevel(nextNode) : -1;
				int afterLevel = editor.TrackLayout.GetLevel(after);
				if (nextNode == null || nextLevel < afterLevel)
				{
					insertUnder = after.Parent;
					insertBefore = null;
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Defaults to appending at the end of the root sequence. It inserts before the given node
		/// in that node's parent only if the node exists and is not under the dragged node.
		/// </summary>
		void TryInsertBefore(ISequenceNode node, ISequenceNode before)
		{
			insertBefore = null;
			insertUnder = editor.Sequence;

			if (before != null && !editor.TrackLayout.IsUnder(before, node))
			{
				insertUnder = before.Parent;
				insertBefore = before;
			}
		}
	}
}
