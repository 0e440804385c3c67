using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;

namespace Tests.Resource
{
	/// <summary>Runs the resource programs of bin/ under Mono, and copies the example project.</summary>
	internal static class ResourceProgramRunner
	{
		public static string BinPath(string fileName)
		{
			return Path.Combine(TestContext.CurrentContext.TestDirectory, fileName);
		}

		/// <summary>A fresh copy of bin/example-project in a temporary folder.</summary>
		public static string CopyExampleProject()
		{
			string source = BinPath("example-project");
			string target = Path.Combine(Path.GetTempPath(), "example-project-" + Guid.NewGuid().ToString("N"));
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(target, file.Substring(source.Length + 1));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			return target;
		}

		/// <summary>
		/// Ends a resource server that a test started on a project copy, then, by their ids, what it
		/// started for the project (its scanner, persistent packers): they would write into the copy
		/// while it is deleted, and a scanner that has not connected yet runs on.
		/// </summary>
		public static void EndServer(Process server, string project)
		{
			if (!server.HasExited)
				server.Kill();
			server.WaitForExit();
			// Mono waits for its own children alone: these are ended until none names the project (a
			// dead one has no command line).
			int[] started;
			for (int attempt = 0; attempt < 100 && (started = Started(project)).Length > 0; attempt++, Thread.Sleep(100))
			{
				foreach (int pid in started)
				{
					try
					{
						using (Process process = Process.GetProcessById(pid))
							process.Kill();
					}
					catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
					{
					}
				}
			}
		}

		/// <summary>The running processes that name the project on their command line.</summary>
		public static int[] Started(string project)
		{
			return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(name => name.All(char.IsDigit) && CommandLine(name).Contains(Path.GetFileName(project))).Select(int.Parse).ToArray();
		}

		/// <summary>The process's command line, empty when it has ended.</summary>
		public static string CommandLine(string pid)
		{
			try
			{
				return File.ReadAllText("/proc/" + pid + "/cmdline");
			}
			catch (IOException)
			{
				return "";
			}
		}

		public static int Run(string exeName, string arguments, out string output, int timeoutMs = 60000)
		{
			var info = new ProcessStartInfo("mono", "\"" + BinPath(exeName) + "\" -ao NonInteractiveMode 1 " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				RedirectStandardInput = true,
				WorkingDirectory = TestContext.CurrentContext.TestDirectory,
			};
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var process = Process.Start(info))
			{
				process.StandardInput.Close();
				var error = process.StandardError.ReadToEndAsync();
				var read = process.StandardOutput.ReadToEndAsync();
				if (!process.WaitForExit(timeoutMs))
				{
					// Mono writes the stacks of every thread to the output on SIGQUIT, to show where it stands.
					Process.Start("kill", "-QUIT " + process.Id).WaitForExit();
					process.WaitForExit(3000);
					if (!process.HasExited)
						process.Kill();
					Assert.Fail("{0} did not end within {1} ms:\n{2}\n{3}", exeName, timeoutMs, read.Wait(5000) ? read.Result : "", error.Wait(5000) ? error.Result : "");
				}
				output = read.Result + error.Result;
				return unchecked((sbyte)process.ExitCode);
			}
		}
	}
}
