/*
 * Manages the per-item editors shown inside tracks. It sizes each editor to its item's time span,
 * runs handle double-clicks, updates handle selection for modifier keys and inserts control points
 * where clicked. It also sets the vertical value range, or zoom, for editors of one type on a
 * track. That range is stored in TrackLayout and pushed to every matching item editor on the
 * track.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TelmeVex;

using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	internal class TrackItemEditors
	{
		/// <summary>
		/// Zoom ranges are clamped to ±10000 and must span at least 0.01.
		/// </summary>
		private const double MAX_HANDLE_VALUE = 10000;
		private const double MIN_HANDLE_VALUE = -10000;
		private const double MIN_RANGE = 0.01;

		private readonly SequenceEditorControl editor;

		public TrackItemEditors(SequenceEditorControl editor)
		{
			this.editor = editor;
		}

		/// <summary>
		/// With no filter, every visible track is resized; hidden tracks are skipped.
		/// </summary>
		public void UpdateTrackItemEditorSizes(ITrack filter = null)
		{
			foreach (ISequenceNode node in editor.TrackLayout.VisibleNodes) {
				if (!(node is ITrack))
					continue;

				ITrack track = node as ITrack;
				if (filter != null && filter != track)
					continue;

				int trackHeight = editor.TrackLayout.GetHeight(track);
				if (!editor.TrackItems.Items.ContainsKey(track))
					continue;

				foreach (var item in editor.TrackItems.Items[track]) {
					// This local shadows the field, so the owning control is reached through
					// this.editor below.
					var editor = item.Editor;
					if (editor == null)
						continue;

					int x1 = this.editor.Time.SecondsToClientPixelXFloor(item.Start);
					int x2 = this.editor.Time.SecondsToClientPixelXFloor(item.Start + item.Length);

					// Init runs again on every resize pass and passes a callback that repaints
					// just this item.
					editor.Init(this.editor, RepaintTrackItemEditor);
					// Both floored ends are included. For example, x1=100 and x2=150 give a width
					// of 51. The height is 3 less than the track.
					editor.Size = new Size(x2 - x1 + 1, trackHeight - 3);
				}
			}
		}

		public void TrackItemHandleDoubleClick(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left) {
				if (editor.HitTestInfo.Handle.IsDoubleClickable())
					editor.HitTestInfo.Handle.DoubleClick();
			}
		}

		public void ChangeHandleSelection(ITrackItemHandle handle, Keys modifiers)
		{
			if (editor.Selection.Type != SelectionType.Handle) {
				editor.Selection.Set(handle);
				return;
			}

			if ((modifiers & Keys.Control) != 0) {
				editor.Selection.Switch(handle);
				return;
			}

			if ((modifiers & Keys.Shift) != 0) {
				editor.Selection.Add(handle);
				return;
			}

			editor.Selection.Set(handle);
		}

		public ITrackItemHandle InsertNewHandle(Point p)
		{
			ITrackItemEditor itemEditor = null;
			ITrackItem item = null;
			ITrackItemHandle newHandle = null;

			// A hit on an item takes precedence over a hit on a handle. With neither, nothing is
			// created and null is returned.
			if (editor.HitTestInfo.Item != null) {
				itemEditor = editor.HitTestInfo.Item.Editor;
				item = editor.HitTestInfo.Item;
			} else {
				if (editor.HitTestInfo.Handle != null) {
					itemEditor = editor.HitTestInfo.Handle.Editor;
					item = editor.HitTestInfo.Handle.Editor.Item;
				}
			}

			if (itemEditor != null) {
				Rectangle itemRect = editor.TrackLayout.GetItemRect(item, false);
				// Converts the click into item-local coordinates before creating the point.
				p.Offset(-itemRect.Left, -itemRect.Top);
				newHandle = itemEditor.CreateNewControlPointAt(p);

				if (newHandle != null) {
					editor.Selection.Set(newHandle);
					editor.Painter.InvalidateItem(item, true);
				} else {
					Dialog.ShowError(editor.FindForm(),
						"Could not create new handle. Either the item does not support handles or a handled area existed in this frame.");
				}
			}

			return newHandle;
		}

		public void InitializeTrackItemZoomInfo(ITrackItem newItem)
		{
			var editor = newItem.Editor;
			// Only editor types that the track allows to zoom get their ranges copied from the
			// layout, one range per area.
			if (editor == null || !newItem.Track.CanZoomEditor(editor.GetType()))
				return;

			for (int i = 0; i < editor.NumAreas; ++i) {
				double mindispval, maxdispval;
				this.editor.TrackLayout.GetDisplayValueRange(
					newItem.Track, editor.GetType(), i, out mindispval, out maxdispval, true);
				SetZoomInfo(newItem.Track, editor.GetType(), i, mindispval, maxdispval);
			}
		}

		private void RepaintTrackItemEditor(ITrackItemEditor itemEditor)
		{
			editor.Painter.InvalidateItem(itemEditor.Item, true);
		}

		public void SetZoomInfo(ITrack track, Type editortype, int area, double mindispval, double maxdispval)
		{
			mindispval = G2Math.Clamp(mindispval, MIN_HANDLE_VALUE, MAX_HANDLE_VALUE);
			maxdispval = G2Math.Clamp(maxdispval, MIN_HANDLE_VALUE, MAX_HANDLE_VALUE);

			// Enforces the minimum span by widening upward, or downward near the upper limit. For
			// example, 5..5 becomes 5..5.01, and 9999.995..9999.995 becomes 9999.985..9999.995.
			if (mindispval + MIN_RANGE > maxdispval) {
				if (mindispval + MIN_RANGE > MAX_HANDLE_VALUE) {
					mindispval = maxdispval - MIN_RANGE;
				} else {
					maxdispval = mindispval + MIN_RANGE;
				}
			}

			editor.TrackLayout.SetDisplayValueRange(track, editortype, area, mindispval, maxdispval);

			foreach (ITrackItem item in editor.TrackItems.Items[track]) {
				var itemEditor = item.Editor;
				// Only an exact type match receives the zoom; subclasses do not.
				if (itemEditor != null && itemEditor.GetType() == editortype) {
					itemEditor.SetZoom(area, mindispval, maxdispval);
				}
			}

			editor.Invalidate();
		}
	}
}
