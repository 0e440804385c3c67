/*
 * Hides folders with nothing in them while leaving every other item visible; resource IDs always
 * pass.
 */
using System.Collections.Generic;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Filter
{
	public class EmptyFolderFilter : AbstractFilter
	{
		public EmptyFolderFilter(AssetBrowserView parentView) : base(parentView)
		{	
		}	
	
		/// <summary>
		/// Shown if the asset has children or its ID has a non-empty extension, so only childless,
		/// extensionless assets are hidden.
		/// </summary>
		public override bool IsShown(Asset asset)
		{
			return asset.HasChildren || !asset.ID.Extension.Equals(string.Empty);
		}

		/// <summary>
		/// Only folder view models can be hidden, and only when IsEmpty is true.
		/// </summary>
		public override bool IsShown(AssetAbstractViewModel viewModel)
		{
			var folderViewModel = viewModel as AssetWithChildrenAbstractViewModel;
			return folderViewModel == null || !folderViewModel.IsEmpty;
		}

		public override bool IsShown(ResourceID resourceID)
		{
			return true;
		}

		public override IEnumerable<string> GetViewModelFilterProperties()
		{
			return new []{"IsEmpty"};
		}
	}
}
