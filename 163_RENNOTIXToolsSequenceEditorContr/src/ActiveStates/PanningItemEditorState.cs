/*
 * Pans the value range of a track item editor with a vertical drag. The constructor finds the
 * item, from the hit item or else the hit handle's editor. It checks that the track allows zooming
 * that editor type and hit-tests the area under the mouse. If an area is found, it records the
 * original display range and a scale factor. Each move shifts both ends of the original range by
 * the scale times the vertical distance from the start point, so moves don't add up. If no area
 * was found, zoomTrack stays null and moves do nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.SequenceEditorControl.ActiveStates
{
	internal sealed class PanningItemEditorState : IActiveState, IDisposable
	{
		#region Fields

		SequenceEditorControl editor;

		Point dragPos;

		int zoomEditorArea;
		ITrack zoomTrack;

		Type zoomEditorType;

		double originalMinDispVal, originalMaxDispVal;
		double panPixelPerValue;

		#endregion Fields

		#region Constructors

		public PanningItemEditorState(SequenceEditorControl editor, Point pos)
		{
			this.editor = editor;
			dragPos = pos;

			ITrackItem item = editor.HitTestInfo.Item;


			if (item == null)
			{ item = editor.HitTestInfo.Handle.Editor.Item; }


			RENNOTIX.Tools.Base.G2Debug.Assert(item != null);

			var itemEditor = item.Editor;
			if (itemEditor != null && item.Track.CanZoomEditor(itemEditor.GetType()))
			{
				// Converts the mouse point to item-local coordinates for the hit test. A result of
				// -1 means no zoomable area.
				zoomEditorArea = itemEditor.HitTestArea(pos - (Size) editor.TrackLayout.GetItemRect(item, false).Location);

				if (zoomEditorArea != -1)
				{
					zoomTrack = item.Track;
					zoomEditorType = itemEditor.GetType();

					editor.TrackLayout.GetDisplayValueRange(zoomTrack, zoomEditorType, zoomEditorArea, out originalMinDispVal, out originalMaxDispVal, false);
					// Range span divided by the track height less 4. For example, a range of
					// 0..100 on a 104-pixel track gives 1 per pixel.
					panPixelPerValue = (originalMaxDispVal - originalMinDispVal) / (editor.TrackLayout.GetHeight(zoomTrack) - 4);
				}
			}
		}

		#endregion Constructors

		public void OnMouseMove(MouseEventArgs e)
		{
			PanItemEditor(e.Y - dragPos.Y);
		}

		public void OnMouseUp()
		{
			// No-op
		}

		public string CommandName
		{
			get { return "Pan Item Editor"; }
		}

		#region IPanItemEditor

		public void PanItemEditor(double delta)
		{
			if (zoomTrack != null)
			{
				// With the example scale, dragging 10 pixels down turns 0..100 into 10..110.
				double newMin = originalMinDispVal + panPixelPerValue * delta;
				double newMax = originalMaxDispVal + panPixelPerValue * delta;

				editor.TrackItemEditors.SetZoomInfo(zoomTrack, zoomEditorType, zoomEditorArea, newMin, newMax);
			}
		}

		#endregion IPanItemEditor

		#region IDisposable Implementation

		void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		~PanningItemEditorState()
		{
			RENNOTIX.Tools.Base.G2Debug.Fail("Dispose() was not called on this object");
		}

		#endregion IDisposable Implementation
	}
}
