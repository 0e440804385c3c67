/*
 * Edits one sub item's text in a resizable dialog. The owner calls SetText or SetRichText before
 * showing it, and closing reports back through exactly one owner method.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SortedListView
{
	// Dialog that edits a sub item's text (or rich text) over several lines and hands the
	// result back to its SortedListView.
	public class MultiLineEditor : Form
	{
		SortedListView m_Owner;
		RichTextBox m_TextBox;
		/// <summary>
		/// Records which setter ran, so closing hands back plain text or RTF in the same form it
		/// received.
		/// </summary>
		bool m_IsRichText;

		public MultiLineEditor(SortedListView owner)
		{
			m_Owner = owner;
			Text = "Edit";
			Size = new Size(500, 300);
			StartPosition = FormStartPosition.CenterParent;
			m_TextBox = new RichTextBox { Dock = DockStyle.Fill, Multiline = true };
			// Right-to-left flow puts Cancel, added first, at the far right, with OK to its left.
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			Controls.Add(m_TextBox);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public void SetText(string text)
		{
			m_IsRichText = false;
			m_TextBox.Text = text;
		}

		public void SetRichText(string richText)
		{
			m_IsRichText = true;
			m_TextBox.Rtf = richText;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			// Any result other than OK, such as the Cancel button or Escape, cancels the edit.
			if (DialogResult != DialogResult.OK)
			{
				m_Owner.CancelMultiLineEdit();
			}
			else if (m_IsRichText)
			{
				m_Owner.SetItemRichText(m_TextBox.Rtf);
			}
			else
			{
				m_Owner.SetItemText(m_TextBox.Text);
			}
		}
	}
}
