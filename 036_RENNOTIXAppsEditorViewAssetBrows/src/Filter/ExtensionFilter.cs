/*
 * Hides assets by file extension, with one view model per extension carrying a shown flag.
 * Flipping a flag refreshes the parent view through the PropertyChanged handler, except while the
 * reentrancy scope is set, which bulk updates use so that at most one refresh follows. Flags can
 * be saved to and loaded from user settings under one key per extension.
 */
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using System.Linq;
using System.Collections.Generic;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Tools.ResourceFiles;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Filter
{
	public class ExtensionFilter : AbstractFilter, IUserCustomizable
	{
		#region Public Methods

		public ExtensionFilter(AssetBrowserView parentView, IEnumerable<string> extensions) : base(parentView)
		{
			// Keys are case-insensitive and empty names are skipped; names that differ only in
			// case make ToDictionary throw. Every extension starts shown.
			Extensions = extensions.Where(x => !x.IsEmpty()).ToDictionary(x => x, x => new ExtensionViewModel(x, true),
				 System.StringComparer.InvariantCultureIgnoreCase);	
				
			foreach (var viewModel in Extensions.Values)
			{
				viewModel.PropertyChanged += ExtensionViewModel_OnPropertyChanged;
			}		 
		} 

		public override bool IsShown(Asset asset)
		{
			return IsShown(asset.ID);
		}

		public override bool IsShown(AssetAbstractViewModel viewModel)
		{
			var retVal = IsShown(viewModel.ID);

			// A folder whose own ID is filtered out stays visible if any descendant view model
			// (checked recursively, placeholders excluded) or any direct child asset passes.
			if (retVal == false)
			{
				var folderViewModel = viewModel as AssetWithChildrenAbstractViewModel;
				if (folderViewModel != null) 
					retVal = folderViewModel.Children.Except(EntityViewModel.PLACE_HOLDER_MODEL).Any(IsShown) ||	
					         viewModel.Asset.Children.Any(IsShown);
			}	
			
			return retVal;	
		}
		public override bool IsShown(ResourceID resourceID)
		{	
			if (resourceID.IsEmpty)
			{
				return true;
			}	
			
			ExtensionViewModel extensionViewModel;
			// Empty IDs and extensions not in the dictionary always pass; only listed extensions
			// can be hidden.
			return (Extensions.TryGetValue(resourceID.Extension, out extensionViewModel) == false) || extensionViewModel.IsShown;
		}
		public override IEnumerable<string> GetViewModelFilterProperties()
		{
			return new[] { "ID" };
		}
		public void LoadSettings(string prefix, IUserSettings settings)
		{
			string extPrefix = prefix + EXTENSION_SETTING_PREFIX;

			bool visible;

			// Keys are prefix + "Extension." + name; missing settings leave the flag as it is. The
			// scope suppresses per-flag refreshes and no refresh follows the load.
			using (reentrancy.Set())
			{
				foreach (var extension in Extensions.Keys)
				{
					if (settings.TryGetSetting(extPrefix + extension, out visible))
					{
						Extensions[extension].IsShown = visible;
					}
				}
			}
		}
		public void SaveSettings(string prefix, IUserSettings settings)
		{
			string extPrefix = prefix + EXTENSION_SETTING_PREFIX;

			foreach (var extensionViewModel in Extensions.Values)
			{
				settings.SetUserSetting(extPrefix + extensionViewModel.Name, extensionViewModel.IsShown);
			}
		}

		public void SetProfile(ProfileFilter currentProfile)
		{
			foreach (var extensionViewModel in Extensions.Values)
			{
				// The name is passed with a leading dot, e.g. "xml" is checked as ".xml".
				extensionViewModel.IsIncludedInProfile = !currentProfile.ExcludesType("." + extensionViewModel.Name);
			}
		}

		public void CheckAll()
		{
			// The view is refreshed once after all flags are set instead of once per extension.
			using (reentrancy.Set())
			{
				foreach (var extensionViewModel in Extensions.Keys)
				{
					Extensions[extensionViewModel].IsShown = true;
				}
			}
			parentView.Refresh();
		}
		public void CheckNone()
		{
			using (reentrancy.Set())
			{
				foreach (var extensionViewModel in Extensions.Keys)
				{
					Extensions[extensionViewModel].IsShown = false;
				}
			}
			parentView.Refresh();
		}
		#endregion Public Methods

		const string EXTENSION_SETTING_PREFIX = "Extension.";

		public Dictionary<string, ExtensionViewModel> Extensions { get; set; }

		readonly ScopeFlag reentrancy = new ScopeFlag();

		void ExtensionViewModel_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (reentrancy.IsSet)
			{
				return;
			}

			if (e.PropertyName.Equals("IsShown"))
			{
				this.parentView.Refresh();
			}		
		}


	}
}
