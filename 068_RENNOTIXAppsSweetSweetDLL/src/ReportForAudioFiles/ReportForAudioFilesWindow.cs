/*
 * Reports, in a window, the sound files missing on disk for conversation lines that need one. The
 * constructor splits the comma-separated codes and reads FindMissingSoundFiles into a details
 * list, one row per missing file, then shows the row count below it. FindMissingSoundFiles walks
 * every language, then every conversation, then each line in order. It skips lines that need no
 * sound and yields a row when the line's path for that language does not exist.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ReportForAudioFiles
{
	/// <summary>
	/// Lists, per selected language, the lines of the conversations that should have a sound file
	/// but whose file is missing on disk.
	/// </summary>
	public class ReportForAudioFilesWindow : Form
	{
		readonly ListView reportListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

		/// <param name="languageCodes">Comma-separated language codes.</param>
		public ReportForAudioFilesWindow(List<ConversationModel> conversations, string languageCodes, ScriptModel script)
		{
			Text = "Missing Sound Files";
			ClientSize = new Size(900, 500);
			StartPosition = FormStartPosition.CenterParent;
			reportListView.Columns.Add("Conversation", 200);
			reportListView.Columns.Add("Line", 60);
			reportListView.Columns.Add("Language", 100);
			reportListView.Columns.Add("Missing file", 520);
			// Added before the bottom-docked label, so the label takes its strip first and the
			// list fills what remains above it.
			Controls.Add(reportListView);
			var statusLabel = new Label { Dock = DockStyle.Bottom, Height = 22 };
			Controls.Add(statusLabel);
			foreach (var report in FindMissingSoundFiles(conversations, languageCodes.Split(','), script))
			{
				reportListView.Items.Add(new ListViewItem(report));
			}
			statusLabel.Text = string.Format("{0} missing sound files", reportListView.Items.Count);
		}

		/// <summary>
		/// One entry (conversation, line number, language, path) per missing sound file.
		/// </summary>
		public static IEnumerable<string[]> FindMissingSoundFiles(IEnumerable<ConversationModel> conversations, IEnumerable<string> languageCodes, ScriptModel script)
		{
			foreach (var code in languageCodes)
			{
				string languageName = script.SupportedLanguages[code];
				foreach (var conversation in conversations)
				{
					for (int i = 0; i < conversation.DialogItemCount; i++)
					{
						var line = conversation[i];
						if (!line.ShouldHaveSoundFile)
						{
							continue;
						}
						string path = line.GetSoundFileFullPath(languageName);
						if (!File.Exists(path))
						{
							// The line column is one-based: the third line of a conversation (i =
							// 2) is reported as 3.
							yield return new[] { conversation.Name, (i + 1).ToString(), languageName, path };
						}
					}
				}
			}
		}
	}
}
