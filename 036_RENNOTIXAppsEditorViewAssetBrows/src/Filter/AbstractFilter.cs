/*
 * Base for the asset browser's visibility filters: each subclass decides whether an asset, a view
 * model or a resource ID is shown, and lists the view-model properties that decision reads.
 */
using System.Collections.Generic;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Filter
{
	public abstract class AbstractFilter
	{
		protected AbstractFilter(AssetBrowserView parentView)
		{
			this.parentView = parentView;
		}	
	
		/// <summary>
		/// Drops everything up to the first ':' and turns '?' separators into '/', so "x:a?/b?c"
		/// becomes "a/b/c"; with no ':' IndexOf gives -1, so the whole string is kept.
		/// </summary>
		protected static string PathFromResourceID(ResourceID resourceID)
		{
			var str = resourceID.InnermostSourceResourceID.ToString();
			return str.Substring(str.IndexOf(':') + 1).Replace("?/", "/").Replace('?', '/');
		}

		protected readonly ActionGroup filterGroup = new ActionGroup(null) { IsSeparated = true, IsRadioGroup = true };

		public abstract bool IsShown(Asset asset);

		public abstract bool IsShown(AssetAbstractViewModel viewModel);

		public abstract bool IsShown(ResourceID resourceID);

		public abstract IEnumerable<string> GetViewModelFilterProperties();

		protected AssetBrowserView parentView;		
	}
}
