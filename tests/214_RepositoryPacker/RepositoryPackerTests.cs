/*
 * Packs a repository file with the repository packer through the resource server, then checks its
 * output. The first test packs Pro.repo from the server's example project and reads the derived
 * bytes as UTF-8 text. The second packs a repository that doesn't exist and requires exit code 1
 * and no output file.
 */
using System.IO;
using System.Text;
using NUnit.Framework;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class RepositoryPackerTests
	{
		/// <summary>
		/// Names the packer as its assembly file, then its namespace-qualified type.
		/// </summary>
		const string Packer = "RepositoryPacker.dll,RepositoryPacker.RepositoryPacker";

		/// <summary>The example project's Pro.repo: its knife is available offline, its coin and guard are not.</summary>
		[Test]
		public void PacksTheOfflineRecordsOfARepository()
		{
			using (var server = new ResourceServerStandIn())
			{
				string output;
				Assert.AreEqual(0, server.Pack(Packer, "[assembly:/Repository/Pro.repo].pc_repo", "assembly:/Repository/Pro.repo", "-t:pc", out output), output);
				string text = Encoding.UTF8.GetString(server.PackedDerived("[assembly:/Repository/Pro.repo].pc_repo"));
				Assert.AreEqual("OPER", text.Substring(0, 4)); // "REPO", written as a little-endian int
				StringAssert.Contains("Kitchen knife", text);
				StringAssert.DoesNotContain("Gold coin", text);
			}
		}

		[Test]
		public void AMissingRepositoryFails()
		{
			using (var server = new ResourceServerStandIn())
			{
				string output;
				Assert.AreEqual(1, server.Pack(Packer, "assembly:/out/none.pc_repo", "assembly:/repo/none.repo", "-t:pc", out output));
				Assert.IsFalse(File.Exists(Path.Combine(server.Project, "assembly", "out", "none.pc_repo")));
			}
		}
	}
}
