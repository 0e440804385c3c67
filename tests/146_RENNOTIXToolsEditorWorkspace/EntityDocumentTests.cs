/*
 * Runs two renames inside one BeginCommand/EndCommand pair on the active document. Exactly one
 * root transaction must begin and end, still open between the renames and already closed when the
 * end event fires. Afterwards the document counts as modified and unsaved but keeps the name
 * Untitled.
 */
using NUnit.Framework;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using Tests.EditorModel;

namespace Tests.EditorWorkspace
{
	[TestFixture]
	public class EntityDocumentTests
	{
		[Test]
		public void CommandsOnTheActiveDocumentRunInOneRootTransactionAndMarkItModified()
		{
			EntityDocument document = EntityDocument.CreateNewDocument();
			try
			{
				document.Activate();
				Entity lamp = SceneModelTests.AddLamp(document.SceneEntity, "Lamp");
				int begun = 0, ended = 0;
				document.RootTransactionBegun += d => begun++;
				document.RootTransactionEnded += d => { Assert.IsFalse(document.IsTransactionInProgress); ended++; };

				CommandManager.BeginCommand("Rename twice");
				CoreEntityCommands.RenameEntity(lamp, "Torch");
				CoreEntityCommands.RenameEntity(lamp, "Candle");
				Assert.IsTrue(document.IsTransactionInProgress);
				CommandManager.EndCommand();

				Assert.AreEqual(1, begun);
				Assert.AreEqual(1, ended);
				Assert.IsTrue(document.IsUnsaved);
				Assert.IsTrue(document.IsModified);
				Assert.AreEqual("Untitled", document.Name);
			}
			finally
			{
				// Runs even when an assertion fails, so neither the command context nor the
				// document outlives the test.
				CommandManager.DestroyCommandContext();
				document.Dispose();
			}
		}
	}
}
