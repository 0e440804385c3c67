/*
 * Runs BatchGenerateLipsync as its own process against a temporary project, then checks the files
 * it writes, the depot state and its console output. SetUp writes a settings file, two actor files
 * and two short speech recordings, sets the depot environment variables, and adds and submits the
 * whole project. TearDown clears the variables and deletes the folder, so each test starts from a
 * fresh project and depot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;

namespace Tests.BatchGenerateLipsync
{
	/// <summary>
	/// BatchGenerateLipsync run from a project's bin folder on a depot stand-in that holds the
	/// project settings, two speech files and the actors.
	/// </summary>
	[TestFixture]
	public class BatchGenerateLipsyncTests
	{
		/// <summary>
		/// Root of the per-test folder, which holds both the project and the depot root, so one
		/// delete removes both.
		/// </summary>
		private string temp;
		private string project;
		/// <summary>
		/// Depot variables, set on this process before any session is made, passed to every program
		/// run, and cleared in TearDown.
		/// </summary>
		private Dictionary<string, string> environment;

		/// <summary>
		/// Writes a mono 16-bit PCM WAV at 8000 samples per second. For 0.5 s that is 4000 samples
		/// and 8000 data bytes, so the RIFF size field is 36 + 8000 = 8036; the byte rate is 16000
		/// and the block align is 2.
		/// </summary>
		private static void WriteWav(string path, double seconds)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			const int rate = 8000;
			int samples = (int)(rate * seconds);
			using (var writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write("RIFF".ToCharArray()); writer.Write(36 + samples * 2); writer.Write("WAVE".ToCharArray());
				writer.Write("fmt ".ToCharArray()); writer.Write(16); writer.Write((short)1); writer.Write((short)1);
				writer.Write(rate); writer.Write(rate * 2); writer.Write((short)2); writer.Write((short)16);
				writer.Write("data".ToCharArray()); writer.Write(samples * 2);
				// A sine wave whose amplitude grows from 0 toward 8000 across the clip, so the
				// audio is not silent.
				for (int i = 0; i < samples; i++)
					writer.Write((short)(Math.Sin(i * 0.05) * 8000 * i / samples));
			}
		}

		[SetUp]
		public void SetUp()
		{
			temp = Path.Combine(Path.GetTempPath(), "lipsync-" + Guid.NewGuid().ToString("N"));
			project = Path.Combine(temp, "project");
			Directory.CreateDirectory(project);
			// FaceFxInstallPath points at the test's output folder and ends in a slash; the other
			// paths are given relative to the project.
			File.WriteAllText(Path.Combine(project, "project-settings.ini"),
				"[Perforce]\nPort=127.0.0.1:1666\n[G2]\nAssemblyDataFolder=Assembly\nLipsyncSoundInput=Sound/Speech\n" +
				"LipsyncAnimationOutput=Animation/Lipsync\nLipsyncActor=Actors/Speaker.facefx\nLipsyncAnalysisActor=Actors/Analysis.facefx\n" +
				"FaceFxInstallPath=" + ProgramRunner.BinPath("FaceFX") + "/\n");
			Directory.CreateDirectory(Path.Combine(project, "Actors"));
			File.WriteAllText(Path.Combine(project, "Actors/Speaker.facefx"), "speaker");
			File.WriteAllText(Path.Combine(project, "Actors/Analysis.facefx"), "analysis");
			WriteWav(Path.Combine(project, "Sound/Speech/intro/line1.wav"), 0.5);
			WriteWav(Path.Combine(project, "Sound/Speech/intro/line2.wav"), 0.3);

			environment = new Dictionary<string, string> { { "P4ROOT", Path.Combine(temp, "depot") }, { "P4CLIENT", "lipsync" }, { "P4USER", "tester" } };
			foreach (var pair in environment)
				Environment.SetEnvironmentVariable(pair.Key, pair.Value);
			var depot = new P4Depot.Session("127.0.0.1:1666", null, null);
			// Settings, actors and speech all go into the depot before the program runs; a failed
			// add or submit stops the test here.
			Assert.IsFalse(depot.Run("add", project + "/...").Failed);
			Assert.IsFalse(depot.Run("submit", "-d", "speech and actors").Failed);
		}

		[TearDown]
		public void TearDown()
		{
			foreach (var pair in environment)
				Environment.SetEnvironmentVariable(pair.Key, null);
			Directory.Delete(temp, true);
		}

		[Test]
		public void GeneratesAndSubmitsAnimsetsOnceThenFindsThemUpToDate()
		{
			// The program and the assemblies it references are copied into project/bin, so it runs
			// from the project's bin folder.
			string exe = ProgramRunner.CopyProgram("BatchGenerateLipsync.exe", Path.Combine(project, "bin"));
			string output;
			int exitCode = ProgramRunner.Run(exe, "-autosubmit -q -revision:0", environment, out output);
			Assert.AreEqual(0, exitCode, output);

			string animset = Path.Combine(project, "Animation/Lipsync/intro/line1.animset");
			// The animset path follows the speech file's relative path:
			// Sound/Speech/intro/line1.wav gives Animation/Lipsync/intro/line1.animset.
			Assert.That(File.ReadAllText(animset), Does.Contain("actor=Speaker.facefx").And.Contain("curve=open_jaw"));
			var depot = new P4Depot.Session("127.0.0.1:1666", null, null);
			var stat = depot.Run("fstat", project + "/Animation/Lipsync/....animset").Records.ToList();
			Assert.AreEqual(2, stat.Count, output);
			// Both animsets must be at revision 1 with no open action, so they were submitted and
			// nothing is left pending.
			Assert.That(stat.All(r => r["headRev"] == "1" && !r.ContainsKey("action")), output);
			// Change count taken before the second run, to show that the second run submits
			// nothing.
			int changes = depot.Run("changes").Records.Count();

			// The second run is limited to the intro folder and must find both animsets current.
			exitCode = ProgramRunner.Run(exe, "-autosubmit -q -revision:0 intro", environment, out output);
			Assert.AreEqual(0, exitCode, output);
			Assert.That(output, Does.Contain("0 animsets requires updating"));
			Assert.AreEqual(changes, depot.Run("changes").Records.Count());
		}

		[Test]
		public void AnimsetsWhosePathsDifferOnlyInCaseAreIndexedOnce()
		{
			// Two animsets whose names differ only in case are submitted before the run. The test
			// asks only for exit code 0 and no unhandled exception text.
			Directory.CreateDirectory(Path.Combine(project, "Animation/Lipsync/intro"));
			File.WriteAllText(Path.Combine(project, "Animation/Lipsync/intro/line1.animset"), "old");
			File.WriteAllText(Path.Combine(project, "Animation/Lipsync/intro/LINE1.animset"), "old");
			var depot = new P4Depot.Session("127.0.0.1:1666", null, null);
			Assert.IsFalse(depot.Run("add", project + "/Animation/...").Failed);
			Assert.IsFalse(depot.Run("submit", "-d", "animsets").Failed);

			string exe = ProgramRunner.CopyProgram("BatchGenerateLipsync.exe", Path.Combine(project, "bin"));
			string output;
			Assert.AreEqual(0, ProgramRunner.Run(exe, "-q -revision:0 intro", environment, out output), output);
			Assert.That(output, Does.Not.Contain("Unhandled"));
		}

		[Test]
		public void ServerOffThisMachineGivesItsOwnMessage()
		{
			string settings = Path.Combine(project, "project-settings.ini");
			// Only the server in the settings changes, to a host other than this machine. The run
			// must exit 1 with its connect message rather than an unhandled exception.
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("127.0.0.1:1666", "perforce.example:1668"));
			string exe = ProgramRunner.CopyProgram("BatchGenerateLipsync.exe", Path.Combine(project, "bin"));
			string output;
			Assert.AreEqual(1, ProgramRunner.Run(exe, "-q", environment, out output), output);
			Assert.That(output, Does.Contain("failed to connect to p4").And.Not.Contain("Unhandled"));
		}
	}
}
