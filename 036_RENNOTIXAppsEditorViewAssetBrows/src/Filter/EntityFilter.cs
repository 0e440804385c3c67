/*
 * Restricts the asset tree by path prefix, using exclude and include lists read from the editor
 * settings for either the project or the personal profile, or shows everything. Three radio
 * actions tagged with the enum values are added to the tree context menu; picking one calls
 * UpdateFilter, which reloads the prefix lists for the checked action and sets the filter
 * delegate, then the parent view is refreshed. Each IsShown overload reduces its input to a path
 * string and asks that delegate. Until UpdateFilter first runs the delegate is null and everything
 * is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Actions;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Properties;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Filter
{
	public class EntityFilter : AbstractFilter
	{
		public enum EntityFilterEnum
		{
			ProjectFilter,
			PersonalFilter,
			NoFilter
		};

		public delegate bool FilterFunction(string path);

		public EntityFilter(AssetBrowserView parentView, TreeActions contextMenuActions) : base(parentView)
		{
			CreateActions(contextMenuActions);
		}
		public EntityFilterEnum Filter
		{
			get
			{
				// Reads the enum from the Tag of the checked action; Single throws if no action or
				// more than one is checked. With no actions it reports ProjectFilter.
				if (this.filterGroup != null && !filterGroup.Actions.IsNullOrEmpty())
				{
					var act = this.filterGroup.Actions.Single(action => action.Checked);
					return (EntityFilterEnum)act.Tag;
				}

				return EntityFilterEnum.ProjectFilter;
			}
			set
			{
				// Checks only the first action with a matching tag and reloads the filter lists
				// but does not refresh the view; a value with no matching action changes nothing.
				foreach (var action in this.filterGroup.Actions.Where(action => (EntityFilterEnum)action.Tag == value))
				{
					action.Checked = true;
					UpdateFilter();
					break;
				}
			}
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
		public override IEnumerable<string> GetViewModelFilterProperties()
		{
			return new[] { "FullPath" };
		}
		/// <summary>
		/// A null delegate means NoFilter or no filter chosen yet, so every path passes.
		/// </summary>
		protected bool IsShown(string assetPath)
		{
			return this.filter == null || this.filter(assetPath);
		}

		#region Private Methods
		private void CreateActions(TreeActions contextMenuActions)
		{
			this.filterGroup.AddAction(new DelegateAction(null, "Use Project Filter", true, Condition.True, OnFilterChanged)
			{
				Description = "Use project settings to filter entity list",
				Image = Resources.Action_HideTestFolders,
				Tag = EntityFilterEnum.ProjectFilter
			}, true);
			this.filterGroup.AddAction(new DelegateAction(null, "Use Personal Filter", true, Condition.True, OnFilterChanged)
			{
				Description = "Use personal settings to filter entity list",
				Image = Resources.Action_ShowOwnTestFolders,
				Tag = EntityFilterEnum.PersonalFilter
			}, true);
			this.filterGroup.AddAction(new DelegateAction(null, "No Filter", true, Condition.True, OnFilterChanged)
			{
				Description = "No filters on the entity list",
				Image = Resources.Action_ShowTestFolders,
				Tag = EntityFilterEnum.NoFilter
			}, true);
			contextMenuActions.TreeGroup.AddAction(this.filterGroup, true);
		}
		private void OnFilterChanged(RENNOTIX.Tools.ActionSystem.Action action)
		{
			UpdateFilter();
			this.parentView.Refresh();
		}
		/// <summary>
		/// Each case first rebuilds the prefix lists, then installs the delegate that reads them.
		/// </summary>
		private void UpdateFilter()
		{
			switch (this.Filter)
			{
				case EntityFilterEnum.NoFilter:
					NoFilter();
					this.filter = null;
					break;
				case EntityFilterEnum.ProjectFilter:
					ProjectFilter();
					this.filter = IsEntityFilterMatch;
					break;
				case EntityFilterEnum.PersonalFilter:
					PersonalFilter();
					this.filter = IsEntityFilterMatch;
					break;
			}
		}
		/// <summary>
		/// Case-insensitive prefix test where includes override excludes: with excluded "Ent/Test"
		/// and included "Ent/Test/Shared", "ent/test/shared/a" is shown, "Ent/Test/b" is hidden,
		/// and "Ent/Other" is shown.
		/// </summary>
		private bool IsEntityFilterMatch(string node)
		{
			return 	!this.excludedTypePaths.Any(x => node.StartsWith(x, StringComparison.OrdinalIgnoreCase)) ||
					this.includedTypePaths.Any(x => node.StartsWith(x, StringComparison.OrdinalIgnoreCase));
		}
		/// <summary>
		/// Replaces both lists from the ProjectFilter settings nodes, turning dotted Path
		/// attributes into slash paths, e.g. "Ent.Test" becomes "Ent/Test"; nodes without
		/// attributes are skipped.
		/// </summary>
		private void ProjectFilter()
		{
			this.excludedTypePaths.Clear();
			var editorSetting = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
			foreach (var nodeList in editorSetting.GetEditorSettingsNodes("/Settings/ProjectFilter/ExcludeType"))
			{
				foreach (XmlNode node in nodeList.Nodes)
				{
					if (node.Attributes != null)
					{
						this.excludedTypePaths.Add(node.Attributes["Path"].Value.Replace('.', '/'));
					}
				}
			}
			this.includedTypePaths.Clear();	
			foreach (var nodeList in editorSetting.GetEditorSettingsNodes("/Settings/ProjectFilter/IncludeType"))
			{
				foreach (XmlNode node in nodeList.Nodes)
				{
					if (node.Attributes != null)
					{
						this.includedTypePaths.Add(node.Attributes["Path"].Value.Replace('.', '/'));
					}
				}
			}
		}
		/// <summary>
		/// Same steps as ProjectFilter but reads the PersonalFilter settings nodes.
		/// </summary>
		private void PersonalFilter()
		{
			this.excludedTypePaths.Clear();
			var editorSetting = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
			foreach (var nodeList in editorSetting.GetEditorSettingsNodes("/Settings/PersonalFilter/ExcludeType"))
			{
				foreach (XmlNode node in nodeList.Nodes)
				{
					if (node.Attributes != null)
					{
						this.excludedTypePaths.Add(node.Attributes["Path"].Value.Replace('.', '/'));
					}
				}
			}
			this.includedTypePaths.Clear();
			foreach (var nodeList in editorSetting.GetEditorSettingsNodes("/Settings/PersonalFilter/IncludeType"))
			{
				foreach (XmlNode node in nodeList.Nodes)
				{
					if (node.Attributes != null)
					{
						this.includedTypePaths.Add(node.Attributes["Path"].Value.Replace('.', '/'));
					}
				}
			}
		}
		/// <summary>
		/// Empties both lists; UpdateFilter also clears the delegate so nothing is hidden.
		/// </summary>
		private void NoFilter()
		{
			this.excludedTypePaths.Clear();
			this.includedTypePaths.Clear();
		}
		#endregion

		#region Data Members
		private readonly List<string> excludedTypePaths = new List<string>();
		private readonly List<string> includedTypePaths = new List<string>();
		/// <summary>
		/// Null when no filtering applies; otherwise IsEntityFilterMatch.
		/// </summary>
		private FilterFunction filter;
		#endregion

	}
}
