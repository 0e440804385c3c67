/*
 * Checks ZLib.DecompressBuffer against a fixed zlib stream whose second argument is the expected
 * output size. Asking for more than the stream holds, or passing bytes that are not zlib data,
 * raises ZLibException. Asking for less returns only the leading bytes.
 */
using System.Text;
using NUnit.Framework;
using RENNOTIX.Tools.ZLib;

namespace Tests.ZLib
{
	[TestFixture]
	public class ZLibTests
	{
		// zlib stream (RFC 1950 header, deflate data, Adler-32) of "texture data, texture data, texture data!"
		static readonly byte[] Compressed =
		{
			0x78, 0x9c, 0x2b, 0x49, 0xad, 0x28, 0x29, 0x2d, 0x4a, 0x55, 0x48, 0x49, 0x2c, 0x49, 0xd4, 0x51,
			0x28, 0xc1, 0xc9, 0x53, 0x04, 0x00, 0x45, 0xb9, 0x0f, 0x1b
		};

		[Test]
		public void DecompressBuffer_InflatesZlibData()
		{
			byte[] result = RENNOTIX.Tools.ZLib.ZLib.DecompressBuffer(Compressed, 41);
			Assert.AreEqual("texture data, texture data, texture data!", Encoding.ASCII.GetString(result));
		}

		[Test]
		public void DecompressBuffer_ShortOrCorruptDataThrowsZLibException()
		{
			var shortfall = Assert.Throws<ZLibException>(() => RENNOTIX.Tools.ZLib.ZLib.DecompressBuffer(Compressed, 50));
			// The stream inflates to 41 bytes, so asking for 50 puts both counts in the message.
			Assert.AreEqual("ZLib Decompression Error: Expected 50 bytes, 41 was read.", shortfall.Message);

			// Four arbitrary bytes do not form a valid RFC 1950 header, so inflation fails
			// whatever size is asked for.
			Assert.Throws<ZLibException>(() => RENNOTIX.Tools.ZLib.ZLib.DecompressBuffer(new byte[] { 1, 2, 3, 4 }, 4));
		}

		[Test]
		public void DecompressBuffer_IgnoresOutputBeyondExpectedSize()
		{
			// 7 is the length of "texture", the first word of the text.
			byte[] result = RENNOTIX.Tools.ZLib.ZLib.DecompressBuffer(Compressed, 7);
			Assert.AreEqual("texture", Encoding.ASCII.GetString(result));
		}
	}
}
