/*
 * Checks that MaxScriptAccess.exe, run under Mono, finds its target folder through a registry key
 * under HKLM. It should run the rig script there with the rig file and trajectory given on its
 * command line. The test writes the key, runs the exe through RunMaxScriptAccess and reads the log
 * from the test directory. The key and the rig file are removed afterwards, whether or not the
 * assertions pass.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using NUnit.Framework;

namespace Tests.MaxScriptAccess
{
	/// <summary>
	/// Runs MaxScriptAccess.exe against the Morpheme Connect stand-in (stubs/MorphemeConnect), which
	/// records each script run in morphemeConnect.log beside it.
	/// </summary>
	[TestFixture, NonParallelizable]
	public class MaxScriptAccessTests
	{
		private const string MORPHEME_KEY = "SOFTWARE\\NaturalMotion\\Morpheme Connect";

		/// <summary>
		/// Starts the exe through mono, with the test directory as its working directory, and
		/// returns its exit code. A run longer than 60 seconds is killed and fails the test, so a
		/// hung child cannot stall the suite.
		/// </summary>
		private static int RunMaxScriptAccess(string arguments)
		{
			string bin = TestContext.CurrentContext.TestDirectory;
			var start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "MaxScriptAccess.exe") + "\" " + arguments)
			{
				UseShellExecute = false,
				WorkingDirectory = bin,
			};
			// MONO_IOMAP=all makes Mono accept backslashes and mismatched case in file paths.
			start.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (var process = Process.Start(start))
			{
				if (!process.WaitForExit(60000))
				{
					process.Kill();
					Assert.Fail("MaxScriptAccess did not finish.");
				}
				return process.ExitCode;
			}
		}

		[Test]
		public void RunsTheRigScriptInMorphemeConnectFoundThroughTheRegistry()
		{
			string bin = TestContext.CurrentContext.TestDirectory;
			string rig = Path.Combine(Path.GetTempPath(), "hero.xmd");
			string log = Path.Combine(bin, "morphemeConnect.log");
			File.WriteAllText(rig, "xmd");
			// Deleting any old log first means the assertions read only this run's output;
			// File.Delete does nothing if the file is absent.
			File.Delete(log);
			try
			{
				// The test directory goes into the key's default (empty-named) value, which is the
				// folder the run is expected to use.
				using (var key = Registry.LocalMachine.CreateSubKey(MORPHEME_KEY))
					key.SetValue("", bin);
			}
			catch (Exception e) when (e is UnauthorizedAccessException || e is System.Security.SecurityException || e is IOException)
			{
				// Without write access to HKLM, the case is reported as ignored rather than
				// failed.
				Assert.Ignore("The registry cannot be written here.");
			}
			try
			{
				Assert.AreEqual(0, RunMaxScriptAccess("\"" + rig + "\" Trajectory"));
				string run = File.ReadAllText(log);
				StringAssert.Contains("create_rig.lua", run);
				StringAssert.Contains("rig=" + rig, run);
				StringAssert.Contains("trajectory=Trajectory", run);
			}
			finally
			{
				// The false argument keeps DeleteSubKeyTree from throwing when the key is already
				// gone.
				Registry.LocalMachine.DeleteSubKeyTree(MORPHEME_KEY, false);
				File.Delete(rig);
			}
		}
	}
}
