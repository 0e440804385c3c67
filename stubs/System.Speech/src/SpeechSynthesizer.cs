// Stands in for System.Speech's SpeechSynthesizer: there is no speech engine here. Speaking writes
// the text to the console, or, once SetOutputToWaveFile is called, a silent placeholder wave file
// as long as the text would take to say. The one installed voice is that silent voice.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

namespace System.Speech.Synthesis
{
	public sealed class SpeechSynthesizer : IDisposable
	{
		const string PlaceholderVoiceName = "Placeholder (silent)";
		const int SamplesPerSecond = 16000;
		string waveFile;

		/// <summary>-10 (slowest) to 10 (fastest); 0 is the normal rate.</summary>
		public int Rate { get; set; }

		public ReadOnlyCollection<InstalledVoice> GetInstalledVoices()
		{
			return new ReadOnlyCollection<InstalledVoice>(new[] { new InstalledVoice(new VoiceInfo(PlaceholderVoiceName)) });
		}

		public void SelectVoice(string name)
		{
			if (name != PlaceholderVoiceName)
			{
				throw new ArgumentException("Cannot set voice. No matching voice is installed or the voice was disabled.", "name");
			}
		}

		public void SetOutputToWaveFile(string path)
		{
			waveFile = path;
		}

		public void Speak(string textToSpeak)
		{
			if (waveFile == null)
			{
				Console.WriteLine("[speech] " + textToSpeak);
				return;
			}
			// About 150 words a minute at the normal rate; each rate step of 10 is three times
			// faster or slower.
			int words = (textToSpeak ?? string.Empty).Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Length;
			double seconds = words * 0.4 / Math.Pow(3, Math.Max(-10, Math.Min(10, Rate)) / 10.0);
			int dataLength = (int)(seconds * SamplesPerSecond) * 2;
			using (var writer = new BinaryWriter(File.Create(waveFile)))
			{
				writer.Write(Encoding.ASCII.GetBytes("RIFF"));
				writer.Write(36 + dataLength);
				writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
				writer.Write(16);
				writer.Write((short)1);
				writer.Write((short)1);
				writer.Write(SamplesPerSecond);
				writer.Write(SamplesPerSecond * 2);
				writer.Write((short)2);
				writer.Write((short)16);
				writer.Write(Encoding.ASCII.GetBytes("data"));
				writer.Write(dataLength);
				writer.Write(new byte[dataLength]);
			}
		}

		public void Dispose()
		{
		}
	}

	public class InstalledVoice
	{
		internal InstalledVoice(VoiceInfo voiceInfo)
		{
			VoiceInfo = voiceInfo;
		}

		public VoiceInfo VoiceInfo { get; private set; }
	}

	public class VoiceInfo
	{
		internal VoiceInfo(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}
}
