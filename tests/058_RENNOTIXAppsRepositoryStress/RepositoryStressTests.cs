/*
 * Runs RepositoryStress.exe with a record count of 25 and expects exit 0 plus a success line each
 * for creating, writing and reading them; a count that is not a number gives exit code -2.
 */
using NUnit.Framework;

namespace Tests.RepositoryStress
{
	[TestFixture]
	public class RepositoryStressTests
	{
		[Test]
		public void CreatesWritesAndReadsRecords()
		{
			string output;
			string exe = ProgramRunner.BinPath("RepositoryStress.exe");
			Assert.AreEqual(0, ProgramRunner.Run(exe, "-ao NonInteractiveMode true 25", null, out output), output);
			Assert.That(output, Does.Contain("Creating 25 Records SUCCEEDED").And.Contain("Writing 25 Records SUCEEDED").And.Contain("Reading 25 Records SUCEEDED"));

			Assert.AreEqual(-2, ProgramRunner.Run(exe, "-ao NonInteractiveMode true many", null, out output), output);
		}
	}
}
