/*
 * Keeps a view-model layer in step with an AssetCollection. Changes to the collection's AllAssets
 * are forwarded to abstract Insert, Remove, Replace and Reset logic, and subclasses implement the
 * Insert and Remove overloads using the helpers here. These helpers maintain a path-keyed
 * dictionary of view models alongside a live-filtered element list. GenerateViewModel picks a view
 * model class from the asset's type, children and extension. Sort descriptions are applied to the
 * default collection view and passed to every stored view model with children. Visibility combines
 * the filters with whether each ancestor on the item's path is expanded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Filter;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel
{
	public abstract class AssetCollectionAbstractViewModel : ViewModelBase<AssetCollectionAbstractViewModel>
	{
		/// <summary>
		/// The raw list, which Elements wraps with filtering. viewSource is the default collection
		/// view over Elements, so its sorting decides what bindings and VisibleViewModels see.
		/// </summary>
		protected ObservableCollectionViewList<AssetAbstractViewModel> elements;
		/// <summary>
		/// Keyed by FullPath using Asset.stringComparer. IsVisible, SelectAsync and the
		/// GetViewModels methods look up entries with the indexer, so a path missing here throws
		/// there.
		/// </summary>
		protected Dictionary<string, AssetAbstractViewModel> assetViewModels;
		protected AssetCollection collection;
		protected ICollectionView viewSource;

		/// <summary>
		/// Set only while Refresh runs; the scope returned by Set() is disposed when the using
		/// block ends.
		/// </summary>
		protected readonly ScopeFlag withinRefresh = new ScopeFlag();

		protected AssetCollectionAbstractViewModel( AssetCollection collection, FilterCollection filters, PreviewImageManager previewImageManager )
		{
			this.collection = collection;

			Filters = filters;
			this.collection.AllAssets.CollectionChanged += AllAssetsOnCollectionChanged;

			PreviewImageManager = previewImageManager;

			elements = new ObservableCollectionViewList<AssetAbstractViewModel>();
			// Filtering uses Filters.IsShown and the filter's property list; Refresh re-applies
			// both after the filters change.
			Elements = new LiveFilteringObservableCollectionWrapper<AssetAbstractViewModel>( elements, Filters.IsShown, Filters.GetViewModelFilterProperties() );
			assetViewModels = new Dictionary<string, AssetAbstractViewModel>( Asset.stringComparer );
			SortDescriptions = new SortDescriptionCollection();
			viewSource = System.Windows.Data.CollectionViewSource.GetDefaultView( Elements );
		}

		public bool Contains( AssetAbstractViewModel viewModel )
		{
			// Membership is decided by FullPath, not by reference, so a different instance with
			// the same path counts as contained.
			return assetViewModels.ContainsKey( viewModel.FullPath );
		}

		protected abstract void Insert( Asset asset );
		protected abstract void Insert( IEnumerable<Asset> assets );
		protected abstract void Remove( Asset asset );
		protected abstract void Remove( IEnumerable<Asset> assets );

		public void LoadAssets( ResourceID parent, IEnumerable<ResourceID> assets, IProgress<int> progressFeedback )
		{
			collection.LoadAssetsAsync( parent, assets, progressFeedback );
		}

		public void LoadAssets( ResourceID parent, IEnumerable<ResourceID> assets, IProgress<int> progressFeedback, CancellationToken token )
		{
			collection.LoadAssetsCancellableAsync( parent, assets, progressFeedback, token );
		}

		public void CancelLoadingAssets( ResourceID id )
		{
			collection.CancelLoadingAssets( id );
		}

		/// <summary>
		/// The order of checks matters. A directory always becomes a FolderViewModel. Any other
		/// asset with children becomes a ContainerViewModel whatever its type, so a Resource with
		/// children never reaches the extension checks. Any type besides Entity and Resource
		/// triggers a debug failure, and the method returns null.
		/// </summary>
		protected AssetAbstractViewModel GenerateViewModel( Asset asset )
		{
			AssetAbstractViewModel viewModel = null;
			if ( asset.Type == Asset.AssetType.Directory )
			{
				viewModel = new FolderViewModel( asset, this );
			}
			else if ( asset.HasChildren )
			{
				viewModel = new ContainerViewModel( asset, this );
			}
			else
			{
				switch ( asset.Type )
				{
				case Asset.AssetType.Entity:
					viewModel = new EntityViewModel( asset, this );
					break;
				case Asset.AssetType.Resource:
					var ext = asset.ID.Extension;
					// A texture or bitmap extension gives a TexResourceViewModel, a prim extension
					// gives a PrimResourceViewModel, and anything else gives a plain
					// ResourceViewModel.
					if ( PreviewImageManager.IsTextureExtension( ext ) || PreviewImageManager.IsBitmapExtension( ext ) )
					{
						viewModel = new TexResourceViewModel( asset, this );
					}
					else if ( PreviewImageManager.IsPrimExtension( ext ) )
					{
						viewModel = new PrimResourceViewModel( asset, this );
					}
					else
					{
						viewModel = new ResourceViewModel( asset, this );   
					}
					break;
				default:
					G2Debug.Fail( "Could not create ViewModel for asset {0} of type {1}", asset.ID, asset.Type );
					break;
				}
			}
			return viewModel;
		}

		/// <summary>
		/// Move is ignored. Replace reads only NewItems, and items that are not Assets become null
		/// through the cast, which InsertNewViewModelsIntoDictionary skips.
		/// </summary>
		private void AllAssetsOnCollectionChanged( object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs )
		{
			switch ( notifyCollectionChangedEventArgs.Action )
			{
			case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
				IEnumerable<Asset> assetsToInsert = notifyCollectionChangedEventArgs.NewItems.Cast<object>().Select( item => item as Asset );
				Insert( assetsToInsert );
				break;
			case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
				IEnumerable<Asset> assetsToRemove = notifyCollectionChangedEventArgs.OldItems.Cast<object>().Select( item => item as Asset );
				Remove( assetsToRemove );
				break;
			case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
				IEnumerable<Asset> assetsToReplace = notifyCollectionChangedEventArgs.NewItems.Cast<object>().Select( item => item as Asset );
				Replace( assetsToReplace );
				break;
			case System.Collections.Specialized.NotifyCollectionChangedAction.Move: break;
			case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
				Reset();
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Containers refresh first, then the filter is re-applied to the top level, all while
		/// withinRefresh is set.
		/// </summary>
		public void Refresh()
		{
			using ( withinRefresh.Set() )
			{
				foreach ( var assetWithChildrenViewModel in elements.OfType<AssetWithChildrenAbstractViewModel>() )
				{
					assetWithChildrenViewModel.Refresh();
				}

				Elements.ChangeFilter( Filters.IsShown, Filters.GetViewModelFilterProperties() );
			}
		}

		/// <summary>
		/// Clearing first makes this level and every stored container end up with exactly the given
		/// descriptions, in the given order.
		/// </summary>
		public void SetSortDescriptionCollection( SortDescriptionCollection sortDescriptionCollection )
		{
			ClearSortDescription();

			foreach ( var sortDescription in sortDescriptionCollection )
			{
				AddSortDescription( sortDescription );
			}
		}

		/// <summary>
		/// Each sort change updates three places: SortDescriptions, the collection view, and every
		/// AssetWithChildrenAbstractViewModel stored in the dictionary.
		/// </summary>
		public void AddSortDescription( SortDescription newSortDescription )
		{
			SortDescriptions.Add( newSortDescription );
			viewSource.SortDescriptions.Add( newSortDescription );

			foreach ( var viewModel in assetViewModels.Values.OfType<AssetWithChildrenAbstractViewModel>() )
			{
				viewModel.AddSortDescription( newSortDescription );
			}
		}

		public void RemoveSortDescription( SortDescription oldSortDescription )
		{
			SortDescriptions.Remove( oldSortDescription );
			viewSource.SortDescriptions.Remove( oldSortDescription );

			foreach ( var viewModel in assetViewModels.Values.OfType<AssetWithChildrenAbstractViewModel>() )
			{
				viewModel.RemoveSortDescription( oldSortDescription );
			}
		}

		public void ClearSortDescription()
		{
			SortDescriptions.Clear();
			viewSource.SortDescriptions.Clear();

			foreach ( var viewModel in assetViewModels.Values.OfType<AssetWithChildrenAbstractViewModel>() )
			{
				viewModel.ClearSortDescriptions();
			}
		}

		/// <summary>
		/// Requires the item to pass the filters and every ancestor on its path to be expanded.
		/// </summary>
		public bool IsVisible( AssetAbstractViewModel item )
		{
			return IsShown( item ) && IsVisible( PathTo( item ) );
		}

		public bool IsVisible( IEnumerable<string> pathToItem  )
		{
			var pathArray = pathToItem as IList<string> ?? pathToItem.ToList();
			// Skips the last entry, the item itself, and needs every ancestor expanded. Example:
			// a, a/b, a/b/c checks a and a/b. With fewer than two entries nothing is checked and
			// the result is true. An ancestor path missing from assetViewModels throws.
			return pathArray.Take( pathArray.Count() - 1 ).All( x => assetViewModels[x].IsExpanded );
		}

		public bool IsShown( AssetAbstractViewModel item )
		{
			return Filters.IsShown( item );
		}

		/// <summary>
		/// Returns null when the collection has no asset for the ID. An asset whose path has no
		/// stored view model throws.
		/// </summary>
		public async Task<AssetAbstractViewModel> SelectAsync( ResourceID resourceID )
		{
			var asset = await collection.GetAssetAsync( resourceID );
			if ( asset == null )
				return null;
			var selectedItem = assetViewModels[asset.FullPath];
			selectedItem.IsSelected = true;
			return selectedItem;
		}

		public async Task<IEnumerable<AssetAbstractViewModel>> GetViewModelsAsync( IEnumerable<ResourceID> resources )
		{
			var assets = await collection.GetAssetsAsync( resources );
			// Select is lazy, so the dictionary lookups run only when the result is enumerated.
			// They see the dictionary as it is then, and a missing path throws at that point.
			return assets.Select( x => assetViewModels[x.FullPath] );
		}

		public async Task<IEnumerable<AssetAbstractViewModel>> GetViewModelsAndLoadParentsAsync( IEnumerable<ResourceID> resources )
		{
			var assets = await collection.GetAssetsAndLoadParentsAsync( resources );
			return assets.Select( x => assetViewModels[x.FullPath] );
		}

		protected void Add( AssetAbstractViewModel viewModel )
		{
			AddRange( new[] { viewModel } );
		}

		protected void AddRange( IEnumerable<AssetAbstractViewModel> viewModels )
		{
			Elements.AddRange( viewModels );
		}

		protected void Remove( AssetAbstractViewModel viewModel )
		{
			Elements.Remove( viewModel );
		}

		/// <summary>
		/// Existing paths get their view model updated through SetAsset and are not returned. Only
		/// newly created view models are returned, which callers can then add to Elements. A path
		/// repeated in the input is created once and then updated.
		/// </summary>
		protected IEnumerable<AssetAbstractViewModel> InsertNewViewModelsIntoDictionary( IEnumerable<Asset> assets )
		{
			var newViewModels = new List<AssetAbstractViewModel>();
			foreach ( var asset in assets.Where( x => x != null ) )
			{
				var assetPath = asset.FullPath;
				if ( assetPath == null ) continue;

				if ( assetViewModels.ContainsKey( assetPath ) )
				{
					assetViewModels[assetPath].SetAsset( asset );
				}
				else
				{
					var viewModel = GenerateViewModel( asset );
					assetViewModels.Add( assetPath, viewModel );
					newViewModels.Add( viewModel );
				}
			}

			return newViewModels;
		}

		/// <summary>
		/// Paths that are not stored are ignored.
		/// </summary>
		protected void RemoveViewModelsFromDictionary( IEnumerable<string> viewModelPaths )
		{
			foreach ( var path in viewModelPaths )
			{
				assetViewModels.Remove( path );
			}
		}

		protected IEnumerable<KeyValuePair<string, AssetAbstractViewModel>> GetStoredViewModelsForAssets( IEnumerable<Asset> assets )
		{
			// Unknown paths are dropped. Two assets with the same FullPath make ToDictionary
			// throw.
			return assets.Select( x => x.FullPath ).Where( x => assetViewModels.ContainsKey( x ) ).ToDictionary( x => x, x => assetViewModels[x] );
		}

		protected void Replace( IEnumerable<Asset> assets )
		{
			// Known paths are updated in place, and the rest go to Insert. Example: for A with a
			// stored view model and B without one, A gets SetAsset and Insert receives only B.
			var assetArray = assets as Asset[] ?? assets.ToArray();
			var replacedAsset = assetArray.Where( x => assetViewModels.ContainsKey( x.FullPath ) ).ToArray();

			foreach ( var asset in replacedAsset )
			{
				var path = asset.FullPath;
				AssetAbstractViewModel viewModel;
				if ( assetViewModels.TryGetValue( path, out viewModel ) )
				{
					viewModel.SetAsset( asset );
				}
			}

			// Except compares the Asset objects themselves against the materialised replacedAsset
			// array.
			var newAssets = assetArray.Except( replacedAsset );
			if ( newAssets.Any() )
			{
				Insert( newAssets );
			}
		}

		/// <summary>
		/// Clears both the visible list and the dictionary, so stale paths cannot be updated later
		/// through SetAsset.
		/// </summary>
		protected void Reset()
		{
			Elements.Clear();
			assetViewModels.Clear();
		}

		/// <summary>
		/// PropertyChanged is raised only when the value actually changes.
		/// </summary>
		public int TotalChildCount
		{
			get { return totalChildCount; }
			set
			{
				if ( totalChildCount != value )
				{
					totalChildCount = value;
					RaisePropertyChanged( TOTAL_CHILD_PROPERTY_NAME );
				}
			}
		}

		public const string TOTAL_CHILD_PROPERTY_NAME = "TotalChildCount";
		private int totalChildCount;

		public SortDescriptionCollection SortDescriptions { get; private set; }

		public FilterCollection Filters { get; private set; }
		public PreviewImageManager PreviewImageManager { get; private set; }

		/// <summary>
		/// Gets a list of the flattened tree view.
		/// </summary>
		public IEnumerable<AssetAbstractViewModel> VisibleViewModels
		{
			// Walks depth-first in the view's sorted and filtered order, yielding each parent
			// before its children. Children of collapsed elements are skipped. Example: with A
			// expanded and showing x and y, and B collapsed, the result is A, x, y, B.
			get
			{
				foreach ( var element in viewSource.Cast<AssetAbstractViewModel>() )
				{
					yield return element;
					if ( !element.IsExpanded )
						continue;
					var elementWithChildren = element as AssetWithChildrenAbstractViewModel;
					if ( elementWithChildren == null )
						continue;
					foreach ( var visibleChild in elementWithChildren.VisibleViewModels )
					{
						yield return visibleChild;
					}
				}
			}
		}

		public LiveFilteringObservableCollectionWrapper<AssetAbstractViewModel> Elements { get; private set; }

		/// <summary>
		/// Climbs ParentPath through the dictionary and stops at an empty parent path or a parent
		/// that is not stored, then reverses the list so the root comes first. Example: for a/b/c
		/// with a/b and a stored, the result is a, a/b, a/b/c. If a/b is missing, the result is
		/// just a/b/c.
		/// </summary>
		public IEnumerable<string> PathTo( AssetAbstractViewModel selectedItem )
		{
			var item = selectedItem;
			var path = new List<string> { item.FullPath };
			while ( !item.ParentPath.IsEmpty() && assetViewModels.TryGetValue( item.ParentPath, out item ) )
			{
				path.Add( item.FullPath );
			}
			path.Reverse();
			return path;
		}
	}
}
