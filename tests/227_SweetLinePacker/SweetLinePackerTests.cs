/*
 * Runs both SweetLinePacker packers on the conversation written by SweetTextPackerTests. The scan
 * packer's output is read back as ResourceScanData and compared with one sweetLine sub-resource id
 * per dialog item. The line packer's output is checked for its header, for the CRC32 of the line
 * id in its last four bytes and for a dependency on the dialog's text list. The line packer is
 * also checked to fail on a line id that does not exist.
 */
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class SweetLinePackerTests
	{
		[Test]
		public void TheScanPackerListsOneLineSubResourcePerDialogItem()
		{
			using (var server = new ResourceServerStandIn())
			{
				string[] ids = SweetTextPackerTests.WriteConversation(server);
				const string target = "[assembly:/sweet/hello.sweetDialog].pc_scandata";
				string output;
				Assert.AreEqual(0, server.Pack("SweetLinePacker.dll,SweetLinePacker.SweetLineScanPacker", target, "assembly:/sweet/hello.sweetDialog", "-t:pc", out output), output);

				var scan = ResourceScanData.Deserialize(new MemoryStream(server.PackedDerived(target)));
				// The expected ids are built in item order and lower-cased, and
				// CollectionAssert.AreEqual also checks that order.
				CollectionAssert.AreEqual(ids.Select(id => new ResourceID("assembly:/sweet/hello.sweetDialog?/" + id + ".sweetLine").ToString().ToLowerInvariant()).ToArray(),
					scan.subResources.Select(s => s.id.ToString()).ToArray());
			}
		}

		[Test]
		public void TheLinePackerWritesTheCrcOfTheLineIdAfterAReferenceToTheTextList()
		{
			using (var server = new ResourceServerStandIn())
			{
				// Uses the second dialog item's id.
				string id = SweetTextPackerTests.WriteConversation(server)[1];
				string textList = new ResourceID("assembly:/sweet/hello.sweetDialog").CreateDerivedResourceID("localized-textlist", null, "pc").ToString();
				// A stub file stands in for the derived text list, so the dependency resolves
				// without being packed.
				server.Files[textList] = server.Write("packed/hello.pc_localized-textlist", "RCOL");
				// The source path uses the lower-cased id, while the CRC checked below is taken
				// from the id as returned.
				string source = "assembly:/sweet/hello.sweetDialog?/" + id.ToLowerInvariant() + ".sweetLine";
				string target = "[" + source + "].pc_sweetline";
				string output;
				Assert.AreEqual(0, server.Pack("SweetLinePacker.dll,SweetLinePacker.SweetLinePacker", target, source, "-t:pc", out output), output);

				byte[] packed = server.PackedDerived(target);
				Assert.AreEqual("ENIL", Encoding.ASCII.GetString(packed, 0, 4)); // "LINE", written as a little-endian int
				// The trailing four bytes are read as a little-endian uint and must equal the
				// CRC32 of the id's ASCII bytes.
				Assert.AreEqual(CRC32.Compute(Encoding.ASCII.GetBytes(id)), System.BitConverter.ToUInt32(packed, packed.Length - 4));
				CollectionAssert.Contains(server.Dependencies, textList);

				// An unknown line id makes the packer exit with 1 and name the id in its output.
				Assert.AreEqual(1, server.Pack("SweetLinePacker.dll,SweetLinePacker.SweetLinePacker", "[assembly:/sweet/hello.sweetDialog?/nosuch.sweetLine].pc_sweetline", "assembly:/sweet/hello.sweetDialog?/nosuch.sweetLine", "-t:pc", out output));
				StringAssert.Contains("Line ID 'nosuch' not found", output);
			}
		}
	}
}
