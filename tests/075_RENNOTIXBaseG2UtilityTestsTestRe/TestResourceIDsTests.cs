/*
 * Loads TestResourceIDs.exe into the test process and calls its entry point with no arguments.
 * Console.Error is captured and the current directory is set to the test folder; both are restored
 * afterwards because they are process-wide. The call must return 0, print no FAILED line and end
 * with Done.
 */
using System;
using System.IO;
using System.Reflection;
using NUnit.Framework;

namespace Tests.TestResourceIDs
{
	[TestFixture]
	public class TestResourceIDsTests
	{
		[Test]
		public void Main_ChecksTheShippedListsWithoutFailures()
		{
			string dir = TestContext.CurrentContext.TestDirectory;
			var entry = Assembly.LoadFrom(Path.Combine(dir, "TestResourceIDs.exe")).EntryPoint;
			var error = new StringWriter();
			TextWriter oldError = Console.Error;
			string oldDir = Environment.CurrentDirectory;
			try
			{
				Console.SetError(error);
				Environment.CurrentDirectory = dir;
				Assert.AreEqual(0, entry.Invoke(null, new object[] { new string[0] }));
			}
			finally
			{
				Console.SetError(oldError);
				Environment.CurrentDirectory = oldDir;
			}
			StringAssert.DoesNotContain("FAILED", error.ToString());
			StringAssert.EndsWith("Done." + Environment.NewLine, error.ToString());
		}
	}
}
