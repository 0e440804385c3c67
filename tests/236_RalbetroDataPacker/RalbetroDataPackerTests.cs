/*
 * Runs the audio state packers in RalbetroDataPacker.exe through the resource server. One test
 * packs an entity type from a state group path with no source file written and checks what it
 * references. The other packs a blueprint from state group XML, checks that state names come out
 * reordered, and expects a nonzero exit code for a source with a different exporter marker.
 */
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Tools.Resource;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class RalbetroDataPackerTests
	{
		[Test]
		public void TheProgramPacksAnAudioStateEntityType()
		{
			using (var server = new ResourceServerStandIn())
			{
				const string target = "[assembly:/audio/music.wwisestategroup].pc_entitytype";
				string output;
				Assert.AreEqual(0, server.Run("RalbetroDataPacker.exe", "assembly:/audio/music.wwisestategroup " + target, out output), output);
				using (var stream = new MemoryStream(server.PackedDerived(target)))
				{
					var header = new ResourceHeader(stream, true);
					// The ids are compared as strings, in order: first the audio state class's
					// entity type, then this group's own blueprint.
					Assert.AreEqual(new[] { "[modules:/runtime.audio.ralbetro.moduleinfo?zaudiostate.class].pc_entitytype", "[assembly:/audio/music.wwisestategroup].pc_entityblueprint" },
						header.GetReferencedResources().Select(id => id.ToString()).ToArray());
				}
			}
		}

		[Test]
		public void PacksAStateGroupBlueprintSortedAndRejectsOtherExporters()
		{
			using (var server = new ResourceServerStandIn())
			{
				const string xml = "<StateGroup Name=\"Music\"><ChildrenList><State Name=\"Calm\"/><State Name=\"Battle\"/></ChildrenList></StateGroup>";
				// The source is a seven-character marker, 36 spaces, then the XML; the old file
				// differs only in its marker.
				server.Write("assembly/audio/music.wwisestategroup", "G2WWEX4" + new string(' ', 36) + xml);
				server.Write("assembly/audio/old.wwisestategroup", "G2WWEX3" + new string(' ', 36) + xml);
				const string packer = "RalbetroDataPacker.exe,RalbetroDataPacker.AudioStateBlueprintPacker";
				string output;
				Assert.AreEqual(0, server.Pack(packer, "assembly:/out/music.pc_blueprint", "assembly:/audio/music.wwisestategroup", "-t:pc", out output), output);
				string text = Encoding.ASCII.GetString(server.Packed("assembly/out/music.pc_blueprint"));
				Assert.AreEqual("BGSW", text.Substring(0, 4)); // "WSGB", written as a little-endian int
				// The XML lists Calm before Battle, but the packed data has Battle first, so the
				// states are sorted.
				Assert.Less(text.IndexOf("Battle"), text.IndexOf("Calm"));
				StringAssert.Contains("Music", text);

				// Exit code 1 means the packer rejects this marker; the output text is not checked
				// here.
				Assert.AreEqual(1, server.Pack(packer, "assembly:/out/old.pc_blueprint", "assembly:/audio/old.wwisestategroup", "-t:pc", out output));
			}
		}
	}
}
