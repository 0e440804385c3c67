/*
 * Pans the view in both axes by dragging. Each move takes the change since the last mouse point.
 * It scrolls vertically by the negated Y change, offsets the timeline by the X change, and then
 * saves the new point, so each step is incremental.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	internal sealed class PanningState : IActiveState, IDisposable
	{
		#region Fields

		SequenceEditorControl editor;

		Point dragPos;

		#endregion Fields

		#region Constructors

		public PanningState(SequenceEditorControl editor, Point pos)
		{
			this.editor = editor;
			dragPos = pos;
		}

		#endregion Constructors

		public void OnMouseMove(MouseEventArgs e)
		{
			int dTimelineX = e.X - dragPos.X;
			int dTrackHeaderY = e.Y - dragPos.Y;

			editor.ScrollbarHandling.VScrollDelta(-dTrackHeaderY);
			// Saving the point makes the next delta relative to this move. Without it, deltas
			// would grow from the original click and the pan would speed up.
			dragPos = e.Location;

			editor.Timeline.OffsetTimeLine(dTimelineX);
		}

		public void OnMouseUp()
		{
			// No-op
		}

		public string CommandName
		{
			get { return "Pan Timeline"; }
		}

		#region IDisposable Implementation

		void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~PanningState()
		{
			RENNOTIX.Tools.Base.G2Debug.Fail("Dispose() was not called on this object");
		}

		#endregion IDisposable Implementation
	}
}
