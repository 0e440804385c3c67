/*
 * Resizes one track's height while the mouse drags its edge. The constructor takes the hit-tested
 * node as the track and records its starting height. It also opens a sequence change scope named
 * after the command. Each move sets the height from that starting value plus the vertical drag,
 * and disposing the state closes the scope.
 */
namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	using System;
	using System.Linq;
	using System.Windows.Forms;
	using System.Drawing;
	using static RENNOTIX.Tools.G2Utility.DisposableUtil;
	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.UserDialog;



	/// <summary>
	/// Class Sizing Track State.
	/// </summary>
	#region Class SizingTrackState
	internal sealed class SizingTrackState : ManagedStrictDisposable, IActiveState
	{
		private IDisposable changeScope;

		readonly SequenceEditorControl editor;
		readonly ITrack resizedTrack;
		readonly int originalTrackHeight;

		Point dragPos;

		public SizingTrackState(SequenceEditorControl editor, Point pos)
		{
			this.editor = editor;
			this.dragPos = pos;

			// The hard cast throws if the hit node is not a track, so the state must only be
			// created over a track.
			resizedTrack = (ITrack)editor.HitTestInfo.Node;
			originalTrackHeight = editor.TrackLayout.GetHeight(resizedTrack);

			this.changeScope = this.editor.Sequence.BeginChange(this.CommandName);
		}

		public void OnMouseMove(MouseEventArgs e)
		{
			if (resizedTrack.FixedHeight)
				return;

			int oldTrackHeight = editor.TrackLayout.GetHeight(resizedTrack);
			// The height comes from the original height, not the current one, so it does not
			// drift; for example, 40 dragged up by 30 gives 10, which is then raised to the
			// minimum of 21.
			int newTrackHeight = originalTrackHeight + e.Y - dragPos.Y;
			newTrackHeight = Math.Max(newTrackHeight, 21);

			// The layout and item editor sizes are only updated when the height really changes.
			if (newTrackHeight != oldTrackHeight)
			{
				editor.TrackLayout.SetTrackHeight(resizedTrack, newTrackHeight);
				editor.TrackItemEditors.UpdateTrackItemEditorSizes(resizedTrack);
			}
		}

		/// <summary>
		/// Nothing happens here; the change scope is ended only when the state is disposed.
		/// </summary>
		public void OnMouseUp()
		{
		}

		public string CommandName
		{
			get
			{
				return "Resize Track";
			}
		}

		protected override void DisposeManagedResources()
		{
			DisposableUtil.DisposeAndNull(ref this.changeScope);
		}
	} 
	#endregion
}
