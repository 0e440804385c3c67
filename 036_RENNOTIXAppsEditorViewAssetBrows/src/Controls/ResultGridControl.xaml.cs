/*
 * Shows the results of background asset searches in a data grid and lets the user drag, open,
 * insert or run actions on them. NewSearch queues a BackgroundSearchOperation, and StartNextSearch
 * stops a running search when a newer one is waiting, then starts the next queued search that has
 * a non-empty term. The running operation calls back UpdateSearch with batches and FinishSearch at
 * the end, which starts whatever is still queued. Results build up in an AssetCollection wrapped
 * by a list view model; ResetCollections rebuilds both, and the grid is bound to the view model
 * only while the control is visible.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Actions;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Business;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Filter;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.Collections;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.Editor.Services;
using Extensions = RENNOTIX.Tools.WPF.UIUtility.Extensions;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls
{
  /// <summary>
  /// This user control shows the result of a search operation.
  /// </summary>
  public partial class ResultGridControl : UserControl, INotifyPropertyChanged, IBackgroundSearchResponder
  {
    /// <summary>
    /// Resource key of an optional SortDescriptionCollection; ResetCollections applies it to each
    /// new view model when it is found.
    /// </summary>
    private const string SEARCH_SORTING = "SearchSorting";
    /// <summary>
    /// Batch interval in milliseconds handed to each search operation's Start.
    /// </summary>
    private const int SEARCH_BATCH_UPDATE_TIME_MS = 200;
    /// <summary>
    /// The shown frame is the frame counter modulo this count, so the ninth batch update (8 % 8 =
    /// 0) shows frame 0 again.
    /// </summary>
    private const int SEARCH_ANIMATION_FRAMES = 8;

    private readonly FilterCollection searchFilters = new FilterCollection();
    /// <summary>
    /// Filled by the Loaded handler from the images named search0.gif to search7.gif.
    /// </summary>
    private readonly BitmapSource[] searchAnimationFrames = new BitmapSource[SEARCH_ANIMATION_FRAMES];
    /// <summary>
    /// Searches waiting to run; StartNextSearch drains it and StopSearch empties it.
    /// </summary>
    private readonly Queue<BackgroundSearchOperation> searchQueue = new Queue<BackgroundSearchOperation>();

    private BitmapSource informationImage;
    private Point mouseStartPosition;
    private IResourceActionsService resourceActionsService;
    private RENNOTIX.Apps.Editor.View.AssetBrowser.Actions.TreeActions treeActions;
    private RENNOTIX.Apps.Editor.View.AssetBrowser.Actions.SelectionActions selectionActions;
    private AssetTaskScheduler scheduler;
    private PreviewImageManager previewImageManager;
    private AssetFactory factory;
    private AssetCollection searchCollection;
    private AssetCollectionAbstractViewModel searchCollectionViewmodel;
    /// <summary>
    /// The running search, or null when idle; FinishSearch and StopSearch set it back to null.
    /// </summary>
    private BackgroundSearchOperation searchOp;
    /// <summary>
    /// Results with a logical path in the current search; reset when a search starts and shown in
    /// the final status text.
    /// </summary>
    private int resultCount;
    private int animationFrameCount;
    private int updateIntervalMs;
    private int updatesPerTick;
    private Visibility cancelSearchVisibility;

    public ResultGridControl()
    {
      InitializeComponent();

      // In the designer, no Loaded handler is attached, so no images are loaded, no service is
      // looked up and no collection is built.
      if (!DesignerProperties.GetIsInDesignMode(this))
      {
        Loaded += ResultGridControl_Loaded;
      }
    }

    /// <summary>
    /// Does nothing when the grid has no items or the target row has no generated container yet,
    /// because ContainerFromItem then returns null.
    /// </summary>
    public void FocusFirstOrSelectedItem()
    {
      if (ResultGrid.Items != null && ResultGrid.HasItems)
      {
        ResultGrid.Focus();
        var row = ResultGrid.SelectedItem != null
          ? ResultGrid.ItemContainerGenerator.ContainerFromItem(ResultGrid.SelectedItem) as DataGridRow
          : ResultGrid.ItemContainerGenerator.ContainerFromItem(ResultGrid.Items[0]) as DataGridRow;
        if (row != null)
        {
          var cellsPresenter = row.FindVisualChild<DataGridCellsPresenter>();
          // The first cell of the row gets focus; the method stops if that cell's container is not
          // generated.
          var cell = (DataGridCell) cellsPresenter.ItemContainerGenerator.ContainerFromIndex(0);
          if (cell == null) return;
          cell.Focus();
          Keyboard.Focus(cell);
          row.IsSelected = true;
        }
      }
    }

    public void Refresh()
    {
      // Before ResetCollections has run there is no view model, and the call is skipped.
      if (searchCollectionViewmodel != null)
      {
        searchCollectionViewmodel.Refresh();
      }
    }

    /// <summary>
    /// Needs to be called after initialization.
    /// </summary>
    public void SetupBusinessObjects(AssetFactory factory,
      AssetTaskScheduler scheduler, PreviewImageManager previewImageManager, int updateIntervalMs, int updatesPerTick,
      RENNOTIX.Apps.Editor.View.AssetBrowser.Actions.TreeActions treeActions,
      RENNOTIX.Apps.Editor.View.AssetBrowser.Actions.SelectionActions selectionActions)
    {
      // ResetCollections reads these values when it builds a collection, and the Loaded handler
      // calls it, so they must be set before the control loads.
      this.factory = factory;
      this.scheduler = scheduler;
      this.previewImageManager = previewImageManager;
      this.updateIntervalMs = updateIntervalMs;
      this.updatesPerTick = updatesPerTick;
      this.treeActions = treeActions;
      this.selectionActions = selectionActions;
    }

    /// <summary>
    /// Starts a new background search.
    /// </summary>
    public void NewSearch(string searchPattern, FilterCollection filters)
    {
      // An ArgumentException thrown while building the operation leaves the queue untouched and
      // only updates the status text.
      try
      {
        var searchOp = new BackgroundSearchOperation(searchPattern, filters, factory, this);
        searchQueue.Enqueue(searchOp);
        StartNextSearch();
      }
      catch (ArgumentException)
      {
        ProgressText.Content = "Invalid search expression!";
      }
    }

    public void UpdateSearch(IEnumerable<Asset> results)
    {
      // Assets without a LogicalPath are dropped before counting, so the count shown at the end
      // matches what was added to the collection.
      var newResults = results.Where(x => x.LogicalPath != null).ToList();
      resultCount += newResults.Count();

      UpdateSearchStatusMessage();
      searchCollection.AddRange(newResults);
    }

    /// <summary>
    /// A finished search reports, for example, "Done. 12 item(s) found"; searchOp is cleared before
    /// StartNextSearch so the next queued search starts without stopping anything.
    /// </summary>
    public void FinishSearch(bool cancelled)
    {
      if (cancelled)
      {
        ProgressText.Content = "Aborted! ";
      }
      else
      {
        var progressText = "Done. ";
        progressText += resultCount;
        progressText += " item(s) found";
        ProgressText.Content = progressText;
      }
      ProgressImage.Source = informationImage;
      CancelSearchVisibility = Visibility.Collapsed;
      searchOp = null;
      StartNextSearch();
    }

    /// <summary>
    /// Stops the search loop.
    /// </summary>
    public void StopSearch()
    {
      // Acts only while a search runs: it stops it, drops all queued searches and cancels loading
      // in the collection.
      if (searchOp != null)
      {
        searchOp.Stop();
        searchQueue.Clear();
        searchOp = null;
        searchCollection.CancelLoadingAllAssets();
      }
    }

    /// <summary>
    /// The old collection is unbound from the grid and cleared, then replaced by a new collection
    /// and ListRootViewModel that reuse the same searchFilters instance.
    /// </summary>
    public void ResetCollections()
    {
      if (searchCollection != null)
      {
        ResultGrid.DataContext = null;
        searchCollection.Clear();
      }

      searchCollection = new AssetCollection(factory, scheduler, updateIntervalMs, updatesPerTick);
      searchCollectionViewmodel = new ListRootViewModel(searchCollection, searchFilters, previewImageManager);
      {
        // Sorting is applied only when the resource exists and really is a
        // SortDescriptionCollection.
        var sortingToUse = Resources[SEARCH_SORTING] as SortDescriptionCollection;
        if (sortingToUse != null)
        {
          searchCollectionViewmodel.SetSortDescriptionCollection(sortingToUse);
        }
      }

      // when returning to a visible state bind the viewmodel directly again
      if (Visibility == Visibility.Visible)
      {
        ResultGrid.DataContext = searchCollectionViewmodel;
      }
    }

    public Visibility CancelSearchVisibility
    {
      get { return cancelSearchVisibility; }
      // PropertyChanged is raised only when the value actually changes.
      set
      {
        if (cancelSearchVisibility != value)
        {
          cancelSearchVisibility = value;
          RaisePropertyChanged("CancelSearchVisibility");
        }
      }
    }

    #region Events

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Re-raised from the grid's own selection change, with this control as the sender.
    /// </summary>
    public event SelectionChangedEventHandler SelectionChanged;

    public delegate void ReturnFocusEventHandler();

    /// <summary>
    /// Raised when Tab is pressed in the grid, so the owner can move focus elsewhere.
    /// </summary>
    public event ReturnFocusEventHandler ReturnFocus;

    #endregion

    #region Properties

    public IEnumerable<AssetAbstractViewModel> SelectedItems
    {
      // Only selected items that are AssetAbstractViewModel instances are returned.
      get { return ResultGrid.SelectedItems.OfType<AssetAbstractViewModel>(); }
    }

    public LiveFilteringObservableCollectionWrapper<AssetAbstractViewModel> SearchResults
    {
      get
      {
        // Null until ResetCollections has built a view model.
        if (searchCollectionViewmodel == null)
        {
          return null;
        }
        return searchCollectionViewmodel.Elements;
      }
    }

    #endregion

    protected virtual void RaisePropertyChanged(string propertyName)
    {
      // The handler is copied to a local so it cannot become null between the check and the call.
      var handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }

    protected void RaiseSelectionChanged(SelectionChangedEventArgs e)
    {
      var handler = SelectionChanged;
      if (handler != null) handler(this, e);
    }

    protected void RaiseReturnFocus()
    {
      var handler = ReturnFocus;
      if (handler != null)
      {
        handler();
      }
    }

    /// <summary>
    /// The resources that are currently selected.
    /// </summary>
    private IEnumerable<ResourceID> SelectedResources
    {
      // Only view models with HasAsset contribute an ID; the query is lazy and reads the current
      // selection each time it is enumerated.
      get { return SelectedItems.Where(res => res.HasAsset).Select(res => res.ID); }
    }

    private void StartNextSearch()
    {
      // A running search is stopped only when another one is waiting, so a call with an empty
      // queue leaves it running.
      if (searchOp != null && searchQueue.Any())
      {
        searchOp.Stop();
        searchOp = null;
      }
      // Empty search terms are consumed at once and show "No filter"; the loop continues until a
      // non-empty search starts, so for a queue of "", "a" and "b", "a" starts and "b" waits for
      // FinishSearch.
      while (searchQueue.Any())
      {
        searchOp = searchQueue.Dequeue();

        if (searchOp.SearchTerm.Length == 0)
        {
          ProgressText.Content = "No filter";
          ProgressImage.Source = informationImage;
          CancelSearchVisibility = Visibility.Collapsed;
          searchOp = null;
        } else
        {
          // The animation restarts at frame 0 for every new search.
          animationFrameCount = 0;
          ProgressImage.Source = searchAnimationFrames[animationFrameCount % SEARCH_ANIMATION_FRAMES];

          ProgressText.Content = "Starting search..";
          CancelSearchVisibility = Visibility.Visible;
          resultCount = 0;

          // start processing found items
          searchOp.Start(SEARCH_BATCH_UPDATE_TIME_MS);
          return;
        }

      }
    }
    /// <summary>
    /// Each result batch moves the animation on by one frame.
    /// </summary>
    private void UpdateSearchStatusMessage()
    {
      ProgressText.Content = "Searching ...";
      animationFrameCount++;
      ProgressImage.Source = searchAnimationFrames[animationFrameCount % SEARCH_ANIMATION_FRAMES];
    }

    /// <summary>
    /// Loads the information icon and the animation frames from pack URIs in the AssetBrowser
    /// assembly, looks up the resource actions service and builds the first collection.
    /// </summary>
    private void ResultGridControl_Loaded(object sender, RoutedEventArgs e)
    {
      informationImage =
        new BitmapImage(
          new Uri(
            "pack://application:,,,/RENNOTIX.Apps.Editor.View.AssetBrowser;component/Resources/information.png"));

      for (int i = 0; i < SEARCH_ANIMATION_FRAMES; ++i)
      {
        var imageUri =
          new Uri(
            "pack://application:,,,/RENNOTIX.Apps.Editor.View.AssetBrowser;component/Resources/search" + i + ".gif");
        searchAnimationFrames[i] = new BitmapImage(imageUri);
      }

      resourceActionsService = ServiceManager.Instance.GetServiceInstance<IResourceActionsService>();

      ResetCollections();
    }

    /// <summary>
    /// Binds the view model only while the Visibility property is Visible; otherwise the grid gets
    /// a null DataContext.
    /// </summary>
    private void ResultGridControl_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // to avoid too much effort when the control is not visible we only
      // add a view model if the control becomes visible
      if (Visibility == Visibility.Visible)
      {
        ResultGrid.DataContext = searchCollectionViewmodel;
      }
      else
      {
        ResultGrid.DataContext = null;
      }
    }

    private void ResultGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      RaiseSelectionChanged(e);
    }

    /// <summary>
    /// A drag starts only with the left button pressed, outside column headers and scrollbar parts,
    /// with a non-empty selection, and after the mouse has moved beyond the system minimum drag
    /// distance from the point saved on mouse down.
    /// </summary>
    private void ResultGrid_OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
      var mousePos = e.GetPosition(null);
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        var columnHeaders = RENNOTIX.Tools.WPF.UIUtility.Extensions.FindVisualViaLogicalObject<DataGridColumnHeader>(e.OriginalSource);
        if (columnHeaders != null)
        {
          return;
        }

        if (e.OriginalSource is System.Windows.Controls.Primitives.Thumb || e.OriginalSource is RepeatButton) return; // scrollbar expand etc.
        if (!ResultGrid.SelectedItems.IsEmpty())
        {
          Vector diff = mousePos - mouseStartPosition;
          if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
              Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
          {
            var ids = ResultGrid.SelectedItems.OfType<AssetAbstractViewModel>().Select(x => x.ID).ToList();
            var dragData = new DataObject();
            dragData.SetData(ids);

            // The same IDs are also offered as text: a prefix followed by their XML serialization.
            var dragDataString = "EditorDropData: " + G2XmlSerializer.DefaultInstance.SerializeToString<object>(ids);
            dragData.SetData(dragDataString);

            // DoDragDrop blocks until the drop is finished or abandoned.
            DragDrop.DoDragDrop(ResultGrid, dragData, DragDropEffects.Copy);
          }
        }
        // Any left-button move that gets here is marked handled, including moves that do not start
        // a drag.
        e.Handled = true;
      }
    }

    private void ResultGrid_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // remember mouse down point
      mouseStartPosition = e.GetPosition(null);

      // Clicks that are not on a row keep the saved start point and get default handling.
      var row = RENNOTIX.Tools.WPF.UIUtility.Extensions.FindVisualViaLogicalObject<DataGridRow>(e.OriginalSource);
      if (row == null)
      {
        return;
      }

      // Holds the clicked row's data item, which is checked against the current selection below.
      var wasSelected = row.DataContext;
      bool isCtrlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
      bool isAltDown = Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt);

      // With Alt held, the selection is cleared and the click is swallowed, so the grid does not
      // select the clicked row.
      if (isAltDown)
      {
        ResultGrid.SelectedItems.Clear();
        e.Handled = true;
      }

      // if clicked item was selected, and ctrl wasn't down, we set handled = true
      // to avoid unselecting other items when initiating a drag
      if (wasSelected != null && !isCtrlDown && ResultGrid.SelectedItems.Contains(wasSelected))
      {
        e.Handled = true;
      }
    }

    /// <summary>
    /// Only rows whose DataContext is an AssetAbstractViewModel are passed to ResourceControl;
    /// other double clicks keep their default handling.
    /// </summary>
    private void DataGridRow_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var row = sender as DataGridRow;
      if (row == null)
      {
        return;
      }

      var viewModel = row.DataContext as AssetAbstractViewModel;
      if (viewModel != null)
      {
        ResourceControl.SetViewModelActivateWhenInvisible(viewModel);
        e.Handled = true;
      }
    }

    private void ResultGrid_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      // The selection is pushed to the shared service before the menu is rebuilt, so resource
      // actions work on the items selected now.
      var resources = SelectedResources;
      resourceActionsService.SelectedResources = resources;

      var frameworkElement = e.Source as FrameworkElement;
      if (frameworkElement != null) ActionsToWpfContextMenu.RebuildContextMenu(frameworkElement, new ActionGroup[] { treeActions, selectionActions, resourceActionsService.ResourceActions });
    }

    private void ResultGrid_OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
      // Tab hands focus back to the owner instead of moving between cells.
      if (e.Key == Key.Tab)
      {
        RaiseReturnFocus();
        e.Handled = true;
      }

      // Return inserts only the first selected item that has an asset, and the key is swallowed
      // even when no item qualifies.
      if (e.Key == Key.Return)
      {
        ResourceID res = SelectedResources.FirstOrDefault();
        if (res != null)
        {
          SelectionActions.RaiseInsertEntity(res);
        }
        e.Handled = true;
      }
    }
  }
}
