using System.Text;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class SweetDialogPackerTests
	{
		[Test]
		public void PacksOneSweetTextReferencePerLanguage()
		{
			using (var server = new ResourceServerStandIn())
			{
				server.Write("project-settings.ini", "[G2]\nLanguagesIni=languages.ini\n");
				server.Write("languages.ini", "[Languages]\nLanguages=en,fr\nDisplayNames=English,French\nDefaultLanguage=en\n");
				foreach (string language in new[] { "en", "fr" })
				{
					// The id the packer derives for each language's sweetText is mapped to a
					// prepacked file, so the text resolves without being packed.
					string id = new ResourceID("assembly:/sweet/hello.sweetDialog").ReplaceRootParameters(language + ".sweetText").CreateDerivedResourceID("sweetText", "", "pc").ToString();
					server.Files[id] = server.Write("packed/hello_" + language + ".pc_sweettext", "ILET");
				}
				SweetTextPackerTests.WriteConversation(server);
				const string target = "[assembly:/sweet/hello.sweetDialog].pc_localized";
				string output;
				Assert.AreEqual(0, server.Pack("SweetDialogPacker.dll,SweetDialogPacker.SweetDialogPacker", target, "assembly:/sweet/hello.sweetDialog", "-t:pc", out output), output);

				byte[] packed = server.PackedDerived(target);
				Assert.AreEqual("RCOL", Encoding.ASCII.GetString(packed, 0, 4)); // "LOCR", written as a little-endian int
				// fr has its own reference (index 1), not the default language's.
				Assert.AreEqual("fr\0\0", Encoding.ASCII.GetString(packed, packed.Length - 8, 4));
				// The byte after the language name is the reference index: 1 for fr.
				Assert.AreEqual(1, packed[packed.Length - 4]);

				// Without the -t:pc platform switch the same pack exits with 1.
				Assert.AreEqual(1, server.Pack("SweetDialogPacker.dll,SweetDialogPacker.SweetDialogPacker", target, "assembly:/sweet/hello.sweetDialog", "", out output));
			}
		}
	}
}
