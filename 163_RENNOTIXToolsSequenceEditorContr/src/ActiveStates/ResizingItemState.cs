using System;
using System.Collections.Generic;
using System.Windows.Forms;

using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.G2Utility;


namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	/// <summary>Represents an <see cref="IActiveState"/> that resizes a track item.</summary>
	internal sealed class ResizingItemState : ManagedStrictDisposable, IActiveState
	{
	    
		//***************
		// Private Fields
		//***************
        
		private IDisposable changeScope;

        private readonly SequenceEditorControl editor;

        
		/// <summary>
		/// Null when the hit test found no item; the moves then only update the snap line.
		/// </summary>
		private ITrackItem draggedItem;

		/// <summary>
		/// Initializes a new instance of the <see cref="ResizingItemState" /> class.
		/// </summary>
		/// <param name="editor">The Sequence Editor control.</param>
		public ResizingItemState(SequenceEditorControl editor)
		{
		    this.editor = editor;
            draggedItem = editor.HitTestInfo.Item;
			editor.TrackItems.BuildSnapPositions(true);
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
            double secs = editor.Time.ClientPixelXToSeconds(e.X);
            var quant = editor.Time.QuantizeTimeSeconds(secs);
            // Holding Control turns snapping off for the resize.
            var snap = Control.ModifierKeys.HasFlag(Keys.Control) ? (double?)null : editor.TrackItems.GetClosestSnapPosition(quant);
            if (snap != null)
            {
                quant = snap.Value;
                editor.TrackItems.ShowSnapLine(editor.Time.SecondsToClientPixelXFloor(quant));
            }
            else
            {
                editor.TrackItems.HideSnapLine();
            }

            if (draggedItem != null)
            {
                var start = draggedItem.Start;
                var newLength = quant - start;
                // CanResizeItem may adjust newLength, and the adjusted value is what ResizeItem
                // receives.
                if (editor.TrackItems.CanResizeItem(draggedItem, ref newLength, ItemResizeMode.Scale, true))
                {
                    var item = draggedItem;
                    item.Track.ResizeItem(item, newLength, ItemResizeMode.Scale);
                    // When the length was limited, the item end no longer meets the snap point, so
                    // the snap line is hidden.
                    if (item.Start + item.Length != quant)
                        editor.TrackItems.HideSnapLine();
                    editor.TrackItemEditors.UpdateTrackItemEditorSizes(item.Track);
                    editor.OnItemsMoved(new List<ITrackItem> { draggedItem });
                    editor.Invalidate();
				}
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
		    get { return "Resizing Track Item"; }
		}

		//***************
		// ManagedStrictDisposable Implementation
		//***************
		
		/// <summary>
		/// Disposes all managed resources.
		/// </summary>
		protected override void DisposeManagedResources()
		{
			draggedItem = null;

            editor.TrackItems.HideSnapLine();

			editor.TrackItems.UpdateItemTimeRange();

		    DisposableUtil.DisposeAndNull(ref changeScope);
		}
	}
}
