using System;
using System.IO;
using System.Text;
using G2RalbetroDataImportProcessing;
using NUnit.Framework;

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

		string WriteWave(string name)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			writer.Write(Encoding.ASCII.GetBytes("RIFF"));
			writer.Write(4 + 8 + 16 + 8 + 4);
			writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
			writer.Write(16);
			writer.Write((short)1); writer.Write((short)1); writer.Write(8000); writer.Write(16000); writer.Write((short)2); writer.Write((short)16);
			writer.Write(Encoding.ASCII.GetBytes("data"));
			writer.Write(4);
			writer.Write(new byte[] { 1, 2, 3, 4 });
			string path = Path.Combine(dir, name);
			File.WriteAllBytes(path, stream.ToArray());
			return path;
		}

		[Test]
		public void StampsAWaveFileWithALastModifiedTimeAndKeepsItsSamples()
		{
			string path = WriteWave("line.wav");
			Assert.IsNull(WaveFileTagger.GetLastModifiedTimestamp(path));

			var time = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			WaveFileTagger.SetLastModifiedTimestamp(path, time);
			Assert.AreEqual(time, WaveFileTagger.GetLastModifiedTimestamp(path).Value.ToUniversalTime());
			WaveFileTagger.SetLastModifiedTimestamp(path, time.AddDays(1));
			Assert.AreEqual(time.AddDays(1), WaveFileTagger.GetLastModifiedTimestamp(path).Value.ToUniversalTime());

			byte[] bytes = File.ReadAllBytes(path);
			Assert.AreEqual(bytes.Length - 8, BitConverter.ToInt32(bytes, 4), "RIFF size");
			StringAssert.Contains("data\u0004\0\0\0\u0001\u0002\u0003\u0004", Encoding.ASCII.GetString(bytes));
		}

		[Test]
		public void ShowsNoWindowWhenNoFileIsAVoiceFile()
		{
			string path = WriteWave("music.wav");
			Assert.IsTrue(new WaveFileMetadataProcessor().ProcessFiles(new[] { path, Path.Combine(dir, "notes.txt") }));
			Assert.IsNull(WaveFileTagger.GetLastModifiedTimestamp(path));
		}
	}
}
