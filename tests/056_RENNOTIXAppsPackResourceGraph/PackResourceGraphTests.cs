/*
 * Runs the PackResourceGraph program as a separate process and checks its exit code, its printed
 * text and, in the main case, the graph file it writes. The main test copies the example project,
 * writes a one-entity scene into it, moves the copy's resource-server ports, starts
 * resourceserver.exe under mono and waits until the port accepts a TCP connection before running
 * the packer. The server is ended in a finally block whether or not the run throws. The other
 * tests need no server: they pass too few arguments or an ini file without a platform and expect
 * exit code 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.EngineResourceGraphFile;
using Tests.Resource;

namespace Tests.PackResourceGraph
{
	[TestFixture, Timeout(180000)]
	public class PackResourceGraphTests
	{
		/// <summary>
		/// Scene written to disk: a single composite entity with an empty ID, which the graph later
		/// reports as the scene entity.
		/// </summary>
		const string Scene = @"<?xml version=""1.0""?>
<EntityGraphData xmlns=""http://entityscene.example/EntitySceneVersion123.xsd"" xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xsi:schemaLocation=""http://entityscene.example/EntitySceneVersion123.xsd EntitySceneVersion123.xsd"">
  <Version>99</Version>
  <Content><CompositeEntity Name=""Scene"" Type=""$Scene"" ID="""" /></Content>
</EntityGraphData>";

		/// <summary>
		/// The scene's derived entity template is asked of the resource server, started here on a
		/// copy of the example project (its own ports); the project cannot build it, so the graph
		/// holds it as a failed root, and the scene entity, and the run reports the graph incomplete.
		/// </summary>
		[Test]
		public void Main_WritesTheGraphOfTheScene()
		{
			// Assume rather than Assert: without a built server the test is reported inconclusive,
			// not failed.
			Assume.That(File.Exists(ResourceProgramRunner.BinPath("resourceserver.exe")), "resourceserver.exe is not built");
			string project = ResourceProgramRunner.CopyExampleProject();
			try
			{
				string scene = Path.Combine(project, "assembly", "scenes", "town.entity");
				Directory.CreateDirectory(Path.GetDirectoryName(scene));
				File.WriteAllText(scene, Scene);
				string graph = Path.Combine(project, "town_pc.info.gz");
				string config = Path.Combine(project, "resource-config.ini");
				// Rewrites both port numbers in the copied config so the server started here uses
				// ports of its own; WaitForPort must poll the rewritten 15183, not 15123.
				File.WriteAllText(config, File.ReadAllText(config).Replace("15123", "15183").Replace("15124", "15184"));
				string projectOption = "-ao ProjectPath \"" + project + "\" ";

				string output;
				int exitCode;
				var info = new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao NonInteractiveMode 1 " + projectOption)
				{
					UseShellExecute = false,
					WorkingDirectory = TestContext.CurrentContext.TestDirectory,
				};
				using (Process server = Process.Start(info))
				{
					try
					{
						WaitForPort(15183);
						// Arguments in order: the project option, '-' in the ini-file slot of the
						// usage line, the scene resource, the platform, -no-global and the output
						// path.
						exitCode = ResourceProgramRunner.Run("PackResourceGraph.exe", projectOption + "- assembly:/scenes/town.entity pc -no-global \"" + graph + "\"", out output);
					}
					finally
					{
						ResourceProgramRunner.EndServer(server, project);
					}
				}

				// Exit 0 is expected even though one resource failed; the failure shows in the
				// printed text and in ErrorCount instead.
				Assert.AreEqual(0, exitCode, output);
				StringAssert.Contains("Resource graph is incomplete: 1 resources failed to load.", output);
				StringAssert.Contains("Total resource count: 1", output);
				ResourceGraphDocument document = ResourceInfoMap.Load(graph);
				Assert.AreEqual("assembly:/scenes/town.entity".AsResourceID(), document.SceneID);
				// Single() also proves there is exactly one resource: the scene's derived entity
				// template, a root that failed to build.
				ResourceNode template = document.Resources.Single();
				Assert.AreEqual("[assembly:/scenes/town.entity].pc_entitytemplate".AsResourceID(), template.ID);
				Assert.IsTrue(template.IsRoot);
				Assert.IsFalse(template.Success);
				Assert.AreEqual(EntityID.SCENE_ENTITY_ID, document.Entities.Single().ID);
				Assert.AreEqual(1, document.ErrorCount);
			}
			finally
			{
				Directory.Delete(project, true);
			}
		}

		/// <summary>
		/// Polls every 250 ms for up to 60 seconds; each attempt opens and at once closes a TCP
		/// connection, and a SocketException means nothing listens yet.
		/// </summary>
		static void WaitForPort(int port)
		{
			DateTime end = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < end)
			{
				try
				{
					using (new TcpClient("127.0.0.1", port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(250);
				}
			}
			Assert.Fail("the resource server did not listen on port {0}", port);
		}

		/// <summary>
		/// An empty command line yields the usage text; the scene with '-' and no further arguments
		/// gives Invalid Args; both exit with 1.
		/// </summary>
		[TestCase("", "SYNTAX: PackResourceGraph <.ini file> <scene resource>")]
		[TestCase("- assembly:/scenes/town.entity", "Error: Invalid Args.")]
		public void Main_RefusesMissingArguments(string arguments, string expected)
		{
			string output;
			Assert.AreEqual(1, ResourceProgramRunner.Run("PackResourceGraph.exe", arguments, out output));
			StringAssert.Contains(expected, output);
		}

		[Test]
		public void Main_NeedsThePlatformInTheIniFile()
		{
			// The ini file has a parameters section but no platform key, so the run stops with
			// exit 1 and needs no server.
			string ini = Path.GetTempFileName();
			File.WriteAllText(ini, "[parameters]\nname=town\n");
			string output;
			Assert.AreEqual(1, ResourceProgramRunner.Run("PackResourceGraph.exe", "\"" + ini + "\" assembly:/scenes/town.entity", out output));
			File.Delete(ini);
			StringAssert.Contains("Error: Missing platform.", output);
		}
	}
}
