/*
 * Shows asset previews in a list grouped by parent path, and handles selection, context menus,
 * drag-out and keyboard shortcuts for them. Assets enter through SetPreviews or
 * ExternalCollectionOnCollectionChanged into an AssetCollection wrapped by a ListRootViewModel.
 * That view model's Elements changes reach CollectionPreviewOnCollectionChanged, which expands
 * containers into their resource children and queues them through a UIUpdateThrottler into the
 * bound resources list. ClearPreviews and the add path need both the objects from
 * SetupBusinessObjects and the throttler created on Loaded. Preview size and view mode choices
 * switch name and detail visibility and the list's items panel.
 */
using RENNOTIX.Apps.Editor.View.AssetBrowser.Actions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using RENNOTIX.Apps.Editor.Favorites;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Filter;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Model.PluginServices;
using Point = System.Windows.Point;
using Vector = System.Windows.Vector;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls
{
    /// <summary>
    /// Interaction logic for PreviewControl.xaml
    /// </summary>
    public partial class PreviewControl : UserControl, INotifyPropertyChanged, INotifyingResourceChooser, IKeyboardShortcutScope
    {
        /// <summary>
        /// The preview manager responsible for generating preview images.
        /// </summary>
        public PreviewImageManager PreviewManager { get; set; }

        private bool namesVisible;

        /// <summary>
        /// Gets or sets whether the item names should be visible in the details view. This value is bound to the view.
        /// </summary>
        public bool NamesVisible
        {
            // Raises PropertyChanged only on a real change, so bindings are not refreshed when the
            // same value is set again.
            get => namesVisible;
            set
            {
                if (namesVisible != value)
                {
                    namesVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        private bool detailsVisible;

        /// <summary>
        /// Gets or sets whether asset details should be visible in the details view. This value is bound to the view.
        /// </summary>
        public bool DetailsVisible
        {
            get => detailsVisible;
            set
            {
                if (detailsVisible != value)
                {
                    detailsVisible = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Deferred LINQ query: it is evaluated each time it is enumerated, so it reflects the
        /// selection at that moment, and items without an asset are skipped.
        /// </summary>
        public IEnumerable<ResourceID> SelectedResources =>
            DetailList.SelectedItems.OfType<AssetAbstractViewModel>().Where(res => res.HasAsset).Select(res => res.ID);

        public event EventHandler SelectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate")]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Items source of DetailList; only the throttler adds to it, while RemoveItems and
        /// ClearPreviews remove from it directly.
        /// </summary>
        private readonly ObservableCollectionViewList<ResourceViewModel> resources =
            new ObservableCollectionViewList<ResourceViewModel>();

        /// <summary>
        /// Containers whose Children this control is subscribed to, kept so ClearPreviews and
        /// RemoveItems can detach the handler again.
        /// </summary>
        private readonly HashSet<ContainerViewModel> containers =
            new HashSet<ContainerViewModel>();

        /// <summary>
        /// Defaults used until LoadSettings replaces them on Loaded; SetupBusinessObjects and the
        /// throttler read whatever values are current when they run.
        /// </summary>
        private int updateIntervalMs = 100;
        private int updatesPerTick = 200;

        private UIUpdateThrottler<ObservableCollectionViewList<ResourceViewModel>, ResourceViewModel> uiThrottler;

        private Point mouseStartPosition;

        private SelectionActions selectionActions;
        private IResourceActionsService resourceActionsService;

        private AssetFactory factory;
        private AssetTaskScheduler scheduler;
        private AssetCollection previewCollection;
        private AssetCollectionAbstractViewModel previewCollectionViewModel;
        private PreviewImageManager previewImageManager;

        public PreviewControl()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                Loaded += PreviewControl_Loaded;
            }
        }

        /// <summary>
        /// Purges the throttler first so elements still queued are not added to resources after it
        /// has been cleared.
        /// </summary>
        public void ClearPreviews()
        {
            uiThrottler.PurgeOperations();
            foreach (var container in containers)
            {
                container.Children.CollectionChanged -= CollectionPreviewOnCollectionChanged;
            }
            containers.Clear();
            // Images are released before the list is cleared, because the release call takes the
            // current resources.
            if (PreviewManager != null)
            {
                PreviewManager.ReleasePreviewImages(resources);
            }
            resources.Clear();
            // The old view model's handler is detached and a fresh collection and view model are
            // built, so events from the abandoned collection no longer reach this control.
            previewCollectionViewModel.Elements.CollectionChanged -= CollectionPreviewOnCollectionChanged;
            previewCollection = new AssetCollection(factory, scheduler, updateIntervalMs, updatesPerTick);
            previewCollectionViewModel = new ListRootViewModel(previewCollection, new FilterCollection(),
                                                               previewImageManager);
            previewCollectionViewModel.Elements.CollectionChanged += CollectionPreviewOnCollectionChanged;
        }

        public void SetPreviews(IEnumerable<AssetAbstractViewModel> newItems)
        {
            ClearPreviews();
            // Clears first, then adds only the assets of items that carry one; the rest reach the
            // list through the Elements change events.
            previewCollection.AddRange(newItems.Where(x => x.HasAsset).Select(x => x.Asset));
        }

        public void ExternalCollectionOnCollectionChanged(object sender,
                                                          NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Replace and Move actions have no case and are ignored.
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var addedThis = notifyCollectionChangedEventArgs.NewItems.OfType<AssetAbstractViewModel>()
                                                                    .Where(x => x.HasAsset).Select(x => x.Asset);
                    previewCollection.AddRange(addedThis);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    var removedThis = notifyCollectionChangedEventArgs.OldItems.OfType<AssetAbstractViewModel>()
                                                                      .Where(x => x.HasAsset).Select(x => x.Asset);
                    foreach (var asset in removedThis)
                    {
                        // Removal is by asset ID, so an asset that is not present is looked up by
                        // key rather than by reference.
                        previewCollection.Remove(asset.ID);
                    }
                    break;
                // Reset clears the previews without re-adding the external collection's current
                // items; later Add events or SetPreviews fill them again.
                case NotifyCollectionChangedAction.Reset:
                    //some drastic collection update -> need to clear
                    ClearPreviews();
                    break;
            }
        }

        public void SetupBusinessObjects(string qualifiedName, IFavoritesManager favouritesManager,
                                         AssetFactory assetFactory, AssetTaskScheduler taskScheduler,
                                         PreviewImageManager previewManager)
        {
            // Must run before any preview or shortcut call, since ClearPreviews, SetPreviews and
            // HandleShortcutKey use the objects created here.
            selectionActions = new SelectionActions(qualifiedName, "Preview", this, favouritesManager);
            factory = assetFactory;
            scheduler = taskScheduler;
            previewImageManager = previewManager;

            previewCollection = new AssetCollection(factory, scheduler, updateIntervalMs, updatesPerTick);
            previewCollectionViewModel = new ListRootViewModel(previewCollection, new FilterCollection(),
                                                               previewImageManager);
            previewCollectionViewModel.Elements.CollectionChanged += CollectionPreviewOnCollectionChanged;
        }

        public bool HandleShortcutKey(System.Windows.Forms.Keys keys)
        {
            return selectionActions.HandleShortcut(keys);
        }

        /// <summary>
        /// Repeat count and prior key state are ignored, so a held key repeats the shortcut on each
        /// key-down.
        /// </summary>
        public bool HandleShortcutKeyDown(System.Windows.Forms.Keys keys, int repeatCount, bool wasKeyDown)
        {
            return HandleShortcutKey(keys);
        }

        public bool HandleShortcutKeyUp(System.Windows.Forms.Keys keys)
        {
            // Key-up is never handled, matching SupportedEvents, which reports key-down only.
            return false;
        }

        public KeyboardShortcutScopeEventType SupportedEvents
        {
            get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
        }

        private void AddItems(IEnumerable<ResourceViewModel> newResources,
                              IEnumerable<ContainerViewModel> newContainers)
        {
            // A hash set drops duplicates, e.g. a resource that arrives both directly and as a
            // container child is queued once.
            var newHashSet = newResources.ToHashSet();
            foreach (var container in newContainers)
            {
                // Child information is loaded before reading Children. Only direct
                // ResourceViewModel children are taken, e.g. two resources plus a container with
                // three resource children queue five elements.
                container.LoadChildInformation();
                newHashSet.AddRange(container.Children.OfType<ResourceViewModel>());
                // Subscribing lets later changes to the container's children pass through the same
                // handler, so containers added there are expanded too.
                container.Children.CollectionChanged += CollectionPreviewOnCollectionChanged;
                containers.Add(container);
            }
            // An empty set is not queued, so nothing reaches the throttler for changes that
            // carried no resources.
            if (newHashSet.Any())
            {
                uiThrottler.EnqueueElements(newHashSet);
            }
        }

        private void RemoveItems(IEnumerable<ResourceViewModel> oldResources,
                                 IEnumerable<ContainerViewModel> oldContainers)
        {
            // Mirrors AddItems: removed containers stop feeding this control and take their
            // direct resource children with them.
            var oldHashSet = oldResources.ToHashSet();
            foreach (var container in oldContainers)
            {
                // The handler is detached before the container's children are read, so their later
                // changes stop feeding this control.
                container.Children.CollectionChanged -= CollectionPreviewOnCollectionChanged;
                containers.Remove(container);
                oldHashSet.AddRange(container.Children.OfType<ResourceViewModel>());
            }
            if (!oldHashSet.Any())
            {
                return;
            }
            // Images are released before the resources leave the bound list.
            if (PreviewManager != null)
            {
                PreviewManager.ReleasePreviewImages(oldHashSet);
            }
            resources.RemoveRange(oldHashSet);
        }

        /// <summary>
        /// Handles changes from both the root view model's Elements and each tracked container's
        /// Children, splitting items into resources and containers.
        /// </summary>
        void CollectionPreviewOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            switch (notifyCollectionChangedEventArgs.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var newItems = notifyCollectionChangedEventArgs.NewItems.OfType<ResourceViewModel>().ToHashSet();
                    var newContainers = notifyCollectionChangedEventArgs.NewItems.OfType<ContainerViewModel>().ToList();
                    AddItems(newItems, newContainers);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    var oldItems = notifyCollectionChangedEventArgs.OldItems.OfType<ResourceViewModel>().ToHashSet();
                    var oldContainers = notifyCollectionChangedEventArgs.OldItems.OfType<ContainerViewModel>().ToList();
                    RemoveItems(oldItems, oldContainers);
                    break;
                // Any reset, including one raised by a single container, clears all previews.
                case NotifyCollectionChangedAction.Reset:
                    //drastic update of underlying list -> purge previews
                    ClearPreviews();
                    break;
            }
        }

        private void PreviewControl_Loaded(object sender, RoutedEventArgs e)
        {
            var editorSettings = ServiceManager.Instance.GetServiceInstance<IEditorSettingsService>();
            // int.Parse throws if a stored setting is not a whole number; the fallback strings are
            // used only when the setting is absent.
            LoadSettings(editorSettings);
            // The selected item is cast as a boxed double; any other type gives null and leaves
            // visibility unchanged.
            var selected = PreviewSize.SelectedItem as double?;
            if (selected != null)
            {
                SetElementVisibilities((double)selected);
            }
            SetItemsPanelTemplate();
            DetailList.ItemsSource = resources;
            var defaultView = CollectionViewSource.GetDefaultView(resources);
            // Loaded can fire more than once, so the ParentPath grouping, compared ignoring case,
            // is added only when the view has no groups yet.
            if (defaultView.GroupDescriptions.Count == 0)
            {
                defaultView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ResourceViewModel.ParentPath), null,
                                                                               StringComparison.InvariantCultureIgnoreCase));
            }

            // The throttler is created once, so settings reloaded on a later Loaded do not change
            // it. With the default 200 updates per tick it moves 200 / 20 = 10 elements per
            // interval.
            if (uiThrottler == null)
            {
                uiThrottler = new UIUpdateThrottler<ObservableCollectionViewList<ResourceViewModel>, ResourceViewModel>(
                    resources, updateIntervalMs, updatesPerTick / 20);
            }

            resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();
        }

        private void LoadSettings(IEditorSettingsService settings)
        {
            updateIntervalMs = int.Parse(settings.GetValueOrDefault("/Settings/AssetBrowser/UpdateIntervalMilliseconds", "value", "100"));
            updatesPerTick = int.Parse(settings.GetValueOrDefault("/Settings/AssetBrowser/UpdatesPerTimerTick", "value", "200"));
        }

        private void DetailList_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Gives the list keyboard focus whenever it is clicked.
            DetailList.Focus();
        }

        private void PreviewSize_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = PreviewSize.SelectedItem as double?;
            if (selected != null)
            {
                SetElementVisibilities((double)selected);
            }
        }

        private void DetailList_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var selected = SelectedResources;
            // The service gets the deferred selection query, then the menu is rebuilt from this
            // control's selection actions followed by the service's resource actions.
            resourceActionsService.SelectedResources = selected;
            var element = e.Source as FrameworkElement;
            if (element != null)
            {
                ActionsToWpfContextMenu.RebuildContextMenu(element, new ActionGroup[]
                {
                    selectionActions, resourceActionsService.ResourceActions
                });
            }
        }

        private void DetailList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is the first selected item, so with several selected only that one is
            // shown in ResourceControl; the event is raised either way.
            if (DetailList.SelectedItem is AssetAbstractViewModel singleSelectedItem)
            {
                ResourceControl.SetViewModel(singleSelectedItem);
            }
            RaiseSelectionChanged();
        }

        void RaiseSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private void ViewMode_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetItemsPanelTemplate();
        }

        private void ListBoxItem_OnUnloaded(object sender, RoutedEventArgs e)
        {
            // The view model is read from Tag, which the loaded handler set, rather than from
            // Content.
            var lbi = sender as ListBoxItem;
            if (lbi == null)
            {
                return;
            }
            var resvm = lbi.Tag as ResourceViewModel;
            if (resvm != null)
            {
                // Releases the manager's images and the view model's own preview image when its
                // row leaves the visual tree.
                PreviewManager.ReleasePreviewImages(new[] { resvm });
                resvm.RemovePreviewImage();
            }
        }

        private void ListBoxItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            var lbi = sender as ListBoxItem;
            if (lbi == null)
            {
                return;
            }
            var resvm = lbi.Content as ResourceViewModel;
            if (resvm == null)
            {
                return;
            }
            // Stores the view model so the unloaded handler can find it later.
            lbi.Tag = resvm;
        }

        private void DetailList_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Screen-relative start point, compared in the move handler to decide when a drag
            // begins.
            mouseStartPosition = e.GetPosition(null);
        }

        private void DetailList_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePosition = e.GetPosition(null);
            // Drags start only while the left button is held.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Don't process mouse drag when the source of the event was a thumb item.
                if (e.OriginalSource is System.Windows.Controls.Primitives.Thumb ||
                    e.OriginalSource is RepeatButton)
                {
                    return;
                }

                if (!DetailList.SelectedItems.IsEmpty())
                {
                    var diff = mousePosition - mouseStartPosition;
                    // Drags start only past the system minimum drag distance on either axis, so
                    // small movements during a click do not drag.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        var objects = DetailList.SelectedItems.OfType<AssetAbstractViewModel>()
                                                .Select(x => x.ID).ToList();
                        var data = new DataObject();
                        // The data carries the ID list under its own type and a text form prefixed
                        // with "EditorDropData: " holding the XML-serialized list, so drop targets
                        // can read either.
                        data.SetData(objects);
                        var str = "EditorDropData: " + G2XmlSerializer.DefaultInstance.SerializeToString<object>(objects);
                        data.SetData(str);
                        DragDrop.DoDragDrop(DetailList, data, DragDropEffects.Copy);
                    }
                }
                // The move is marked handled whenever the left button is down outside a thumb or
                // repeat button, even if no drag starts.
                e.Handled = true;
            }
        }

        private void SetElementVisibilities(double selectedSize)
        {
            // Thresholds come from the control's resources; a missing or non-double entry leaves
            // that flag as it was. E.g. with a name threshold of 64, a size of 48 hides names and
            // 64 shows them.
            var threshold = Resources["NameThreshold"] as double?;
            if (threshold != null)
            {
                this.NamesVisible = selectedSize >= (double)threshold;
            }
            var detailThreshold = Resources["DetailsThreshold"] as double?;
            if (detailThreshold != null)
            {
                this.DetailsVisible = selectedSize >= (double)detailThreshold;
            }
        }

        private void SetItemsPanelTemplate()
        {
            var currentViewMode = ViewMode.SelectedItem as ComboBoxItem;
            // Guards against DetailList not yet being set and against a view mode item that is not
            // a ComboBoxItem.
            if (currentViewMode != null && DetailList != null)
            {
                DetailList.ItemsPanel = currentViewMode.Tag as ItemsPanelTemplate;
                ICollectionView defaultView = CollectionViewSource.GetDefaultView(this.resources);
                // Refreshing the default view re-lays out the grouped items in the new panel.
                defaultView.Refresh();
            }
        }
    }
}
