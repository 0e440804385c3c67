/*
 * Form showing one trace message in full. Setting Message fills a header box with time stamp (in
 * local time), level, ID, process, host, platform, source location and channel, and fills a
 * monospace, non-wrapping body box below it. Escape closes the form.
 */
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.TraceViewer
{
	/// <summary>
	/// A window showing one trace message in full: its origin fields above, its body below.
	/// </summary>
	public class MessageView : Form
	{
		private readonly TextBox headerTextBox;
		private readonly TextBox bodyTextBox;
		private TraceMessage message;

		public MessageView()
		{
			Text = "Trace message";
			Size = new Size(640, 420);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			bodyTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9f) };
			headerTextBox = new TextBox { Dock = DockStyle.Top, Multiline = true, ReadOnly = true, Height = 96 };
			// The body is added before the top-docked header, so the header takes its strip first
			// and the body fills the rest.
			Controls.Add(bodyTextBox);
			Controls.Add(headerTextBox);
			// KeyPreview lets Escape reach the form even while a text box has focus.
			KeyPreview = true;
			KeyDown += (sender, e) => { if (e.KeyCode == Keys.Escape) Close(); };
		}

		public TraceMessage Message
		{
			get { return message; }
			set
			{
				message = value;
				// A null message clears both boxes.
				if (message == null)
				{
					headerTextBox.Text = bodyTextBox.Text = string.Empty;
					return;
				}
				headerTextBox.Text = string.Join("\r\n", new[] {
					string.Format("{0}  {1}  #{2}", message.TimeStamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff"), message.Level, message.ID),
					string.Format("{0} ({1}) on {2} [{3}]", message.ProcessName, message.ProcessID, message.HostName, message.PlatformName),
					string.Format("{0}({1})", message.FileName, message.Line),
					string.Format("Channel: {0}", message.Channel) });
				// Turns CRLF into LF first, then every LF into CRLF, so both lone LF and CRLF line
				// ends show as line breaks. A null body shows as empty.
				bodyTextBox.Text = (message.Body ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "\r\n");
			}
		}
	}
}
