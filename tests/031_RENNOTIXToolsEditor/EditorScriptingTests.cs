using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using NUnit.Framework;

namespace Tests.Editor
{
	public partial class EditorTests
	{
		/// <summary>
		/// "-run" hands the Lua file to the editor's ScriptManager (on x86 only), whose functions are
		/// the editor's [ScriptMethod]s: here a list from the selection and a line to the console.
		/// </summary>
		[Test]
		public void RunOptionRunsALuaFileCallingTheEditorsScriptMethods()
		{
			string output = RunLua("TraceWriteLine('selected ' .. SelectedEntities().Count .. ' of ' .. Entities().Count)", false);
			StringAssert.Contains("selected 0 of 0", output);
		}

		/// <summary>
		/// A -run script sets m_fIntensity of the example scene's Lamp to 2.5 and of a placed Light
		/// to the whole number 2 and saves: the file holds both (the 2 came as a long, and
		/// SetFloatProperty's cast to double ended the editor).
		/// </summary>
		[Test]
		public void RunScriptSetsAWholeNumberAsAFloatProperty()
		{
			string output = RunLuaOnExampleCopy(project =>
				"LoadScene('scenes/example.entity')\n" +
				"CreateEntitiesInScene({ 'assembly:/templates/example.template?/light.entitytemplate' })\n" +
				"SetFloatProperty(GetSceneEntityByName('Lamp'), 'm_fIntensity', 2.5)\n" +
				"SetFloatProperty(GetSceneEntityByName('Light'), 'm_fIntensity', 2)\n" +
				"actions:ClickAction('File.Save')\n" +
				"local saved = 'saved:'\n" +
				"for v in luanet.import_type('System.IO.File').ReadAllText('" + project + "/assembly/scenes/example.entity'):gmatch('m_fIntensity\" Type=\"System.Single\">([^<]*)') do saved = saved .. ' ' .. v end\n" +
				"TraceWriteLine(saved)\n");
			StringAssert.Contains("saved: 2.5 2\n", output);
		}

		/// <summary>
		/// Started with the engine stand-in, the editor asks it for its state as it connects; its
		/// UI thread keeps running, so a script still runs, sees the engine connected and toggles
		/// play mode on and off (Engine > Toggle Play/Stop Mode), which focuses the engine view.
		/// </summary>
		[Test]
		public void EditorStaysResponsiveWhenConnectedToTheEngineStandIn()
		{
			string output = RunLua(
				"for i = 1, 300 do\n" +
				"  local ok, connected = pcall(IsEngineConnected)\n" +
				"  if ok and connected then TogglePlayMode() TogglePlayMode() TraceWriteLine('engine connected') break end\n" +
				"  Wait(100)\n" +
				"end", true);
			StringAssert.Contains("engine connected", output);
		}

		/// <summary>
		/// The metrics viewer (116), sound services (128) and vertex painting (130) plug-ins, listed in
		/// editorsettings.xml, start and open their windows from the Tools menu.
		/// </summary>
		[Test]
		public void ListedPluginsOpenTheirWindows()
		{
			string output = RunLua(
				"luanet.load_assembly('RENNOTIX.Tools.G2Utility')\n" +
				"luanet.load_assembly('RENNOTIX.Tools.ActionSystem')\n" +
				"local actions = luanet.import_type('RENNOTIX.Tools.G2Utility.Singleton`1[[RENNOTIX.Tools.ActionSystem.ActionManager, RENNOTIX.Tools.ActionSystem]]').Instance\n" +
				"for _, name in ipairs({'Tools.MetricsViewer', 'SoundServices.SoundDefinitionsEditor', 'Tools.VertexPainting'}) do\n" +
				"  TraceWriteLine(name .. ' opened ' .. tostring(pcall(function() actions:ClickAction(name) end)))\n" +
				"end", false);
			StringAssert.Contains("Tools.MetricsViewer opened true", output);
			StringAssert.Contains("SoundServices.SoundDefinitionsEditor opened true", output);
			StringAssert.Contains("Tools.VertexPainting opened true", output);
		}

