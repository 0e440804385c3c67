using System.IO;
using System.Text;
using NUnit.Framework;
using Tests.Resource;

namespace Tests.CSRunpacker
{
	[TestFixture, Timeout(120000)]
	public class CSRunpackerTests
	{
		const string TextListPacker = "TextListPacker.dll,TextListPacker.TextListPacker";

		[Test]
		public void PacksATextListOfTheExampleProject()
		{
			string project = ResourceProgramRunner.CopyExampleProject();
			try
			{
				string output;
				int exitCode = ResourceProgramRunner.Run("csrunpacker.exe", "-ao ProjectPath \"" + project + "\" " + TextListPacker
					+ " assembly:/out/greetings.pc_textlist assembly:/texts/greetings.textlist -t:pc", out output);
				Assert.AreEqual(0, exitCode, output);

				byte[] packed = File.ReadAllBytes(Path.Combine(project, "assembly", "out", "greetings.pc_textlist"));
				Assert.AreEqual("ILET", Encoding.ASCII.GetString(packed, 0, 4));
				string text = Encoding.UTF8.GetString(packed);
				StringAssert.Contains("Hello\0", text);
				StringAssert.Contains("Good bye\0", text);
			}
			finally
			{
				Directory.Delete(project, true);
			}
		}

		[Test]
		public void WrongArgumentsAndUnknownPackersFail()
		{
			string output;
			Assert.AreEqual(1, ResourceProgramRunner.Run("csrunpacker.exe", TextListPacker + " assembly:/out/a.pc_textlist", out output));
			StringAssert.Contains("Invalid command line arguments.", output);

			Assert.AreEqual(1, ResourceProgramRunner.Run("csrunpacker.exe", "TextListPacker.dll,TextListPacker.NoSuchPacker assembly:/a.x assembly:/b.y", out output));
			StringAssert.Contains("Packer not found: TextListPacker.dll,TextListPacker.NoSuchPacker", output);
		}
	}
}
