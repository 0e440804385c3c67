/*
 * Tests the external editor setting, which checks the program path and the argument pattern. Also
 * tests the contract view model, which reads a contract file and reports issues when a refresh
 * finds the file unreadable.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Editor.Addons.ContractEditor;
using RENNOTIX.Editor.Addons.ContractEditor.ViewModels;
using RENNOTIX.Editor.Services.Online;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Threading;

namespace Tests.ContractEditor
{
	[TestFixture]
	public class ContractEditorTests
	{
		private string folder;

		[SetUp]
		public void SetUp()
		{
			folder = Path.Combine(Path.GetTempPath(), "ContractEditorTests_" + Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
		}

		[TearDown]
		public void TearDown()
		{
			Directory.Delete(folder, true);
		}

		[Test]
		public void SettingCreateChecksEditorAndArguments()
		{
			string editor = Path.Combine(folder, "editor.exe");
			File.WriteAllText(editor, "");

			Assert.IsTrue(Setting.Create(editor, "-n{1} \"{0}\"").HasSucceeded);
			Assert.IsTrue(Setting.Create(Path.Combine(folder, "missing.exe"), "{0}").HasFailed);
			// The pattern must contain the {0} file placeholder and balanced braces, and the
			// program file must exist.
			Assert.IsTrue(Setting.Create(editor, "-n{1}").HasFailed, "no file placeholder");
			Assert.IsTrue(Setting.Create(editor, "{0} {1").HasFailed, "unmatched brace");

			// {0} takes the file name, {1} the 12 and {2} the 3.
			Assert.AreEqual("c.json:12:3", Setting.GenerateArgumentString("{0}:{1}:{2}", "c.json", 12, 3));
		}

		[Test]
		public void ContractFromFileRefreshesAndReportsIssues()
		{
			SynchronizationContext previous = SynchronizationContext.Current;
			// A plain context is installed for the test, and the previous one is restored in
			// finally so other tests keep theirs.
			SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
			try
			{
				string path = Path.Combine(folder, "a.contracts.json");
				LegacyContract written = LegacyContract.CreateEmptyContract("Gamedata/Missions/paris/mission.entity", Enumerable.Empty<ResourceID>());
				Assert.IsTrue(LegacyContract.WriteContractToFile(written, path).HasSucceeded);

				var viewModel = new ContractViewModel(LegacyContract.DeserializeFile(path), new CrossThreadInvoker());
				Assert.IsFalse(viewModel.HasIssues);
				Assert.AreEqual(written.Metadata.Id, viewModel.Contract.Metadata.Id);
				// A contract read from a file is matched by that file's path.
				Assert.IsTrue(viewModel.IsViewModelFor(path));

				var changed = new List<string>();
				viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
				// The JSON is cut short, so the refresh cannot read the contract. It records
				// issues and has finished by the time Refresh returns, raising Contract, Issues
				// and HasIssues changes.
				File.WriteAllText(path, "{ \"Metadata\": ");
				viewModel.Refresh();

				Assert.IsTrue(viewModel.HasIssues);
				Assert.IsFalse(viewModel.IsRefreshing);
				CollectionAssert.IsSubsetOf(new[] { "Contract", "Issues", "HasIssues" }, changed);
			}
			finally
			{
				SynchronizationContext.SetSynchronizationContext(previous);
			}
		}
	}
}
