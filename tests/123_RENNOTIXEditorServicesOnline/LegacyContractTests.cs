/*
 * Round-trips a legacy contract through a temporary file and reads a broken contract file back,
 * checking the file name, fields and issue location the LegacyContract helpers give. Each test
 * deletes its file in a finally block, so a failing assertion leaves no file behind in the temp
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Editor.Services.Online;
using RENNOTIX.Tools.G2Utility;

namespace Tests.ServicesOnline
{
    [TestFixture]
    public class LegacyContractTests
    {
        [Test]
        public void Contract_IsWrittenAndReadBackUnderItsFriendlyName()
        {
            var contract = LegacyContract.CreateEmptyContract("[assembly:/Gamedata/Missions/paris/hokkaido/scene/mission.entity]", new[] { new ResourceID("[assembly:/bricks/a.brick].pc_entitytype") });
            contract.Metadata.Title = "Big Hit";
            // The expected name joins the paris, hokkaido and mission parts of the scene path with
            // the title, its space turned into an underscore, and ends with the contract's id and
            // the suffix passed here.
            var name = LegacyContract.FriendlyFileNameFrom(contract, ".contract.json");
            StringAssert.StartsWith("paris_hokkaido_mission_Big_Hit_", name);
            StringAssert.EndsWith(contract.Metadata.Id + ".contract.json", name);

            var file = Path.Combine(Path.GetTempPath(), name);
            try
            {
                Assert.IsFalse(LegacyContract.WriteContractToFile(contract, file).HasFailed);
                // Reading uses the same path the write used, so the id, the title and the single
                // brick must survive both steps.
                var read = LegacyContract.DeserializeFile(file);
                Assert.IsTrue(read.EditData.IsValid);
                Assert.AreEqual(contract.Metadata.Id, read.Metadata.Id);
                Assert.AreEqual("Big Hit", read.Metadata.Title);
                CollectionAssert.AreEqual(new[] { "[assembly:/bricks/a.brick].pc_entitytype" }, read.Data.Bricks);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Test]
        public void DeserializeFile_OfBrokenJsonGivesInvalidContractWithIssueLocation()
        {
            var file = Path.Combine(Path.GetTempPath(), "broken_" + Guid.NewGuid().ToString("N") + ".contract.json");
            File.WriteAllText(file, "{\n  \"Metadata\": { \"Title\": \"x\",\n  \"Id\": 12 }\n}");
            try
            {
                var read = LegacyContract.DeserializeFile(file);
                Assert.IsFalse(read.EditData.IsValid);
                var issue = read.EditData.Issues.First();
                Assert.AreEqual(file, issue.ContractPath);
                // The third line of the written text, counting from 1, is the one holding the
                // numeric Id.
                Assert.AreEqual(3, issue.LineNumber);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
