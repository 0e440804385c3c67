// Stand-in for FaceFX Studio running lipsyncgen.py, the lip-sync generator that
// BatchGenerateLipsync starts. For every key in LIPSYNCGEN_FILES it reads the speech file
// <SOUND_LOCALIZATION>/<key>.wav (PCM) and writes <ANIMSET_LOCALIZATION>/<key>.animset: a mouth
// opening curve at 30 frames a second, taken from the loudness of the speech.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FaceFxStudio
{
	/// <summary>
	/// Each key's curve is the RMS loudness of each frame, scaled so the loudest frame is 1, and
	/// ANALYSIS_ACTOR is only copied into the output header. FaceFX Studio, unlike this code,
	/// analyses the speech for phonemes. A key that fails is reported on standard error and
	/// skipped, and the exit code is 1 if any key failed.
	/// </summary>
	internal static class Program
	{
		private const int FRAMES_PER_SECOND = 30;

		private static string LocalPath(string path)
		{
			return (path ?? "").Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
		}

		private static int Main(string[] args)
		{
			string keys = Environment.GetEnvironmentVariable("LIPSYNCGEN_FILES");
			string soundFolder = LocalPath(Environment.GetEnvironmentVariable("SOUND_LOCALIZATION"));
			string animsetFolder = LocalPath(Environment.GetEnvironmentVariable("ANIMSET_LOCALIZATION"));
			string actor = LocalPath(Environment.GetEnvironmentVariable("ACTOR_FILENAME"));
			string analysisActor = Environment.GetEnvironmentVariable("ANALYSIS_ACTOR") ?? "";
			if (string.IsNullOrEmpty(keys))
			{
				Console.Error.WriteLine("LIPSYNCGEN_FILES is not set: nothing to generate.");
				return 1;
			}
			if (!File.Exists(actor))
			{
				Console.Error.WriteLine("Actor {0} does not exist.", actor);
				return 1;
			}

			int failures = 0;
			foreach (string rawKey in keys.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string key = LocalPath(rawKey).TrimStart(Path.DirectorySeparatorChar);
				string wav = Path.Combine(soundFolder, key + ".wav");
				string animset = Path.Combine(animsetFolder, key + ".animset");
				try
				{
					List<double> curve;
					double duration;
					ReadLoudness(wav, out curve, out duration);
					Directory.CreateDirectory(Path.GetDirectoryName(animset));
					var text = new StringBuilder();
					text.AppendFormat("; lip-sync animation of {0}\n", Path.GetFileName(wav));
					text.AppendFormat("actor={0}\n", Path.GetFileName(actor));
					text.AppendFormat("analysis={0}\n", analysisActor);
					text.AppendFormat(CultureInfo.InvariantCulture, "duration={0:0.000}\n", duration);
					text.AppendFormat("fps={0}\n", FRAMES_PER_SECOND);
					text.Append("curve=open_jaw\n");
					for (int i = 0; i < curve.Count; i++)
					{
						text.AppendFormat(CultureInfo.InvariantCulture, "{0:0.000} {1:0.000}\n", (double)i / FRAMES_PER_SECOND, curve[i]);
					}
					File.WriteAllText(animset, text.ToString());
					Console.WriteLine("generated {0}", animset);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("{0}: {1}", key, e.Message);
					failures++;
				}
			}
			return failures == 0 ? 0 : 1;
		}

		/// <summary>
		/// Reads a PCM wave file and gives the loudness (RMS, 0..1, scaled to the loudest frame) of
		/// every animation frame.
		/// </summary>
		private static void ReadLoudness(string path, out List<double> curve, out double duration)
		{
			using (var reader = new BinaryReader(File.OpenRead(path)))
			{
				if (new string(reader.ReadChars(4)) != "RIFF")
					throw new InvalidDataException("not a RIFF wave file");
				reader.ReadInt32();
				if (new string(reader.ReadChars(4)) != "WAVE")
					throw new InvalidDataException("not a wave file");

				int channels = 0, sampleRate = 0, bitsPerSample = 0;
				byte[] data = null;
				while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
				{
					string chunk = new string(reader.ReadChars(4));
					int size = reader.ReadInt32();
					if (chunk == "fmt ")
					{
						short format = reader.ReadInt16();
						channels = reader.ReadInt16();
						sampleRate = reader.ReadInt32();
						reader.ReadInt32();
						reader.ReadInt16();
						bitsPerSample = reader.ReadInt16();
						reader.BaseStream.Seek(size - 16 + (size & 1), SeekOrigin.Current);
						if (format != 1)
							throw new InvalidDataException("only PCM wave files are supported");
					}
					else if (chunk == "data")
					{
						data = reader.ReadBytes(size);
						break;
					}
					else
					{
						reader.BaseStream.Seek(size + (size & 1), SeekOrigin.Current);
					}
				}
				if (data == null || channels == 0 || (bitsPerSample != 8 && bitsPerSample != 16))
					throw new InvalidDataException("no 8 or 16 bit PCM data");

				int bytesPerSample = bitsPerSample / 8;
				int samples = data.Length / (bytesPerSample * channels);
				duration = (double)samples / sampleRate;
				int samplesPerFrame = Math.Max(1, sampleRate / FRAMES_PER_SECOND);
				curve = new List<double>();
				double loudest = 0;
				for (int start = 0; start < samples; start += samplesPerFrame)
				{
					double sum = 0;
					int count = Math.Min(samplesPerFrame, samples - start);
					for (int s = start; s < start + count; s++)
					{
						int offset = s * bytesPerSample * channels;
						double sample = bitsPerSample == 16 ? BitConverter.ToInt16(data, offset) / 32768.0 : (data[offset] - 128) / 128.0;
						sum += sample * sample;
					}
					double rms = Math.Sqrt(sum / count);
					curve.Add(rms);
					loudest = Math.Max(loudest, rms);
				}
				for (int i = 0; i < curve.Count && loudest > 0; i++)
					curve[i] /= loudest;
			}
		}
	}
}
