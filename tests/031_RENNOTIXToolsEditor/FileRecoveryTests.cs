using System;
using System.IO;
using NUnit.Framework;

namespace Tests.Editor
{
	public partial class EditorTests
	{
		/// <summary>
		/// The recovery timer (146's FileRecovery, its interval shortened from three minutes) saves
		/// the scene with a placed entity into the recovery folder, which lies under none of the
		/// project's folders: the resource server names it through the file protocol, and the
		/// editor runs on.
		/// </summary>
		[Test]
		public void RecoveryTimerSavesTheChangedSceneAndTheEditorRunsOn()
		{
			string project = Tests.Resource.ResourceProgramRunner.CopyExampleProject();
			string data = Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid().ToString("N"));
			string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			try
			{
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
				string output = RunLua(
					"luanet.load_assembly('RENNOTIX.Tools.G2Utility')\n" +
					"luanet.load_assembly('RENNOTIX.Tools.Editor.Workspace')\n" +
					"luanet.load_assembly('editor64')\n" +
					"local ResourceID = luanet.import_type('RENNOTIX.Tools.G2Utility.ResourceID')\n" +
					"luanet.import_type('RENNOTIX.Tools.Editor.EntityActions').CreateEntityInActiveScope('Insert Selected Entity', ResourceID('assembly:/templates/example.template?/light.entitytemplate'), nil, true)\n" +
					"local recovery = luanet.import_type('RENNOTIX.Tools.Editor.Workspace.Workspace').Instance.FileRecovery\n" +
					"local flags = luanet.enum(luanet.import_type('System.Reflection.BindingFlags'), 'NonPublic, Instance')\n" +
					"recovery:GetType():GetField('timer', flags):GetValue(recovery).Interval = 500\n" +
					"Wait(3000)\n" +
					"TraceWriteLine('editor runs on')\n",
					false, project);
				StringAssert.Contains("editor runs on", output);
				string[] saved = Directory.GetFiles(Path.Combine(data, "G2_Recover"), "*.unsaved", SearchOption.AllDirectories);
				Assert.AreEqual(1, saved.Length);
				StringAssert.Contains("light.entitytemplate", File.ReadAllText(saved[0]));
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
				Directory.Delete(project, true);
				if (Directory.Exists(data))
					Directory.Delete(data, true);
			}
		}

		/// <summary>
		/// The editor starts on the recovery folder a crashed editor left (a scene with a placed
		/// light): it offers to recover it, recovers it (-exit answers the offer with its default,
		/// Yes), moves the folder to the archive and runs up to the end of its initialization.
		/// </summary>
		[Test]
		public void EditorRecoversWhatACrashedEditorLeftAndArchivesIt()
		{
			string data = Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid().ToString("N"));
			string latest = Path.Combine(data, "G2_Recover", "1_0", "Latest");
			Directory.CreateDirectory(latest);
			string scene = Path.Combine(latest, "scene.unsaved");
			File.WriteAllText(scene, "<EntityGraphData><Version>127</Version><Content>"
				+ "<Entity Name=\"Scene\" Type=\"$Scene\" ID=\"SCENE\" Parent=\"\" />"
				+ "<Entity Name=\"Light\" Type=\"[assembly:/templates/example.template?/light.entitytemplate].entitytype\" ID=\"0fd7afd1587742939dbeb7cf05272255\" Parent=\"SCENE\" />"
				+ "</Content></EntityGraphData>");
			File.WriteAllText(Path.Combine(latest, "recovery.xml"), "<Files MainFile=\"assembly:/scene.unsaved\" FinishedSaving=\"True\">"
				+ "<File ResourceID=\"assembly:/scene.unsaved\">file:" + scene + "</File></Files>");
			string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			try
			{
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
				RunEditorUntil("-exit ", null, null, "Initialization done.", "Reset.");
				Assert.IsFalse(Directory.Exists(Path.GetDirectoryName(latest)), "the recovered folder is left");
				Assert.IsTrue(Directory.Exists(Path.Combine(data, "G2_Recover", "Archive")), "the recovered folder is not archived");
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
				Directory.Delete(data, true);
			}
		}
	}
}
