/*
 * Builds the tree on top of the base class's dictionary of view models keyed by path. New view
 * models are created and stored first, then each is attached under the view model found for its
 * ParentPath, or at the top level when none is found. Removal mirrors this: each view model is
 * detached from its parent or from the top level, and only then are the dictionary entries
 * dropped. Single-asset calls take the batch path with a one-element array.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Filter;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
	/// <summary>
	/// The asset tree: an asset whose parent has a view model becomes that parent's child, any
	/// other asset a top-level element.
	/// </summary>
	public class HierarchicalRootViewModel : AssetCollectionAbstractViewModel
	{
		public HierarchicalRootViewModel( AssetCollection collection, FilterCollection filters, PreviewImageManager previewImageManager )
			: base( collection, filters, previewImageManager )
		{
		}

		protected override void Insert( Asset asset )
		{
			Insert( new[] { asset } );
		}

		protected override void Insert( IEnumerable<Asset> assets )
		{
			// ToList runs the whole insertion before ParentOf is called, so the parent lookups
			// happen only after this batch has been processed.
			var newViewModels = InsertNewViewModelsIntoDictionary( assets ).Where( x => x != null ).ToList();
			var topLevel = new List<AssetAbstractViewModel>();
			// Grouping by parent lets each parent take all its new children in one AddRange. The
			// null key gathers those without a parent view model, and they go into the root
			// together in one call.
			foreach ( var group in newViewModels.GroupBy( x => ParentOf( x ) ) )
			{
				if ( group.Key == null )
					topLevel.AddRange( group );
				else
					group.Key.AddRange( group );
			}
			AddRange( topLevel );
		}

		protected override void Remove( Asset asset )
		{
			Remove( new[] { asset } );
		}

		protected override void Remove( IEnumerable<Asset> assets )
		{
			// Entries are resolved before anything is detached, and each parent is looked up while
			// the dictionary still holds it. Dictionary entries are dropped only after the loop.
			var stored = GetStoredViewModelsForAssets( assets.Where( x => x != null ) ).ToList();
			foreach ( var pair in stored )
			{
				var parent = ParentOf( pair.Value );
				if ( parent == null )
					Remove( pair.Value );
				else
					parent.Remove( pair.Value );
			}
			RemoveViewModelsFromDictionary( stored.Select( x => x.Key ) );
		}

		private AssetWithChildrenAbstractViewModel ParentOf( AssetAbstractViewModel viewModel )
		{
			AssetAbstractViewModel parent;
			if ( string.IsNullOrEmpty( viewModel.ParentPath ) || !assetViewModels.TryGetValue( viewModel.ParentPath, out parent ) )
				return null;
			// A parent view model that cannot hold children yields null, so the child is placed at
			// the top level.
			return parent as AssetWithChildrenAbstractViewModel;
		}
	}
}
