/*
 * Moves the selected track item handles with the mouse as one change scope, opened in the
 * constructor and disposed at the end. The constructor works out the allowed axes from what the
 * selected handles support. When both axes are possible, Ctrl limits the drag to vertical and
 * Shift to horizontal. It also records each selected handle's starting location. After a 3-pixel
 * dead zone, OnMouseMove calls BeginDragHandles once per distinct item editor and places each
 * handle at its recorded location plus the total mouse offset. Disposal calls EndDragHandles per
 * editor after a real drag; a plain click instead applies the selection change deferred through
 * CheckMouseUp.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.G2Utility;

using TelmeVex;


namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	internal sealed class MovingHandlesState : ManagedStrictDisposable, IActiveState
	{
	    
		//***************
        // Private Fields
        //***************
        
		private IDisposable changeScope;

        private readonly SequenceEditorControl editor;

		
		/// <summary>
		/// Start location of each selected handle. Every move adds the total mouse offset to these
		/// rather than to the current location.
		/// </summary>
		private readonly Dictionary<ITrackItemHandle, Point> originalHandleLocations = new Dictionary<ITrackItemHandle, Point>();

		private readonly Point dragPos;

		/// <summary>
		/// Previous mouse position, used only to choose the sort direction in OnMouseMove.
		/// </summary>
		private Point lastDragLoc;

		private ITrackItemHandle draggedHandle;

		/// <summary>
		/// The axes allowed for the whole drag, fixed in the constructor.
		/// </summary>
		private readonly bool verticalMovement;

		private readonly bool horizontalMovement;

		private bool canMoveHandles;

		private bool movingHandles;

		
		//***************
        // Public Constructors
        //***************

		/// <summary>
		/// Initializes a new instance of the <see cref="MovingHandlesState"/> class.
		/// </summary>
		/// <param name="editor">The Sequence Editor control.</param>
		/// <param name="pos">The position where we started moving.</param>
		public MovingHandlesState(SequenceEditorControl editor, Point pos)
		{
		    this.editor = editor;
            this.dragPos = this.lastDragLoc = pos;
            this.draggedHandle = editor.HitTestInfo.Handle;
			// For an already selected handle the selection change is deferred. CheckMouseUp = true
			// makes disposal apply it only if no drag took place.
			if (!editor.Selection.Contains(this.draggedHandle))
			{
				editor.TrackItemEditors.ChangeHandleSelection(this.draggedHandle, Control.ModifierKeys);
				editor.TrackItems.CheckMouseUp = false;
			}
			else
			{
				editor.TrackItems.CheckMouseUp = true;
			}

			GetHandlesMovableDirections(out horizontalMovement, out verticalMovement);
			if (horizontalMovement && verticalMovement)
			{
				if ((Control.ModifierKeys & Keys.Control) != 0)
					horizontalMovement = false;
				else if ((Control.ModifierKeys & Keys.Shift) != 0)
					verticalMovement = false;
			}

			// Runs after the axes are narrowed, so a handle only has to support the axes still
			// allowed.
			canMoveHandles = !editor.Selection.IsEmpty && CanStartMovingHandles();
			if (canMoveHandles)
			{
				originalHandleLocations.Clear();
				foreach (var handle in editor.Selection.Handles)
					originalHandleLocations.Add(handle, handle.Location);
			}

            movingHandles = false;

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
            if (!movingHandles)
            {
                // 3-pixel dead zone before any handle moves.
                if (NxCommon.Distance(e.Location, this.dragPos) < 3)
                    return;

				if (canMoveHandles)
				{
					movingHandles = true;
					// Several handles can share one editor; the dictionary makes each editor get
					// BeginDragHandles only once.
					var begunMoving = new Dictionary<ITrackItemEditor, bool>();
					foreach (var handle in editor.Selection.Handles)
						if (!begunMoving.ContainsKey(handle.Editor))
						{
							handle.Editor.BeginDragHandles();
							begunMoving.Add(handle.Editor, true);
						}
				}
				else
				{
					// A drag past the dead zone that cannot move handles cancels the deferred
					// selection change.
					editor.TrackItems.CheckMouseUp = false;
					return;
				}
			}

			// The offset is from the mouse-down point, not from the previous move.
			var delta = NxCommon.PointDiff(e.Location, this.dragPos);
			var sortedHandles = new List<ITrackItemHandle>(editor.Selection.Handles);
			// Moving left sorts by ascending X, moving right by descending X. The handle furthest
			// in the direction of motion is moved first, and CanMoveTo checks it before the ones
			// behind it.
			if (e.Location.X < lastDragLoc.X)
				sortedHandles.Sort((h1, h2) => (int) h1.Location.X - (int) h2.Location.X);
			else
				sortedHandles.Sort((h1, h2) => (int) h2.Location.X - (int) h1.Location.X);

			var moved = false;
			foreach (var handle in sortedHandles)
			{
				// A handle that cannot move along an allowed axis still moves along the other one.
				var dir = verticalMovement;
				var horz = horizontalMovement;
				if (!handle.CanMoveVertically())
				{
					dir = false;
				}
				if (!handle.CanMoveHorizontally())
				{
					horz = false;
				}

				// Example: a handle at (100,40), a mouse offset of (+12,-5) and only X allowed
				// give (112,40).
				Point newLoc = originalHandleLocations[handle];
				var axis = MoveAxis.None;
				if (horz)
					axis |= MoveAxis.X;
				if (dir)
					axis |= MoveAxis.Y;
				
				if ((axis & MoveAxis.X) != 0)
					newLoc.X += delta.X;
				if ((axis & MoveAxis.Y) != 0)
					newLoc.Y += delta.Y;

				// A handle refused by CanMoveTo stays at its last accepted location while the
				// others still move.
				if (handle.CanMoveTo(newLoc, axis))
				{
					handle.MoveTo(newLoc, axis);
					moved = true;
				}
			}

			lastDragLoc = e.Location;
			if (moved)
			{
				editor.Invalidate();
                editor.RaiseHandlesMoved();
            }
		}
		
		/// <summary>
		/// Called when the mouse button is released.
		/// </summary>
		public void OnMouseUp()
		{
		}

		/// <summary>
		/// Gets the name of the command.
		/// </summary>
		public string CommandName
		{
		    get { return "Move Handles"; }
		}

		//***************
		// Private Methods
		//***************
		
		private void GetHandlesMovableDirections(out bool horizontally, out bool vertically)
		{
			// Each flag is set if at least one selected handle supports that axis. The scan stops
			// early once both are found.
			horizontally = false;
			vertically = false;

			foreach (var handle in editor.Selection.Handles)
			{
				if (!handle.CanMoveHorizontally())
					continue;
				horizontally = true;
				if (vertically)
					return;
			}

			foreach (var handle in editor.Selection.Handles)
			{
				if (!handle.CanMoveVertically())
					continue;
				vertically = true;
				if (horizontally)
					return;
			}
		}

		/// <summary>
		/// Fails on the first handle whose item is locked or that cannot move along an allowed
		/// axis.
		/// </summary>
		private bool CanStartMovingHandles()
		{
			foreach (var handle in editor.Selection.Handles)
			{
				if (editor.TrackItems.IsItemLockedEx(handle.Editor.Item))
					return false;
				if (horizontalMovement && !handle.CanMoveHorizontally())
					return false;
				if (verticalMovement && !handle.CanMoveVertically())
					return false;
			}
			return true;
		}

		protected override void DisposeManagedResources()
		{
			if (this.movingHandles)
			{
				// Mirrors the start of the drag: EndDragHandles once per distinct editor.
				var finalized = new Dictionary<ITrackItemEditor, bool>();
				foreach (var handle in editor.Selection.Handles)
					if (!finalized.ContainsKey(handle.Editor))
					{
						handle.Editor.EndDragHandles();
						finalized.Add(handle.Editor, true);
					}
			}
			else if (editor.TrackItems.CheckMouseUp)
			{
				// A click without dragging on an already selected handle applies the selection
				// change now, with the modifier keys held at release.
				editor.TrackItemEditors.ChangeHandleSelection(draggedHandle, Control.ModifierKeys);
			}
			draggedHandle = null;
			// Reset after every ending, so a deferred selection change cannot carry over to the
			// next state.
			editor.TrackItems.CheckMouseUp = false;
			canMoveHandles = false;

		    DisposableUtil.DisposeAndNull(ref changeScope);
		}
	}
}
