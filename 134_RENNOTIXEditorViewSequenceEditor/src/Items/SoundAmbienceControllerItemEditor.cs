/*
 * Draws a sound ambience item as a filled triangle whose vertical gradient runs from white at the
 * top to blue at the bottom. For a fade down the tall edge is on the left, and for a fade up it is
 * on the right. The fade direction is one flag, set at construction or through SetIsFadeDown and
 * read only by Paint. Hit testing, selection, handle deletion and control-point creation all
 * return null or do nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.SequenceEditorControl;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
	/// <summary>
	/// Item editor that renders a gradient wedge showing a fade up or a fade down.
	/// </summary>
	internal sealed class SoundAmbienceControllerItemEditor : TrackItemEditorBase
	{
		#region Events

		public event EventHandler DataChange;

		#endregion Events

		#region Constructors

		public SoundAmbienceControllerItemEditor( ITrackItem item, bool isFadeDown )
			: base( item )
		{
			mIsFadeDown = isFadeDown;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Only stores the flag; the new shape appears on the next Paint call.
		/// </summary>
		public void SetIsFadeDown( bool isFadeDown )
		{
			mIsFadeDown = isFadeDown;
		}

		#region Overrides of ItemEditorBase

		public override void Paint( Graphics g, bool loop )
		{
			// Drawing uses local coordinates starting at the origin, so the brush and polygon
			// cover the item's own size, whatever its position on the track.
			Rectangle rect = new Rectangle( Point.Empty, Size );
			LinearGradientBrush brush = new LinearGradientBrush( rect, Color.White, Color.Blue, LinearGradientMode.Vertical );

			// The caller's smoothing mode is saved and restored after filling, so antialiasing
			// does not carry over to later drawing on the same Graphics.
			var existingSmoothingMode = g.SmoothingMode;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			// Fade down gives vertices (0,20), (0,-1), (100,20) for a 100x20 item, so the shape is
			// highest at the left and slopes down to the bottom-right corner.
			if( mIsFadeDown )
			{
				Point[] points = new Point[]
								 {
									 new Point( rect.Left, rect.Bottom ),
									 new Point( rect.Left, rect.Top - 1 ),
									 new Point( rect.Right, rect.Bottom )
								 };
				g.FillPolygon( brush, points );
			}
			else
			{
				// Fade up mirrors it with the high vertex on the right edge: (0,20), (100,-1),
				// (100,20) for the same size.
				Point[] points = new Point[]
								 {
									 new Point( rect.Left, rect.Bottom ),
									 new Point( rect.Right, rect.Top - 1 ),
									 new Point( rect.Right, rect.Bottom )
								 };
				g.FillPolygon( brush, points );
			}
			brush.Dispose();
			g.SmoothingMode = existingSmoothingMode;
		}

		public override ITrackItemHandle HitTest( Point pos )
		{
			return null;
		}

		public override IEnumerable<ITrackItemHandle> Select( Rectangle selectionRect )
		{
			return null;
		}

		public override void Select( ITrackItemHandle handle )
		{
		}

		public override void Unselect( ITrackItemHandle handle )
		{
		}

		public override ITrackItemHandle CreateNewControlPointAt( Point pos )
		{
			return null;
		}

		public override void DeleteHandles( IEnumerable<ITrackItemHandle> handles )
		{
		}

		#endregion Overrides of ItemEditorBase

		/// <summary>
		/// Raises DataChange with null event args; does nothing when no handler is attached.
		/// </summary>
		internal void RaiseDataChange()
		{
			if ( DataChange != null )
			{
				DataChange( this, null );
			}
		}

		#endregion Methods

		#region Fields

		private bool mIsFadeDown = true;

		#endregion Fields
	}
}
