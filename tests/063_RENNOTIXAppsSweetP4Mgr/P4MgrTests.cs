using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using RENNOTIX.Apps.Sweet.P4Mgr;

namespace Tests.SweetP4Mgr
{
	/// <summary>P4Mgr over the P4API replacement, against a fresh depot stand-in in a temp folder.</summary>
	[TestFixture]
	public class P4MgrTests
	{
		private string temp;
		/// <summary>
		/// P4ROOT as it was before the test, null if it was unset; TearDown writes it back so the
		/// temp depot does not outlive the test.
		/// </summary>
		private string oldRoot;

		[SetUp]
		public void SetUp()
		{
			temp = Path.Combine(Path.GetTempPath(), "p4mgr-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(temp, "ws"));
			oldRoot = Environment.GetEnvironmentVariable("P4ROOT");
			Environment.SetEnvironmentVariable("P4ROOT", Path.Combine(temp, "depot"));
		}

		[TearDown]
		public void TearDown()
		{
			Environment.SetEnvironmentVariable("P4ROOT", oldRoot);
			Directory.Delete(temp, true);
		}

		[Test]
		public void CreateClientAddSubmitEditAndPrint()
		{
			using (var mgr = new P4Mgr("127.0.0.1:1666", "tester", "ws"))
			{
				string root = Path.Combine(temp, "ws");
				// The view '//depot/... //ws/...' maps the whole depot onto the workspace root, so
				// root/a.txt becomes //depot/a.txt.
				var fields = mgr.Clientspec.FormatClientData("ws", "tester", "", root, "test", null, null, new List<string> { "//depot/... //ws/..." });
				Assert.IsTrue(mgr.Clientspec.Create(fields, null, true), "the workspace was made on first use");
				Assert.IsTrue(mgr.Connect(false, true));

				string file = Path.Combine(root, "a.txt");
				File.WriteAllText(file, "one");
				// Changelist numbers come back as int but P4Mgr takes them as strings, hence
				// ToString throughout.
				int change = mgr.Changelists.CreatePendingChangelist("first");
				Assert.IsTrue(mgr.Files.Add(change.ToString(), file));
				Assert.IsTrue(mgr.Files.IsOpenForAdd(file));
				Assert.IsTrue(mgr.Changelists.Submit(change.ToString(), true));
				Assert.AreEqual(change.ToString(), mgr.Changelists.LastSubmitted);
				Assert.IsTrue(mgr.Files.FileExistsInPerforce(file));
				Assert.AreEqual("//depot/a.txt", mgr.Files.ConvertLocalToP4Path(file));

				// A null changelist is passed here, and SubmitDefault then submits the edit as the
				// second revision.
				Assert.IsTrue(mgr.Files.Edit(null, file));
				Assert.IsTrue(mgr.Files.IsOpenForEdit(file));
				File.WriteAllText(file, "two");
				Assert.IsTrue(mgr.Changelists.SubmitDefault("second", false));
				Assert.IsTrue(mgr.Files.IsSynchedToHead(file));

				string printed = Path.Combine(temp, "a1.txt");
				// Revision 1 still prints 'one' after revision 2 wrote 'two', and the history
				// holds both revisions.
				Assert.IsTrue(mgr.Files.RetrieveFileRevision("//depot/a.txt", 1, printed));
				Assert.AreEqual("one", File.ReadAllText(printed));
				Assert.AreEqual(2, mgr.Files.RevisionHistory(file).Count);
			}
		}

		[Test]
		public void FreshDepotMakesTheWorkspaceOnFirstUse()
		{
			// No client spec is created: the 'fresh' workspace must be made on first use, and Add
			// of a file in the ws folder still succeeds.
			using (var mgr = new P4Mgr("127.0.0.1:1666", "tester", "fresh"))
			{
				Assert.IsTrue(mgr.IsConnected);
				string file = Path.Combine(temp, "ws", "new.txt");
				File.WriteAllText(file, "new");
				Assert.IsTrue(mgr.Files.Add(null, file));
				Assert.IsTrue(mgr.Files.IsOpenForAdd(file));
			}
		}

		[Test]
		public void ConnectToServerOffThisMachineFails()
		{
			using (var mgr = new P4Mgr("perforce.example:1668", "tester", "ws"))
			{
				Assert.IsFalse(mgr.Connect(false, false));
				Assert.That(mgr.Errors, Has.Member("Unable to connect to perforce.example:1668. Check server and port!"));
			}
		}

		[Test]
		public void ClientIsCreatedWithTheSuppliedView()
		{
			using (var mgr = new P4Mgr("127.0.0.1:1666", "tester", "ws"))
			{
				string root = Path.Combine(temp, "ws");
				Assert.IsTrue(mgr.Clientspec.Create(mgr.Clientspec.FormatClientData("ws", "tester", "", root, "test", null, null, new List<string> { "//depot/game/... //ws/..." }), null, true));
				Assert.IsTrue(mgr.Connect(false, true));
				// The view maps //depot/game/... onto the root, so root/a.txt maps to
				// //depot/game/a.txt.
				Assert.AreEqual("//depot/game/a.txt", mgr.Files.ConvertLocalToP4Path(Path.Combine(root, "a.txt")));
			}
		}

		[Test]
		public void ConnectAfterDisconnectConnectsAgain()
		{
			using (var mgr = new P4Mgr("127.0.0.1:1666", "tester", "ws"))
			{
				mgr.Disconnect();
				Assert.IsTrue(mgr.Connect(false, true));
				Assert.IsTrue(mgr.IsConnected);
			}
		}

		[Test]
		public void EditOfFileNotInDepotFailsAndRevertedChangeCanBeDeleted()
		{
			using (var mgr = new P4Mgr("127.0.0.1:1666", "tester", "ws"))
			{
				string root = Path.Combine(temp, "ws");
				// An empty view list; Edit of a file never submitted must fail, while Add of the
				// same file works.
				Assert.IsTrue(mgr.Clientspec.Create(mgr.Clientspec.FormatClientData("ws", "tester", "", root, "test", null, null, new List<string>()), null, true));
				Assert.IsTrue(mgr.Connect(false, true));
				string file = Path.Combine(root, "b.txt");
				File.WriteAllText(file, "b");
				Assert.IsFalse(mgr.Files.Edit(null, file));
				int change = mgr.Changelists.CreatePendingChangelist("pending");
				Assert.IsTrue(mgr.Files.Add(change.ToString(), file));
				Assert.AreEqual(1, mgr.Changelists.GetOpenedFiles(change.ToString(), null, true).Count);
				Assert.IsTrue(mgr.Files.Revert(null, file));
				// After the revert the changelist has no open files and the query returns null,
				// not an empty list; the empty changelist can then be deleted, after which
				// describing it gives null.
				Assert.IsNull(mgr.Changelists.GetOpenedFiles(change.ToString(), null, true));
				Assert.IsTrue(mgr.Changelists.DeleteChangelist(change.ToString()));
				Assert.IsNull(mgr.Changelists.DescribeChangelist(change.ToString()));
			}
		}

		[Test]
		public void PendingAndSubmittedChangelistsExist()
		{
			using (var mgr = new P4Mgr("127.0.0.1:1666", "tester", "ws"))
			{
				string root = Path.Combine(temp, "ws");
				Assert.IsTrue(mgr.Clientspec.Create(mgr.Clientspec.FormatClientData("ws", "tester", "", root, "test", null, null, new List<string> { "//depot/... //ws/..." }), null, true));
				Assert.IsTrue(mgr.Connect(false, true));
				string file = Path.Combine(root, "c.txt");
				File.WriteAllText(file, "c");
				int submitted = mgr.Changelists.CreatePendingChangelist("submitted");
				Assert.IsTrue(mgr.Files.Add(submitted.ToString(), file));
				Assert.IsTrue(mgr.Changelists.Submit(submitted.ToString(), true));
				int pending = mgr.Changelists.CreatePendingChangelist("pending");

				Assert.IsTrue(mgr.Changelists.Exists(submitted.ToString()), "submitted changelist");
				Assert.IsTrue(mgr.Changelists.Exists(pending.ToString()), "pending changelist");
				// pending + 1 is one past the newest changelist created here, so no changelist by
				// that number exists yet.
				Assert.IsFalse(mgr.Changelists.Exists((pending + 1).ToString()), "unknown changelist");
			}
		}
	}
}
