/*
 * Runs Sweet's built-in plug-ins end to end through the main window's Plug-ins menu, each test on
 * its own temporary project. SetUp writes a project file with English and French, maps BOB to an
 * actor, and saves one two-line dialog through ScriptModel; TearDown deletes the whole folder.
 * RunFromPluginMenu opens that project in a new MainForm, fills PluginArguments from "key=value"
 * strings and captures what the plug-in writes to Console while its entry is clicked. Each test
 * checks that captured text, the files written, or the project reloaded from disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NUnit.Framework;
using RENNOTIX.Apps.Sweet.SweetDLL;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace Tests.Sweet
{
	/// <summary>
	/// The plug-ins compiled into Sweet, each run from the Plug-ins menu of the main window on a
	/// project with one conversation "\conversations\Test\Hello": BOB (played by Ann) says
	/// "Hello there", EVE "Good morning to you" (already recorded).
	/// </summary>
	[TestFixture]
	public class SweetPluginTests
	{
		string root;

		string ScriptPath
		{
			get { return Path.Combine(root, "Test.sweet"); }
		}

		[SetUp]
		public void SetUp()
		{
			// A GUID in "N" format (32 hex digits, no dashes) gives each test its own folder, so
			// runs never share files.
			root = Path.Combine(Path.GetTempPath(), "sweetplugins_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "conversations", "Test"));
			File.WriteAllText(ScriptPath,
				"<SweetProject><DefaultLanguage>en</DefaultLanguage><Languages>" +
				"<Language code=\"en\" name=\"English\" /><Language code=\"fr\" name=\"French\" /></Languages>" +
				"<LoganLanguages><Language code=\"fr\" name=\"French\" /></LoganLanguages>" +
				"<Actors><Actor version=\"1\" name=\"Ann\"><Character name=\"BOB\" /></Actor></Actors></SweetProject>");
			// Reads the project file just written; the conversation added to it reaches disk only
			// through SaveToFile below.
			var script = new ScriptModel(ScriptPath, new ErrorList());
			var conversation = script.AddNewConversation("Hello", "\\conversations\\Test", ConversationModel.ConversationTypeEnum.Dialog);
			var bob = conversation.AddNewDialogItem(true);
			bob.CharacterName = "BOB";
			bob.AssignTranslation("en", "Hello there", DialogItemModel.TranslationEditMode.FullChange);
			var eve = conversation.AddNewDialogItem(true);
			eve.CharacterName = "EVE";
			eve.AssignTranslation("en", "Good morning to you", DialogItemModel.TranslationEditMode.FullChange);
			// EVE's line counts as already recorded, so the stats expect 0 lines to record for EVE
			// and 1 for BOB.
			eve.AssignCustomColumnValue("IsRecorded", "True");
			script.SaveToFile(null, 0);
		}

		[TearDown]
		public void TearDown()
		{
			// The recursive delete also removes what the plug-ins wrote, such as the textlist and
			// LoganData folders.
			Directory.Delete(root, true);
		}

		/// <summary>Opens the project in Sweet's main window, clicks the plug-in and returns its console output.</summary>
		string RunFromPluginMenu(string plugin, params string[] arguments)
		{
			var output = new StringWriter();
			var console = Console.Out;
			using (var form = new MainForm())
			{
				form.OpenProject(ScriptPath);
				foreach (var argument in arguments)
				{
					// The key is the text before the first '=' and the value the text between the
					// first and second '='; "path=\conversations\Test\" gives key "path".
					form.PluginArguments[argument.Split('=')[0]] = argument.Split('=')[1];
				}
				var menu = form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "&Plug-ins");
				// Console is redirected only around the click, so output from opening the project
				// is left out; finally restores the real writer even if the plug-in throws.
				Console.SetOut(output);
				try
				{
					menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == plugin).PerformClick();
				}
				finally
				{
					Console.SetOut(console);
				}
			}
			return output.ToString();
		}

		[Test]
		public void LoganImportWritesTheBatchTranslationsIntoTheConversations()
		{
			Directory.CreateDirectory(Path.Combine(root, "LoganData", "logan"));
			File.WriteAllText(Path.Combine(root, "LoganData", "logan", "French.xml"), "<Batch><Line path=\"Hello_BOB_001\">Bonjour</Line></Batch>");
			// The server runs under mono with its URL prefix and data folder; its standard input
			// and output are redirected so the test can read its ready line and later close its
			// input.
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(TestContext.CurrentContext.TestDirectory, "LoganServer.exe") + "\" http://127.0.0.1:15707/logan/ \"" + Path.Combine(root, "LoganData") + "\"")
			{
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
			};
			// Settings.LoganServerUrl is global, so its old value is kept and put back in finally
			// for the other tests.
			string url = Settings.LoganServerUrl;
			using (var server = Process.Start(info))
			{
				try
				{
					// Blocks until the server's first output line, so the plug-in never connects
					// before the server listens.
					StringAssert.Contains("listening", server.StandardOutput.ReadLine());
					Settings.LoganServerUrl = "http://127.0.0.1:15707/logan";
					string output = RunFromPluginMenu("LoganImport", "languages=fr", "path=\\conversations\\Test\\");
					// The batch holds only Hello_BOB_001, so EVE's path is reported missing and
					// her French text stays empty.
					StringAssert.Contains("1 Logan paths were not found in the batch:  Hello_EVE_002", output);
					StringAssert.Contains("Import of 'fr' successful.", output);
				}
				finally
				{
					Settings.LoganServerUrl = url;
					// Closing standard input asks the server to end; after 5000 ms without exit it
					// is killed so no process outlives the test.
					server.StandardInput.Close();
					if (!server.WaitForExit(5000))
					{
						server.Kill();
					}
				}
			}
			// A fresh ScriptModel reads the files again, proving the import was saved and not only
			// held in memory.
			var conversation = new ScriptModel(ScriptPath, new ErrorList()).Conversations.Single();
			Assert.AreEqual("Bonjour", conversation[0].ObtainTranslation("fr"));
			Assert.IsEmpty(conversation[1].ObtainTranslation("fr"));
		}

		[Test]
		public void TextlistExportWritesOneListALanguage()
		{
			string output = RunFromPluginMenu("TextlistExport", "path=\\conversations\\Test\\");
			// Each id is conversation name, character and three-digit position, tab-separated from
			// the English text.
			CollectionAssert.AreEqual(new[] { "Hello_BOB_001\tHello there", "Hello_EVE_002\tGood morning to you" },
				File.ReadAllLines(Path.Combine(root, "textlist", "en.txt")));
			// The French list is written but empty, and each line without French text gets a
			// warning instead.
			CollectionAssert.IsEmpty(File.ReadAllLines(Path.Combine(root, "textlist", "fr.txt")));
			StringAssert.Contains("Warning: Hello: Hello_BOB_001 has no fr text.", output);
		}

		[Test]
		public void RecordingStatsCountLinesToRecordPerActorAndCharacter()
		{
			string output = RunFromPluginMenu("Recording Stats", "console=true");
			StringAssert.Contains("Ann, Total lines : 1. Lines to record : 1.", output);
			StringAssert.Contains("BOB, Total lines : 1. Lines to record : 1.", output);
			StringAssert.Contains("EVE, Total lines : 1. Lines to record : 0.", output);
		}

		[Test]
		public void WordCounterCountsTheWordsOfTheDefaultLanguage()
		{
			string output = RunFromPluginMenu("Word Counter", "console=true");
			// "Hello there" (2 words) plus "Good morning to you" (4) give the 6 words counted in
			// the default language.
			StringAssert.Contains("1 conversations loaded. 2 lines of text, for a total of 6 words.", output);
		}
	}
}
