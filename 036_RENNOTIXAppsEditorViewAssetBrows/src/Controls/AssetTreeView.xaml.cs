/*
 * Turns mouse, keyboard and drag input on a tree of asset view models into selection, expansion,
 * incremental search, drag data and context menus. Selection goes through a multi-select helper:
 * clicks are hit-tested against each item's expander or header, and selection happens on button-up
 * rather than button-down. A scoped flag lets the control take keyboard focus without scrolling
 * the selected item into view. SetupBusinessObjects must supply the search and action objects
 * before text input or a context menu can be handled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Actions;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Behaviors;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.WPF.UIUtility;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Controls
{
    public partial class AssetTreeView
    {
        #region ReturnFocus

        #region Delegates

        public delegate void ReturnFocusEventHandler();

        #endregion

        #region Events

        /// <summary>
        /// Backing delegate for the ReturnFocus event, which the explicit add and remove accessors
        /// combine into.
        /// </summary>
        private ReturnFocusEventHandler returnFocus;

        public event ReturnFocusEventHandler ReturnFocus
        {
            add { returnFocus += value; }
            remove { returnFocus -= value; }
        }

        #endregion
        
        protected void RaiseReturnFocus()
        {
            // Copied to a local so that an unsubscribe between the null check and the call cannot
            // leave a null delegate to invoke.
            ReturnFocusEventHandler handler = returnFocus;
            if (handler != null)
            {
                handler();
            }
        }
        #endregion

        private readonly RENNOTIX.Editor.Services.IResourceActionsService resourceActionsService;

        /// <summary>
        /// Replaces the multi-select helper built in the constructor. The search and action objects
        /// are assigned only here, so text input and context menus depend on this call.
        /// </summary>
        public void SetupBusinessObjects(TreeViewMultiSelect treeViewMultiSelect, TreeActions treeActions, SelectionActions selectionActions, AssetBrowserIncrementalSearch search)
        {
            this.treeViewMultiSelect = treeViewMultiSelect;
            this.treeActions = treeActions;
            this.selectionActions = selectionActions;
            this.search = search;
        }

        public AssetTreeView()
        {
            InitializeComponent();

            IgnoreFocusChange = new ScopeFlag();

            // In the designer no multi-select helper or service is created, so the handlers below
            // expect runtime use.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                treeViewMultiSelect = new TreeViewMultiSelect(this);
                resourceActionsService = ServiceManager.Instance.GetServiceInstance<RENNOTIX.Editor.Services.IResourceActionsService>();
            }
        }

        /// <summary>
        /// Selecting sets IsSelected on the view model directly, while deselecting goes through the
        /// multi-select helper.
        /// </summary>
        public void SetViewModelSelectionState(AssetAbstractViewModel viewModel, bool selectedValue)
        {
            if (selectedValue)
            {
                viewModel.IsSelected = selectedValue;
            }
            else
            {
                treeViewMultiSelect.Deselect(viewModel);
            }
        }

        /// <summary>
        /// Records the item's view model as the one kept visible; any click or wheel turn clears it
        /// through ResetTreeViewItemVisiblity.
        /// </summary>
        public void ForceItemVisiblity(TreeViewItem visibleItem)
        {
            ForceVisibleItem = visibleItem.Header as AssetAbstractViewModel;
            visibleItem.BringIntoView();
        }

        public void ResetTreeViewItemVisiblity()
        {
            ForceVisibleItem = null;
        }

        public AssetAbstractViewModel ForceVisibleItem { get; private set; }

        public ScopeFlag IgnoreFocusChange { get; private set; }


        #region Drag and Drop

        private TreeViewMultiSelect treeViewMultiSelect;
        private AssetBrowserIncrementalSearch search;
        private TreeViewItem hoveredItem;
        private TreeViewItem mouseDownItem;
        private TreeActions treeActions;
        private SelectionActions selectionActions;

        /// <summary>
        /// Records where and on which item the press began, for drag detection in
        /// TreeView_OnPreviewMouseMove.
        /// </summary>
        void TreeView_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResetTreeViewItemVisiblity();
            mouseStartPosition = e.GetPosition(null);
            mouseDownItem = TreeViewItemSearch.GetHoveredTreeViewItem(this);

            if (mouseDownItem == null)
            {
                // Clicking empty space focuses the tree; the flag makes item bring-into-view
                // requests be swallowed, so nothing scrolls.
                using (focusWithoutScrollingToItem.Set())
                {
                    Focus();
                }

                return;
            }

            // Check if we clicked on the expander
            ToggleButton expander = (ToggleButton)mouseDownItem.Template.FindName("Expander", mouseDownItem);
            Point expanderPos = e.GetPosition(expander);

            // Strict bounds: a press exactly on the expander's edge is not treated as an expander
            // hit.
            if (expanderPos.X > 0 && expanderPos.X < expander.ActualWidth && expanderPos.Y > 0 && expanderPos.Y < expander.ActualHeight)
            {
                AssetAbstractViewModel viewModel = (AssetAbstractViewModel)mouseDownItem.Header;
                viewModel.IsExpanded = !viewModel.IsExpanded;
                // The next button-up then only clears this flag and skips click selection, so
                // toggling an expander does not change the selection.
                suppressButtonUpEvent = true;

                using (focusWithoutScrollingToItem.Set())
                {
                    Focus();
                }
            }

            // Any press on an item is marked handled, so the default TreeView selection on press
            // does not run; selection is applied on button-up instead.
            e.Handled = true;
        }

        void TreeView_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            mouseDownItem = null;

            if (suppressButtonUpEvent)
            {
                suppressButtonUpEvent = false;
                return;
            }

            // Releases on scroll bar thumbs or arrow buttons must not clear or change the
            // selection.
            if (e.OriginalSource is System.Windows.Controls.Primitives.Thumb || e.OriginalSource is RepeatButton)
            {
                return;
            }

            TreeViewItem item = TreeViewItemSearch.GetHoveredTreeViewItem(this);

            if (item == null)
            {
                treeViewMultiSelect.ClearSelection();
                return;
            }

            ContentPresenter header = (ContentPresenter)item.Template.FindName("PART_Header", item);
            Point headerPos = e.GetPosition(header);

            // Inclusive bounds, unlike the expander test. A release inside the item but outside
            // its header, such as in the indent area, clears the selection.
            if (headerPos.X >= 0 && headerPos.X <= header.ActualWidth && headerPos.Y >= 0 && headerPos.Y <= header.ActualHeight)
            {
                AssetAbstractViewModel viewModel = item.Header as AssetAbstractViewModel;

                if (viewModel != null)
                {
                    ViewModelClicked(viewModel);
                    Focus();
                }
            }
            else
            {
                treeViewMultiSelect.ClearSelection();
                Focus();
            }
        }

        /// <summary>
        /// Behavior extracted to a method to additionaly support clicks on empty space inisde the TreeView
        /// </summary>
        /// <param name="viewModel"></param>
        private void ViewModelClicked(AssetAbstractViewModel viewModel)
        {
            // Modifier logic applies only to an item that is already in the selection; an
            // unselected item falls through and is simply marked selected.
            if (treeViewMultiSelect.IsEnabled)
            {
                bool ctrlPressed = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
                bool shiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                List<AssetAbstractViewModel> selectedItems = treeViewMultiSelect.SelectedItems;

                if (selectedItems.Contains(viewModel))
                {
                    // Plain click on a member of a multi-selection: for example, with three items
                    // selected, clicking one leaves only that one selected.
                    if (!ctrlPressed && !shiftPressed)
                    {
                        treeViewMultiSelect.ClearSelection();
                        SetViewModelSelectionState(viewModel, true);
                    }
                    else
                    {
                        if (shiftPressed)
                        {
                            // Shift-click on a selected item deselects it through the helper and
                            // then selects it again.
                            SetViewModelSelectionState(viewModel, false);
                            SetViewModelSelectionState(viewModel, true);
                        }
                        else
                        {
                            // Ctrl-click toggles the item based on its current IsSelected value.
                            SetViewModelSelectionState(viewModel, !viewModel.IsSelected);
                        }
                    }

                    return;
                }
            }

            if (!viewModel.IsSelected)
            {
                SetViewModelSelectionState(viewModel, true);
            }
        }

        void TreeView_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ResetTreeViewItemVisiblity();

            // Only items that have an asset are counted. With two or more such items selected, a
            // right-click keeps the selection, so the context menu acts on all of them.
            int selectedItemsCount = treeViewMultiSelect.SelectedItems.Where(res => res.HasAsset).Select(res => res.ID).Count();

            // Select item under mouse when there is less than two items selected
            if (selectedItemsCount < 2)
            {
                TreeViewItem item = TreeViewItemSearch.GetHoveredTreeViewItem(this);

                if (item != null)
                {
                    AssetAbstractViewModel viewModel = (AssetAbstractViewModel)item.Header;
                    SetViewModelSelectionState(viewModel, true);
                }
            }
        }

        void TreeView_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = TreeViewItemSearch.GetHoveredTreeViewItem(this);

            // Double-click expansion applies only to items whose view model can have children.
            if (item == null || !(item.Header is AssetWithChildrenAbstractViewModel))
            {
                return;
            }

            // Toggle expansion on double click, but only if we hit the header and not the expander button
            ContentPresenter header = (ContentPresenter)item.Template.FindName("PART_Header", item);
            Point headerPos = e.GetPosition(header);

            // Strict bounds on the header so that a double click on the expander is handled only
            // by the press logic above.
            if (headerPos.X > 0 && headerPos.X < header.ActualWidth && headerPos.Y > 0 && headerPos.Y < header.ActualHeight)
            {
                AssetAbstractViewModel viewModel = (AssetAbstractViewModel)item.Header;
                viewModel.IsExpanded = !viewModel.IsExpanded;
                SetViewModelSelectionState(viewModel, true);
                e.Handled = true;
                // Skips click selection on the following button-up, since the item was just
                // selected here.
                suppressButtonUpEvent = true;
            }
        }

        void TreeView_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                // Tab is consumed, so focus does not move on to the next control; subscribers to
                // ReturnFocus decide where focus goes.
                RaiseReturnFocus();
                e.Handled = true;
            }
        }

        void TreeView_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only the four arrow keys are marked handled; every other key continues to bubble.
            if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down)
            {
                // Hack (is called because of KeyBinding)
                e.Handled = true;
            }
        }

        void TreeView_OnTextInput(object sender, TextCompositionEventArgs e)
        {
            char[] chars = e.Text.ToCharArray();
            // Only the first character of the composition is searched. The event counts as handled
            // only when the search reports true, and empty text is ignored.
            if (chars.Count() > 0)
            {
                char character = chars[0];
                e.Handled = search.Search(character);
            }
        }

        void TreeView_OnMouseLeave(object sender, MouseEventArgs e)
        {
            hoveredItem = null;
        }

        Point mouseStartPosition;
        bool suppressButtonUpEvent;

        void TreeView_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point currentPosition = e.GetPosition(null);

            if (mouseDownItem != null &&
                e.LeftButton == MouseButtonState.Pressed)
            {
                Vector delta = currentPosition - mouseStartPosition;
                // The drag starts only once the pointer moves beyond the system drag thresholds on
                // either axis. Both positions are taken relative to the window root.
                if (Math.Abs(delta.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(delta.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    AssetAbstractViewModel viewModel = mouseDownItem.Header as AssetAbstractViewModel;

                    if (viewModel == null)
                    {
                        return;
                    }

                    // The helper may return null, in which case no drag starts. DoDragDrop blocks
                    // until the drop completes and offers only Copy.
                    DataObject data = treeViewMultiSelect.CreateDragData(e, viewModel);
                    if (data != null)
                    {
                        DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);
                    }
                }
            }
        }
        #endregion

        #region ScrollToItem

        void TreeView_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ResetTreeViewItemVisiblity();
        }

        #endregion

        #region Expand

        void TreeViewItem_OnExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles up from nested items, so the expanded container is read from
            // OriginalSource rather than sender.
            TreeViewItem item = e.OriginalSource as TreeViewItem;

            if (item != null)
            {
                AssetWithChildrenAbstractViewModel viewModel = item.Header as AssetWithChildrenAbstractViewModel;

                if (viewModel != null)
                {
                    // Child information is loaded when an item is expanded, not when the tree is
                    // built.
                    viewModel.LoadChildInformation();
                }
            }
        }

        #endregion

        #region MakeAssetFocussed

        void TreeViewItem_OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;

            if (item == null)
            {
                return;
            }

            // Reads the view model from DataContext, whereas the other handlers use Header.
            AssetAbstractViewModel asset = item.DataContext as AssetAbstractViewModel;

            if (asset != null)
            {
                ResourceControl.SetViewModelActivateWhenInvisible(asset);
                e.Handled = true;
            }
        }

        #endregion
        
        void TreeView_OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The resource service receives the IDs of the selected items that have an asset. The
            // menu is then rebuilt from the tree, selection and resource action groups, in that
            // order.
            resourceActionsService.SelectedResources = treeViewMultiSelect.SelectedItems.Where(res => res.HasAsset).Select(res => res.ID);
            FrameworkElement source = e.Source as FrameworkElement;
            if (source != null) ActionsToWpfContextMenu.RebuildContextMenu(source, new ActionGroup[] { treeActions, selectionActions, resourceActionsService.ResourceActions });
        }

        void TreeViewItem_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // While a focus-without-scrolling scope is active, bring-into-view requests from items
            // are swallowed, so Focus() does not scroll the tree.
            if (focusWithoutScrollingToItem.IsSet)
            {
                e.Handled = true;
            }
        }

        void TreeViewItem_OnMouseEnter(object sender, MouseEventArgs e)
        {
            TreeViewItem item = TreeViewItemSearch.GetHoveredTreeViewItem(this);

            // The adorner is rebuilt only when the hovered item changes, which avoids repeated
            // work as the pointer moves within one item.
            if (item != hoveredItem)
            {
                ClearAdorner();
                if (item != null)
                {
                    CreateNewAdorner(item);
                }

                hoveredItem = item;
            }
        }

        void TreeViewItem_OnLoaded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = sender as TreeViewItem;

            if (item == null)
            {
                return;
            }
            AssetAbstractViewModel assetViewModel = item.Header as AssetAbstractViewModel;
            if (assetViewModel == null)
            {
                return;
            }
            // Lets the multi-select helper apply its selection state to each item container as it
            // loads.
            treeViewMultiSelect.UpdateSelectionState(item, assetViewModel);

        }

        void TreeViewItem_OnSelected(object sender, RoutedEventArgs e)
        {
            // Callers set IgnoreFocusChange around selection changes that must not pull focus into
            // the tree.
            if (IgnoreFocusChange.IsSet)
            {
                return;
            }

            using (focusWithoutScrollingToItem.Set())
            {
                Focus();
            }
        }

        void ClearAdorner()
        {
            // presentAdorner starts as a pair of nulls, so the first call does nothing.
            if (presentAdorner.Item1 != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(presentAdorner.Item1);
                if (layer != null)
                {
                    layer.Remove(presentAdorner.Item2);
                }
            }
        }

        void CreateNewAdorner(TreeViewItem item)
        {
            ChildParentAdorner adorner = new ChildParentAdorner(item);
            AdornerLayer.GetAdornerLayer(item).Add(adorner);

            // Remembered so that ClearAdorner can remove this adorner from the same item's layer
            // later.
            presentAdorner = new Tuple<TreeViewItem, ChildParentAdorner>(item, adorner);
        }

        /// <summary>
        /// Pairs the item with its adorner, because removal needs the item's adorner layer.
        /// </summary>
        Tuple<TreeViewItem, ChildParentAdorner> presentAdorner = new Tuple<TreeViewItem, ChildParentAdorner>(null, null);
        private readonly ScopeFlag focusWithoutScrollingToItem = new ScopeFlag();
    }
}
