/*
 * Generates text-to-speech WAV files for a set of conversations, giving each speaking character
 * the voice and rate of its actor. Init must run before the window is shown. It collects the
 * distinct characters of lines that need a sound file, looks up each one's actor and fills the
 * per-character voice settings. Generate then passes those settings to the generator for every
 * conversation, with the folder box's text as output folder when ticked and null otherwise.
 * Problems from all conversations go into one list and are shown together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SpeechGeneration
{
	/// <summary>
	/// Generates placeholder WAV files for the lines of conversations with each character's
	/// text-to-speech voice (from the actor playing it), into the sound folders or a chosen folder.
	/// </summary>
	public class SpeechGenerationWindow : Form
	{
		readonly ScriptModel script;
		readonly List<ConversationModel> conversations;
		/// <summary>
		/// Filled only by Init and keyed by character name; when Init returns true, every speaking
		/// character has an entry.
		/// </summary>
		readonly Dictionary<string, SpeechGeneration.VoiceSettings> voiceSettingsPerCharacter = new Dictionary<string, SpeechGeneration.VoiceSettings>();
		readonly CheckBox outputFolderCheckBox = new CheckBox { Text = "Write into folder:", Location = new Point(10, 40), AutoSize = true };
		readonly TextBox outputFolderTextBox = new TextBox { Location = new Point(140, 38), Width = 330, Enabled = false };
		readonly Label summaryLabel = new Label { Location = new Point(10, 10), AutoSize = true };

		public SpeechGenerationWindow(ScriptModel script, IEnumerable<ConversationModel> conversations)
		{
			this.script = script;
			// Copied to a list so the source sequence is enumerated once and can be counted for
			// the summary.
			this.conversations = conversations.ToList();
			Text = "Generate Text To Speech Wav Files";
			ClientSize = new Size(480, 105);
			StartPosition = FormStartPosition.CenterParent;
			outputFolderCheckBox.CheckedChanged += (s, e) => outputFolderTextBox.Enabled = outputFolderCheckBox.Checked;
			var generateButton = new Button { Text = "Generate", Location = new Point(314, 72) };
			generateButton.Click += (s, e) => Generate();
			var cancelButton = new Button { Text = "Close", DialogResult = DialogResult.Cancel, Location = new Point(395, 72) };
			Controls.AddRange(new Control[] { summaryLabel, outputFolderCheckBox, outputFolderTextBox, generateButton, cancelButton });
			CancelButton = cancelButton;
		}

		/// <summary>
		/// Finds the voice of every speaking character; false (after telling the user) when a
		/// character has no actor with a voice.
		/// </summary>
		public bool Init()
		{
			var characters = conversations.SelectMany(c => c.DialogItems).Where(i => i.ShouldHaveSoundFile)
				.Select(i => i.CharacterName).Distinct().ToList();
			// Characters without a usable voice are all collected before reporting, so one message
			// names them all. With three characters of which one has no actor, the message lists
			// that one and Init returns false.
			var missing = new List<string>();
			foreach (var character in characters)
			{
				var actor = script.FindActorForCharacter(character);
				if (actor == null || string.IsNullOrEmpty(actor.TextToSpeechVoiceName))
				{
					missing.Add(character);
					continue;
				}
				voiceSettingsPerCharacter[character] = new SpeechGeneration.VoiceSettings(actor.TextToSpeechVoiceName, actor.TextToSpeechVoiceRate);
			}
			if (missing.Any())
			{
				MessageBox.Show("These characters have no actor with a text-to-speech voice (set it in the actor database):\n" + string.Join("\n", missing),
					Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return false;
			}
			summaryLabel.Text = string.Format("{0} conversations, {1} characters", conversations.Count, characters.Count);
			return true;
		}

		void Generate()
		{
			string outputFolder = outputFolderCheckBox.Checked ? outputFolderTextBox.Text : null;
			var issues = new ErrorList();
			using (WaitCursor.Show(this))
			{
				foreach (var conversation in conversations)
				{
					SpeechGeneration.GenerateSpeech(script, conversation, voiceSettingsPerCharacter, outputFolder, issues);
				}
			}
			// On success, setting the dialog result closes the window as OK; with issues it stays
			// open and Generate can be run again.
			if (issues.Any())
			{
				issues.Show("Some files could not be generated:");
			}
			else
			{
				MessageBox.Show("Done.", Text);
				DialogResult = DialogResult.OK;
			}
		}
	}
}
