/*
 * Hides or shows paths inside "_TEST" folders according to which of three menu actions in
 * filterGroup is checked. CreateActions adds the actions to filterGroup and puts the group into
 * the tree context menu. Choosing an action calls UpdateFilter, which turns the checked action's
 * tag into a path predicate, and then refreshes the view. All three IsShown overloads reduce to
 * that predicate applied to the full path.
 */
using System;
using System.Linq;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Actions;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Properties;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Filter
{
	public class TestFilter : AbstractFilter
	{
		/// <summary>
		/// Read once, when the type initializes.
		/// </summary>
		private static readonly string USER_NAME = Environment.UserName;

		/// <summary>
		/// Null means no filtering. It stays null until UpdateFilter runs, so a new filter shows
		/// everything whatever action is checked.
		/// </summary>
		private FilterFunction filter;

		public TestFilter(AssetBrowserView parentView, TreeActions contextMenuActions) : base(parentView)
		{
			CreateActions(contextMenuActions);
		}

		public override bool IsShown(Asset asset)
		{
			return IsShown(asset.FullPath);
		}

		public override bool IsShown(AssetAbstractViewModel viewModel)
		{
			return IsShown(viewModel.FullPath);
		}

		public override bool IsShown(ResourceID resourceID)
		{
			return IsShown(PathFromResourceID(resourceID));
		}

        public TestFilterEnum Filter
        {
            get
            {
                // Single throws unless exactly one action in the group is checked.
                if (filterGroup != null && !filterGroup.Actions.IsNullOrEmpty())
                {
                    var action = filterGroup.Actions.Single(action => action.Checked);

                    return (TestFilterEnum)action.Tag;
                }
                else
                {
                    // With no group or no actions, reports showing all test folders.
                    return TestFilterEnum.ShowTestFolders;
                }
            }
            set
            {
                // Checks the first action tagged with the value and rebuilds the predicate, but
                // does not refresh the view as OnFilterChanged does.
                foreach (var action in filterGroup.Actions.Where(action => (TestFilterEnum)action.Tag == value))
                {
                    action.Checked = true;
                    UpdateFilter();
                    break;
                }
            }
        }

		public override System.Collections.Generic.IEnumerable<string> GetViewModelFilterProperties()
		{
			return new[] {"FullPath"};
		}

		protected bool IsShown(string assetPath)
		{
			return filter == null || filter(assetPath);
		}

		private void CreateActions(TreeActions contextMenuActions)
		{
			filterGroup.AddAction(
				new DelegateAction(null, "Show _TEST folders", true, Condition.True, OnFilterChanged)
				{
					Description = "Show all resources.",
					Image = Resources.Action_ShowTestFolders,
					Tag = TestFilterEnum.ShowTestFolders
				}, true
			);

			filterGroup.AddAction(
				new DelegateAction(null, "Show own _TEST folders only", true, Condition.True, OnFilterChanged)
				{
					Description = "Hide all resources in '_TEST' folders except those owned by the current user.",
					Image = Resources.Action_ShowOwnTestFolders,
					Tag = TestFilterEnum.ShowOwnTestFolders
				}, true
			);

			filterGroup.AddAction(
				new DelegateAction(null, "Hide _TEST folders", true, Condition.True, OnFilterChanged)
				{
					Description = "Hide all resources in '_TEST' folders.",
					Image = Resources.Action_HideTestFolders,
					Tag = TestFilterEnum.HideTestFolders
				}, true
			);

			contextMenuActions.TreeGroup.AddAction(filterGroup, true);
		}

		private void OnFilterChanged(RENNOTIX.Tools.ActionSystem.Action action)
		{
			UpdateFilter();
			// Refresh follows UpdateFilter so the view queries again with the new predicate.
			parentView.Refresh();
		}

		private void UpdateFilter()
		{
			switch (Filter)
			{
				case TestFilterEnum.ShowTestFolders:
					filter = null;
					break;

				case TestFilterEnum.ShowOwnTestFolders:
					// For user name U, "Maps_TEST/U/a" and "Maps_TEST" stay and
					// "Maps_TEST/other/a" is hidden. The name is matched as a prefix, so U also
					// sees "Maps_TEST/U2/a".
					filter = node => IsOwnTestSubFolder(node) || !IsAnyTestSubfolder(node);
					break;

				case TestFilterEnum.HideTestFolders:
					// Hides a folder ending in "_TEST" as well as everything under it.
					filter = node => !IsTestFolder(node) && !IsAnyTestSubfolder(node);
					break;
			}
		}

		private static bool IsTestFolder(string assetPath)
		{
			return assetPath.EndsWith("_TEST", StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsAnyTestSubfolder(string assetPath)
		{
			return assetPath.IndexOf("_TEST/", StringComparison.OrdinalIgnoreCase) != -1;
		}

		private static bool IsOwnTestSubFolder(string assetPath)
		{
			// Ordinal, case-insensitive search for "_TEST/" followed by the current user name
			// anywhere in the path.
			return assetPath.IndexOf("_TEST/" + USER_NAME, StringComparison.OrdinalIgnoreCase) != -1;
		}

		#region Nested type: FilterFunction

		public delegate bool FilterFunction(string assetPath);

		#endregion // Nested type: FilterFunction

		#region Nested type: TestFilterEnum

		public enum TestFilterEnum
		{
			ShowTestFolders,
			ShowOwnTestFolders,
			HideTestFolders
		}

		#endregion // Nested type: TestFilterEnum
	}
}
