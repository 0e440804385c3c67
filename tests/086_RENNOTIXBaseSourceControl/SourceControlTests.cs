using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NUnit.Framework;
using RENNOTIX.Base.SourceControl;
using RENNOTIX.Tools.G2Utility;

namespace Tests.SourceControl
{
	/// <summary>
	/// SourceControl (SourceControlP4 over the p4dn replacement) against a depot stand-in in a temp
	/// folder. One SourceControl serves a whole process, so the fixture makes it once.
	/// </summary>
	[TestFixture]
	public class SourceControlP4Tests
	{
		private string temp;
		/// <summary>
		/// Set by AddAndSubmit for the current test: the file's local path, and that path prefixed
		/// with //depot.
		/// </summary>
		private string file;
		private string depotFile;
		private RENNOTIX.Base.SourceControl.SourceControl sourceControl;
		/// <summary>
		/// Shared by all tests and cleared before each check that reads it; it keeps only error
		/// reports.
		/// </summary>
		private readonly StringErrors errors = new StringErrors();

		private sealed class StringErrors : IErrorContext
		{
			public readonly List<string> Errors = new List<string>();
			public void ReportMessage(string sMessage) { }
			public void ReportMessage(string message, IErrorMessageOrigin origin) { }
			public void ReportWarning(string sMessage) { }
			public void ReportWarning(string message, IErrorMessageOrigin origin) { }
			public void ReportError(string sMessage) { Errors.Add(sMessage); }
			public void ReportError(string message, IErrorMessageOrigin origin) { Errors.Add(message); }
		}

