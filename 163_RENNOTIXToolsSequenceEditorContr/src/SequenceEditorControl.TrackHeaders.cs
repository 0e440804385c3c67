/*
 * Handles actions on the track header pane. It fits the header width to node names when the
 * splitter is double-clicked, toggles a track's height, and updates node selection for Ctrl and
 * Shift. It also scrolls a node into view and opens in-place editors for a node's name and
 * comment. All of this work goes through the editor's TrackLayout, Selection, ScrollbarHandling
 * and InplaceEditing members.
 */
using System.Drawing;
using System.Windows.Forms;

using TelmeVex;

namespace RENNOTIX.Tools.SequenceEditorControl
{
	internal class TrackHeaders
	{
		private readonly SequenceEditorControl editor;

		public TrackHeaders(SequenceEditorControl editor)
		{
			this.editor = editor;
		}

		public void TrackTitleAreaSplitterDoubleClick(MouseEventArgs e)
		{
			// Only left button dblclick has an effect
			if (e.Button != MouseButtons.Left || editor.TrackLayout == null) {
				return;
			}

			int max = 0;
			using (Graphics g = editor.CreateGraphics()) {
				using (Font bold = new Font(editor.Font, FontStyle.Bold)) {
					foreach (ISequenceNode node in editor.TrackLayout.VisibleNodes) {
						// Estimates the width as 16 px per nesting level plus 9, plus the bold
						// name width. For example, a level-2 node with a 100 px name needs 141 px
						// before the button and icon extras.
						int w = editor.TrackLayout.GetLevel(node) * 16 + 9;
						w += (int)g.MeasureString(node.Name, bold).Width;
						// If the node has subnodes then an expand/collapse button
						// is displayed which widens to width of the track header
						if (!NxEnum.IsEmpty(node.SubNodes)) w += 18;
						// If the track has an icon, the header becomes wider.
						if (node.Icon != null) w += 36;
						if (w > max) max = w;
					}
				}
			}

			// A 5 px margin is added beyond the widest visible node.
			editor.TrackLayout.TrackHeaderWidth = max + 5;
			editor.Invalidate();
		}

		public void TrackBottomDoubleClick(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left) {
				editor.TrackLayout.SwitchTrackHeight((ITrack)editor.HitTestInfo.Node);
			}
		}

		public void UpdateNodeSelectionForMouseDown(ISequenceNode node)
		{
			// If anything other than nodes is selected, the selection is replaced whatever keys
			// are held. Ctrl is checked before Shift, so Ctrl+Shift toggles.
			if (editor.Selection.Type != SelectionType.Node) {
				editor.Selection.Set(node);
				return;
			}

			if (editor.Ctrl) {
				editor.Selection.Switch(node);
				return;
			}

			if (editor.Shift) {
				editor.Selection.Add(node);
				return;
			}

			editor.Selection.Set(node);
		}

		public void EnsureNodeVisible(ISequenceNode node)
		{
			int height = editor.TrackLayout.TrackHeadersRect.Height;
			// Subtracting the scroll position turns the content position into a position relative
			// to the pane.
			int visiblePos = editor.TrackLayout.GetVisiblePos(node) - editor.ScrollbarHandling.VScrollPos;
			int visibleEnd = visiblePos + editor.TrackLayout.GetHeight(node);

			int dy = 0;
			if (visibleEnd > height) {
				dy = height - visibleEnd;
			}

			// If the node is taller than the pane, this step overrides the previous one so that
			// its top stays visible. For example, with pane height 200, position 150 and node
			// height 100, dy is -50 and the view scrolls down 50.
			if (visiblePos + dy < 0) {
				dy = -visiblePos;
			}

			editor.ScrollbarHandling.VScrollDelta(-dy);
		}

		public void EditSelectedNodeName()
		{
			if (editor.Selection.Count != 1) return;

			ISequenceNode node = editor.Selection.HeadNode;

			if (!node.CanRename) return;

			// Scroll the editor track headers pane so
			// that the track to be edited is visible.
			EnsureNodeVisible(node);

			Rectangle tr = editor.TrackLayout.GetNodeHeaderRect(node, true);

			// Skips the 18 px expand button for nodes with subnodes, matching the width used by
			// the splitter fit.
			tr.Inflate(-3, -1);
			if (!NxEnum.IsEmpty(node.SubNodes)) {
				tr.X += 18;
				tr.Width -= 18;
			}

			int textheight = editor.Font.Height + 7;
			// Centres a text box of the font height plus 7 vertically within the header.
			tr.Y += 1 + (tr.Height - textheight) / 2;
			tr.Height = textheight;

			editor.InplaceEditing.StartInplaceEdit(
				tr,
				editor.Painter.InPlaceEditBackgroundColor,
				editor.Painter.InPlaceEditForegroundColor,
				true,
				node.Name,
				IsValidNodeName,
				delegate(string newname) {
					node.Rename(newname);
					editor.Invalidate();
				});
		}

		public void EditSelectedNodeComment()
		{
			if (editor.Selection.Count != 1) return;

			ISequenceNode node = editor.Selection.HeadNode;

			EnsureNodeVisible(node);

			Rectangle r = editor.RectangleToScreen(editor.TrackLayout.GetNodeHeaderRect(node, true));
			r.X += 10;
			r.Y += r.Height - 5;
			r.Height = 50;
			r.Width += 50;

			// Line endings are normalised to CRLF for the editor; SetNodeComment turns them back
			// into LF before storing.
			string oldComment = node.Comment.Replace("\r\n", "\n").Replace("\n", "\r\n");
			editor.InplaceEditing.StartCommentEditor(r, oldComment, null,
				(s) => SetNodeComment(node, s)
			);
		}

		private void SetNodeComment(ISequenceNode node, string comment)
		{
			node.ChangeComment(comment.Replace("\r\n", "\n"));
			editor.Invalidate();
		}

		private bool IsValidNodeName(string name)
		{
			// The head node is the node being renamed, because renaming starts only when exactly
			// one node is selected.
			return editor.Selection.HeadNode.CheckNewName(name);
		}
	}
}
