using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using NUnit.Framework;

namespace Tests
{
	/// <summary>Starts a program of bin/ as its own process under Mono, bounded in time.</summary>
	internal static class ProgramRunner
	{
		public static string BinPath(string fileName)
		{
			return Path.Combine(TestContext.CurrentContext.TestDirectory, fileName);
		}

		public static int Run(string exePath, string arguments, IDictionary<string, string> environment, out string output, int timeoutMs = 120000)
		{
			var info = new ProcessStartInfo("mono", "\"" + exePath + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				RedirectStandardInput = true,
				WorkingDirectory = Path.GetDirectoryName(exePath),
			};
			if (environment != null)
			{
				foreach (var pair in environment)
					info.EnvironmentVariables[pair.Key] = pair.Value;
			}
			using (var process = Process.Start(info))
			{
				process.StandardInput.Close();
				var error = process.StandardError.ReadToEndAsync();
				output = process.StandardOutput.ReadToEnd();
				if (!process.WaitForExit(timeoutMs))
				{
					process.Kill();
					Assert.Fail("{0} did not end within {1} ms:\n{2}", exePath, timeoutMs, output);
				}
				output += error.Result;
				// The exit status of a process holds one byte, so -1 reads back as 255.
				return unchecked((sbyte)process.ExitCode);
			}
		}

		/// <summary>Copies a program of bin/ and the assemblies it loads from bin/ into a folder.</summary>
		public static string CopyProgram(string exeName, string folder)
		{
			Directory.CreateDirectory(folder);
			var pending = new Stack<string>();
			var done = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			pending.Push(BinPath(exeName));
			while (pending.Count > 0)
			{
				string file = pending.Pop();
				if (!done.Add(Path.GetFileName(file)))
					continue;
				File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
				foreach (var reference in Assembly.LoadFile(file).GetReferencedAssemblies())
				{
					string dll = BinPath(reference.Name + ".dll");
					if (File.Exists(dll))
						pending.Push(dll);
				}
			}
			return Path.Combine(folder, exeName);
		}
	}
}
