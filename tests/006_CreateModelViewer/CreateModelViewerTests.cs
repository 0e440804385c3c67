/*
 * Drives CreateModelViewer.exe end to end under mono. A copied example project gets its own
 * resource server ports, a work folder with engine.ini and a one-node graph.info, and a running
 * resource server. The CLI then loads the graph's text list into that server. The viewer tool runs
 * in the work folder, and the test checks the copied text list source, the engine.ini with viewer
 * lines added after the original ones, and the copied user settings file. WaitForPort holds back
 * the CLI call until the server accepts connections, and Run gathers the child's output for
 * failure messages.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using NUnit.Framework;
using Tests.Resource;

namespace Tests.CreateModelViewer
{
	[TestFixture, Timeout(300000)]
	public class CreateModelViewerTests
	{
		/// <summary>
		/// Polls by opening and closing a TCP connection, pausing 250 ms after each refusal, for up
		/// to 60 seconds; a SocketException means nothing listens yet.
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

		static int Run(string folder, string arguments, out string output)
		{
			var info = new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("CreateModelViewer.exe") + "\" -ao NonInteractiveMode 1 " + arguments)
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				WorkingDirectory = folder,
			};
			using (var process = Process.Start(info))
			{
				// Stderr is read asynchronously while stdout is read to its end, so the child is
				// not left blocked writing to one pipe while the other is drained.
				var error = process.StandardError.ReadToEndAsync();
				output = process.StandardOutput.ReadToEnd();
				Assert.IsTrue(process.WaitForExit(120000), output);
				output += error.Result;
				return process.ExitCode;
			}
		}

		/// <summary>
		/// From a graph holding a packed text list, the viewer folder gets the files of the working
		/// folder in bin (engine.ini with the viewer settings added to [application]) and the text
		/// list's source, found through the resource server's packed dependencies.
		/// </summary>
		[Test]
		public void Main_GathersTheSourcesOfTheGraphsResourcesAndTheViewerSettings()
		{
			string project = ResourceProgramRunner.CopyExampleProject();
			string work = Path.Combine(project, "work");
			string viewer = Path.Combine(project, "viewer");
			try
			{
				string config = Path.Combine(project, "resource-config.ini");
				// Rewrites both ports in the copied config; the first of them is the port
				// WaitForPort polls below.
				File.WriteAllText(config, File.ReadAllText(config).Replace("15123", "15193").Replace("15124", "15194"));
				File.WriteAllText(Path.Combine(project, "_settings-user-noperforce.xml"), "<Settings />");
				Directory.CreateDirectory(work);
				File.WriteAllText(Path.Combine(work, "engine.ini"), "[application]\nRESOURCE_PATH=runtime\n");
				File.WriteAllText(Path.Combine(work, "graph.info"), "<ResourceGraph Version=\"11\"><Node ID=\"[assembly:/texts/greetings.textlist].pc_textlist\" IsRoot=\"true\" Success=\"true\" DataSize=\"10\" PackTime=\"00:00:00\" /></ResourceGraph>");
				string projectOption = "-ao ProjectPath \"" + project + "\" ";
				var info = new ProcessStartInfo("mono", "\"" + ResourceProgramRunner.BinPath("resourceserver.exe") + "\" -ao NonInteractiveMode 1 " + projectOption)
				{
					UseShellExecute = false,
					WorkingDirectory = TestContext.CurrentContext.TestDirectory,
				};
				string output;
				int exitCode;
				using (Process server = Process.Start(info))
				{
					try
					{
						WaitForPort(15193);
						// The text list must load through the server before the viewer runs, since
						// the viewer finds the list's source through what the server holds.
						Assert.AreEqual(0, ResourceProgramRunner.Run("ResourceServerCLI.exe", projectOption + "LoadResource [assembly:/texts/greetings.textlist].pc_textlist", out output), output);
						exitCode = Run(work, projectOption + "graph.info \"" + viewer + "\"", out output);
					}
					finally
					{
						// Ends the server even when the CLI or the viewer fails, and before any
						// assertion, so the process is gone before the project folder is deleted.
						ResourceProgramRunner.EndServer(server, project);
					}
				}

				Assert.AreEqual(0, exitCode, output);
				FileAssert.AreEqual(Path.Combine(project, "assembly", "texts", "greetings.textlist"), Path.Combine(viewer, "assembly", "texts", "greetings.textlist"));
				string engineIni = File.ReadAllText(Path.Combine(viewer, "bin", "engine.ini"));
				// Carriage returns are dropped so the check holds for either line ending; the two
				// original lines must come first, with the scene line right after them.
				StringAssert.StartsWith("[application]\nRESOURCE_PATH=runtime\nMENU_SCENES=assembly:/common/modelviewer/modelviewer.entity\n", engineIni.Replace("\r", ""));
				StringAssert.Contains("[Hitman5]", engineIni);
				Assert.IsTrue(File.Exists(Path.Combine(viewer, "settings-user-noperforce.xml")));
			}
			finally
			{
				Directory.Delete(project, true);
			}
		}
	}
}
