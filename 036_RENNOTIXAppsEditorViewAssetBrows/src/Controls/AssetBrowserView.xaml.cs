using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml;
using RENNOTIX.Apps.Editor.Favorites;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Actions;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Behaviors;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Filter;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Apps.Editor.View.WpfToolWindow;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.Services;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;
using ResourceID = RENNOTIX.Tools.G2Utility.ResourceID;

// ReSharper disable RedundantExtendsListEntry

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls
{
	/// <summary>
	/// This is the central view that allows the user to browse and select RENNOTIX assets.
	/// </summary>
	public partial class AssetBrowserView : IDisposable, IWpfToolWindow, IUserCustomizable, INotifyingResourceChooser, IHasHelpTopics, IKeyboardShortcutScope
	{
		#region Constants

		/// <summary>
		/// OnSelectInAssetBrowser passes this key to IPanelService.ActivateDockWindow to bring this
		/// window forward.
		/// </summary>
		public const string DOCKKEY = "DockKey_UnifiedAssetView";

		/// <summary>
		/// Defines how many search strings the search combo box can store.
		/// </summary>
		private const int MAX_SAVED_SEARCHES = 12;

		/// <summary>
		/// Defines the prefix of the settings of this module.
		/// </summary>
		private const string ASSETVIEW_SETTINGS_PREFIX = "UnifiedAssetView.";

		/// <summary>
		/// Defines the key to the default sorting setting want to use for the bound data models.
		/// </summary>
		private const string BROWSE_SORTING = "BrowseSorting";

		/// <summary>
		/// Defines the default height of the result grid view (when you search for an element).
		/// </summary>
		private const int DEFAULT_RESULT_HEIGHT = 280;

		/// <summary>
		/// Defines the default width of the preview column.
		/// </summary>
		private const int DEFAULT_PREVIEW_WIDTH = 100;

		#endregion

		#region Fields

		/// <summary>
		/// Identifies the browser view in the workbench.
		/// </summary>
		private const string QUALIFIED_NAME = "AssetView";

		private readonly IResourceActionsService resourceActionsService;

		private readonly TestFilter testFilter;

		private readonly EntityFilter entityFilter;

		private readonly EmptyFolderFilter emptyFolderFilter;

		private readonly TreeActions treeActions;

		private readonly SelectionActions selectionActions;

		/// <summary>
		/// Created in Loaded, so it is null before then.
		/// </summary>
		private TreeViewMultiSelect treeViewMultiSelect;

		private AssetFactory factory;

		private AssetMonitor monitor;

		/// <summary>
		/// FIFO scheduler shared by the collection, the monitor, the preview panel and the result
		/// view.
		/// </summary>
		private AssetTaskScheduler scheduler;

		private AssetTaskScheduler previewScheduler;

		private PreviewImageManager previewImageManager;

		private AssetCollectionAbstractViewModel allAssets;

		private AssetCollection assetCollection;

		/// <summary>
		/// Set only while an expansion runs.
		/// </summary>
		private CancellationTokenSource expandCancelSource;

		private IUserSettingsService userSettingsService;

		private DelayedUpdate delayedUpdate;

		private ExtensionControl extensionPopup;

		private ExtensionFilter extensionFilter;

		/// <summary>
		/// Holds the test and entity filters, the selected profile, the extension filter from
		/// Loaded on, and the empty-folder filter while it is active.
		/// </summary>
		private readonly FilterCollection filters = new FilterCollection();

		/// <summary>
		/// Index 0 is always the native profile.
		/// </summary>
		private readonly List<ProfileFilter> profiles = new List<ProfileFilter>();

		/// <summary>
		/// Maps resource extensions to their help topics.
		/// </summary>
		private static readonly Dictionary<string, string> wikiTopics = new Dictionary<string, string>
			{
				{ "aibt", "AI Behavor Tree" },
				{ "aspect", "Aspect" },
				{ "bik", "Bink" },
				{ "cwf", "Cloth" },
				{ "entity", "Entity" },
				{ "entitytemplate", "Template" },
				{ "eventtracks", "EventTrack" },
				{ "materialclass", "Material Class" },
				{ "mi", "Material Instance" },
				{ "prim", "Primitive" },
				{ "template", "Template" },
				{ "tex", "Texture" },
				{ "textlist", "TextList" },
				{ "texture", "Texture" },
				{ "wavebank", "Wavebank" },
				{ "wl2", "Primitive" },
				{ "xmdtake", "XMD Take" }
			};

		/// <summary>
		/// Defines the current update interval in milliseconds.
		/// </summary>
		private int updateIntervalMs = 100;

		/// <summary>
		/// Defines the number of items per update.
		/// </summary>
		private int updatesPerTick = 200;

		/// <summary>
		/// Defines the previous height of the result list to not override the expanded result list with the default height.
		/// </summary>
		private double previousResultHeight = DEFAULT_RESULT_HEIGHT;
		#endregion

		/// <summary>
		/// This event is fired if the selection has changed.
		/// </summary>
		public event EventHandler SelectionChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetBrowserView" /> class.
		/// Called by <see cref="AssetBrowserExtension" />.
		/// </summary>
		/// <param name="favoritesManager">The manager to store the favorites (can be null).</param>
         public AssetBrowserView(IFavoritesManager favoritesManager)
         {
             // This must come first, because the settings loaders below write to ProfileSelection
             // and other named controls.
             InitializeComponent();

			 // favorites
	         this.favoritesManager = favoritesManager;

             resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();

			// filters
			treeActions = new TreeActions(QUALIFIED_NAME, this, resourceActionsService);
			selectionActions = new SelectionActions(QUALIFIED_NAME, "Tree", this, favoritesManager);

			// Test folders are hidden by default, and a saved setting overrides this in
			// LoadSettings.
			testFilter = new TestFilter(this, treeActions)
				{
					Filter = TestFilter.TestFilterEnum.HideTestFolders
				};
			entityFilter = new EntityFilter(this, treeActions)
				{
					Filter = EntityFilter.EntityFilterEnum.NoFilter
				};

			filters.Add(testFilter);
			filters.Add(entityFilter);

			// Not added to the filters until ShowEmptyFolders is clicked.
			emptyFolderFilter = new EmptyFolderFilter(this);
			
		    // special handling for design view -- do not connect to the asset browser
			if (DesignerProperties.GetIsInDesignMode(this)==false)
			{
				// initialize
				factory = new AssetFactory();

				var editorSettings = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
				// This fills the profiles and selects index 0, which must happen before Loaded.
				// Loaded reads ProfileSelection.SelectedItem for the extension filter.
				LoadSettings(editorSettings);
				// This must run after the factory exists and before Loaded. The extension filter
				// is built from factory.IncludedResourceTypes.
				LoadWhiteList(editorSettings);

				// Outside design mode only. In the designer, every field created in Loaded stays
				// null, which the null checks in Dispose allow for.
				Loaded += AssetBrowserView_Loaded;
			}
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// unlink events
			if (allAssets != null)
			{
				// Events are unhooked before the objects they point to are disposed.
				allAssets.PropertyChanged -= allAssets_PropertyChanged;
			}

		    if (treeViewMultiSelect != null)
		    {
		        treeViewMultiSelect.SelectionChanged -= OnSelectionChanged;
                treeViewMultiSelect.DisableMultiSelection();
		    }

			// dispose
			if (monitor != null)
			{
				monitor.Dispose();
			}

			if (scheduler != null)
			{
				scheduler.Dispose();
			}

			if (treeActions != null)
			{
				treeActions.Dispose();
			}

			if (selectionActions != null)
			{
				selectionActions.Dispose();
			}

			if (previewScheduler != null)
			{
				previewScheduler.Dispose();
			}
		}

		/// <summary>
		/// Called if the content is shown.
		/// </summary>
		public void Show()
		{
			TreeView.Focus();
		}

		/// <summary>
		/// Called if the content is being hidden.
		/// </summary>
		public void Hide()
		{
		    // do nothing (if textures or other files is showed in the preview).
		}

		/// <summary>
		/// Handles the Loaded event of the AssetBrowserView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void AssetBrowserView_Loaded(object sender, RoutedEventArgs e)
		{
			// setup multi select
		    treeViewMultiSelect = new TreeViewMultiSelect(TreeView);
            treeViewMultiSelect.EnableMultiSelection();
            treeViewMultiSelect.SelectionChanged += OnSelectionChanged;

			// setup locator
			TreeView.SetupBusinessObjects(treeViewMultiSelect, treeActions, selectionActions,
				new AssetBrowserIncrementalSearch(this));
			TreeView.ReturnFocus += FocusSearch;

			// task schedulers
			scheduler = new AssetTaskScheduler(-1, AssetTaskScheduler.SchedulerPolicy.FIFO); // concurrencyLevel must be -1 to allow synchronous tasks!!
			// Previews use their own scheduler with two workers. With LIFO, the newest request
			// runs first, so previews for the current selection come before older ones.
			previewScheduler = new AssetTaskScheduler(2, AssetTaskScheduler.SchedulerPolicy.LIFO);

			// asset collection
			assetCollection = new AssetCollection(factory, scheduler, updateIntervalMs, updatesPerTick);
			monitor = new AssetMonitor(factory, assetCollection, scheduler, null);
			previewImageManager = new PreviewImageManager(previewScheduler);

			// setup preview panel
		    PreviewPanel.PreviewManager = previewImageManager;
			PreviewPanel.SetupBusinessObjects(QUALIFIED_NAME, favoritesManager, factory, scheduler, previewImageManager);

			// setup search view
			ResultView.SetupBusinessObjects(factory, scheduler, previewImageManager, updateIntervalMs, updatesPerTick, treeActions, selectionActions);
		    ResultView.ReturnFocus += FocusSearch;

			// tree view
			allAssets = new HierarchicalRootViewModel(assetCollection, filters, previewImageManager);
			
			// load preferred sorting
			var defaultSorting = Resources[BROWSE_SORTING] as SortDescriptionCollection;
			if( defaultSorting != null)
			{
				allAssets.SetSortDescriptionCollection(defaultSorting);
			}
			
			TreeView.DataContext = allAssets;
			allAssets.PropertyChanged += allAssets_PropertyChanged;

			// extension filter
			userSettingsService = ServiceManager.Instance.GetServiceInstance<IUserSettingsService>();

			extensionFilter = new ExtensionFilter(this, factory.IncludedResourceTypes);
			extensionFilter.SetProfile((ProfileFilter) ProfileSelection.SelectedItem);
			// Extension settings are loaded here rather than in LoadSettings, because the filter
			// only exists from Loaded on.
			extensionFilter.LoadSettings(ASSETVIEW_SETTINGS_PREFIX, userSettingsService.UserSettings);

			extensionPopup = new ExtensionControl(extensionFilter)
			{
				PlacementTarget = FilterExtensions,
				StaysOpen = false
			};
			extensionPopup.Closed += ExtensionPopup_Closed;

			filters.Add(extensionFilter);

			delayedUpdate = new DelayedUpdate(SetSearchPreviews, TimeSpan.FromMilliseconds(250));
			
            
            // asset database
			var rememberBatch = new Progress<IEnumerable<Asset>>(assetBatch => assetCollection.AddRange(assetBatch));

		    // Both Progress objects are created here on the UI thread, so Report from the
		    // background task runs their callbacks on the UI thread. That makes touching the combo
		    // box and the collection from them possible.
		    IProgress<bool> enableSearch = new Progress<bool>(enabled =>
		    {
		        SearchComboBox.IsEnabled = enabled;
		        AllowInstantSearch = enabled;
		    });
            
            // The scans run off the UI thread. Search is enabled once all three calls have
            // returned, and enabling it also switches instant search on.
            Task.Factory.StartNew(() =>
			{
                // scan files in the folder
				monitor.AddScanProtocolAsync(new ResourceID("assembly:/"), rememberBatch);
                monitor.AddScanProtocolAsync(new ResourceID("modules:/"), rememberBatch);

				// scan database information
				monitor.LoadInformationFromDatabase(new ResourceID("assembly:/"), rememberBatch);

                enableSearch.Report(true);
			});
		}

		/// <summary>
		/// Sets the focus to the search box
		/// </summary>
		public void FocusSearch()
		{
			// A no-op until the initial scan has enabled the search box.
			if (SearchComboBox.IsEnabled)
			{
				SearchComboBox.Focus();
			}
		}

		/// <summary>
		/// Loads the user settings.
		/// </summary>
		/// <param name="prefix">The prefix to identify own settings.</param>
		/// <param name="settings">The user settings object.</param>
		public void LoadSettings(string prefix, IUserSettings settings)
		{
			string currentSearch;
			if (settings.TryGetSetting(prefix + "CurrentSearch", out currentSearch))
			{
				SearchComboBox.Text = currentSearch;
			}

			List<string> searchPatterns;
			if (settings.TryGetSetting(prefix + "SearchPatterns", out searchPatterns))
			{
				// The stored history is not capped here. A list of 15 stays at 15 until
				// AddSearchFilter next trims it to 12.
				SearchComboBox.Items.AddRange(searchPatterns.ToArray());
			}

			TestFilter.TestFilterEnum testFilterSetting;
			if (settings.TryGetSetting(prefix + "TestFilterEnum", out testFilterSetting))
			{
				testFilter.Filter = testFilterSetting;
			}

			EntityFilter.EntityFilterEnum entityFilterSetting;
			if (settings.TryGetSetting(prefix + "EntityFilterEnum", out entityFilterSetting))
			{
				entityFilter.Filter = entityFilterSetting;
			}

			// preview size
			double previewWidth;
			if (settings.TryGetSetting(prefix + "PreviewWidth", out previewWidth))
			{
				// A saved width of 0 would give the column no room, so it falls back to 100. For
				// example, a stored 0 is loaded as 100, while a stored 180 stays 180.
				if (previewWidth == 0)
				{
					previewWidth = DEFAULT_PREVIEW_WIDTH;
				}
				((ColumnDefinition) PreviewColumn).Width = new GridLength(previewWidth);
			}

			bool visiblePreview;
			if(settings.TryGetSetting(prefix + "PreviewVisible", out visiblePreview))
			{
				ShowDetails.IsChecked = visiblePreview;
			}

			string lastProfileName;
			if (settings.TryGetSetting(prefix + "Profile", out lastProfileName))
			{
				// Profile names match case-insensitively. An unknown name keeps the profile that
				// is already selected.
				var lastProfile = profiles.FirstOrDefault(x => x.ProfileName.Equals(lastProfileName, StringComparison.InvariantCultureIgnoreCase));
				if (lastProfile != null)
				{
					ProfileSelection.SelectedItem = lastProfile;
				}
			}

			// aggregated filter settings must be loaded after being added and linked inside LoadSettings
		}

		/// <summary>
		/// Saves the user settings.
		/// </summary>
		/// <param name="prefix">The prefix to identify own settings.</param>
		/// <param name="settings">The user settings object.</param>
		public void SaveSettings(string prefix, IUserSettings settings)
		{
			// Store all comboBox Items as List. The comboBox is filled with data from this list upon load.
			List<string> searchPatterns = SearchComboBox.Items.Cast<string>().ToList();

			settings.SetUserSetting(prefix + "SearchPatterns", searchPatterns);
			settings.SetUserSetting(prefix + "CurrentSearch", SearchComboBox.Text);

			if (testFilter != null)
			{
				settings.SetUserSetting(prefix + "TestFilterEnum", testFilter.Filter);
			}

			if (entityFilter != null)
			{
				settings.SetUserSetting(prefix + "EntityFilterEnum", entityFilter.Filter);
			}

			// preview
			settings.SetUserSetting(prefix + "PreviewWidth", ((ColumnDefinition) PreviewColumn).ActualWidth);
			settings.SetUserSetting(prefix + "PreviewVisible", ShowDetails.IsChecked);

			// current profile
			settings.SetUserSetting(prefix + "Profile", ((ProfileFilter) ProfileSelection.SelectedItem).ProfileName);

			// and aggregated filters
			if (extensionFilter != null)
			{
				// The extension filter stores its settings under the same prefix. It is null
				// before Loaded.
				extensionFilter.SaveSettings(prefix, settings);
			}
		}

		#region Business methods

		/// <summary>
		/// Expands all selected elements in the tree.
		/// </summary>
		public void ExpandSelected()
		{
			// StopExpanding always leaves expandCancelSource null. Each expansion therefore gets a
			// fresh token, and any earlier run is cancelled.
			StopExpanding();

			if (expandCancelSource == null)
			{
				expandCancelSource = new CancellationTokenSource();
			}
			
            // The expand and search operations share this Cancel button. CancelAsyncOperations
            // decides what to stop by whether expandCancelSource is set.
            CancelSearch.Visibility = Visibility.Visible;

            // Snapshot the selection so the loop does not enumerate the live selection while
            // expanding.
            var selected = SelectedViewModels.ToArray();
            foreach (var viewModel in selected.OfType<AssetWithChildrenAbstractViewModel>())
            {
			    viewModel.ExpandRecursive(expandCancelSource.Token, new ValueWrapper<int>()
			    {
			        Value = 0
			    }, StopExpanding);
            }
		}

        /// <summary>
        /// Collapses all selected elements in the tree.
        /// </summary>
        public void CollapseSelected()
        {
			StopExpanding();

            foreach (var viewModel in SelectedViewModels.OfType<AssetWithChildrenAbstractViewModel>())
            {
                viewModel.Collapse();
            }
        }

	    /// <summary>
		/// Refreshes the ui for testing the filters.
		/// </summary>
		public void Refresh()
		{
			StopExpanding();
			RefreshFilters();
		}

		/// <summary>
		/// Collapses all elements in the tree.
		/// </summary>
		public void CollapseAll()
		{
			StopExpanding();

			foreach (var viewModel in allAssets.Elements.OfType<AssetWithChildrenAbstractViewModel>())
			{
				viewModel.Collapse();
			}
		}

    	/// <summary>
		/// Handles the shortcut key.
		/// </summary>
		/// <param name="keys">The key combination.</param>
		/// <returns>true if the keys have been handled (otherwise false).</returns>
		public bool HandleShortcutKey(System.Windows.Forms.Keys keys)
		{
			// When the preview has keyboard focus, its answer is final. Tree and selection actions
			// are not tried even if it returns false.
			if (PreviewPanel.IsKeyboardFocusWithin)
			{
				return PreviewPanel.HandleShortcutKey(keys);
			}

    	    // Tree actions are tried first. A key they handle never reaches the selection actions.
    	    return treeActions.HandleShortcut(keys) || selectionActions.HandleShortcut(keys);
		}

		public bool HandleShortcutKeyDown(System.Windows.Forms.Keys keys, int repeatCount, bool wasKeyDown)
		{
			return HandleShortcutKey(keys);
		}

		public bool HandleShortcutKeyUp(System.Windows.Forms.Keys keys)
		{
			return false;
		}

		public KeyboardShortcutScopeEventType SupportedEvents
		{
			get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
		}

		/// <summary>
		/// Activates the asset browser and selects the resources that are currently selected in the editor.
		/// </summary>
		public void OnSelectInAssetBrowser()
		{
			ServiceManager.Instance.GetServiceInstance<IPanelService>().ActivateDockWindow(DOCKKEY);

			// Derived resources are replaced by their source resource. With nothing selected in the
			// editor there is nothing to select here.
			var resources = resourceActionsService.SelectedResources.Select(x => x.IsDerived ? x.SourceResourceID : x).ToList();
			if (resources.Count == 0)
			{
				return;
			}
			LoadAndSelectResourcesAsync(resources, resources.First());

			TreeView.Focus();
		}

		/// <summary>
		/// Keeps the forced visible item in view while the tree content changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void allAssets_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// While batches arrive, TotalChildCount keeps changing. Keep the forced item scrolled
			// into view while it is still present and shown. Once it is filtered out or gone, drop
			// it from the selection and stop forcing.
			if (e.PropertyName.Equals("TotalChildCount") && TreeView.ForceVisibleItem != null)
			{
				if (allAssets.Contains(TreeView.ForceVisibleItem) && allAssets.IsShown(TreeView.ForceVisibleItem))
				{
					var item = GetTreeViewItem(TreeView.ForceVisibleItem);
					if (item != null)
					{
						item.BringIntoView();
					}
					return;
				}

				treeViewMultiSelect.Deselect(TreeView.ForceVisibleItem);
				TreeView.ResetTreeViewItemVisiblity();
			}
		}

		#endregion

		#region Properties

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get { return "Asset Browser"; }
        }

		/// <summary>
		/// Gets or sets the selected resource
		/// </summary>
		public IEnumerable<ResourceID> SelectedResources
		{
			// Only view models that carry an asset are reported.
			get { return SelectedViewModels.Where(x => x.HasAsset).Select(x => x.ID); }
			private set
			{
                // A null or empty value clears the selection instead of selecting.
                if (value != null && value.Any())
                {
                    var derivedResources = value.Select(x => x.IsDerived ? x.SourceResourceID : x);
                    SetSelectionAsync(derivedResources);
                }
                else
                {
                    if (treeViewMultiSelect.IsEnabled)
                    {
                        treeViewMultiSelect.ClearSelection();
                    }
                    else
                    {
                        var viewModel = TreeView.SelectedItem as AssetAbstractViewModel;
                        if (viewModel != null)
                        {
                            viewModel.IsSelected = false;
                        }
                    }
                }
			}
		}

	    /// <summary>
		/// Gets the view models that are no parent of the view model with the bound data context.
		/// Therefore these nodes are visible on the screen.
		/// </summary>
		public IEnumerable<AssetAbstractViewModel> VisibleNodes
		{
			get { return allAssets.VisibleViewModels; }
		}

		/// <summary>
		/// Gets the current selections.
		/// </summary>
		public IEnumerable<AssetAbstractViewModel> SelectedViewModels
		{
			get
			{
			    // This is null until Loaded, so no selection is reported before then.
			    if (treeViewMultiSelect == null)
			    {
			        return Enumerable.Empty<AssetAbstractViewModel>();
			    }

                if (treeViewMultiSelect.IsEnabled)
                {
                    return treeViewMultiSelect.SelectedItems;
                }
                else
                {
                    var viewModel = TreeView.SelectedItem as AssetAbstractViewModel;
                    return viewModel != null ? new[] { viewModel } : new AssetAbstractViewModel[0];
                }
			}
		}

		/// <summary>
		/// Gets the root view model.
		/// </summary>
		public AssetCollectionAbstractViewModel CollectionViewModel
		{
			get { return TreeView.DataContext as AssetCollectionAbstractViewModel; }
		}

		/// <summary>
		/// Gets the help link (if supported).
		/// </summary>
		public IEnumerable<HelpTopic> HelpTopics
		{
			get
			{
                var topics = new List<HelpTopic>();

				// add entity topics if possible
				var resourceIDs = SelectedResources.Take(10).ToList();
				var entityTopics =
                    from x in resourceIDs
                    select new HelpTopic(RENNOTIX.Tools.Editor.Model.EntityNaming.GetCachedEntityName(x));

				// At most ten resources are considered. The wiki lookup below is case-sensitive,
				// so only lowercase extensions match its keys.
				topics.AddRange(entityTopics.Distinct());

				// add wiki topics if possible
				topics.AddRange(from x in resourceIDs where wikiTopics.ContainsKey(x.Extension) select new HelpTopic(wikiTopics[x.Extension]));

				return topics.Distinct();
			}
		}

		/// <summary>
		/// May be null.
		/// </summary>
		private IFavoritesManager favoritesManager
		{
			get;
			set;
		}

		#endregion
		#region Select

		/// <summary>
		/// Loads and selects the resources.
		/// </summary>
		/// <param name="resources">The resource ids to select.</param>
		/// <param name="scrollToResource">The resource which is the last to select.</param>
		private async void LoadAndSelectResourcesAsync(IEnumerable<ResourceID> resources, ResourceID scrollToResource)
		{
			// The list is materialized once because it is enumerated several times below.
			var resourceList = resources.ToList();

			// get bound view models
			var viewModels = (await allAssets.GetViewModelsAndLoadParentsAsync(resourceList)).ToList();
			
            // resources exists?
            if (viewModels.IsEmpty())
            {
                MessageBox.Show("Cannot select resources: None of these resources are available in the asset browser.");
                return;
            }
			
			// change selected items
			using (TreeView.IgnoreFocusChange.Set())
			{
				// select the models
				SelectedResources = resourceList;

			    // get view mode and expands parents if necessary
			    var modelsToSet =
			        viewModels
			            .Where(x => allAssets.Filters.IsShown(x))
			            .Select(x => allAssets.PathTo(x));

			    // Resources that exist but are hidden by the current filters are dropped here. If
			    // all of them are hidden, the second message is shown.
			    var itemsToSet = TreeViewItemSearch.GetTreeViewItems(TreeView, modelsToSet).Where(x => x != null).ToList();
	            if (itemsToSet.IsEmpty())
	            {
	                MessageBox.Show("Cannot select resources: None of these resources are available in the asset browser.");
	                return; // there was an exception perhaps, therefore ui is not correctly loaded
	            }
	            
	            var itemNodes = 
	                itemsToSet.Select(x => new { viewItem = x, viewModel = (AssetAbstractViewModel) x.DataContext });

	            // setup x position     
	            var foundViewItem = itemNodes.Where(x => x.viewModel != null && x.viewModel.ID == scrollToResource).FirstOrDefault();
	            // The tree only scrolls when scrollToResource is among the items that are shown.
	            if (foundViewItem != null)
	            {
	                TreeView.ForceItemVisiblity(foundViewItem.viewItem);
	            }
			}
		}

		#endregion

		/// <summary>
		/// Gets the tree view item by view model.
		/// </summary>
		/// <param name="viewModel">The view model.</param>
		/// <returns></returns>
		public TreeViewItem GetTreeViewItem(AssetAbstractViewModel viewModel)
		{
			var modelsToSet = allAssets.PathTo(viewModel);
			var item = TreeViewItemSearch.GetTreeViewItems(TreeView, new[] { modelsToSet }).FirstOrDefault();

			return item;
		}

		/// <summary>
		/// Loads the settings.
		/// </summary>
		/// <param name="settings">The settings.</param>
		private void LoadSettings(IEditorSettingsService settings)
		{
			// Both values go through int.Parse, so a non-numeric setting throws FormatException.
			// With no setting at all, both become 100, including updatesPerTick despite its field
			// initializer of 200.
			updateIntervalMs = int.Parse(settings.GetValueOrDefault("/Settings/AssetBrowser/UpdateIntervalMilliseconds", "value", "100"));
			updatesPerTick = int.Parse(settings.GetValueOrDefault("/Settings/AssetBrowser/UpdatesPerTimerTick", "value", "100"));

			profiles.Clear();
			// Index 0 is always the native profile, so SelectedIndex = 0 below is always valid.
			profiles.Add(new ProfileFilter(this)); // native profile

			foreach (IXmlNodeListOccurence profilesNode in settings.GetEditorSettingsNodes("/Settings/AssetBrowser/Profiles"))
			{
				foreach (var profileNode in profilesNode.Nodes.OfType<XmlNode>())
				{
					foreach (var childNode in profileNode.ChildNodes.OfType<XmlNode>())
					{
						// Each child of every profile node becomes its own profile, in document
						// order.
						profiles.Add(new ProfileFilter(this, childNode));
					}
				}
			}
			ProfileSelection.ItemsSource = profiles;
			ProfileSelection.SelectedIndex = 0;
		}

		/// <summary>
		/// Loads the white list.
		/// </summary>
		private void LoadWhiteList(IEditorSettingsService settings)
		{
			// search for extension white list
			string xpath = "/Settings/AssetWhiteList/IncludeExtension";
			foreach (IXmlNodeListOccurence settingsNode in settings.GetEditorSettingsNodes(xpath))
			{
				foreach (XmlNode node in settingsNode.Nodes)
				{
					// skip nodes without attributes
					if (node.Attributes != null)
					{
						// Names are lowercased before storing. Every IncludeExtension node that
						// has attributes must carry a "name" attribute.
						factory.IncludedResourceTypes.Add(node.Attributes["name"].Value.ToLowerInvariant());
					}
				}
			}
		}

		#region Search events

		/// <summary>
		/// Handles the SelectionChanged event of the resultView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void ResultView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var resources = ResultView.SelectedItems.ToList();

			if (resources.Any())
			{
				// without await (because the async function is sometimes too slow)
				LoadAndSelectResourcesAsync(resources.Select(x => x.ID), resources.Last().ID);
			}
		}

		/// <summary>
		/// Sets the selection asynchronous.
		/// </summary>
		/// <param name="resources">The resources.</param>
		private async void SetSelectionAsync(IEnumerable<ResourceID> resources)
		{
            // The last id is selected first through SelectAsync. The others are added afterwards,
            // and only while multi-selection is enabled.
            if (treeViewMultiSelect.IsEnabled)
            {
                treeViewMultiSelect.ClearSelection();
            }

			var root = (AssetCollectionAbstractViewModel) TreeView.DataContext;
            var idArray = resources.ToArray();

		    var lastSelected = idArray.LastOrDefault();
            await root.SelectAsync(lastSelected);

            // Every id equal to the last one is excluded, including duplicates.
            var selection = idArray.Where(x => x != lastSelected);
            if (treeViewMultiSelect.IsEnabled
                && selection.Any())
            {
                var models = await root.GetViewModelsAsync(selection);
                treeViewMultiSelect.MultiSelectItems(models);
            }
		}

		#endregion

		#region filter search events

		/// <summary>
		/// Handles the Click event of the ClearSearch control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
		private void ClearSearch_Click(object sender, RoutedEventArgs e)
		{
			// Clear the selection before the text so that the selected item does not put its text
			// back. With instant search on, the emptied text runs NewSearch with an empty term,
			// which hides the results.
			SearchComboBox.SelectedIndex = -1;
			SearchComboBox.Text = "";
			ClearSearch.IsEnabled = false;
		}

		/// <summary>
		/// Shows the search results.
		/// </summary>
		private void ShowSearchResults()
		{
			// resize to default of show failed
			if (ResultRow.Height.Value < 1)
			{
				// The row height only changes when the row is collapsed, and it never goes below
				// 280. For example, a previous height of 150 opens at 280, while 400 opens at 400.
				ResultRow.Height = (previousResultHeight < DEFAULT_RESULT_HEIGHT) ? new GridLength(DEFAULT_RESULT_HEIGHT) : new GridLength(previousResultHeight);
			}
			ResultView.Visibility = Visibility.Visible;

			ResultView.ResetCollections();

			if (PreviewColumn.Visible)
			{
				// Removing first keeps at most one subscription when SetSearchPreviews adds the
				// handler again. Removing a handler that is not attached does nothing.
				ResultView.SearchResults.CollectionChanged -= PreviewPanel.ExternalCollectionOnCollectionChanged;
				// Note: we delay the update on demand because updating the preview control every search invocation hammers the preview handler too hard.
				delayedUpdate.QueueUpdate();
			}
		}

		/// <summary>
		/// Callback of delayedUpdate, which was created with a 250 ms delay. It points the preview
		/// at the search results and keeps it in sync with them.
		/// </summary>
		private void SetSearchPreviews()
		{
			PreviewPanel.SetPreviews(ResultView.SearchResults);
			ResultView.SearchResults.CollectionChanged += PreviewPanel.ExternalCollectionOnCollectionChanged;
		}

		/// <summary>
		/// Hides the search results.
		/// </summary>
		private void HideSearchResults()
		{
			// Remember the height the user dragged to, so the next ShowSearchResults restores it.
			previousResultHeight = ResultRow.Height.Value;
			ResultRow.Height = new GridLength(0);
			ResultView.Visibility = Visibility.Collapsed;

			if (PreviewPanel.IsVisible && ResultView.SearchResults != null)
			{
				delayedUpdate.Stop();
				ResultView.SearchResults.CollectionChanged -= PreviewPanel.ExternalCollectionOnCollectionChanged;
				PreviewPanel.ClearPreviews();
			}
		}

		/// <summary>
		/// Adds the current search filter to the history in the combo box.
		/// </summary>
		private void AddSearchFilter()
		{
			// Empty text and exact duplicates are not added. The comparison is case-sensitive, so
			// "Tex" and "tex" are both kept.
			if ((SearchComboBox.Text.Length > 0) && (false == SearchComboBox.Items.Contains(SearchComboBox.Text)))
			{
				SearchComboBox.Items.Insert(0, SearchComboBox.Text);

				// The newest entry sits at index 0, so the oldest entries are dropped from the
				// end. For example, 12 entries plus a new one gives 13, and the last one is
				// removed.
				while (SearchComboBox.Items.Count > MAX_SAVED_SEARCHES)
				{
					SearchComboBox.Items.RemoveAt(SearchComboBox.Items.Count - 1);
				}

				// Serialize the complete history on every modification to have an infinitly regressive protection against crashing tools.
				if (userSettingsService != null)
				{
					SaveSettings(ASSETVIEW_SETTINGS_PREFIX, userSettingsService.UserSettings);
				}
			}
		}

		/// <summary>
		/// Does a new search.
		/// </summary>
		private void NewSearch(string searchText)
		{
			// Stop any expansion and running search before starting another one.
			StopExpanding();
			ResultView.StopSearch();
			// clear selection
			if (treeViewMultiSelect != null && treeViewMultiSelect.SelectedItems.Any())
			{
				treeViewMultiSelect.ClearSelection();
			}

			string trimmedText = GetTrimmedSearchTerm(searchText);

			// The Clear button follows the trimmed term, so input made only of dropped characters
			// leaves it disabled.
			ClearSearch.IsEnabled = trimmedText.Length > 0;

			if (trimmedText.Length > 0)
			{
				ShowSearchResults();
				ResultView.NewSearch(trimmedText, filters);
			}
			else
			{
				HideSearchResults();
			}
		}

		/// <summary>
		/// Trims the search term.
		/// </summary>
		/// <param name="searchText">The search text.</param>
		/// <returns></returns>
		private string GetTrimmedSearchTerm(string searchText)
		{
			// trim away: uppercase, white space at beginning and end of string
			var result = searchText.Trim().ToLowerInvariant();

			// remove the leading root path
			if (result.StartsWith(Asset.ASSEMBLY_PATH))
			{
				result = result.Remove(0, Asset.ASSEMBLY_PATH.Length);
			}
			else if (result.StartsWith(Asset.MODULES_PATH))
			{
				result = result.Remove(0, Asset.MODULES_PATH.Length);
			}

			var stringBuilder = new StringBuilder();

			foreach (char c in result)
			{
				// Only ASCII digits, lowercase a-z, and the characters in this string survive,
				// including backslash, dot and hyphen. Everything else is dropped, including
				// non-ASCII letters and ':'. For example, "  My Tex(1).PNG " becomes "my
				// tex1.png".
				if (
					((c >= 48) && (c <= 57)) || // 0 - 9
					((c >= 97) && (c <= 122)) || // a- z
					(" _+~\\.\\-&!#'/*".Contains(c))
					)
				{
					stringBuilder.Append(c);
				}
			}
			// Dropping characters can leave spaces at the edges, so trim again. "( x )" becomes "
			// x " and then "x". Input made only of dropped characters yields "", which makes
			// NewSearch hide the results.
			return stringBuilder.ToString().Trim();
		}

		/// <summary>
		/// Handles the SelectionChanged event of the SearchComboBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void SearchComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The search runs here only with instant search off. With it on, the text change from
			// the selection starts the search.
			if (e.AddedItems.Count > 0)
			{
				// Non-string items become null and are ignored.
				var newSearchText = e.AddedItems[0] as String;

				if (false == AllowInstantSearch && newSearchText != null)
				{
					NewSearch(newSearchText);
				}
			}
		}

		/// <summary>
		/// Handles events for search combobox text change.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.TextChangedEventArgs"/> instance containing the event data.</param>
		private void SearchComboBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			ClearSearch.IsEnabled = SearchComboBox.Text.Length > 0;

			if (AllowInstantSearch)
			{
				NewSearch(SearchComboBox.Text);
			}
		}

		/// <summary>
		/// Handles events for search combo box losing focus.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void SearchComboBox_LostFocus(object sender, RoutedEventArgs e)
		{
			// With instant search on, Return may never be pressed, so the history is recorded when
			// focus leaves.
			if (AllowInstantSearch)
			{
				AddSearchFilter();
			}
		}

		/// <summary>
		/// Handles the KeyDown event of the SearchComboBox control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
		private void SearchComboBox_KeyDown(object sender, KeyEventArgs e)
		{
		    ClearSearch.IsEnabled = SearchComboBox.Text.Length > 0;

			switch (e.Key)
			{
				case Key.Return: // search
					AddSearchFilter();
					// With instant search on and results visible, typing already ran this search,
					// so only the history is updated.
					if (false == AllowInstantSearch || ResultView.Visibility != Visibility.Visible)
					{
						NewSearch(SearchComboBox.Text);
					}

					// Don't ever fire a Return keydown in a combobox. Important ComboBox behaviors break.
					e.Handled = true; 
					break;
				case Key.Tab: // focus the result grid
					ResultView.FocusFirstOrSelectedItem();
					e.Handled = true; // remove tab handling.
					break;
			}
		}

		/// <summary>
		/// Puts the resource name into search box on preview drop event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.DragEventArgs"/> instance containing the event data.</param>
		private void SearchComboBox_OnPreviewDrop(object sender, DragEventArgs e)
		{
			// Only drops carrying a List of ResourceID are handled here. Other data keeps the
			// default drop handling.
			var fileList = e.Data.GetData(typeof(List<ResourceID>)) as List<ResourceID>;

			if(fileList != null)
			{
				ResourceID resourceID = fileList.FirstOrDefault();
				if (resourceID != null)
				{
					// Only the first dropped resource is used, with every '/' removed. The text
					// change can start an instant search.
					SearchComboBox.Text = resourceID.RootParameters.Replace("/", "");
				}
				e.Handled = true;
			}
		}

		#endregion

		#region filter and expand button events

		/// <summary>
		/// Cancels the current searches
		/// </summary>
		private void CancelAsyncOperations()
		{
			// A running expansion takes precedence. Only when none runs is the search stopped and
			// finished.
			if (expandCancelSource != null)
			{
				StopExpanding();
			}
			else
			{
				ResultView.StopSearch();
				ResultView.FinishSearch(true);
			}
		}

		/// <summary>
		/// Handles the Click event of the CancelSearch control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void CancelSearch_Click(object sender, RoutedEventArgs e)
		{
			CancelAsyncOperations();
		}

		/// <summary>
		/// Stops the current expand operation.
		/// </summary>
		private void StopExpanding()
		{
			// cancel the expansion and hide the cancel button
			if (expandCancelSource != null)
			{
				// Nulling the source is how the rest of the class recognizes that no expansion is
				// running.
				expandCancelSource.Cancel();
				expandCancelSource = null;
				CancelSearch.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Called if the selected tree view item has changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The args.</param>
        private void OnSelectionChanged(object sender, EventArgs args)
        {
		    // A tree selection replaces the search results as the preview source. Unhook so that
		    // result changes do not overwrite it.
		    if (ResultView.SearchResults != null)
		    {
		        ResultView.SearchResults.CollectionChanged -= PreviewPanel.ExternalCollectionOnCollectionChanged;
		    }

			// Previews are only built while the preview column has width.
			if (((ColumnDefinition) PreviewColumn).ActualWidth > 0)
			{
				PreviewPanel.SetPreviews(treeViewMultiSelect.SelectedItems);
			}

            RaiseSelectionChanged();
        }

		/// <summary>
		/// Raises the selection changed event.
		/// </summary>
		private void RaiseSelectionChanged()
		{
			// Copy the delegate to a local so a handler removed between the check and the call
			// cannot null it.
			var handler = SelectionChanged;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Handles preview section visibility changes.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void PreviewColumn_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Driven by the ShowDetails binding on the preview column.
			if (PreviewColumn.Visible)
			{
				ActivateDetailView();
			}
			else
			{
				DeactivateDetailView();
			}
		}
		#endregion

		#region filter event handling

		/// <summary>
		/// Handles the SelectionChanged event of the Profile filter.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
		private void ProfileSelection_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			CancelAsyncOperations();

			var removedFilters = e.RemovedItems.OfType<ProfileFilter>().ToList();
			var addedFilters = e.AddedItems.OfType<ProfileFilter>().ToList();

		    // When the view first selects profile 0, RemovedItems is empty and AddedItems has one
		    // profile. The counts differ, so the profile is added. A normal switch removes one and
		    // adds one, so each pair goes through Replace.
		    if (removedFilters.Count == addedFilters.Count)
		    {
		        var replaceFilters = removedFilters.Zip(addedFilters, (removed, added) => new { removed, added });
		        foreach (var replacements in replaceFilters)
		        {
		            filters.Replace(replacements.removed, replacements.added);
		        }
		    }
		    else
			{
				// much to slow replacing, because the filters must recalculate view models
				foreach (var filter in removedFilters)
				{
					filters.Remove(filter);
				}
				foreach (var filter in addedFilters)
				{
					filters.Add(filter);
				}
			}
			
			// This is still null when the constructor selects profile 0. The extension filter is
			// created in Loaded, which sets its profile itself.
			if (extensionFilter != null)
			{
				extensionFilter.SetProfile((ProfileFilter)ProfileSelection.SelectedItem);
			}

			RefreshFilters();
		}

		/// <summary>
		/// Refreshes the UI on changed filters.
		/// </summary>
		private void RefreshFilters()
		{
			// allAssets is null before Loaded, and profile selection can already refresh at
			// construction.
			if (allAssets != null)
			{
				allAssets.Refresh();
			}

			// update search results
			if (ResultView.Visibility == Visibility.Visible)
			{
				// Reruns a visible search so that it reflects the changed filters.
				NewSearch(SearchComboBox.Text);
			}
		}

		/// <summary>
		/// Handles the Click event of the ShowEmptyFolders button.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void ShowEmptyFolders_Click(object sender, RoutedEventArgs e)
		{
			// Checked means empty folders are shown, so the filter is removed. The filter is not
			// in the set at start.
			if (ShowEmptyFolders.IsChecked != null && ShowEmptyFolders.IsChecked.Value)
			{
				filters.Remove(emptyFolderFilter);
			}
			else
			{
				filters.Add(emptyFolderFilter);
			}

			RefreshFilters();
		}

		/// <summary>
		/// Activates the preview context
		/// </summary>
		private void ActivateDetailView()
		{
			// Connect the preview manager to the selection

			if (treeViewMultiSelect != null && ResultView != null && PreviewPanel != null)
			{
				// With results visible and nothing selected in the tree, the preview follows the
				// results and stays hooked to their changes. Otherwise it shows the tree
				// selection.
				if (ResultView.IsVisible && treeViewMultiSelect.SelectedItems.IsEmpty())
				{
					PreviewPanel.SetPreviews(ResultView.SearchResults);
					ResultView.SearchResults.CollectionChanged +=
						PreviewPanel.ExternalCollectionOnCollectionChanged;
				}
				else
				{
					PreviewPanel.SetPreviews(treeViewMultiSelect.SelectedItems);
				}
			}
		}

		/// <summary>
		/// Deactivates the preview context
		/// </summary>
		private void DeactivateDetailView()
		{
			if (PreviewPanel != null)
			{
				if (ResultView.SearchResults != null)
				{
					// Note: It is essential to remove the external notify because such a notify can destroy the current selection.
					ResultView.SearchResults.CollectionChanged -=
						PreviewPanel.ExternalCollectionOnCollectionChanged;
				}

				PreviewPanel.ClearPreviews();
			}
		}

		/// <summary>
		/// Called if the filter button has been clicked.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The args.</param>
		private void FilterExtensions_OnClick(object sender, RoutedEventArgs e)
		{
			ToggleButton button = sender as ToggleButton;
			if (button == null)
			{
				return;
			}

			// toggle filter popup
			if (extensionPopup != null)
			{
				// The popup only toggles when the click leaves the button checked. Because
				// StaysOpen is false, a click elsewhere closes it, and Closed then unchecks the
				// button.
				if (button.IsChecked != null && button.IsChecked.Value)
				{
					extensionPopup.IsOpen = ! extensionPopup.IsOpen;
				}
			}
		}

		/// <summary>
		/// Called if filter popup has been closed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void ExtensionPopup_Closed(object sender, EventArgs e)
		{
			FilterExtensions.IsChecked = false;
		}

		#endregion

		#region Instant search

		/// <summary>
		/// Controls the use of instant search.
		/// </summary>
		private bool AllowInstantSearch
		{
			// An indeterminate toggle counts as off.
			get { return ActivateInstantSearch.IsChecked.HasValue && ActivateInstantSearch.IsChecked.Value; }
			set { ActivateInstantSearch.IsChecked = value; }
		}

		#endregion
	}
}