		/// <summary>
		/// Tools > Sound Services > Start, then Stop Recording Output with the engine stand-in: the
		/// engine writes the recording into the project's assembly:/Sound folder, the editor shows
		/// that folder through xdg-open (a recording one stands first on PATH here) and runs on.
		/// </summary>
		[Test]
		public void StopRecordingOutputShowsTheRecordingsFolderAndTheEditorRunsOn()
		{
			string sound = Path.Combine(TestContext.CurrentContext.TestDirectory, "example-project", "assembly", "Sound");
			string folder = Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid().ToString("N"));
			string opener = Path.Combine(folder, "xdg-open");
			Directory.CreateDirectory(folder);
			File.WriteAllText(opener, "#!/bin/sh\nprintf '%s' \"$1\" > \"$0.path\"\n");
			Process.Start("chmod", "+x " + opener).WaitForExit();
			string path = Environment.GetEnvironmentVariable("PATH");
			try
			{
				Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
				string output = RunLua(
					"luanet.load_assembly('RENNOTIX.Tools.G2Utility')\n" +
					"luanet.load_assembly('RENNOTIX.Tools.ActionSystem')\n" +
					"local actions = luanet.import_type('RENNOTIX.Tools.G2Utility.Singleton`1[[RENNOTIX.Tools.ActionSystem.ActionManager, RENNOTIX.Tools.ActionSystem]]').Instance\n" +
					"for i = 1, 300 do\n" +
					"  local ok, connected = pcall(IsEngineConnected)\n" +
					"  if ok and connected then break end\n" +
					"  Wait(100)\n" +
					"end\n" +
					"actions:ClickAction('SoundServices.StartRecordingOutput')\n" +
					"Wait(1000)\n" +
					"actions:ClickAction('SoundServices.StopRecordingOutput')\n" +
					"Wait(2000)\n" +
					"TraceWriteLine('editor runs on')", true);
				StringAssert.Contains("editor runs on", output);
				Assert.AreEqual(sound, Path.GetFullPath(File.ReadAllText(opener + ".path")));
				Assert.AreEqual(1, Directory.GetFiles(sound, "Recorded-Sound-*.wav").Length);
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
				Directory.Delete(folder, true);
				if (Directory.Exists(sound))
					Directory.Delete(sound, true);
			}
		}

		/// <summary>
		/// Runs the editor on bin with the script given by "-run" and PROCESSOR_ARCHITECTURE=x86,
		/// and returns its console output once the script has ended (it prints "script done"); a
		/// project given runs the editor on it (-ao ProjectPath), with user settings of its own.
		/// </summary>
		static string RunLua(string script, bool withEngine, string project = null)
		{
			string bin = TestContext.CurrentContext.TestDirectory;
			string file = Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid() + ".lua");
			File.WriteAllText(file, script + "\nTraceWriteLine('script done')\n");
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "editor64.exe") + "\" -run \"" + file + "\" -ao NonInteractiveMode 1"
				+ (withEngine ? "" : " -ao donotlaunchengineexecutable 1") + (project == null ? "" : " -ao ProjectPath \"" + project + "\""))
			{
				UseShellExecute = false,
				WorkingDirectory = bin,
				RedirectStandardOutput = true,
			};
			info.EnvironmentVariables["PROCESSOR_ARCHITECTURE"] = "x86";
			if (project != null)
				info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(project, "settings");
			var output = new StringBuilder();
			Process editor = Process.Start(info);
			editor.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
			editor.BeginOutputReadLine();
			try
			{
				DateTime deadline = DateTime.Now.AddSeconds(180);
				while (DateTime.Now < deadline && !editor.HasExited)
				{
					lock (output)
						if (output.ToString().Contains("script done"))
							break;
					System.Threading.Thread.Sleep(200);
				}
				lock (output)
					return output.ToString();
			}
			finally
			{
				EndWithChildren(editor);
				File.Delete(file);
			}
		}
	}
}
