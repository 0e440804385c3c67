/*
 * Keeps the root as a flat list. An insert creates and stores view models for the assets and adds
 * the non-null ones to the root in a single AddRange. A removal detaches each stored view model
 * from the root and then drops their dictionary entries. Single-asset calls wrap the asset in a
 * one-element array and take the batch path.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Filter;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
	/// <summary>
	/// A flat list of the collection's assets: every asset is a top-level element.
	/// </summary>
	public class ListRootViewModel : AssetCollectionAbstractViewModel
	{
		public ListRootViewModel( AssetCollection collection, FilterCollection filters, PreviewImageManager previewImageManager )
			: base( collection, filters, previewImageManager )
		{
		}

		protected override void Insert( Asset asset )
		{
			Insert( new[] { asset } );
		}

		protected override void Insert( IEnumerable<Asset> assets )
		{
			AddRange( InsertNewViewModelsIntoDictionary( assets ).Where( x => x != null ).ToList() );
		}

		protected override void Remove( Asset asset )
		{
			Remove( new[] { asset } );
		}

		protected override void Remove( IEnumerable<Asset> assets )
		{
			var stored = GetStoredViewModelsForAssets( assets.Where( x => x != null ) ).ToList();
			foreach ( var pair in stored )
			{
				Remove( pair.Value );
			}
			RemoveViewModelsFromDictionary( stored.Select( x => x.Key ) );
		}
	}
}
