using System;
using System.Diagnostics;
using System.IO;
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
					process.Kill();
					Assert.Fail("{0} did not end within {1} ms:\n{2}", exeName, timeoutMs, read.Wait(5000) ? read.Result : "");
				}
				output = read.Result + error.Result;
				return unchecked((sbyte)process.ExitCode);
			}
		}
	}
}
