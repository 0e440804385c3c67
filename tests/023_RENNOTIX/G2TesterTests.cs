using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using NUnit.Framework;

namespace Tests.G2Tester
{
	/// <summary>
	/// G2Tester's PC engine test run through its Main against the engine stand-in (stubs/Engine,
	/// bin/engine.exe), which reports its scene load to TraceSink (bin/TraceSink.exe).
	/// </summary>
	[TestFixture, NonParallelizable]
	public class G2TesterTests
	{
		/// <summary>
		/// Ids of the running processes whose command line names one of the given programs.
		/// </summary>
		private static HashSet<int> ProcessesRunning(params string[] programs)
		{
			var ids = new HashSet<int>();
			foreach (var folder in Directory.GetDirectories("/proc"))
			{
				int id;
				if (!int.TryParse(Path.GetFileName(folder), out id))
					continue;
				try
				{
					var commandLine = File.ReadAllText(Path.Combine(folder, "cmdline"));
					if (programs.Any(commandLine.Contains))
						ids.Add(id);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
			return ids;
		}

		[Test]
		public void PcEngineTestPassesWhenTheEngineReportsItsSceneLoaded()
		{
			var bin = TestContext.CurrentContext.TestDirectory;
			var before = ProcessesRunning("engine.exe", "TraceSink.exe");
			try
			{
				var main = Assembly.LoadFrom(Path.Combine(bin, "G2Tester.exe")).EntryPoint;
				var result = main.Invoke(null, new object[] { new[] { "platform=pc", "testtype=engine",
					"executable=" + Path.Combine(bin, "engine.exe"), "buildid=1", "timeout=2", "-ao", "NonInteractiveMode", "true" } });

				Assert.AreEqual(0, result);
			}
			finally
			{
				foreach (var id in ProcessesRunning("engine.exe", "TraceSink.exe").Except(before))
				{
					try
					{
						Process.GetProcessById(id).Kill();
					}
					catch (Exception)
					{
					}
				}
			}
		}
	}
}
