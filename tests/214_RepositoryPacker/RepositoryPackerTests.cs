using System.IO;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Tools.Repository.Core;
using Tests.RepositoryCore;

namespace Tests.Packers
{
	[TestFixture, Timeout(120000)]
	public class RepositoryPackerTests
	{
		const string Packer = "RepositoryPacker.dll,RepositoryPacker.RepositoryPacker";

		[Test]
		public void PacksTheOfflineRecordsOfARepository()
		{
			using (var server = new ResourceServerStandIn())
			{
				Record record;
				var repository = StorageTests.CreateRepository(out record);
				record.IsAvailableOffline_ = true;
				var online = new Record(repository.FindMasterRecord("weapon"), "Online sword", "melee");
				repository.Add(new[] { online });
				Directory.CreateDirectory(Path.Combine(server.Project, "assembly", "repo"));
				Assert.IsTrue(Storage.WriteRepository(Path.Combine(server.Project, "assembly", "repo", "items.repo"), repository, Storage.SerializationSettings.STORAGE).HasSucceeded);

				string output;
				Assert.AreEqual(0, server.Pack(Packer, "assembly:/out/items.pc_repo", "assembly:/repo/items.repo", "-t:pc", out output), output);
				byte[] packed = server.Packed("assembly/out/items.pc_repo");
				string text = Encoding.UTF8.GetString(packed);
				Assert.AreEqual("OPER", text.Substring(0, 4)); // "REPO", written as a little-endian int
				StringAssert.Contains("Rusty knife", text);
				StringAssert.DoesNotContain("Online sword", text);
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
