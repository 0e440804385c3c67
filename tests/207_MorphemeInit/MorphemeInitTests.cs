using System.IO;
using System.Reflection;
using NUnit.Framework;

namespace Tests.MorphemeInit
{
	[TestFixture]
	public class MorphemeInitTests
	{
		[Test]
		public void WritesThePathsFileForMorphemeConnect()
		{
			string bin = TestContext.CurrentContext.TestDirectory;
			string pathsFile = Path.Combine(Path.GetTempPath(), "F1829F5C-0F02-43e8-AEB6-874F664BA10C.txt");
			File.Delete(pathsFile);

			var main = Assembly.LoadFrom(Path.Combine(bin, "MorphemeInit.exe")).EntryPoint;
			Assert.AreEqual(0, main.Invoke(null, new object[] { new string[0] }));

			// Build path, the required root under the project folder (with a trailing separator),
			// then the optional settings that are present, in their fixed order.
			var lines = File.ReadAllLines(pathsFile);
			Assert.AreEqual(4, lines.Length);
			Assert.AreEqual(bin.TrimEnd('/', '\\'), lines[0]);
			Assert.AreEqual(Path.Combine(bin, "morpheme").Replace('/', '\\') + "\\", lines[1]);
			Assert.AreEqual("morpheme\\animations\\", lines[2]);
			Assert.AreEqual("morpheme\\rigs\\preview.mcrig", lines[3]);
		}
	}
}
