/*
 * Combines filters with AND: an item is shown only when every filter in the list accepts it, and
 * an empty collection shows everything. Add skips a filter already in the list.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Filter
{
	public class FilterCollection
	{
		private readonly List<AbstractFilter> filters = new List<AbstractFilter>();

		/// <summary>
		/// Dispatches by runtime type, testing view model, then Asset, then ResourceID; any other
		/// object, including null, is hidden when at least one filter exists.
		/// </summary>
		public bool IsShown(object o)
		{
			if (this.IsEmpty)
			{
				return true;
			}

			var assetViewModel = o as AssetAbstractViewModel;
			if (assetViewModel != null)
			{
				return this.IsShown(assetViewModel);
			}

			var asset = o as Asset;
			if (asset != null)
			{
				return this.IsShown(asset);
			}

			var resourceID = o as ResourceID;
			if (resourceID != null)
			{
				return this.IsShown(resourceID);
			}

			return false;
		}

		public bool IsShown(AssetAbstractViewModel viewModel)
		{
			return this.filters.All(x => x.IsShown(viewModel));
		}

		public bool IsShown(ResourceID resourceID)
		{
			return this.filters.All(x => x.IsShown(resourceID));
		}

		public bool IsShown(Asset asset)
		{
			return this.filters.All(x => x.IsShown(asset));	
		}

		public void Add(AbstractFilter newFilter)
		{
			if (!this.filters.Contains(newFilter))
			{
				this.filters.Add(newFilter);
			}
		}

		public void Remove(AbstractFilter oldFilter)
		{
			if (this.filters.Contains(oldFilter))
			{
				this.filters.Remove(oldFilter);
			}
		}

		public IEnumerable<string> GetViewModelFilterProperties()
		{
			// Union of all filters' property names, with duplicates collapsed into a set.
			return this.filters.SelectMany(x => x.GetViewModelFilterProperties()).ToHashSet();
		}

		public void Replace(AbstractFilter remove, AbstractFilter add)
		{
			// When the filter to remove is absent, the new one is appended rather than ignored.
			int ix = this.filters.IndexOf(remove);
			if (ix >= 0)
			{
				this.filters[ix] = add;
			}
			else
			{
				this.filters.Add(add);
			}
		}

		public bool IsEmpty
		{
			get { return this.filters.Count == 0; }
		}
	
	}
}
