/*
 * Checks that a console process runner whose process has already exited on its own can be
 * restarted. The shell exits with code 3 both times. Every G2Debug assert raised during the test
 * goes into a list, and that list must stay empty.
 */
using System.Collections.Generic;
using NUnit.Framework;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace Tests.G2Utility
{
	[TestFixture]
	public class ConsoleProcessRunnerTests
	{
		[Test]
		public void RestartingAfterTheProcessExitedOnItsOwnRunsItAgainWithoutAnAssert()
		{
			var asserts = new List<string>();
			G2Debug.SetAssertAction(asserts.Add);
			try
			{
				var runner = new ConsoleProcessRunner("/bin/sh", "-c \"exit 3\"");
				Assert.That(runner.Start(), Is.True);
				Assert.That(runner.WaitForExit(), Is.EqualTo(3));

				Assert.That(runner.Restart(), Is.True);
				Assert.That(runner.WaitForExit(), Is.EqualTo(3));
			}
			finally
			{
				// This runs in finally so that a failed assertion cannot leave later tests sending
				// their asserts into this list.
				G2Debug.ResetAssertAction();
			}
			Assert.That(asserts, Is.Empty);
		}
	}
}