		[OneTimeSetUp]
		public void OneTimeSetUp()
		{
			// A GUID-named temp folder keeps runs apart, and ws is the workspace folder the files
			// are written to.
			temp = Path.Combine(Path.GetTempPath(), "sourcecontrol-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(temp, "ws"));
			// The client name sc is the one Submit later uses to send this workspace's opened
			// files.
			Environment.SetEnvironmentVariable("P4ROOT", Path.Combine(temp, "depot"));
			Environment.SetEnvironmentVariable("P4CLIENT", "sc");
			Environment.SetEnvironmentVariable("P4USER", "tester");
			sourceControl = new RENNOTIX.Base.SourceControl.SourceControl();
		}

		[OneTimeTearDown]
		public void OneTimeTearDown()
		{
			DisposableUtil.DisposeAndNull(ref sourceControl);
			foreach (var name in new[] { "P4ROOT", "P4CLIENT", "P4USER" })
				Environment.SetEnvironmentVariable(name, null);
			Directory.Delete(temp, true);
		}

		/// <summary>Submits all files opened on a client of the depot stand-in.</summary>
		private static void Submit(string client, string description)
		{
			var depot = new P4Depot.Session("127.0.0.1:1666", null, client);
			// Submits everything opened on that client, so a test must revert files it leaves
			// opened on sc before the next AddAndSubmit.
			Assert.IsFalse(depot.Run("submit", "-d", description).Failed);
		}

		private void AddAndSubmit(string name, string text)
		{
			file = Path.Combine(temp, "ws", name);
			File.WriteAllText(file, text);
			Assert.IsTrue(RENNOTIX.Base.SourceControl.SourceControl.Instance.AddToSourceControl(new[] { file }));
			Assert.AreEqual("add", RENNOTIX.Base.SourceControl.SourceControl.Instance.GetStatus(file).action);
			Submit("sc", "first");
			depotFile = "//depot" + file;
		}

		/// <summary>Another workspace of the depot submits the next revision of the file.</summary>
		private P4Depot.Session OtherSubmits(string text)
		{
			var other = new P4Depot.Session("127.0.0.1:1666", null, "other");
			var form = other.FetchForm("client", "other");
			// The other workspace is rooted at temp/other, so its copy of the file lies under that
			// root at the depot path minus //depot/.
			form.Fields["Root"] = Path.Combine(temp, "other");
			other.SaveForm(form);
			other.Run("sync", depotFile);
			other.Run("edit", depotFile);
			File.WriteAllText(Path.Combine(temp, "other", depotFile.Substring("//depot/".Length)), text);
			Submit("other", text);
			// The session is returned so the caller can go on to open or lock the file as the
			// other workspace.
			return other;
		}

		[Test]
		public void AddCheckOutReadAndRevert()
		{
			var sc = RENNOTIX.Base.SourceControl.SourceControl.Instance;
			AddAndSubmit("a.txt", "one");

			var status = sc.GetStatus(file);
			Assert.IsTrue(status.valid);
			Assert.AreEqual(1, status.headRevision);
			Assert.AreEqual(1, status.haveRevision);
			Assert.IsFalse(status.inOurChangeList);

			bool under;
			Assert.IsTrue(sc.IsUnderSourceControl(file, out under));
			Assert.IsTrue(under);
			Dictionary<string, string> depotPaths;
			Assert.IsTrue(sc.GetDepotPaths(new[] { file }, out depotPaths));
			Assert.AreEqual(depotFile, depotPaths[file]);
			MultiMap<string, string> clientPaths;
			Assert.IsTrue(sc.GetClientPaths(new[] { depotFile }, out clientPaths));
			Assert.That(clientPaths[depotFile], Is.EqualTo(new[] { file }));

			// FailIfNotLatest passes here because the have and head revisions are both 1.
			Assert.IsTrue(sc.CheckOut(new[] { file }, GetLatestAction.FailIfNotLatest));
			Assert.IsTrue(sc.GetStatus(file).inOurChangeList);
			List<ResourceSourceControlStatus> checkedOut;
			Assert.IsTrue(sc.GetStatusOfCheckedOutFiles(out checkedOut));
			Assert.That(checkedOut.Select(s => s.clientFile), Is.EqualTo(new[] { file }));

			byte[] contents;
			Assert.IsTrue(sc.GetFileContents(depotFile, out contents));
			Assert.AreEqual("one", System.Text.Encoding.ASCII.GetString(contents));

			File.WriteAllText(file, "changed");
			// Returns true even though the edited file stays opened, since only an unchanged file
			// is reverted.
			Assert.IsTrue(sc.RevertIfUnchanged(new[] { file }));
			Assert.IsTrue(sc.GetStatus(file).inOurChangeList, "a changed file stays checked out");
			Assert.IsTrue(sc.Revert(new[] { file }));
			Assert.IsFalse(sc.GetStatus(file).inOurChangeList);
			Assert.AreEqual("one", File.ReadAllText(file));
		}

		[Test]
		public void CheckOutOfOutdatedFileAndLockHeldByOtherClient()
		{
			var sc = RENNOTIX.Base.SourceControl.SourceControl.Instance;
			AddAndSubmit("b.txt", "one");
			// The change of revision 1, later expected as the start of the change interval.
			int firstChange = sc.GetStatus(file).headChange;

			// Another workspace submits revision 2 and then opens and locks the file.
			var other = OtherSubmits("two");
			other.Run("edit", depotFile);
			other.Run("lock", depotFile);

			errors.Errors.Clear();
			// Have is 1 and head is 2, so FailIfNotLatest refuses and reports a later version.
			// GetLatestIfNotLatest then syncs the file to "two" and opens it.
			Assert.IsFalse(sc.CheckOut(new[] { file }, GetLatestAction.FailIfNotLatest, errors));
			Assert.That(errors.Errors, Has.Some.Contains("There is a later version on the server"));
			Assert.IsTrue(sc.CheckOut(new[] { file }, GetLatestAction.GetLatestIfNotLatest));
			Assert.AreEqual("two", File.ReadAllText(file));

			errors.Errors.Clear();
			// The lock belongs to the other workspace, so the status shows the file locked, but
			// not by us.
			Assert.IsFalse(sc.Lock(new[] { file }, errors));
			Assert.That(errors.Errors, Has.Some.Contains("already locked by"));
			var status = sc.GetStatus(file);
			Assert.IsTrue(status.locked == true && status.ourLock == false);

			IDictionary<string, Interval> changeLists;
			// Asking from revision 1 gives an interval that starts at its change. The revision at
			// the interval's end is 2, the other workspace's submit.
			Assert.IsTrue(sc.GetChangeLists(new Dictionary<string, int> { { depotFile, 1 } }, out changeLists));
			Assert.AreEqual(firstChange, changeLists[depotFile].Start);
			IDictionary<string, int> revisions;
			Assert.IsTrue(sc.GetRevisionInChangeList(new[] { depotFile }, changeLists[depotFile].End, out revisions));
			Assert.AreEqual(2, revisions[depotFile]);
			// Reverted so the next Submit on sc does not carry this file along.
			Assert.IsTrue(sc.Revert(new[] { file }));
		}

		[Test]
		public void FileOpenedBeforeAnotherSubmitIsResolvedAndSubmitted()
		{
			var sc = RENNOTIX.Base.SourceControl.SourceControl.Instance;
			AddAndSubmit("c.txt", "one");
			Assert.IsTrue(sc.CheckOut(new[] { file }, GetLatestAction.FailIfNotLatest));
			File.WriteAllText(file, "mine");
			OtherSubmits("two");

			var depot = new P4Depot.Session("127.0.0.1:1666", null, "sc");
			// The submit fails while the opened file is behind head revision 2.
			Assert.IsTrue(depot.Run("submit", "-d", "too early").Failed, "must resolve first");
			// GetLatest keeps the opened file's edit and leaves exactly one text resolve to do.
			Assert.IsTrue(sc.GetLatest(new[] { file }));
			Assert.AreEqual("mine", File.ReadAllText(file));
			List<ResolveRevisionTriple> triples;
			Assert.IsTrue(sc.GetTextFileResolveRevisions(out triples));
			Assert.AreEqual(1, triples.Count);
			// Marking it resolved keeps the local edit, so the submit makes revision 3 with the
			// content "mine".
			Assert.IsTrue(sc.MarkAsResolved(new[] { file }));
			Submit("sc", "mine");
			byte[] contents;
			Assert.IsTrue(sc.GetFileContents(depotFile, out contents));
			Assert.AreEqual("mine", System.Text.Encoding.ASCII.GetString(contents));
			Assert.AreEqual(3, sc.GetStatus(file).headRevision);
		}

		[Test]
		public void WritableFileThatIsNotOpenedIsNotClobbered()
		{
			var sc = RENNOTIX.Base.SourceControl.SourceControl.Instance;
			AddAndSubmit("d.txt", "one");
			OtherSubmits("two");
			// The file is made writable and edited without being opened, after the other workspace
			// has submitted revision 2.
			new FileInfo(file).IsReadOnly = false;
			File.WriteAllText(file, "local");

			errors.Errors.Clear();
			// This mode refuses to overwrite a writable file when syncing, so the checkout fails
			// and the local text survives.
			Assert.IsFalse(sc.CheckOut(new[] { file }, GetLatestAction.IfNotLockedByMeNoOverwriteIfWriteable, errors));
			Assert.That(errors.Errors, Has.Some.Contains("Can't clobber writable file"));
			Assert.AreEqual("local", File.ReadAllText(file));
		}
	}
}
