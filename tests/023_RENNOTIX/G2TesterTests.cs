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
		/// Ids of the processes this one started whose command line names one of the given programs.
		/// </summary>
		private static HashSet<int> ChildProcesses(params string[] programs)
		{
			var ids = new HashSet<int>();
			var self = Process.GetCurrentProcess().Id.ToString();
			foreach (var folder in Directory.GetDirectories("/proc"))
			{
				int id;
				if (!int.TryParse(Path.GetFileName(folder), out id))
					continue;
				try
				{
					var commandLine = File.ReadAllText(Path.Combine(folder, "cmdline"));
					var stat = File.ReadAllText(Path.Combine(folder, "stat"));
					var parent = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1];
					if (parent == self && programs.Any(commandLine.Contains))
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
			try
			{
				var main = Assembly.LoadFrom(Path.Combine(bin, "G2Tester.exe")).EntryPoint;
				var result = main.Invoke(null, new object[] { new[] { "platform=pc", "testtype=engine",
					"executable=" + Path.Combine(bin, "engine.exe"), "buildid=1", "timeout=2", "-ao", "NonInteractiveMode", "true" } });

				Assert.AreEqual(0, result);
			}
			finally
			{
				foreach (var id in ChildProcesses("engine.exe", "TraceSink.exe"))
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

		/// <summary>
		/// The memory run (in a process of its own) dumps into MemoryTrackerDumps/&lt;scene&gt;-&lt;build&gt;
		/// of its current folder; the engine stand-in sends no tracking data, so the run then fails
		/// with the code's message.
		/// </summary>
		[Test]
		public void PcEngineMemoryRunDumpsIntoTheFolderOfItsSceneAndBuild()
		{
			string dumps = Tests.Resource.ResourceProgramRunner.BinPath("MemoryTrackerDumps");
			try
			{
				string output;
				Assert.AreEqual(1, Tests.Resource.ResourceProgramRunner.Run("G2Tester.exe", "platform=pc testtype=engine executable=engine.exe buildid=1 timeout=2 memorytracker=true scene=assembly:/Scenes/Town/Town_Main.entity", out output, 120000), output);
				StringAssert.Contains("No data obtained from memory tracker", output);
				Assert.IsTrue(Directory.Exists(Path.Combine(dumps, "Town-1")), output);
			}
			finally
			{
				if (Directory.Exists(dumps))
					Directory.Delete(dumps, true);
			}
		}

		/// <summary>
		/// The remote tests without credentials (implicit authentication) and without the optional
		/// args= ask psexec (a script standing in for it) for the current user's session, start the
		/// engine in it, and end with exit code 1 when psexec does not start it.
		/// </summary>
		[Test]
		public void RemoteEngineTestsWithoutCredentialsOrArgumentsUseTheCurrentUsersSessionAndFailWhenTheEngineDoesNotStart()
		{
			string folder = Path.Combine(Path.GetTempPath(), "g2tester-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string psexec = Path.Combine(folder, "psexec.exe");
				File.WriteAllText(psexec, "#!/bin/sh\necho \"$*\" >> \"" + folder + "/args\"\ncase \"$*\" in *\"query session\"*) echo SID:2; sleep 1;; esac\n");
				Process.Start("chmod", "+x \"" + psexec + "\"").WaitForExit();
				foreach (string testType in new[] { "remoteengine", "remoteengineperformance" })
				{
					string output;
					Assert.AreEqual(1, Tests.Resource.ResourceProgramRunner.Run("G2Tester.exe", "platform=pc testtype=" + testType + " remote-executable=C:/game remote-host=testhost psexecpath=" + folder + " buildid=1 timeout=1", out output, 120000), testType + ":\n" + output);
					StringAssert.Contains(" -i 2 ", output, testType);
					StringAssert.Contains("Starting remote engine test", output, testType);
					StringAssert.Contains("Failed to launch engine.", output, testType);
				}
				StringAssert.Contains(Environment.UserName + "\\s+(\\d+)", File.ReadAllText(Path.Combine(folder, "args")));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
