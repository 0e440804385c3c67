/*
 * Runs the UpgradeSceneVersions program against copies of the example project. The two upgrade
 * tests each start a resource server on a port pair of their own through RunAgainstServer, which
 * rewrites the project's config, waits for the port to accept a connection, runs each command and
 * then ends the server. The last test runs the program alone with no arguments or bad ones. Every
 * test that copies a project deletes it again in finally.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using NUnit.Framework;
using Tests.EntityModel;
using Tests.Resource;

namespace Tests.UpgradeSceneVersions
{
	[TestFixture, Timeout(120000)]
	public class UpgradeSceneVersionsTests
	{
		[Test]
		public void UpgradeWritesTheCurrentVersionBesideAnOldScene()
		{
			// Assume marks the test inconclusive, not failed, when the server program has not been
			// built.
			Assume.That(File.Exists(ResourceProgramRunner.BinPath("resourceserver.exe")), "resourceserver.exe is not built");
			string project = ResourceProgramRunner.CopyExampleProject();
			try
			{
				string scene = Path.Combine(project, "assembly", "scenes", "old.entity");
				Directory.CreateDirectory(Path.GetDirectoryName(scene));
				File.WriteAllText(scene, SceneUpgradeTests.Version99Scene);

				// Both commands go in one argument string, so they run in a single program run,
				// and its output must report the version 99 of the scene written above.
				string output = RunAgainstServer(project, 15195, "findlowestversion upgrade");
				StringAssert.Contains("Lowest file version of entity files is 99", output);

				var upgraded = new XmlDocument();
				// The upgraded scene is written beside the old one, with the .upgraded suffix
				// added to its name.
				upgraded.Load(scene + ".upgraded");
				Assert.AreEqual("127", upgraded.DocumentElement["Version"].InnerText);
				Assert.AreEqual(3, upgraded.DocumentElement["Content"].ChildNodes.Count);
			}
			finally
			{
				Directory.Delete(project, true);
			}
		}

		[Test]
		public void CreateChangelistKeepsANewerDepotRevision()
		{
			Assume.That(File.Exists(ResourceProgramRunner.BinPath("resourceserver.exe")), "resourceserver.exe is not built");
			string project = ResourceProgramRunner.CopyExampleProject();
			// These are set on this test process itself and cleared again in finally, so later
			// tests don't see them.
			Environment.SetEnvironmentVariable("P4ROOT", project + "-depot");
			Environment.SetEnvironmentVariable("P4CLIENT", "upgrader");
			try
			{
				// The local file stays at revision 1 while the depot holds a newer revision 2.
				string scene = Path.Combine(project, "assembly", "scenes", "old.entity");
				Directory.CreateDirectory(Path.GetDirectoryName(scene));
				File.WriteAllText(scene, SceneUpgradeTests.Version99Scene);
				var depot = new P4Depot.Session("127.0.0.1:1666", null, "upgrader");
				depot.Run("add", scene);
				depot.Run("submit", "-d", "first");
				depot.Run("edit", scene);
				File.WriteAllText(scene, SceneUpgradeTests.Version99Scene.Replace(">True<", ">False<"));
				depot.Run("submit", "-d", "second");
				// Syncing to #1 puts the first content (>True<) back on disk while the depot head
				// still holds >False<.
				depot.Run("sync", scene + "#1");

				// Two commands here mean two program runs in turn, and each of them must exit with
				// 0.
				string output = RunAgainstServer(project, 15193, "upgrade", "createChangelist");
				// If the file holds >False< after the run, revision 2 was taken over the local
				// revision 1; the output is shown as the failure message.
				StringAssert.Contains(">False<", File.ReadAllText(scene), output);
			}
			finally
			{
				Environment.SetEnvironmentVariable("P4ROOT", null);
				Environment.SetEnvironmentVariable("P4CLIENT", null);
				Directory.Delete(project, true);
				Directory.Delete(project + "-depot", true);
			}
		}

		/// <summary>
		/// Runs UpgradeSceneVersions with each command, each expected to exit with 0, and gives the
		/// last output. The program talks to a resource server (part 221) of the project; one it
		/// spawned itself would keep the output pipe open, so the server is started here on a port of
		/// its own.
		/// </summary>
		static string RunAgainstServer(string project, int port, params string[] commands)
		{
			string config = Path.Combine(project, "resource-config.ini");
			// The values 15123 and 15124 become port and port + 1, so 15195 gives 15195/15196 and
			// 15193 gives 15193/15194, and the servers of the two tests never share a port.
			File.WriteAllText(config, File.ReadAllText(config).Replace("15123", port.ToString()).Replace("15124", (port + 1).ToString()));
			string projectOption = "-ao ProjectPath \"" + project + "\" ";
			string output = null;
			var info = new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao NonInteractiveMode 1 " + projectOption) { UseShellExecute = false };
			using (Process server = Process.Start(info))
			{
				try
				{
					// Polls every 250 ms for up to 240 tries, about a minute; if the port never
					// opens, the loop just ends and the commands run anyway.
					for (int attempt = 0; attempt < 240 && !Listening(port); attempt++)
						Thread.Sleep(250);
					foreach (string command in commands)
						Assert.AreEqual(0, ResourceProgramRunner.Run("UpgradeSceneVersions.exe", projectOption + command, out output), output);
				}
				finally
				{
					ResourceProgramRunner.EndServer(server, project);
				}
			}
			return output;
		}

		/// <summary>
		/// Opens a connection and closes it at once; a refused connect raises SocketException and
		/// counts as not listening.
		/// </summary>
		static bool Listening(int port)
		{
			try
			{
				using (new TcpClient("127.0.0.1", port))
					return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		[Test]
		public void WithoutACommandOnlyUsageIsPrintedAndBadArgumentsFail()
		{
			string output;
			Assert.AreEqual(0, ResourceProgramRunner.Run("UpgradeSceneVersions.exe", "", out output));
			StringAssert.Contains("Usage:", output);

			Assert.AreEqual(1, ResourceProgramRunner.Run("UpgradeSceneVersions.exe", "minVersion:+5 detect", out output));
			StringAssert.Contains("Invalid version number for minVersion option : +5", output);
			Assert.AreEqual(1, ResourceProgramRunner.Run("UpgradeSceneVersions.exe", "minVersion:500", out output));
			Assert.AreEqual(1, ResourceProgramRunner.Run("UpgradeSceneVersions.exe", "upgrad", out output));
			StringAssert.Contains("Invalid command line argument : upgrad", output);
		}
	}
}
