/*
 * Runs LocalizedResourcePacker through csrunpacker against a project served by
 * ResourceServerStandIn. The project declares en, fr and de, with en as the default language, and
 * has packed text lists for en and fr only. Tests check the trailing entry table, fallback to the
 * default language, the recorded dependency, and the exit codes and messages when the platform or
 * default language is absent.
 */
using System.IO;
using System.Text;
using NUnit.Framework;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class LocalizedResourcePackerTests
	{
		const string Packer = "LocalizedResourcePacker.dll,LocalizedResourcePacker.LocalizedResourcePacker";

		static ResourceServerStandIn Project()
		{
			var server = new ResourceServerStandIn();
			server.Write("project-settings.ini", "[G2]\nLanguagesIni=languages.ini\n");
			server.Write("languages.ini", "[Languages]\nLanguages=en,fr,de\nDisplayNames=English,French,German\nDefaultLanguage=en\n");
			// Mapping these IDs in Files lets the server answer them with the files written here.
			server.Files["[assembly:/loc/hello_en.textlist].pc_textlist"] = server.Write("packed/hello_en.pc_textlist", "ILET");
			server.Files["[assembly:/loc/hello_fr.textlist].pc_textlist"] = server.Write("packed/hello_fr.pc_textlist", "ILET");
			return server;
		}

		[Test]
		public void PacksOneReferencePerLanguageFallingBackToTheDefault()
		{
			using (var server = Project())
			{
				server.Write("assembly/loc/hello.localized", "Category=Text\nen=assembly:/loc/hello_en.textlist\nfr=assembly:/loc/hello_fr.textlist\n");
				string output;
				// The packer's output is the assertion message, so a failure shows its log.
				Assert.AreEqual(0, server.Pack(Packer, "assembly:/out/hello.pc_localized", "assembly:/loc/hello.localized", "-t:pc", out output), output);

				byte[] packed = server.Packed("assembly/out/hello.pc_localized");
				Assert.AreEqual("RCOL", Encoding.ASCII.GetString(packed, 0, 4)); // "LOCR", written as a little-endian int
				// 1 category byte (Text) and 3 entries of language code and reference index; de shares en's reference.
				byte[] data = new byte[25];
				System.Array.Copy(packed, packed.Length - 25, data, 0, 25);
				Assert.AreEqual(1, data[0]);
				Assert.AreEqual("en\0\0", Encoding.ASCII.GetString(data, 1, 4));
				Assert.AreEqual("fr\0\0", Encoding.ASCII.GetString(data, 9, 4));
				Assert.AreEqual("de\0\0", Encoding.ASCII.GetString(data, 17, 4));
				// With no de line in the source, de gets index 0, the same as en.
				Assert.AreEqual(new byte[] { 0, 1, 0 }, new[] { data[5], data[13], data[21] });
				// The fr text list arrives through RegisterDynamicDependencies.
				CollectionAssert.Contains(server.Dependencies, "[assembly:/loc/hello_fr.textlist].pc_textlist");
			}
		}

		[Test]
		public void FailsWithoutPlatformOrDefaultLanguage()
		{
			using (var server = Project())
			{
				server.Write("assembly/loc/nodefault.localized", "fr=assembly:/loc/hello_fr.textlist\n");
				string output;
				// Empty options carry no -t:pc, so the run fails on the platform first; the second
				// run fails on the missing en line.
				Assert.AreEqual(1, server.Pack(Packer, "assembly:/out/a.pc_localized", "assembly:/loc/nodefault.localized", "", out output));
				StringAssert.Contains("Platform not specified", output);
				Assert.AreEqual(1, server.Pack(Packer, "assembly:/out/a.pc_localized", "assembly:/loc/nodefault.localized", "-t:pc", out output));
				StringAssert.Contains("Resource for the default language (en) is missing.", output);
				// No output file exists after either failed run.
				Assert.IsFalse(File.Exists(Path.Combine(server.Project, "assembly", "out", "a.pc_localized")));
			}
		}
	}
}
