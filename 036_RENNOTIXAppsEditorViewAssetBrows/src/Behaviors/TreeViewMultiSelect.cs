/*
 * Keeps a multi-item selection for a WPF TreeView of asset view models, which the control itself
 * only supports one item at a time. Once enabled, the tree's SelectedItemChanged handler reads the
 * Ctrl and Shift keys and rebuilds the SelectedItems list from plain, toggle or range clicks,
 * raising SelectionChanged whenever the list changes. A shared reentrancy flag makes the public
 * methods and the handler skip work while one of them is already changing selection. Each
 * selection change is wrapped in a scope that sets the tree's non-public IsSelectionChangeActive
 * property to true through reflection and restores its old value afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RENNOTIX.Apps.Editor.View.AssetBrowser.Controls;
using RENNOTIX.Apps.Editor.View.AssetBrowser.ViewModel;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.AssetBrowser.Behaviors
{
    public class TreeViewMultiSelect
    {
        /// <summary>
        /// Found by reflection because the property is non-public; it is null if the name is not
        /// found, which EnableMultiSelection only asserts against.
        /// </summary>
        private static readonly PropertyInfo IsSelectionChangeActiveProperty = typeof (TreeView)
            .GetProperty("IsSelectionChangeActive", BindingFlags.NonPublic | BindingFlags.Instance);

        private readonly TreeView treeView;
        private readonly ScopeFlag reentrancy = new ScopeFlag();

        /// <summary>
        /// Anchor for Shift-click ranges; a plain or Ctrl click on an unselected item replaces it,
        /// and toggling an item off clears it.
        /// </summary>
        private AssetAbstractViewModel firstSelected;

        public TreeViewMultiSelect(TreeView treeView)
        {
            SelectedItems = new List<AssetAbstractViewModel>();
            this.treeView = treeView;

            // Starts disabled: the handler is not subscribed and MultiSelectItems does nothing
            // until EnableMultiSelection is called.
            IsEnabled = false;
        }

        public List<AssetAbstractViewModel> SelectedItems { get; private set; }

        public bool IsEnabled { get; private set; }

        public void EnableMultiSelection()
        {
            G2Debug.Assert(IsSelectionChangeActiveProperty != null);
            treeView.SelectedItemChanged += TreeViewOnSelectedItemChanged;
            IsEnabled = true;
        }

        public void DisableMultiSelection()
        {
            IsEnabled = false;
            treeView.SelectedItemChanged -= TreeViewOnSelectedItemChanged;
        }

        /// <summary>
        /// Adds to the current selection without clearing it and leaves the anchor unchanged.
        /// </summary>
        public void MultiSelectItems(IEnumerable<AssetAbstractViewModel> viewModels)
        {
            if (!IsEnabled || reentrancy.IsSet)
            {
                return;
            }

            using (reentrancy.Set())
            {
                // Disable the SelectionChanged event as this interferes with our multi-selection implementation
                using (DisableIsSelectionChangeActiveProperty())
                {
                    List<AssetAbstractViewModel> newSelectedItems = viewModels.ToList();
                    // Only items not already in SelectedItems are appended, so passing an item
                    // twice across calls does not duplicate it in the list.
                    List<AssetAbstractViewModel> toAdd = newSelectedItems.Except(SelectedItems).ToList();

                    foreach (AssetAbstractViewModel newSelectedItem in newSelectedItems)
                    {
                        newSelectedItem.IsSelected = true;
                    }

                    SelectedItems.AddRange(toAdd);

                    RaiseSelectionChanged();
                }
            }
        }

        public DataObject CreateDragData(MouseEventArgs mouseEventArgs, AssetAbstractViewModel hoveredNode)
        {
            // Check whether the hoveredNode is part of the selection
            List<ResourceID> selectedResourceIDs =
                SelectedItems.Where(x => x is AssetSingleViewModel || x is ContainerViewModel)
                             .Select(x => x.ID)
                             .ToList();

            List<ResourceID> droppedItems;
            // Dragging an item that is part of the selection drags all selected assets and
            // containers, and other selected item kinds are dropped from the payload.
            if (selectedResourceIDs.Contains(hoveredNode.ID))
            {
                droppedItems = selectedResourceIDs;
            }
            else
            {
                // A hovered item outside the selection is dragged alone, and only if it is an
                // asset or a container; otherwise no drag data is produced.
                if (!(hoveredNode is AssetSingleViewModel) &&
                    !(hoveredNode is ContainerViewModel))
                {
                    return null;
                }

                droppedItems = new List<ResourceID>
                {
                    hoveredNode.ID
                };
            }

            var data = new DataObject();
            // The ID list is stored keyed by its own type, so a drop target in the editor can read
            // it back as a typed list.
            data.SetData(droppedItems);

            // Store the serialized version in Text format in anticipation of dropping into a text editor, etc
            var serializedText = "EditorDropData: " + G2XmlSerializer.DefaultInstance.SerializeToString<object>(droppedItems);
            data.SetData(serializedText);

            return data;
        }

        public void ClearSelection()
        {
            if (reentrancy.IsSet)
            {
                return;
            }

            using (reentrancy.Set())
            {
                DeselectExcept(null);
                firstSelected = null;
            }
        }

        /// <summary>
        /// Restores IsSelected for an item still held in SelectedItems, so selection survives a
        /// tree item being unloaded and loaded again.
        /// </summary>
        public void UpdateSelectionState(TreeViewItem treeViewItem, AssetAbstractViewModel viewModel)
        {
            if (reentrancy.IsSet)
            {
                return;
            }

            using (reentrancy.Set())
            using (DisableIsSelectionChangeActiveProperty())
            {
                if (SelectedItems.Contains(viewModel))
                {
                    viewModel.IsSelected = true;
                }
            }

            // Hook up the Unloaded function. We can't do this on construction because we don't have the TreeViewItem at that time
            treeViewItem.Unloaded += (sender, e) => { viewModel.IsSelected = false; };
        }

        /// <summary>
        /// Unlike ClearSelection this does not check the reentrancy flag, so the handler can call
        /// it inside its own guarded scope.
        /// </summary>
        public void Deselect(AssetAbstractViewModel viewModel)
        {
            viewModel.IsSelected = false;
            SelectedItems.Remove(viewModel);

            RaiseSelectionChanged();
        }

        private void TreeViewOnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (reentrancy.IsSet)
            {
                return;
            }

            var treeView = sender as TreeView;
            if (treeView == null)
            {
                return;
            }

            var viewModel = treeView.SelectedItem as AssetAbstractViewModel;

            var collectionViewModel = treeView.DataContext as AssetCollectionAbstractViewModel;

            // Deselecting or reselecting the same collection causes this event to be raised with a null value
            // However, if there is only one node visible/ selected, we let this work itself without needing to go through this special case
            if (e.NewValue == null)
            {
                AssetAbstractViewModel removedItem = e.OldValue as AssetAbstractViewModel;
                // With no old item, or when the Except/IsEmpty test on the rest of the selection
                // passes, everything is cleared. Otherwise only the old item leaves the selection,
                // and the anchor is dropped if it was that item.
                if (removedItem == null ||
                    SelectedItems.Except(removedItem).IsEmpty())
                {
                    ClearSelection();
                    return;
                }

                Deselect(removedItem);

                if (firstSelected == removedItem)
                {
                    firstSelected = null;
                }

                return;
            }

            bool isCtrlDown = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            bool isShiftDown = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

            using (reentrancy.Set())
            {
                if (isCtrlDown)
                {
                    using (DisableIsSelectionChangeActiveProperty())
                    {
                        // Ctrl keeps the earlier selection: the items already in the list are
                        // marked selected again, and the clicked item is toggled below.
                        SelectedItems.ForEach(t => t.IsSelected = true);
                    }
                }
                else if (isShiftDown)
                {
                    using (DisableIsSelectionChangeActiveProperty())
                    {
                        // Shift click work only in the same collection
                        if (collectionViewModel != null)
                        {
                            // Find all the nodes currently expanded in the tree and find the source and destination
                            List<AssetAbstractViewModel> allViewModels = collectionViewModel.VisibleViewModels.ToList();
                            // Example with the anchor at index 2. Clicking index 5 gives min 2 and
                            // max 5, so GetRange(2, 3) selects 2, 3 and 4. Clicking index 0 gives
                            // min 0 and max 2, which the shift below turns into 1 and 3, selecting
                            // 1 and 2. In both cases the range holds the anchor and excludes the
                            // clicked item, which the block below then adds.
                            int index = allViewModels.IndexOf(viewModel);

                            int minIndex = index;
                            int maxIndex = index;

                            // Without a usable anchor, or when the anchor is the clicked item, the
                            // range is empty and only the clicked item ends up selected.
                            if (firstSelected != null && firstSelected != viewModel)
                            {
                                int firstSelectedIndex = allViewModels.IndexOf(firstSelected);
                                if (firstSelectedIndex >= 0)
                                {
                                    minIndex = firstSelectedIndex < minIndex ? firstSelectedIndex : minIndex;
                                    maxIndex = firstSelectedIndex > maxIndex ? firstSelectedIndex : maxIndex;

                                    if (index < firstSelectedIndex)
                                    {
                                        minIndex++;
                                        maxIndex++;
                                    }
                                }
                            }

                            // Select all nodes between the source and destination
                            DeselectExcept(viewModel);
                            List<AssetAbstractViewModel> viewModelsInRange = allViewModels.GetRange(minIndex, maxIndex - minIndex);
                            foreach (AssetAbstractViewModel node in viewModelsInRange)
                            {
                                node.IsSelected = true;
                            }

                            SelectedItems.AddRange(viewModelsInRange);

                            // If there was no previous selection, use this the anchor for shift clicks
                            if (firstSelected == null)
                            {
                                // Keeps the first Shift-clicked item as the anchor, so later
                                // Shift-clicks extend from it rather than from each other.
                                firstSelected = viewModel;
                            }
                        }
                    }
                }
                else
                {
                    // Clear all previous selections
                    DeselectExcept(viewModel);
                }

                // Add this item to the selection
                if (!SelectedItems.Contains(viewModel))
                {
                    viewModel.IsSelected = true;
                    SelectedItems.Add(viewModel);

                    // Shift-clicks keep an existing anchor, while plain and Ctrl clicks move it to
                    // the item just added.
                    if (firstSelected == null || !isShiftDown)
                    {
                        firstSelected = viewModel;
                    }
                }
                else
                {
                    Deselect(viewModel);
                    firstSelected = null;
                }

                ResourceControl.SetViewModel(viewModel);
                // Listeners may be notified more than once per click, since DeselectExcept and
                // Deselect also raise the event.
                RaiseSelectionChanged();
            }
        }

        /// <summary>
        /// Passing null deselects every item; passing an item sets IsSelected to true only on that
        /// item if it is in the list, and the list is always emptied.
        /// </summary>
        private void DeselectExcept(AssetAbstractViewModel excludedViewModel)
        {
            SelectedItems.ForEach(t => t.IsSelected = (t == excludedViewModel));
            SelectedItems.Clear();

            RaiseSelectionChanged();
        }

        // We need this method since we don't want to deselect and anchor while doing multi selection
        private DisableSelectionChanged DisableIsSelectionChangeActiveProperty()
        {
            return new DisableSelectionChanged(treeView);
        }

        public event EventHandler SelectionChanged;

        private void RaiseSelectionChanged()
        {
            EventHandler handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Saves the tree's current IsSelectionChangeActive value, forces it to true, and puts the
        /// saved value back on Dispose, so it must be used in a using block.
        /// </summary>
        private sealed class DisableSelectionChanged : IDisposable
        {
            private readonly object isSelectionChangeActive;
            private readonly TreeView treeView;

            public DisableSelectionChanged(TreeView treeView)
            {
                this.treeView = treeView;
                isSelectionChangeActive = IsSelectionChangeActiveProperty.GetValue(treeView, null);
                IsSelectionChangeActiveProperty.SetValue(treeView, true, null);
            }

            public void Dispose()
            {
                IsSelectionChangeActiveProperty.SetValue(treeView, isSelectionChangeActive, null);
            }
        }
    }
}
