/*
 * Loads ProjectPathStress.exe from the test folder and runs its parameterless entry point, passing
 * when no exception escapes.
 */
using System.IO;
using System.Reflection;
using NUnit.Framework;

namespace Tests.ProjectPathStress
{
	[TestFixture]
	public class ProjectPathStressTests
	{
		[Test]
		public void Main_ReadsProjectPathConcurrentlyToTheEnd()
		{
			var entry = Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "ProjectPathStress.exe")).EntryPoint;

			Assert.DoesNotThrow(() => entry.Invoke(null, null));
		}
	}
}
