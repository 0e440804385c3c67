/*
 * Runs G2RalbetroExport.exe through its entry point on a scratch project whose Events folder holds
 * two work-unit files, one referencing the other. Each run writes one .ralbetroevent file per
 * event under ExportedRalbetroData, in folders named after work units and folders. A repeat run
 * must keep unchanged files as they are and delete the files of removed events. SetUp makes a
 * fresh GUID-named project for every test and TearDown deletes it with all its output, so tests
 * share no files.
 */
using System;
using System.IO;
using System.Reflection;
using NUnit.Framework;

namespace Tests.G2RalbetroExport
{
	[TestFixture]
	public class G2RalbetroExportTests
	{
		string m_Project;

		/// <summary>
		/// The default work unit holds a Dialog folder with Play_Hello and lists Sub with
		/// PersistMode Reference, so Sub's events come from Sub.wwu.
		/// </summary>
		const string EventsWorkUnit =
			"<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
			"<RalbetroDocument><Events><WorkUnit Name=\"Default Work Unit\" ID=\"{11111111-1111-1111-1111-111111111111}\" PersistMode=\"Standalone\"><ChildrenList>" +
			"<Folder Name=\"Dialog\" ID=\"{22222222-2222-2222-2222-222222222222}\"><ChildrenList>" +
			"<Event Name=\"Play_Hello\" ID=\"{33333333-3333-3333-3333-333333333333}\"/>" +
			"</ChildrenList></Folder>" +
			"<WorkUnit Name=\"Sub\" ID=\"{44444444-4444-4444-4444-444444444444}\" PersistMode=\"Reference\"/>" +
			"</ChildrenList></WorkUnit></Events></RalbetroDocument>";

		/// <summary>
		/// Sub.wwu holds the standalone Sub work unit with Play_Bye, under the same ID the
		/// reference uses.
		/// </summary>
		const string SubWorkUnit =
			"<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
			"<RalbetroDocument><Events><WorkUnit Name=\"Sub\" ID=\"{44444444-4444-4444-4444-444444444444}\" PersistMode=\"Standalone\"><ChildrenList>" +
			"<Event Name=\"Play_Bye\" ID=\"{55555555-5555-5555-5555-555555555555}\"/>" +
			"</ChildrenList></WorkUnit></Events></RalbetroDocument>";

		[SetUp]
		public void SetUp()
		{
			m_Project = Path.Combine(Path.GetTempPath(), "ralbetro_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(m_Project, "Events"));
			File.WriteAllText(Path.Combine(m_Project, "Events", "Default Work Unit.wwu"), EventsWorkUnit);
			File.WriteAllText(Path.Combine(m_Project, "Events", "Sub.wwu"), SubWorkUnit);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(m_Project, true);
		}

		static int Run(params string[] args)
		{
			// The assembly is loaded from the test output folder; its entry point takes the
			// argument array, and its int result is the exit code.
			var exe = Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "G2RalbetroExport.exe"));
			return (int)exe.EntryPoint.Invoke(null, new object[] { args });
		}

		static string[] ExportedFiles(string project)
		{
			var dir = Path.Combine(project, "ExportedRalbetroData");
			return Directory.GetFiles(dir, "*.ralbetroevent", SearchOption.AllDirectories);
		}

		[Test]
		public void Export_WritesOneFilePerEventUnderItsWorkUnitAndFolder()
		{
			Assert.AreEqual(0, Run(m_Project));

			var files = ExportedFiles(m_Project);
			Assert.AreEqual(2, files.Length);
			StringAssert.EndsWith(Path.Combine("Default Work Unit", "Dialog", "Play_Hello.ralbetroevent"), Array.Find(files, f => f.Contains("Play_Hello")));
			// A referenced work unit is placed below the one that references it.
			StringAssert.EndsWith(Path.Combine("Default Work Unit", "Sub", "Play_Bye.ralbetroevent"), Array.Find(files, f => f.Contains("Play_Bye")));
		}

		[Test]
		public void Export_Again_RewritesOnlyChangedAndDropsRemovedEvents()
		{
			Run(m_Project);
			var hello = Array.Find(ExportedFiles(m_Project), f => f.Contains("Play_Hello"));
			var stamp = new DateTime(2000, 1, 1);
			// Backdating Play_Hello shows whether the second run rewrote it; an unchanged event
			// must keep this time.
			File.SetLastWriteTime(hello, stamp);
			// Removing Play_Bye from Sub.wwu leaves its exported file for the next run to delete.
			File.WriteAllText(Path.Combine(m_Project, "Events", "Sub.wwu"), SubWorkUnit.Replace("<Event Name=\"Play_Bye\" ID=\"{55555555-5555-5555-5555-555555555555}\"/>", ""));

			Assert.AreEqual(0, Run(m_Project));

			Assert.AreEqual(stamp, File.GetLastWriteTime(hello));
			Assert.AreEqual(1, ExportedFiles(m_Project).Length);
		}

		[Test]
		public void WrongArgumentCount_PrintsUsage()
		{
			// With no project path the program returns exit code 1.
			Assert.AreEqual(1, Run());
		}
	}
}
