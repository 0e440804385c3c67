/*
 * Writes a ResourceHeader to bytes in either byte order and reads it back. The tests check its
 * type, data size, references with their flags, and streaming state names, how flags merge when a
 * reference is added again, and the rule for valid resource names.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace Tests.Resource
{
	[TestFixture]
	public class ResourceHeaderTests
	{
		/// <summary>
		/// The header must round-trip in both byte orders.
		/// </summary>
		[TestCase(true)]
		[TestCase(false)]
		public void HeaderReadsBackWhatWasWritten(bool littleEndian)
		{
			var header = new ResourceHeader("TELI", "pc");
			header.DataSize = 35;
			var text = new ResourceID("[assembly:/texts/greetings.textlist].pc_textlist");
			var list = new ResourceID("[assembly:/lists/other.resourcelist].pc_resourcelist");
			int state = header.AddStreamingStateName("Intro");
			// References get indices in the order they are first added, starting at 0.
			Assert.AreEqual(0, header.AddReferencedResource(text, ResourceHeader.EResourceReferenceFlags.WeakReference));
			// A state-streamed reference carries the indices of the streaming states it belongs
			// to.
			Assert.AreEqual(1, header.AddReferencedResource(list, ResourceHeader.EResourceReferenceFlags.StateStreamed, new[] { state }));

			// The reader must be given the same endian flag the bytes were written with.
			var read = new ResourceHeader(new MemoryStream(header.GetBytes(littleEndian, false)), littleEndian);

			Assert.AreEqual("TELI", read.Type);
			Assert.AreEqual(35, read.DataSize);
			CollectionAssert.AreEqual(new[] { text, list }, read.GetReferencedResources().ToArray());
			Assert.IsTrue(read.IsWeakReference(text));
			Assert.IsFalse(read.IsStateStreamed(text));
			Assert.IsTrue(read.IsStateStreamed(list));
			Assert.AreEqual("Intro", read.GetStreamingStateName(read.GetStreamingStateIndices(list).Single()));
		}

		[Test]
		public void StreamingStatesWithoutReferencesReadBack()
		{
			var header = new ResourceHeader("RESC", "pc");
			header.AddStreamingStateName("Intro");
			byte[] bytes = header.GetBytes(true, false);
			var stream = new MemoryStream(bytes);
			var read = new ResourceHeader(stream, true);

			Assert.AreEqual("Intro", read.GetStreamingStateName(0));
			// The reader consumes exactly the header's bytes even with states and no references,
			// so any data after the header starts where the stream stands.
			Assert.AreEqual(bytes.Length, stream.Position);
		}

		[Test]
		public void AddingAReferenceAgainCombinesItsFlags()
		{
			var header = new ResourceHeader("RESC", "pc");
			var weak = new ResourceID("[assembly:/a.textlist].pc_textlist");
			var streamed = new ResourceID("[assembly:/b.textlist].pc_textlist");
			var install = new ResourceID("[assembly:/c.textlist].pc_textlist");
			header.AddReferencedResource(weak, ResourceHeader.EResourceReferenceFlags.WeakReference);
			header.AddReferencedResource(streamed, ResourceHeader.EResourceReferenceFlags.StateStreamed);
			header.AddReferencedResource(install);

			// A strong reference outweighs a weak one; streaming needs both; install dependency needs one.
			Assert.AreEqual(0, header.AddReferencedResource(weak));
			header.AddReferencedResource(streamed, ResourceHeader.EResourceReferenceFlags.NoFlags);
			header.AddReferencedResource(install, ResourceHeader.EResourceReferenceFlags.InstallDependency);

			Assert.IsFalse(header.IsWeakReference(weak));
			// streamed was added once with StateStreamed and once without it, so the flag is
			// dropped.
			Assert.IsFalse(header.IsStateStreamed(streamed));
			// InstallDependency given once is enough.
			Assert.IsTrue(header.IsInstallTimeReference(install));
			// Repeated references add no entries, so there are still three.
			Assert.AreEqual(3, header.GetReferencedResources().Count());
		}

		[Test]
		public void ByteOrderFollowsTheEndianFlag()
		{
			var header = new ResourceHeader("RESC", "pc");
			byte[] little = header.GetBytes(true, false);
			byte[] big = header.GetBytes(false, false);
			// The type code leads the bytes; in little-endian order its four characters come out
			// reversed.
			CollectionAssert.AreEqual(new byte[] { (byte)'C', (byte)'S', (byte)'E', (byte)'R' }, little.Take(4).ToArray());
			CollectionAssert.AreEqual(new byte[] { (byte)'R', (byte)'E', (byte)'S', (byte)'C' }, big.Take(4).ToArray());
		}

		[Test]
		public void ResourceNamesAllowOnlyLettersDigitsUnderscoreAndInnerSpaces()
		{
			// Inner spaces and underscores are allowed.
			Assert.IsTrue(ResourceDatabase.IsValidResourceName("big rock_01"));
			Assert.IsFalse(ResourceDatabase.IsValidResourceName(""));
			// A trailing space makes the name invalid, as do an empty name and a hyphen.
			Assert.IsFalse(ResourceDatabase.IsValidResourceName("rock "));
			Assert.IsFalse(ResourceDatabase.IsValidResourceName("rock-1"));
		}
	}
}
