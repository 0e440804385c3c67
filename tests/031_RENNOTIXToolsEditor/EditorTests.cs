using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NUnit.Framework;
using RENNOTIX.Tools.Editor.CommandLineTools;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TraceViewer;

namespace Tests.Editor
{
	[TestFixture]
	public partial class EditorTests
	{
		const int TraceSinkPort = 15200;

		/// <summary>
		/// The editor runs as its own process (it connects to a resource server, which it starts if
		/// none runs). The test reads the editor's trace, as the trace sink's stand-in or, when a
		/// trace sink already runs, as one of its viewers, and waits for "Initialization done.":
		/// main window, plug-in services, views and the new empty scene are then in place.
		/// </summary>
		[Test]
		public void EditorStartsUpToInitializationDone()
		{
			var received = new StringBuilder();
			TcpListener listener = new TcpListener(IPAddress.Loopback, TraceSinkPort);
			TraceSinkListener viewer = null;
			try
			{
				listener.Start();
			}
			catch (SocketException)
			{
				listener = null;
				viewer = new TraceSinkListener(IPAddress.Loopback);
				Assert.IsTrue(viewer.IsConnected, "a trace sink holds the port but takes no viewers");
			}
			string bin = TestContext.CurrentContext.TestDirectory;
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "editor64.exe") + "\" -ao NonInteractiveMode 1 -ao donotlaunchengineexecutable 1")
			{
				UseShellExecute = false,
				WorkingDirectory = bin,
			};
			Process editor = Process.Start(info);
			var clients = new List<TcpClient>();
			try
			{
				DateTime deadline = DateTime.Now.AddSeconds(150);
				var buffer = new byte[65536];
				while (DateTime.Now < deadline && !received.ToString().Contains("Initialization done.") && !editor.HasExited)
				{
					if (listener != null && listener.Pending())
						clients.Add(listener.AcceptTcpClient());
					foreach (TcpClient client in clients.Where(c => c.Available > 0))
					{
						int read = client.GetStream().Read(buffer, 0, buffer.Length);
						received.Append(Encoding.Default.GetString(buffer, 0, read));
					}
					if (viewer != null)
					{
						foreach (TraceMessage message in viewer.RetrieveMessages())
							received.AppendLine(message.Body);
					}
					System.Threading.Thread.Sleep(100);
				}
				StringAssert.Contains("Initialization done.", received.ToString(), editor.HasExited ? "the editor exited with " + editor.ExitCode : "no start within 150 s");
			}
			finally
			{
				clients.ForEach(c => c.Close());
				if (listener != null)
					listener.Stop();
				if (viewer != null)
					viewer.Dispose();
				EndWithChildren(editor);
			}
		}

		[Test]
		public void ToolContainsMacroFindsMacrosInFileNameAndArguments()
		{
			var tool = new CommandLineTools.Tool(CommandLineTools.ToolType.LaunchTool, "Tools", "Viewer",
				"$(ProjectPath)/viewer.exe", "-scene $(SceneID)", new List<ResourceID>());

			Assert.IsTrue(CommandLineToolsMacroExpander.ToolContainsMacro(tool, CommandLineToolsMacroExpander.Macro.ProjectPath));
			Assert.IsTrue(CommandLineToolsMacroExpander.ToolContainsMacro(tool, CommandLineToolsMacroExpander.Macro.SceneID));
			Assert.IsFalse(CommandLineToolsMacroExpander.ToolContainsMacro(tool, CommandLineToolsMacroExpander.Macro.SceneName));
		}

		/// <summary>
		/// Ends the process and the processes it started (the resource server and its children),
		/// found through the parent ids in /proc before the process goes.
		/// </summary>
		static void EndWithChildren(Process process)
		{
			List<string> pids = Directory.GetDirectories("/proc")
				.Select(Path.GetFileName)
				.Where(name => name.All(char.IsDigit))
				.ToList();
			// The resource server's own children (scanner, packer) go too.
			var family = new List<int> { process.Id };
			for (int i = 0; i < family.Count; i++)
				family.AddRange(pids.Where(pid => ParentOf(pid) == family[i]).Select(int.Parse));
			family.Reverse();
			foreach (int pid in family)
			{
				try
				{
					using (Process p = Process.GetProcessById(pid))
					{
						p.Kill();
						p.WaitForExit(10000);
					}
				}
				catch (ArgumentException)
				{
				}
				catch (InvalidOperationException)
				{
				}
			}
		}

		static int ParentOf(string pid)
		{
			try
			{
				// /proc/<pid>/stat: "pid (name) state ppid ..."; the name may hold spaces.
				string stat = File.ReadAllText("/proc/" + pid + "/stat");
				string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
				return int.Parse(fields[1]);
			}
			catch (IOException)
			{
				return -1;
			}
		}
	}
}
