/*
 * Packs a resource list into a game-release index through the resource server and reads the result
 * as ASCII. The list has game5 and editor sections, and the module list names only game5 under
 * game. So the index keeps the pc entry of game5 and drops both the ps4 entry and the editor
 * section.
 */
using System.Text;
using NUnit.Framework;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class ResourceIndexPackerTests
	{
		const string Packer = "ResourceIndexPacker.dll,ResourceIndexPacker.ResourceIndexPacker";

		[Test]
		public void AGameReleaseIndexKeepsTheGameModulesAndThePlatformsResources()
		{
			using (var server = new ResourceServerStandIn())
			{
				server.Write("modules/resources.txt", "#game5\n[assembly:/texts/greetings.textlist].pc_textlist\n[assembly:/texts/ps.textlist].ps4_textlist\n#editor\n[assembly:/texts/editor.textlist].pc_textlist\n");
				server.Write("modules/moduleinfolist.ini", "[game]\nmodules=game5.moduleinfo\n");
				const string target = "[modules:/resources.txt](gamerelease).pc_resourceindex";
				string output;
				Assert.AreEqual(0, server.Pack(Packer, target, "modules:/resources.txt", "-t:pc", out output), output);

				string text = Encoding.ASCII.GetString(server.PackedDerived(target));
				Assert.AreEqual("XDIG", text.Substring(0, 4)); // "GIDX", written as a little-endian int
				StringAssert.Contains("[assembly:/texts/greetings.textlist].pc_textlist", text);
				StringAssert.DoesNotContain("ps4_textlist", text);
				StringAssert.DoesNotContain("editor.textlist", text);
			}
		}
	}
}
