using System;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace Tests.StatisticsDB
{
	/// <summary>
	/// Starts the statistics database (bin/statisticsdb.sh: MariaDB on 127.0.0.1:33061) in a
	/// temporary data folder for a fixture, and stops it again.
	/// </summary>
	public sealed class StatisticsDatabase : IDisposable
	{
		private readonly string folder = Path.Combine(Path.GetTempPath(), "statisticsdb-" + Guid.NewGuid().ToString("N"));

		public StatisticsDatabase()
		{
			string output;
			if (Run("start", out output) != 0)
				Assert.Fail("The statistics database did not start: " + output);
		}

		private int Run(string command, out string output)
		{
			var start = new ProcessStartInfo("bash", "\"" + Path.Combine(TestContext.CurrentContext.TestDirectory, "statisticsdb.sh") + "\" " + command)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			start.EnvironmentVariables["STATISTICSDB_DIR"] = folder;
			using (var process = Process.Start(start))
			{
				// The server the script leaves running inherits the pipes, so read only until the
				// script itself has exited.
				if (!process.WaitForExit(60000))
				{
					process.Kill();
					output = "timed out";
					return -1;
				}
				output = command;
				return process.ExitCode;
			}
		}

		public void Dispose()
		{
			string output;
			Run("stop", out output);
			try { Directory.Delete(folder, true); } catch (IOException) { }
		}
	}
}
