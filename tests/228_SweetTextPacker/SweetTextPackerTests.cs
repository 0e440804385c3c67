/*
 * Packs the English lines of a sweetDialog into a text list and checks its byte layout, and checks
 * the error raised for a file that is not a conversation. WriteConversation is shared with the
 * dialog and line packer tests. Entry builds the expected bytes of one text list entry.
 */
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Tools.Base;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class SweetTextPackerTests
	{
		const string Packer = "SweetTextPacker.dll,SweetTextPacker.SweetTextPacker";

		/// <summary>Writes assembly/sweet/hello.sweetDialog with two English lines; returns their ids.</summary>
		internal static string[] WriteConversation(ResourceServerStandIn server)
		{
			var conversation = new ConversationModel("hello", ConversationModel.ConversationTypeEnum.Conversation);
			// The leading and trailing spaces and the &nbsp; are expected to come out as plain "Hi
			// there" in the packed list.
			conversation.AddNewDialogItem(false).AssignTranslation("en", " Hi&nbsp;there ");
			conversation.AddNewDialogItem(false).AssignTranslation("en", "Bye");
			server.Write("assembly/sweet/hello.sweetDialog", conversation.SaveToString());
			return new[] { conversation[0].UniqueHumanReadableId, conversation[1].UniqueHumanReadableId };
		}

		/// <summary>
		/// Entry layout: uint CRC32 of the ASCII id, int32 text length without the terminator, then
		/// the ASCII text and a zero byte. For example, "Bye" gives 4 + 4 + 4 = 12 bytes with a
		/// length field of 3.
		/// </summary>
		static byte[] Entry(string id, string text)
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			writer.Write(CRC32.Compute(Encoding.ASCII.GetBytes(id)));
			writer.Write(text.Length);
			writer.Write(Encoding.ASCII.GetBytes(text + "\0"));
			return stream.ToArray();
		}

		[Test]
		public void PacksTheLanguageOfEachLineKeyedByTheCrcOfItsId()
		{
			using (var server = new ResourceServerStandIn())
			{
				string[] ids = WriteConversation(server);
				const string target = "[assembly:/sweet/hello.sweetDialog?/en.sweetText].pc_textlist";
				string output;
				Assert.AreEqual(0, server.Pack(Packer, target, "assembly:/sweet/hello.sweetDialog?/en.sweetText", "-t:pc", out output), output);

				byte[] packed = server.PackedDerived(target);
				Assert.AreEqual("ILET", Encoding.ASCII.GetString(packed, 0, 4)); // "TELI", written as a little-endian int
				// A little-endian count of 2 followed by both entries. Only the tail of the output
				// is compared, so the bytes between the "ILET" header and the count are not
				// checked.
				byte[] expected = new byte[] { 2, 0, 0, 0 }.Concat(Entry(ids[0], "Hi there")).Concat(Entry(ids[1], "Bye")).ToArray();
				CollectionAssert.AreEqual(expected, packed.Skip(packed.Length - expected.Length).ToArray());
			}
		}

		[Test]
		public void FailsOnAFileThatIsNoConversation()
		{
			using (var server = new ResourceServerStandIn())
			{
				// A plain text file whose .txt extension maps to no conversation type.
				server.Write("assembly/sweet/hello.txt", "hello");
				const string target = "[assembly:/sweet/hello.txt?/en.sweetText].pc_textlist";
				string output;
				Assert.AreEqual(1, server.Pack(Packer, target, "assembly:/sweet/hello.txt?/en.sweetText", "-t:pc", out output), output);
				StringAssert.Contains("Unable to determine conversation type from path: No conversation type known for file extension '.txt'", output);
			}
		}
	}
}
