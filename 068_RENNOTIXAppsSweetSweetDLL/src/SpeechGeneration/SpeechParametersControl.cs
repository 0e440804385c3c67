using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SpeechGeneration
{
	/// <summary>
	/// Picks the text-to-speech voice and speed of an actor (or character).
	/// </summary>
	public class SpeechParametersControl : UserControl
	{
		readonly ComboBox voiceComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(60, 8), Width = 300 };
		readonly TrackBar speedTrackBar = new TrackBar { Minimum = -10, Maximum = 10, Location = new Point(60, 36), Width = 300, TickFrequency = 1 };
		bool settingUp;

		public event EventHandler SpeechParametersChanged;

		public SpeechParametersControl()
		{
			Controls.Add(new Label { Text = "Voice", Location = new Point(4, 11), AutoSize = true });
			Controls.Add(new Label { Text = "Speed", Location = new Point(4, 40), AutoSize = true });
			Controls.Add(voiceComboBox);
			Controls.Add(speedTrackBar);
			voiceComboBox.SelectedIndexChanged += (s, e) => OnSpeechParametersChanged();
			speedTrackBar.ValueChanged += (s, e) => OnSpeechParametersChanged();
		}

		public Actor Actor { get; set; }

		public string CharacterName { get; set; }

		/// <summary>The chosen voice name; null when none is chosen.</summary>
		public string Voice
		{
			get { return voiceComboBox.SelectedItem as string; }
		}

		public int Speed
		{
			get { return speedTrackBar.Value; }
		}

		public void Clear()
		{
			settingUp = true;
			Actor = null;
			CharacterName = null;
			voiceComboBox.Items.Clear();
			speedTrackBar.Value = 0;
			settingUp = false;
		}

		/// <summary>
		/// Fills the voice list with the installed voices and shows the actor's settings.
		/// </summary>
		public void SetupForActor(ScriptModel script, Actor actor)
		{
			Clear();
			settingUp = true;
			Actor = actor;
			try
			{
				voiceComboBox.Items.AddRange(SpeechGeneration.GetVoices().Select(v => (object)v.Name).ToArray());
			}
			catch (Exception e) when (e is PlatformNotSupportedException || e is InvalidOperationException || e is TypeInitializationException)
			{
				// No speech engine on this machine: no voices to offer.
			}
			if (actor != null)
			{
				voiceComboBox.SelectedItem = actor.TextToSpeechVoiceName;
				speedTrackBar.Value = Math.Max(speedTrackBar.Minimum, Math.Min(speedTrackBar.Maximum, actor.TextToSpeechVoiceRate));
			}
			settingUp = false;
		}

		void OnSpeechParametersChanged()
		{
			if (!settingUp)
			{
				SpeechParametersChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
