// Stands in for System.Speech's SpeechSynthesizer: there is no speech engine here, so the text
// that would be spoken is written to the console.
using System;

namespace System.Speech.Synthesis
{
	public sealed class SpeechSynthesizer : IDisposable
	{
		public void Speak(string textToSpeak)
		{
			Console.WriteLine("[speech] " + textToSpeak);
		}

		public void Dispose()
		{
		}
	}
}
