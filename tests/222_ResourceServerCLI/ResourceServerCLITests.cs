/*
 * Tests ResourceServerCLI.exe both on its own and against a live resource server. Without a
 * server, an unknown command and an empty command line must both exit with 1, and the empty one
 * must print text listing GetResourceSourceControlStatus. The second test copies the example
 * project and rewrites its ports in resource-config.ini. It then starts resourceserver.exe under
 * mono, waits until the port accepts a connection, and runs the CLI and csrunpacker with the same
 * -ao ProjectPath option. The server is always ended and the copy deleted afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using Tests.Resource;

namespace Tests.ResourceServerCLI
{
	[TestFixture, Timeout(300000)]
	public class ResourceServerCLITests
	{
		[Test]
		public void UnknownCommandsAndMissingCommandsFail()
		{
			string output;
			Assert.AreEqual(1, ResourceProgramRunner.Run("ResourceServerCLI.exe", "NoSuchCommand", out output));
			StringAssert.Contains("Unknown command 'NoSuchCommand'.", output);

			// An empty command line gets the same exit code as an unknown command, along with a
			// listing that names the commands.
			Assert.AreEqual(1, ResourceProgramRunner.Run("ResourceServerCLI.exe", "", out output));
			StringAssert.Contains("GetResourceSourceControlStatus:", output);
		}

		/// <summary>
		/// Against a resource server started on a copy of the example project (its own port):
		/// an ID goes to a path and back, the source-control status is printed, and CSRunpacker
		/// runs the resource-list packer, which loads its source through the server.
		/// </summary>
		[Test]
		public void WorksThroughARunningResourceServer()
		{

			string project = ResourceProgramRunner.CopyExampleProject();
			string config = Path.Combine(project, "resource-config.ini");
			// Moves the ports 15123 and 15124 to 15133 and 15134, so this server does not share
			// ports with servers started by the other fixtures.
			File.WriteAllText(config, File.ReadAllText(config).Replace("15123", "15133").Replace("15124", "15134"));
			string projectOption = "-ao ProjectPath \"" + project + "\" ";
			var info = new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao NonInteractiveMode 1 " + projectOption)
			{
				UseShellExecute = false,
				WorkingDirectory = TestContext.CurrentContext.TestDirectory,
			};
			// Mono's MONO_IOMAP=all makes file lookups ignore case and accept backslash
			// separators.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process server = Process.Start(info))
			{
				try
				{
					// Commands below are only run once the server accepts connections.
					WaitForPort(15133);
					string output;
					string id = "assembly:/texts/greetings.textlist";
					Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "ConvertResourceIDToFilePath " + id, out output), output);
					string path = Path.Combine(project, "assembly", "texts", "greetings.textlist");
					// Backslashes in the output are turned into slashes first, so the expected
					// path matches whichever separator the server prints.
					StringAssert.Contains(path, output.Replace('\\', '/'));

					// The reverse conversion must give back the same ID, completing the round
					// trip.
					Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "ConvertFilePathToResourceID \"" + path + "\"", out output), output);
					StringAssert.Contains(id, output);

					Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "GetResourceSourceControlStatus " + id, out output), output);
					StringAssert.Contains("haveRevision=", output);

					// csrunpacker gets the packer as assembly,type, then the target ID, the source
					// ID and the platform option -t:pc.
					Assert.AreEqual(0, ResourceProgramRunner.Run("csrunpacker.exe", projectOption + "ResourceIDCollectionPacker.dll,ResourceIDCollectionPacker.ResourceIDCollectionPacker"
						+ " assembly:/out/example.pc_resourcelist assembly:/lists/example.resourcelist -t:pc", out output), output);
					byte[] packed = File.ReadAllBytes(Path.Combine(project, "assembly", "out", "example.pc_resourcelist"));
					// The packed file is read as ASCII: it must begin with CSER and carry the ID
					// of the list referenced from the source.
					StringAssert.StartsWith("CSER", System.Text.Encoding.ASCII.GetString(packed));
					StringAssert.Contains("[assembly:/lists/other.resourcelist].pc_resourcelist", System.Text.Encoding.ASCII.GetString(packed));
				}
				finally
				{
					// The server is ended before its project copy is deleted.
					ResourceProgramRunner.EndServer(server, project);
					Directory.Delete(project, true);
				}
			}
		}

		/// <summary>
		/// Tries a TCP connect every 250 ms and closes it at once on success; only SocketException
		/// is retried, and after 60 s the test fails.
		/// </summary>
		static void WaitForPort(int port)
		{
			DateTime end = DateTime.Now.AddSeconds(60);
			while (DateTime.Now < end)
			{
				try
				{
					using (var client = new TcpClient("127.0.0.1", port))
						return;
				}
				catch (SocketException)
				{
					Thread.Sleep(250);
				}
			}
			Assert.Fail("the resource server did not listen on port {0}", port);
		}
	}
}
