/*
 * Runs the batch tool as a separate process over a temporary tree holding two XMD files, one of
 * them in a subfolder, then checks the generated xmdconfig files, the depot's opened list, the
 * exit code and the output. SetUp builds a fresh tree for each test and TearDown deletes it. The
 * depot session in this process reads its connection settings from environment variables, which
 * are set only while it is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using NUnit.Framework;

namespace Tests.XMDConfigBatchTool
{
	/// <summary>XMDConfigBatchTool run on a folder of XMD files in a workspace of the depot stand-in.</summary>
	[TestFixture]
	public class XMDConfigBatchToolTests
	{
		private string temp;
		private string anims;
		private Dictionary<string, string> environment;

		[SetUp]
		public void SetUp()
		{
			// The "N" GUID gives each test its own folder, so runs never share files.
			temp = Path.Combine(Path.GetTempPath(), "xmdconfig-" + Guid.NewGuid().ToString("N"));
			anims = Path.Combine(temp, "anims");
			Directory.CreateDirectory(Path.Combine(anims, "npc"));
			// Two AnimCycle elements mean walk.xmdconfig should hold two takes, so Fps later
			// returns two values.
			File.WriteAllText(Path.Combine(anims, "walk.XMD"), "<Xmd><AnimCycle name=\"walk\" fps=\"30\"/><AnimCycle name=\"turn\"/></Xmd>");
			// The nested file shows that the tool also processes subfolders.
			File.WriteAllText(Path.Combine(anims, "npc", "idle.XMD"), "<Xmd><AnimCycle name=\"idle\"/></Xmd>");
			// The depot root lies under temp, so TearDown removes it along with the XMD files.
			environment = new Dictionary<string, string> { { "P4ROOT", Path.Combine(temp, "depot") }, { "P4CLIENT", "xmd" }, { "P4USER", "tester" } };
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(temp, true);
		}

		private int Run(string arguments, out string output)
		{
			return ProgramRunner.Run(ProgramRunner.BinPath("XMDConfigBatchTool.exe"), arguments, environment, out output);
		}

		private static string[] Fps(string config)
		{
			var document = new XmlDocument();
			document.Load(config);
			// Returns one FramesPerSecond value for each Take, in document order, or an empty
			// array if there are none.
			return document.SelectNodes("//Take/FramesPerSecond/@value").Cast<XmlNode>().Select(n => n.Value).ToArray();
		}

		[Test]
		public void CreatesAddsThenUpdatesCheckingOut()
		{
			string output;
			Assert.AreEqual(0, Run("create -fps:30 -format:mba \"" + anims + "\"", out output), output);
			string walkConfig = Path.Combine(anims, "walk.xmdconfig");
			Assert.That(File.ReadAllText(walkConfig), Does.Contain("\"walk\"").And.Contain("\"turn\""));
			Assert.IsTrue(File.Exists(Path.Combine(anims, "npc", "idle.xmdconfig")), output);

			// Copies the child's variables into this process so the depot session can reach the
			// same workspace; the finally block clears them for later tests.
			foreach (var pair in environment)
				Environment.SetEnvironmentVariable(pair.Key, pair.Value);
			try
			{
				var depot = new P4Depot.Session("127.0.0.1:1666", null, null);
				var opened = depot.Run("opened").Records.ToList();
				// Two adds, one for each XMD file found.
				Assert.That(opened.Select(r => r["action"]), Is.EqualTo(new[] { "add", "add" }), output);
				// After the submit, update must check the files out, so their action becomes edit.
				Assert.IsFalse(depot.Run("submit", "-d", "configs").Failed);

				Assert.AreEqual(0, Run("update -overwrite -fps:25 \"" + anims + "\"", out output), output);
				// The -overwrite update rewrites both takes from 30 to 25.
				Assert.That(Fps(walkConfig), Is.EqualTo(new[] { "25", "25" }));
				Assert.That(depot.Run("opened").Records.Select(r => r["action"]), Is.EqualTo(new[] { "edit", "edit" }), output);
			}
			finally
			{
				foreach (var pair in environment)
					Environment.SetEnvironmentVariable(pair.Key, null);
			}
		}

		[Test]
		public void PerforceDisabledInProjectSettingsLeavesFilesAlone()
		{
			// The tool finds its project as the folder above its bin holding project-settings.ini.
			File.WriteAllText(Path.Combine(temp, "project-settings.ini"), "[Perforce]\nDisable=true\n");
			// Placing the copy in temp/bin makes temp the folder above bin, so the ini file
			// written above is found.
			string exe = ProgramRunner.CopyProgram("XMDConfigBatchTool.exe", Path.Combine(temp, "bin"));
			ProgramRunner.CopyProgram("TraceSink.exe", Path.Combine(temp, "bin"));
			string output;
			Assert.AreEqual(0, ProgramRunner.Run(exe, "create -fps:30 \"" + anims + "\"", environment, out output), output);
			Assert.That(output, Does.Contain("Perforce has been disabled").And.Contain("SourceControl 'IsUnderSourceControl' failed."));
			Assert.IsFalse(File.Exists(Path.Combine(anims, "walk.xmdconfig")));
		}

		[Test]
		public void RejectsMissingFramesPerSecond()
		{
			string output;
			// Without -fps the tool exits with 1 and writes no config.
			Assert.AreEqual(1, Run("create -format:mba \"" + anims + "\"", out output), output);
			Assert.That(output, Does.Contain("Zero or Negative frames per second"));
			Assert.IsFalse(File.Exists(Path.Combine(anims, "walk.xmdconfig")));
		}
	}
}
