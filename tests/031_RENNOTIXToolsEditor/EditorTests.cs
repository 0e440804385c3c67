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
using Tests.Resource;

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
			RunEditorUntil("", null, null, "Initialization done.");
		}

		/// <summary>
		/// A favorite whose resource is gone brings up the modal "Favorites Missing" box at start;
		/// -exit closes the editor all the same: its close disposes the engine resync manager
		/// ("ResyncManager Reset." after "Initialization done.").
		/// </summary>
		[Test]
		public void ExitClosesTheEditorWhileABoxIsUp()
		{
			string config = Path.Combine(Path.GetTempPath(), "editor-exit-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(config, "Editor"));
			File.WriteAllText(Path.Combine(config, "Editor", "user-settings.config"),
				"<root><usersettings><settings><settingsnode name=\"FavoriteEntities\"><string>Recently Used;Favorites,modules:/gone.moduleinfo?ZGoneEntity.class;</string></settingsnode></settings><projects /></usersettings></root>");
			try
			{
				RunEditorUntil("-exit ", config, null, "Initialization done.", "Reset.");
			}
			finally
			{
				Directory.Delete(config, true);
			}
		}

		/// <summary>
		/// A saved startup layout that is not valid XML: the editor says it cannot load it and
		/// goes back to the default layout, rather than crashing.
		/// </summary>
		[Test]
		public void CorruptLayoutFileFallsBackToTheDefaultLayout()
		{
			string config = Path.Combine(Path.GetTempPath(), "editor-layout-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(config, "Editor"));
			File.WriteAllText(Path.Combine(config, "Editor", "XceedDocking.dockconfig"), "<Layout>");
			try
			{
				RunEditorUntil("", config, null, "Unable to load docking layout");
			}
			finally
			{
				Directory.Delete(config, true);
			}
		}

		/// <summary>
		/// Mono has no WPF, so the editor makes no WPF views; the View menu then has no entries for
		/// them, which would end the editor when clicked. Runs in a domain of its own (the action
		/// manager is per process).
		/// </summary>
		[Test]
		public void ViewMenuLeavesOutTheWpfViews()
		{
			var domain = AppDomain.CreateDomain("viewactions", null, new AppDomainSetup { ApplicationBase = TestContext.CurrentContext.TestDirectory });
			try
			{
				domain.DoCallBack(() =>
				{
					new G2Application(new string[0], "Tests", false, false, false);
					new RENNOTIX.Tools.ActionSystem.ActionGroup("MainMenu");
					RENNOTIX.Tools.Editor.ActionBindings.ViewActions.Initialize();
					var actions = RENNOTIX.Tools.ActionSystem.ActionManager.Instance;
					Assert.IsNotNull(actions.FindAction("View.SceneView"));
					foreach (string wpfView in new[] { "View.AssetBrowser", "View.BrickView", "View.RepositoryGroup", "View.SceneIssuesView", "View.ResourceAnalyzer" })
						Assert.IsNull(actions.FindAction(wpfView), wpfView);
				});
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}

		/// <summary>
		/// The editor's resource server goes away (ended here once the editor is up): the editor
		/// says so and ends, not through its crash handler, once its box and the shader editor's
		/// unsaved-changes question are answered (a script of the editor closes them as they come).
		/// Mono's Application.Exit disposes the main window a second time, which the editor's
		/// Dispose came through only once.
		/// </summary>
		[Test]
		public void EditorEndsWhenItsResourceServerGoesAway()
		{
			string server = Path.Combine(TestContext.CurrentContext.TestDirectory, "resourceserver.exe");
			string script = Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid() + ".lua");
			File.WriteAllText(script,
				"luanet.load_assembly('System.Windows.Forms')\n" +
				"local Application = luanet.import_type('System.Windows.Forms.Application')\n" +
				"boxCloser = luanet.import_type('System.Windows.Forms.Timer')()\n" +
				"boxCloser.Interval = 200\n" +
				"boxCloser.Tick:Add(function()\n" +
				"  local forms = Application.OpenForms\n" +
				"  for i = forms.Count - 1, 0, -1 do\n" +
				"    if forms[i].Modal then forms[i]:Close() end\n" +
				"  end\n" +
				"end)\n" +
				"boxCloser:Start()\n" +
				"TraceInfo('Test', 'Boxes are closed as they come.')\n");
			string architecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
			bool ended = false;
			try
			{
				Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", "x86");
				RunEditorUntil("-run \"" + script + "\" ", null, (editor, trace) =>
				{
					if (trace.Contains("Boxes are closed as they come.") && !ended)
						foreach (string pid in Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(name => name.All(char.IsDigit)))
							if (ResourceProgramRunner.CommandLine(pid).Contains(server))
								ended = Process.Start("kill", pid).WaitForExit(10000);
					if (trace.Contains("ResourceDatabase was disconnected"))
					{
						Assert.IsTrue(editor.WaitForExit(60000), "the editor runs on after its message");
						Assert.AreEqual(0, editor.ExitCode, "the editor ended through its crash handler");
					}
				}, "Boxes are closed as they come.", "ResourceDatabase was disconnected");
			}
			finally
			{
				Environment.SetEnvironmentVariable("PROCESSOR_ARCHITECTURE", architecture);
				File.Delete(script);
			}
		}

		/// <summary>
		/// Starts the editor (user settings in configHome when given), waits until its trace holds
		/// the texts in this order (handing each poll the editor and the trace so far), and ends it
		/// with the processes it started.
		/// </summary>
		static void RunEditorUntil(string arguments, string configHome, Action<Process, string> poll, params string[] texts)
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
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "editor64.exe") + "\" " + arguments + "-ao NonInteractiveMode 1 -ao donotlaunchengineexecutable 1")
			{
				UseShellExecute = false,
				WorkingDirectory = bin,
			};
			if (configHome != null)
				info.EnvironmentVariables["XDG_CONFIG_HOME"] = configHome;
			Process editor = Process.Start(info);
			var clients = new List<TcpClient>();
			Func<bool> seen = () =>
			{
				int at = 0;
				foreach (string text in texts)
				{
					at = received.ToString().IndexOf(text, at, StringComparison.Ordinal);
					if (at < 0)
						return false;
				}
				return true;
			};
			try
			{
				DateTime deadline = DateTime.Now.AddSeconds(150);
				var buffer = new byte[65536];
				while (DateTime.Now < deadline && !seen() && !editor.HasExited)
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
					if (poll != null)
						poll(editor, received.ToString());
					System.Threading.Thread.Sleep(100);
				}
				Assert.IsTrue(seen(), string.Join(", ", texts) + " not traced: " + (editor.HasExited ? "the editor exited with " + editor.ExitCode : "none within 150 s"));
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

		/// <summary>
		/// The help topic chooser (F1, Help.ShowHelpTopicChooser) shows its Topic column, a
		/// minimum width of 1, as wide as its list (it stayed 1 px wide, the topics unseen).
		/// </summary>
		[Test]
		public void HelpTopicChooserColumnFillsItsList()
		{
			string output = RunLuaOnExampleCopy(project =>
				FindControl +
				"luanet.load_assembly('System.Windows.Forms')\n" +
				"local forms = luanet.import_type('System.Windows.Forms.Application').OpenForms\n" +
				"chooser = luanet.import_type('System.Windows.Forms.Timer')()\n" +
				"chooser.Tick:Add(function()\n" +
				"  local dialog = forms[forms.Count - 1]\n" +
				"  if dialog:GetType().Name ~= 'HelpTopicChooserDialog' then return end\n" +
				"  chooser:Stop()\n" +
				"  local list = find(dialog, function(c) return c:GetType().Name == 'ListViewEx' end)\n" +
				"  TraceWriteLine('topic column ' .. list.Columns[0].Width .. ' of ' .. list.ClientSize.Width)\n" +
				"  dialog:Close()\n" +
				"end)\n" +
				"chooser:Start()\n" +
				"actions:ClickAction('Help.ShowHelpTopicChooser')\n");
			StringAssert.IsMatch(@"topic column ([1-9]\d+) of \1\b", output);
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
