using System.IO;
using System.Xml;
using NUnit.Framework;
using Tests.EntityModel;
using Tests.Resource;

namespace Tests.UpgradeSceneVersions
{
	[TestFixture, Timeout(120000)]
	public class UpgradeSceneVersionsTests
	{
		[Test]
		public void UpgradeWritesTheCurrentVersionBesideAnOldScene()
		{
			// The program's ResourceDatabase starts the resource server (part 221) when none answers.
			Assume.That(File.Exists(ResourceProgramRunner.BinPath("resourceserver.exe")), "resourceserver.exe is not built");
			string project = ResourceProgramRunner.CopyExampleProject();
			try
			{
				string scene = Path.Combine(project, "assembly", "scenes", "old.entity");
				Directory.CreateDirectory(Path.GetDirectoryName(scene));
				File.WriteAllText(scene, SceneUpgradeTests.Version99Scene);
				Directory.CreateDirectory(Path.Combine(project, "G2Dist"));
				File.Copy(ResourceProgramRunner.BinPath("G2Dist/EntitySceneVersion123.xsd"), Path.Combine(project, "G2Dist", "EntitySceneVersion123.xsd"));

				string output;
				int exitCode = ResourceProgramRunner.Run("UpgradeSceneVersions.exe", "-ao ProjectPath \"" + project + "\" findlowestversion upgrade", out output);
				Assert.AreEqual(0, exitCode, output);
				StringAssert.Contains("Lowest file version of entity files is 99", output);

				var upgraded = new XmlDocument();
				upgraded.Load(scene + ".upgraded");
				Assert.AreEqual("127", upgraded.DocumentElement["Version"].InnerText);
				Assert.AreEqual(3, upgraded.DocumentElement["Content"].ChildNodes.Count);
			}
			finally
			{
				Directory.Delete(project, true);
			}
		}

		[Test]
		public void WithoutACommandOnlyUsageIsPrintedAndBadArgumentsFail()
		{
			string output;
			Assert.AreEqual(0, ResourceProgramRunner.Run("UpgradeSceneVersions.exe", "", out output));
			StringAssert.Contains("Usage:", output);

			Assert.AreEqual(1, ResourceProgramRunner.Run("UpgradeSceneVersions.exe", "minVersion:+5 detect", out output));
			StringAssert.Contains("Invalid version number for minVersion option : +5", output);
			Assert.AreEqual(1, ResourceProgramRunner.Run("UpgradeSceneVersions.exe", "minVersion:500", out output));
			Assert.AreEqual(1, ResourceProgramRunner.Run("UpgradeSceneVersions.exe", "upgrad", out output));
			StringAssert.Contains("Invalid command line argument : upgrad", output);
		}
	}
}
