/*
 * Drags the selected track items along the timeline as one change, opened with
 * Sequence.BeginChange in the constructor and disposed at the end. The constructor records each
 * selected item's start time and how far into the clicked item the mouse was pressed. OnMouseMove
 * shifts every recorded item by one shared quantized or snapped delta, measured from those
 * recorded starts. OnMouseUp only marks the move as committed. Disposal moves every item back to
 * its recorded start if the move was never committed or any selected item ends up in a place it
 * may not occupy.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using RENNOTIX.Tools.Base;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.G2Utility;

using TelmeVex;


namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	internal sealed class DraggingItemsState : ManagedStrictDisposable, IActiveState
	{
	    
		//***************
		// Private Fields
		//***************
        
		private IDisposable changeScope;

        private readonly SequenceEditorControl editor;


		/// <summary>
		/// Mouse-down point; items start moving only once the pointer is 5 pixels or more away from
		/// it.
		/// </summary>
		private readonly Point dragPos;

		private ITrackItem draggedItem;

		private readonly bool canMoveItems;

		/// <summary>
		/// Start time of every selected item at drag start. Each move adds the delta to these
		/// values, so moves are absolute rather than cumulative, and disposal restores items from
		/// them.
		/// </summary>
		private readonly Dictionary<ITrackItem, double> originalItemTimes = new Dictionary<ITrackItem, double>();

		/// <summary>
		/// Seconds between the dragged item's start and the grab point. An item starting at 2.0 s
		/// grabbed at 2.5 s gives 0.5, so a pointer at 4.0 s proposes a start of 3.5 s.
		/// </summary>
		private readonly double grabbedItemPositionInSeconds;

	    private bool moveCommitted;

		private bool movingItems;


		//***************
		// Public Constructors
		//***************
		
		/// <summary>
		/// Initializes a new instance of the <see cref="DraggingItemsState"/> class.
		/// </summary>
		/// <param name="editor">The timeline.</param>
		/// <param name="pos">The current mouse position in client coordinates.</param>
		public DraggingItemsState(SequenceEditorControl editor, Point pos)
		{
		    this.editor = editor;
			this.draggedItem = editor.HitTestInfo.Item;
			// Pressing on an unselected item first changes the selection using the current
			// modifier keys, so the drag acts on the resulting selection.
			if (!editor.Selection.Contains(this.draggedItem))
				editor.TrackItems.ChangeItemSelection(this.draggedItem, Control.ModifierKeys);

			// A single locked item in the selection disables moving for the whole drag.
			canMoveItems = !editor.Selection.IsEmpty && CanStartMovingItems();
			if (canMoveItems)
			{
				G2Debug.Assert(originalItemTimes.Count == 0);
				foreach (var item in editor.Selection.TrackItems)
					originalItemTimes.Add(item, item.Start);

				this.dragPos = pos;
				this.grabbedItemPositionInSeconds = editor.Time.ClientPixelXToSeconds(pos.X) - this.draggedItem.Start;

				editor.TrackItems.BuildSnapPositions(true);
			}

			moveCommitted = false;

            movingItems = false;

			// The change scope is opened even when nothing can move; disposal always closes it.
			changeScope = editor.Sequence.BeginChange(CommandName);
		}

		//***************
		// IActiveState Implementation
		//***************
		
		/// <summary>
		/// Called when the mouse moves.
		/// </summary>
		/// <param name="e">The <see cref="MouseEventArgs" /> instance containing the event data.</param>
		public void OnMouseMove(MouseEventArgs e)
		{
			if (!movingItems)
			{
				if (NxCommon.Distance(e.Location, this.dragPos) < 5)
                    return;

				if (canMoveItems)
				{
					movingItems = true;
                }
				else
				{
					// Drags that cannot move items ignore every mouse move.
					return;
				}
			}

			var secs = editor.Time.ClientPixelXToSeconds(e.X);
			var tDelta = secs - this.grabbedItemPositionInSeconds;
			var quant = editor.Time.QuantizeTimeSeconds(tDelta);
			// One delta, taken from the dragged item's original start, is shared by all selected
			// items.
			var delta = quant - originalItemTimes[this.draggedItem];

			// Snapping looks at the unquantized position; a snap hit replaces the quantized one.
			var snapValue = editor.TrackItems.GetSnapTimeForItem(this.draggedItem, tDelta);
            if (snapValue != null)
                delta = snapValue.Value - originalItemTimes[this.draggedItem];

		    // A rejected delta leaves items where the last accepted move put them.
		    if (!editor.TrackItems.CanMoveItemsBy(delta, originalItemTimes, true))
			{
                editor.TrackItems.HideSnapLine();
                editor.Invalidate();
                return;
            }

            var movedItems = new List<ITrackItem>();
            var origItemTimes = new Dictionary<ITrackItem, double>(originalItemTimes);
            foreach (var item in origItemTimes.Keys)
            {
                // Each item goes to its own original start plus delta, with the start clamped at
                // zero.
                item.Track.MoveItemTo(item, Math.Max(0, origItemTimes[item] + delta));
                movedItems.Add(item);
            }
            editor.Invalidate();
			editor.OnItemsMoved(movedItems);
		}
		
		/// <summary>
		/// Called when the mouse button is released.
		/// </summary>
		public void OnMouseUp()
		{
            // Without this flag, disposal treats the drag as cancelled and undoes it.
            moveCommitted = true;
        }

		/// <summary>
		/// Gets the name of the command.
		/// </summary>
		public string CommandName
		{
		    get { return "Dragging Items"; }
		}

		//***************
		// ManagedStrictDisposable Implementation
		//***************
		
		/// <summary>
		/// Disposes all managed resources.
		/// </summary>
		protected override void DisposeManagedResources()
		{
			if (this.movingItems)
			{
                var undoNecessary = false;
			    if (!moveCommitted)
			    {
                    undoNecessary = true;
                }

			    // Checks the current selection, sorted, at each item's current start; the first
			    // item that cannot stay there forces a full undo.
			    var validItems = new List<ITrackItem>(editor.Selection.TrackItems);
                editor.TrackItems.SortItems(validItems);
                foreach (var item in validItems)
                {
                    if (!editor.TrackItems.CanMoveItemTo(item, item.Start, editor.AllowItemOverlaps))
                    {
                        undoNecessary = true;
                        break;
                    }
                }

                if (undoNecessary)
                {
                    // undo everything.
                    var movedItems = new List<ITrackItem>();
                    // Every item recorded at drag start is put back, not only the ones that failed
                    // the check.
                    foreach (var item in this.originalItemTimes.Keys)
                    {
                        item.Track.MoveItemTo(item, this.originalItemTimes[item]);
                        movedItems.Add(item);
                    }
                    editor.Invalidate();
                    editor.OnItemsMoved(movedItems);
                }
			}

			draggedItem = null;

			editor.TrackItems.HideSnapLine();

			originalItemTimes.Clear();
			editor.TrackItems.UpdateItemTimeRange();

		    DisposableUtil.DisposeAndNull(ref changeScope);
		}

		//***************
		// Private Methods
		//***************
		
		private bool CanStartMovingItems()
		{
			foreach (var item in editor.Selection.TrackItems)
				if (editor.TrackItems.IsItemLockedEx(item))
					return false;
			return true;
		}
	}
}
