/*
 * Tests WaveFileTagger and WaveFileMetadataProcessor on small PCM wave files written into a
 * per-test temp folder. Tagging must keep the RIFF size equal to the file length minus 8 and leave
 * the data chunk intact, even with odd-length tags. The processor returns true without stamping
 * anything when no given file is a voice file. For voice files, a WinForms timer steps its form:
 * the form is fed an exported Sweet sheet, writes metadata, then continues. After that the wave
 * must carry the line's last modification time.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using G2RalbetroDataImportProcessing;
using NUnit.Framework;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Exporter;

namespace Tests.WaveFileMetadata
{
	[TestFixture]
	public class WaveFileMetadataTests
	{
		string dir;

		[SetUp]
		public void SetUp()
		{
			dir = Path.Combine(Path.GetTempPath(), "wavemeta_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Builds a 48-byte PCM wave with a 16-byte fmt chunk and a 4-byte data chunk, creating any
		/// subfolders the name contains.
		/// </summary>
		string WriteWave(string name)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			writer.Write(Encoding.ASCII.GetBytes("RIFF"));
			// The RIFF size counts everything after this field: WAVE 4, fmt header 8 and body 16,
			// data header 8 and samples 4, which makes 40 bytes.
			writer.Write(4 + 8 + 16 + 8 + 4);
			writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			writer.Write(16);
			// Format tag 1 (PCM), one channel, 8000 Hz, 16000 bytes per second, block align 2, 16
			// bits per sample.
			writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000); writer.Write((short)2); writer.Write((short)16);
			writer.Write(Encoding.ASCII.GetBytes("data"));
			writer.Write(4);
			writer.Write(new byte[] { 1, 2, 3, 4 });
			string path = Path.Combine(dir, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, stream.ToArray());
			return path;
		}

		[Test]
		public void StampsAWaveFileWithALastModifiedTimeAndKeepsItsSamples()
		{
			string path = WriteWave("line.wav");
			// An untouched file has no timestamp, so the getter returns null.
			Assert.IsNull(WaveFileTagger.GetLastModifiedTimestamp(path));

			var time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			WaveFileTagger.SetLastModifiedTimestamp(path, time);
			Assert.AreEqual(time, WaveFileTagger.GetLastModifiedTimestamp(path).Value.ToUniversalTime());
			// A second stamp must be the one the getter then returns.
			WaveFileTagger.SetLastModifiedTimestamp(path, time.AddDays(1));
			Assert.AreEqual(time.AddDays(1), WaveFileTagger.GetLastModifiedTimestamp(path).Value.ToUniversalTime());

			byte[] bytes = File.ReadAllBytes(path);
			Assert.AreEqual(bytes.Length - 8, BitConverter.ToInt32(bytes, 4), "RIFF size");
			// The data chunk header and its four samples must come through tagging unchanged.
			StringAssert.Contains("data\u0004\0\0\0\u0001\u0002\u0003\u0004", Encoding.ASCII.GetString(bytes));
		}

		[Test]
		public void ATagOfOddLengthKeepsTheRiffSizeOfTheFile()
		{
			string path = WriteWave("line.wav");
			// Writing a 2-byte and then a 3-byte value covers an odd-length chunk, after which the
			// RIFF size must still match the file length.
			WaveFileTagger.SetTag(path, "ab", "LIST", "note");
			WaveFileTagger.SetTag(path, "abc", "LIST", "note");

			byte[] bytes = File.ReadAllBytes(path);
			Assert.AreEqual(bytes.Length - 8, BitConverter.ToInt32(bytes, 4), "RIFF size");
			Assert.AreEqual("abc", WaveFileTagger.GetTag(path, "LIST", "note"));
		}

		[Test]
		public void ShowsNoWindowWhenNoFileIsAVoiceFile()
		{
			string path = WriteWave("music.wav");
			// Neither music.wav nor a text file counts as a voice file, so no window opens and the
			// wave stays unstamped.
			Assert.IsTrue(new WaveFileMetadataProcessor().ProcessFiles(new[] { path, Path.Combine(dir, "notes.txt") }));
			Assert.IsNull(WaveFileTagger.GetLastModifiedTimestamp(path));
		}

		[Test]
		public void WindowStampsVoiceFilesWithTheTimesOfAnExportedSheet()
		{
			// A Sweet project with one spoken line, exported as Sweet's Excel sheet.
			File.WriteAllText(Path.Combine(dir, "Test.sweet"), "<SweetProject><DefaultLanguage>en</DefaultLanguage><Languages><Language code=\"en\" name=\"English\" /></Languages></SweetProject>");
			var script = new ScriptModel(Path.Combine(dir, "Test.sweet"), new ErrorList());
			var conversation = script.AddNewConversation("Hello", "\\conversations", ConversationModel.ConversationTypeEnum.Dialog);
			var line = conversation.AddNewDialogItem(true);
			line.CharacterName = "BOB";
			line.AssignTranslation("en", "Hello there", DialogItemModel.TranslationEditMode.FullChange);
			script.SaveToFile(null, 0);
			string sheet = Path.Combine(dir, "script.xml");
			string error;
			Assert.IsTrue(new ExcelScriptExporter(sheet).ExportConversations(new[] { conversation }, out error), error);
			// bin/languages.ini names English "English(US)" in the audio project.
			string voices = Path.Combine(dir, "Originals", "Voices");
			// The wave goes under the language's audio folder name and takes the file name the
			// dialog line gives as its sound file.
			string wave = WriteWave(Path.Combine(voices, "English(US)", line.SoundFile));

			// Opens the sheet once the files are listed, then writes, then continues.
			bool opened = false, written = false;
			int ticks = 0;
			// The timer ticks on the thread that runs Main's form and does nothing until the form
			// exists; each tick then moves at most one step.
			using (var steps = new Timer { Interval = 100 })
			{
				steps.Tick += (s, e) =>
				{
					var form = Application.OpenForms.OfType<WaveFileMetadataProcessorForm>().SingleOrDefault();
					if (form == null)
					{
						return;
					}
					var buttons = form.Controls.OfType<Control>().SelectMany(c => c.Controls.OfType<Button>()).ToList();
					// After 300 ticks, about 30 seconds at 100 ms, the form is closed so the test
					// cannot hang.
					if (++ticks > 300)
					{
						form.Close();
					}
					else if (!opened && form.Controls.OfType<ListView>().Single().Items.Count == 1 && form.Controls.OfType<ListView>().Single().Enabled)
					{
						opened = true;
						// The private ExcelFileOpened delegate is read by reflection and invoked
						// with event args built from the sheet path; the args type is the first
						// generic argument of the delegate's type.
						var handler = (Delegate)typeof(WaveFileMetadataProcessorForm).GetField("ExcelFileOpened", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
						handler.DynamicInvoke(form, Activator.CreateInstance(handler.GetType().GetGenericArguments()[0], sheet));
					}
					else if (!written && form.AllowMetadataWrites)
					{
						written = true;
						buttons.Single(b => b.Text == "Write metadata").PerformClick();
					}
					else if (form.AllowContinue)
					{
						buttons.Single(b => b.Text == "Continue").PerformClick();
					}
				};
				steps.Start();
				WaveFileMetadataProcessor.Main(new[] { voices });
			}
			Assert.IsTrue(written, "the sheet gave the file a time to write");
			// The stamp must match the English translation's modification time, with both sides
			// compared in UTC.
			Assert.AreEqual(line.Translations["en"].LastModificationTime.Value.ToUniversalTime(), WaveFileTagger.GetLastModifiedTimestamp(wave).Value.ToUniversalTime());
		}
	}
}
