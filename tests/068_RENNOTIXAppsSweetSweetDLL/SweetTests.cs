/*
 * Covers Sweet's core model and tools mostly without going through menus: open, edit, search,
 * save, export, reopening with a view open, speech generation, replace, template folders,
 * recording state and the file operation journal. SetUp writes a fresh project with English and
 * French and an empty "conversations\Intro" folder under a GUID-named temp folder, and each test
 * builds its conversations on it. Several tests reload the project through a new ScriptModel to
 * check what reached disk. TearDown retries the delete because background saves can still be
 * writing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Apps.Sweet.SweetDLL;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Exporter;
using RENNOTIX.Apps.Sweet.SweetDLL.Importer;
using RENNOTIX.Apps.Sweet.SweetDLL.SearchView;
using Speech = RENNOTIX.Apps.Sweet.SweetDLL.SpeechGeneration.SpeechGeneration;

namespace Tests.Sweet
{
	[TestFixture]
	public class SweetTests
	{
		string root;

		[SetUp]
		public void SetUp()
		{
			root = Path.Combine(Path.GetTempPath(), "sweettests_" + System.Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(root, "conversations", "Intro"));
			File.WriteAllText(Path.Combine(root, "Test.sweet"),
				"<SweetProject><DefaultLanguage>en</DefaultLanguage><Languages>" +
				"<Language code=\"en\" name=\"English\" /><Language code=\"fr\" name=\"French\" /></Languages></SweetProject>");
		}

		[TearDown]
		public void TearDown()
		{
			// A replace saves the script in the background (SaveScriptAsync); a delete that meets
			// its writes is tried again once they are done.
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					Directory.Delete(root, true);
					return;
				}
				catch (IOException) when (attempt < 50)
				{
					// Fifty retries of 100 ms allow about five seconds; once attempt reaches 50
					// the filter no longer matches and the IOException fails the teardown.
					System.Threading.Thread.Sleep(100);
				}
			}
		}

		string ScriptPath
		{
			get { return Path.Combine(root, "Test.sweet"); }
		}

		[Test]
		public void MainWindowOpensProjectAndConversationIsAddedEditedSearchedSavedAndExported()
		{
			using (var form = new MainForm())
			{
				form.OpenProject(ScriptPath);
				var script = form.LoadedScript;
				Assert.IsNotNull(script);
				Assert.AreEqual("Test.sweet", script.Name);

				// The folder exists only because SetUp created the directory; folders of the
				// project come from the disk.
				var intro = script.GetFolderByLogicalPath("\\conversations\\Intro");
				var conversation = script.AddNewConversation("Hello", script.GetLogicalPath(intro), ConversationModel.ConversationTypeEnum.Conversation);
				// "hello" differs from "Hello" only in case and is refused with null, so
				// conversation names are unique regardless of case.
				Assert.IsNull(script.AddNewConversation("hello", script.GetLogicalPath(intro), ConversationModel.ConversationTypeEnum.Conversation), "names are unique");
				Assert.AreSame(intro, script.GetParentFolder(conversation));
				var item = conversation.AddNewDialogItem(true);
				item.CharacterName = "BOB";
				item.AssignTranslation("en", "Hello there", DialogItemModel.TranslationEditMode.FullChange);

				// ColumnsName takes the language's display name ("English"), not its code "en".
				var searcher = new ConversationSearcher(form) { SearchString = "there", ConversationType = "All" };
				searcher.ColumnsName.Add("English");
				var found = new List<SearchResultEventArgs>();
				searcher.SearchResultEvent += (s, e) => found.Add((SearchResultEventArgs)e);
				// Results are counted right after Search returns, so all SearchResultEvent calls
				// come before it returns.
				searcher.Search();
				Assert.AreEqual(1, found.Count);
				Assert.AreSame(conversation, found[0].Conversation);

				// The edits mark the script dirty; SaveToFile clears the flag once written.
				Assert.IsTrue(script.NeedsToBeSaved);
				script.SaveToFile(null, 0);
				Assert.IsFalse(script.NeedsToBeSaved);

				// A separate model reads the saved files, so the path and text below prove the
				// round trip through disk.
				var reloaded = new ScriptModel(ScriptPath, new ErrorList());
				var reloadedConversation = reloaded.Conversations.Single();
				Assert.AreEqual("\\conversations\\Intro\\Hello", reloaded.GetLogicalPath(reloadedConversation));
				Assert.AreEqual("Hello there", reloadedConversation[0].ObtainTranslation("en"));

				string excelPath = Path.Combine(root, "export.xml");
				string error;
				// The out error is passed as the assert message, so a failed export shows its
				// reason.
				Assert.IsTrue(new ExcelScriptExporter(excelPath).ExportConversations(new[] { reloadedConversation }, out error), error);
				var reader = new ExportedExcelDocumentReader();
				// The exported file is read back; HasIssues false means the reader accepted it,
				// and ToString of the result explains any issue.
				var validation = reader.Read(excelPath);
				Assert.IsFalse(validation.HasIssues, validation.ToString());
				Assert.AreEqual("Hello", reader.OriginalConversations.Single().Name);
				Assert.IsTrue(reader.ImportedValues.Cast<string>().Contains("Hello there"));
			}
		}

		[Test, Timeout(60000)]
		public void ProjectWithActorsIsSavedAndReopenedWhileAViewIsOpen()
		{
			// Exceptions on the UI thread go to Application.ThreadException rather than failing
			// the test, so they are collected and checked after the reopen.
			var errors = new List<System.Exception>();
			System.Threading.ThreadExceptionEventHandler onError = (s, e) => errors.Add(e.Exception);
			System.Windows.Forms.Application.ThreadException += onError;
			try
			{
				using (var form = new MainForm())
				{
					form.Show();
					form.OpenProject(ScriptPath);
					var conversation = form.LoadedScript.AddNewConversation("Hello", "\\conversations\\Intro", ConversationModel.ConversationTypeEnum.Conversation);
					conversation.AddNewDialogItem(true).CharacterName = "BOB";
					var actor = new Actor { Name = "Kim" };
					actor.Characters.Add("BOB");
					// The actor mapping is saved before reopening, so the reopened project can
					// only know it from the file.
					form.LoadedScript.UpdateActors(new[] { actor });
					form.LoadedScript.SaveToFile(null, 0);
					form.ViewManager.CreateNewScriptView(conversation);
					// DoEvents lets the new view finish its queued work before the project is
					// reopened under it.
					System.Windows.Forms.Application.DoEvents();

					form.OpenProject(ScriptPath);
					System.Windows.Forms.Application.DoEvents();
					CollectionAssert.IsEmpty(errors);
					Assert.AreEqual("Hello", form.LoadedScript.Conversations.Single().Name);
					Assert.AreEqual("Kim", form.LoadedScript.FindActorForCharacter("BOB").Name);
				}
			}
			finally
			{
				// ThreadException is static, so the handler is removed even on failure to keep
				// later tests from adding to this list.
				System.Windows.Forms.Application.ThreadException -= onError;
			}
		}

		[Test]
		public void SpeechGenerationWritesAPlaceholderWaveForEachSpokenLine()
		{
			var script = new ScriptModel(ScriptPath, new ErrorList());
			var conversation = script.AddNewConversation("Hello", "\\conversations\\Intro", ConversationModel.ConversationTypeEnum.Dialog);
			var line = conversation.AddNewDialogItem(true);
			line.CharacterName = "BOB";
			line.AssignTranslation("en", "Hello there", DialogItemModel.TranslationEditMode.FullChange);
			// The first installed voice is used, so the test needs at least one voice; First
			// throws when there is none.
			var voices = new Dictionary<string, Speech.VoiceSettings> { { "BOB", new Speech.VoiceSettings(Speech.GetVoices().First().Name) } };
			var issues = new ErrorList();
			Assert.IsTrue(Speech.GenerateSpeech(script, conversation, voices, root, issues), issues.AllIssues());
			// A canonical WAV header alone is 44 bytes, so a larger file holds some sound data.
			Assert.Greater(new FileInfo(Path.Combine(root, "Hello_BOB_001.wav")).Length, 44);
		}

		[Test]
		public void SpeechGenerationGoesOnPastACharacterWithoutVoiceSettings()
		{
			var script = new ScriptModel(ScriptPath, new ErrorList());
			var conversation = script.AddNewConversation("Hello", "\\conversations\\Intro", ConversationModel.ConversationTypeEnum.Dialog);
			// EVE comes first, so the character without voice settings is met before BOB's line.
			foreach (var character in new[] { "EVE", "BOB" })
			{
				var line = conversation.AddNewDialogItem(true);
				line.CharacterName = character;
				line.AssignTranslation("en", "Hello there", DialogItemModel.TranslationEditMode.FullChange);
			}
			var voices = new Dictionary<string, Speech.VoiceSettings> { { "BOB", new Speech.VoiceSettings(Speech.GetVoices().First().Name) } };
			var issues = new ErrorList();
			// False reports EVE's missing voice, yet the loop goes on and writes BOB's file for
			// item 1.
			Assert.IsFalse(Speech.GenerateSpeech(script, conversation, voices, root, issues));
			Assert.IsTrue(File.Exists(Path.Combine(root, conversation[1].SoundFile)));
		}

		[Test]
		public void ReplaceWithMatchCaseKeepsOtherCasings()
		{
			using (var form = new MainForm())
			{
				form.OpenProject(ScriptPath);
				var conversation = form.LoadedScript.AddNewConversation("Hello", "\\conversations\\Intro", ConversationModel.ConversationTypeEnum.Conversation);
				var item = conversation.AddNewDialogItem(true);
				item.AssignTranslation("en", "There and there", DialogItemModel.TranslationEditMode.FullChange);
				var searcher = new ConversationSearcher(form) { SearchString = "there", ReplaceString = "here", MatchCase = true, ConversationType = "All" };
				searcher.ColumnsName.Add("English");
				// Replaces in item 0 of the conversation; with MatchCase only the lowercase
				// "there" matches, so "There" stays.
				searcher.ReplaceOneItem(conversation.FullPath, 0);
				Assert.AreEqual("There and here", item.ObtainTranslation("en"));
			}
		}

		[Test]
		public void FolderTreeAndTemplatesFollowTheDisk()
		{
			Directory.CreateDirectory(Path.Combine(root, "conversations", "Intro", "Town"));
			Directory.CreateDirectory(Path.Combine(root, "conversations", "Tpl", "Sub"));
			Directory.CreateDirectory(Path.Combine(root, "conversations", "Target", "Sub_Target"));
			// The template file path is derived from the Tpl folder and saved before the
			// ScriptModel is built, so its folder scan sees Tpl as a template with Target as its
			// target.
			var template = new Template(Template.MakeTemplatePathFromFolderPath(Path.Combine(root, "conversations", "Tpl")));
			template.TargetPaths.Add("\\conversations\\Target");
			Assert.IsTrue(template.Save());

			var script = new ScriptModel(ScriptPath, new ErrorList());
			var town = script.GetFolderByLogicalPath("\\conversations\\Intro\\Town");
			Assert.IsNotNull(town);
			// With true the folder itself is included, listed nearest first up to "conversations".
			Assert.AreEqual(new[] { "Town", "Intro", "conversations" }, script.GetParentFoldersRecursive(town, true).Select(f => f.Name).ToArray());
			// The ancestor comes first: the root holds Town, and the reverse is false.
			Assert.IsTrue(script.FolderIsDescendedFromFolder(script.RootFolder, town));
			Assert.IsFalse(script.FolderIsDescendedFromFolder(town, script.RootFolder));

			Assert.IsInstanceOf<TemplateRootFolder>(script.GetFolderByLogicalPath("\\conversations\\Tpl"));
			Assert.IsInstanceOf<TemplateSubFolder>(script.GetFolderByLogicalPath("\\conversations\\Tpl\\Sub"));
			var targetRoot = script.GetFolderByLogicalPath("\\conversations\\Target");
			Assert.IsInstanceOf<TemplateTargetRootFolder>(targetRoot);
			var targetSub = (TemplateTargetFolder)script.GetFolderByLogicalPath("\\conversations\\Target\\Sub_Target");
			Assert.IsInstanceOf<TemplateTargetSubFolder>(targetSub);
			// Sub_Target under the target root is matched back to Sub under the template, and
			// FindTargetItems goes the other way.
			Assert.AreSame(script.GetFolderByLogicalPath("\\conversations\\Tpl\\Sub"), script.FindTemplateFolder(targetSub));
			Assert.AreSame(targetSub, script.GetTemplate(targetSub).FindTargetItems(script, (TemplateFolder)script.GetFolderByLogicalPath("\\conversations\\Tpl\\Sub")).Single());
		}

		[Test]
		public void ALineOutsideAConversationIsNotRecorded()
		{
			var script = new ScriptModel(ScriptPath, new ErrorList());
			var conversation = script.AddNewConversation("Hello", "\\conversations\\Intro", ConversationModel.ConversationTypeEnum.Conversation);
			var item = conversation.AddNewDialogItem(true);
			item.CharacterName = "BOB";
			item.AssignTranslation("en", "Hello there", DialogItemModel.TranslationEditMode.FullChange);
			// After the delete the item belongs to no conversation, and it reports not recorded
			// just as a new DialogItemModel does.
			conversation.DeleteDialogItem(0);
			Assert.IsFalse(item.IsRecorded("English"));
			Assert.IsFalse(new DialogItemModel().IsRecorded("English"));
		}

		[Test]
		public void FileOperationJournalDropsDeletionsOfSavedFilesAndKnowsMoveTargets()
		{
			var journal = new FileOperationJournal();
			Assert.IsFalse(journal.HasOperations());
			journal.AddDeleteFileOperation("a.wwu");
			journal.AddDeleteFileOperation("b.wwu");
			var other = new FileOperationJournal();
			other.AddMoveFileOperation("c.wwu", "d.wwu");
			journal.AddOperations(other);
			// "A.WWU" removes the deletion of "a.wwu", so paths are compared without case; the
			// move merged from the other journal stays.
			journal.RemoveDeleteFileOperations(new[] { "A.WWU" });
			CollectionAssert.AreEqual(new[] { "b.wwu" }, journal.FileDeletions.ToArray());
			// Only the move's destination counts as referenced, not its source.
			Assert.IsTrue(journal.FilePathIsReferencedByMoveTo("d.wwu"));
			Assert.IsFalse(journal.FilePathIsReferencedByMoveTo("c.wwu"));
		}
	}
}
