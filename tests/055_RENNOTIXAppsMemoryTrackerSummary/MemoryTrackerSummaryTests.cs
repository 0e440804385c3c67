/*
 * Runs MemoryTrackerSummary.exe under mono against the statistics database. A memory tracker
 * Server receives a stream from game.exe and dumps a snapshot on the Loaded state. The summary
 * tool then imports the dumps found by a folder pattern, and purging removes data only after the
 * exact typed confirmation. The fixture is not run in parallel; both tests use the fixed PORT and
 * the same database.
 */
using System;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Threading;
using memorytracker;
using NUnit.Framework;
using RENNOTIX.ToolsBase.Model.StatisticsDB;
using Tests.StatisticsDB;

namespace Tests.MemoryTrackerSummary
{
	/// <summary>
	/// MemoryTrackerSummary.exe importing a snapshot the tracker dumped from the game stand-in's
	/// stream into the statistics database, then purging it.
	/// </summary>
	[TestFixture, NonParallelizable]
	public class MemoryTrackerSummaryTests
	{
		private const int PORT = 15472;

		/// <summary>
		/// Does nothing for every callback; it allows reset and processing and reports the loopback
		/// address.
		/// </summary>
		private sealed class Context : IMemoryTrackerContext
		{
			public void SetTitle(string text) { }
			public void SetStatusMessage(string text) { }
			public void SetReceived(int count, ulong bytes) { }
			public void SetAvailableMemory(ulong[] available) { }
			public void SetProcessed(int count) { }
			public void OnDataChange() { }
			public void Reset() { }
			public void SuspendTree(AutoResetEvent evt) { }
			public void ResumeTree(AutoResetEvent evt) { }
			public bool AllowReset { get { return true; } }
			public bool ProcessData { get { return true; } }
			public string RemoteAddress { get { return "127.0.0.1"; } }
			public void SetProcessing(bool p) { }
		}

		/// <summary>
		/// Starts the exe from the test directory through mono and writes input as one line if
		/// given. It then closes standard input, so a tool reading it sees end of stream. The test
		/// fails if the process runs past 60 seconds; the method returns the exit code.
		/// </summary>
		private static int Run(string exe, string arguments, string input)
		{
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(TestContext.CurrentContext.TestDirectory, exe) + "\" " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
			};
			using (var process = Process.Start(start))
			{
				if (input != null)
					process.StandardInput.WriteLine(input);
				process.StandardInput.Close();
				Assert.IsTrue(process.WaitForExit(60000), exe + " did not finish.");
				return process.ExitCode;
			}
		}

		private static long Count(string table)
		{
			// Opens a new ODBC connection for each count. The table name is concatenated into the
			// SQL, and callers pass only the fixed names below.
			using (var connection = new OdbcConnection(ConnectionHelper.ConnectionString))
			using (var command = new OdbcCommand("SELECT COUNT(*) FROM " + table, connection))
			{
				connection.Open();
				return Convert.ToInt64(command.ExecuteScalar());
			}
		}

		/// <summary>
		/// A game of 90 allocations against a tracker that dumps on the Loaded state into the
		/// folder; gives the snapshot's path.
		/// </summary>
		private static string DumpSnapshot(string dumps)
		{
			Directory.CreateDirectory(dumps);
			string dump = Path.Combine(dumps, "state-Loaded-PC.mtsnapshot.gz");
			var server = new Server(new Context(), new DomainStatistics(), PORT,
				new ProcessorStartupOptions { EnableDumpOnStreamingStateChange = true, AutoDumpPath = dumps });
			try
			{
				server.Start();
				Assert.AreEqual(0, Run("game.exe", "-port " + PORT + " -allocations 90 -state Loaded", null));
				// Polls up to 300 times at 100 ms, about 30 seconds, then waits half a second
				// more. If the dump never appears, the path is still returned and the later import
				// assertions fail.
				for (int i = 0; i < 300 && !File.Exists(dump); ++i)
					Thread.Sleep(100);
				Thread.Sleep(500);
			}
			finally
			{
				// The server is stopped even when game.exe fails or the assertion throws.
				server.Stop();
			}
			return dump;
		}

		[Test]
		public void ImportsDumpedSnapshotsAndPurgesOnlyAfterTypedConfirmation()
		{
			string root = Path.Combine(Path.GetTempPath(), "memorytrackerdumps-" + Guid.NewGuid().ToString("N"));
			// The folder name Level1-1234 matches the "*-*" part of the import pattern, and the
			// dump's name matches "state-*.mtsnapshot.gz".
			string dumps = Path.Combine(root, "Level1-1234");
			DumpSnapshot(dumps);

			using (new StatisticsDatabase())
			{
				try
				{
					// Exit code 0 and one data set for the one dump.
					Assert.AreEqual(0, Run("MemoryTrackerSummary.exe", "-ao NonInteractiveMode true \"" + root + "\" \"*-*/state-*.mtsnapshot.gz\"", null));
					Assert.AreEqual(1, Count("memtracker_data_set"));
					// Two call sites (stacks), each with its symbols.
					Assert.AreEqual(2, Count("memtracker_callsites"));
					Assert.AreEqual(3, Count("memtracker_symbols"));

					// Purging everything older than tomorrow asks first.
					Assert.AreEqual(1, Run("MemoryTrackerSummary.exe", "-ao purgeOlderThan -1", "no"));
					Assert.AreEqual(1, Count("memtracker_data_set"));
					// The exact phrase lets the purge proceed, and call sites are removed along
					// with the data set.
					Assert.AreEqual(0, Run("MemoryTrackerSummary.exe", "-ao purgeOlderThan -1", "I am certain."));
					Assert.AreEqual(0, Count("memtracker_data_set"));
					Assert.AreEqual(0, Count("memtracker_callsites"));

					// A pattern that matches no file gives exit code 1.
					Assert.AreEqual(1, Run("MemoryTrackerSummary.exe", "-ao NonInteractiveMode true \"" + root + "\" \"*-*/nothing-*.gz\"", null));
				}
				finally
				{
					Directory.Delete(root, true);
				}
			}
		}

		[Test]
		public void ImportsASnapshotWhoseScopeTableLacksTheAllocationsScope()
		{
			string root = Path.Combine(Path.GetTempPath(), "memorytrackerdumps-" + Guid.NewGuid().ToString("N"));
			string dumps = Path.Combine(root, "Level1-1234");
			string dump = DumpSnapshot(dumps);
			ProcessState state = DiskStorage.LoadProcessStateFrom(dump);
			// Clearing ScopeIDs and saving over the dump gives a snapshot with an empty scope
			// table. The import below must still give the same data set and call site counts.
			state.ScopeIDs.Clear();
			DiskStorage.SaveProcessStateTo(state, dump, true);

			using (new StatisticsDatabase())
			{
				try
				{
					Assert.AreEqual(0, Run("MemoryTrackerSummary.exe", "-ao NonInteractiveMode true \"" + root + "\" \"*-*/state-*.mtsnapshot.gz\"", null));
					Assert.AreEqual(1, Count("memtracker_data_set"));
					Assert.AreEqual(2, Count("memtracker_callsites"));
				}
				finally
				{
					Directory.Delete(root, true);
				}
			}
		}
	}
}
