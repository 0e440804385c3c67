/*
 * Runs the IniFileScrambler program through its entry point, reached from the assembly that holds
 * ProtectedIniFileUtils. A readable file is rewritten in place behind a [Scrambled] header line
 * with exit code 0. A missing argument or a missing file gives exit code 1.
 */
using System.IO;
using System.Linq;
using System.Text;
using IniFileScrambler;
using NUnit.Framework;

namespace Tests.IniFileScrambler
{
	[TestFixture]
	public class IniFileScramblerTests
	{
		static int RunMain(params string[] args)
		{
			return (int)typeof(ProtectedIniFileUtils).Assembly.EntryPoint.Invoke(null, new object[] { args });
		}

		[Test]
		public void Main_ScramblesTheFileInPlace()
		{
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "ab");

			Assert.AreEqual(0, RunMain(path));

			byte[] expected = Encoding.UTF8.GetBytes("[Scrambled]\r\n")
				.Concat(new byte[] { 0x5e, 0xf6, 174, 29, 136, 191 }).ToArray();
			Assert.AreEqual(expected, File.ReadAllBytes(path));
			File.Delete(path);
		}

		[Test]
		public void Main_FailsWithoutArgumentOrFile()
		{
			Assert.AreEqual(1, RunMain());
			Assert.AreEqual(1, RunMain(Path.Combine(Path.GetTempPath(), "no-such-file.ini")));
		}
	}
}
