using System;
using System.Collections.Generic;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.SequenceEditorControl
{
    /// <summary>
    /// A sequence can have various kinds of selected items, but we only allow one
    /// kind of selection at a time. This class is responsible for maintaining a
    /// valid selection by checking each item before adding it.
    /// </summary>
    public sealed class Selection
    {
        readonly List<ISelectionItem> selection = new List<ISelectionItem>(5);


        public delegate void SelectionChangedHandler(IReadOnlyCollection<ISelectionItem> selectedItems);

        public event SelectionChangedHandler Changed;

        /// <summary>
        /// Returns the <see cref="SelectionType" /> of the current selection.
        /// </summary>
        /// <value>
        /// The <see cref="SelectionType" /> representing current selection.
        /// </value>
        public SelectionType Type
        {
            get
            {
                var selection = Items;

                if (!selection.Any())
                {
                    return SelectionType.Empty;
                }

                bool containsNode = selection.Any(IsNode);
                bool containsTrack = selection.Any(IsTrack);
                bool containsHandle = selection.Any(IsHandle);

                int trueCount = (containsNode ? 1 : 0) + (containsTrack ? 1 : 0) + (containsHandle ? 1 : 0);

                // Only one kind may be present at a time, because every path that adds items goes
                // through CanAdd.
                G2Debug.Assert(trueCount == 1);

                if (containsNode)
                {
                    return SelectionType.Node;
                }

                if (containsTrack)
                {
                    return SelectionType.Item;
                }

                if (containsHandle)
                {
                    return SelectionType.Handle;
                }

                G2Debug.Fail("Encountered unexpected SelectionType");
                return SelectionType.Empty;
            }
        }

        /// <summary>
        /// Returns the number of currently selected items.
        /// </summary>
        /// <value>
        /// The number of currently selected items.
        /// </value>
        public int Count
        {
            get
            {
                return selection.Count;
            }
        }

        /// <summary>
        /// Returns a <see cref="bool"/> indicating if the selection is empty.
        /// </summary>
        /// <value>
        /// <see langword="true"/> if the selection does not contain any item, else <see langword="false"/>.
        /// </value>
        public bool IsEmpty
        {
            get
            {
                return !Items.Any();
            }
        }

        /// <summary>
        /// Enumerates the currently selected <see cref="ISelectionItem" />s.
        /// </summary>
        /// <value>
        /// The current selection represented as an <see cref="IReadOnlyCollection{T}" />.
        /// </value>
        public IReadOnlyCollection<ISelectionItem> Items
        {
            get
            {
                return selection;
            }
        }

        /// <summary>
        /// Returns the currently selected Nodes.
        /// </summary>
        /// <value>
        /// The selected Nodes represented as an <see cref="IEnumerable{T}" /> where
        /// <c>T</c> is of type <see cref="ISequenceNode" />.
        /// </value>
        public IEnumerable<ISequenceNode> Nodes
        {
            get
            {
                return Items.OfType<ISequenceNode>();
            }
        }

        /// <summary>
        /// Returns the first <see cref="ISequenceNode" /> in <see cref="Nodes" />.
        /// </summary>
        /// <value>
        /// The first <see cref="ISequenceNode" /> or <see langword="null"/> if the selection does not contain any Node.
        /// </value>
        public ISequenceNode HeadNode
        {
            get
            {
                return Nodes.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the currently selected <see cref="ITrackItem"/>.
        /// </summary>
        /// <value>
        /// The selected <see cref="ITrackItem" />s, represented as an <see cref="IEnumerable{T}" /> where <c>T</c> is
        /// of type <see cref="ITrackItem" />.
        /// </value>
        public IEnumerable<ITrackItem> TrackItems
        {
            get
            {
                return Items.OfType<ITrackItem>();
            }
        }

        /// <summary>
        /// Returns the first <see cref="ITrackItem" /> in <see cref="TrackItems" />.
        /// </summary>
        /// <value>
        /// The first <see cref="ITrackItem" /> or <see langword="null"/> if no <see cref="ITrackItem" /> is
        /// selected.
        /// </value>
        public ITrackItem HeadTrackItem
        {
            get
            {
                return TrackItems.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns the currently selected <see cref="ITrackItemHandle"/>.
        /// </summary>
        /// <value>
        /// The currently selected <see cref="ITrackItemHandle" />s, represented as an <see cref="IEnumerable{T}" />
        /// where <c>T</c> is of type <see cref="ITrackItemHandle" />.
        /// </value>
        public IEnumerable<ITrackItemHandle> Handles
        {
            get
            {
                return Items.OfType<ITrackItemHandle>();
            }
        }

        /// <summary>
        /// Returns the first <see cref="ITrackItemHandle" /> in <see cref="Handles" />.
        /// </summary>
        /// <value>
        /// The first <see cref="ITrackItemHandle" /> or <see langword="null"/> if the selection does not contain any
        /// Handle.
        /// </value>
        public ITrackItemHandle HeadHandle
        {
            get
            {
                return Handles.FirstOrDefault();
            }
        }

        /// <summary>
        /// Determines if the specified <see cref="ISelectionItem"/> is currently selected.
        /// </summary>
        /// <param name="item">
        /// The <see cref="ISelectionItem"/> to check.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if the current selection contains <paramref name="item" />, otherwise
        /// <see langword="false"/>; <see langword="false"/> when <paramref name="item"/> is <see langword="null"/>.
        /// </returns>
        public bool Contains(ISelectionItem item)
        {
            return item != null && Items.Contains(item);
        }

        /// <summary>
        /// Replaces the current selection with the specified <see cref="ISelectionItem"/>.
        /// </summary>
        /// <param name="item">
        /// The <see cref="ISelectionItem"/> to be selected.
        /// </param>
        public void Set(ISelectionItem item)
        {
            G2Debug.AssertNotNull(item);

            Set(item.SingleValue());
        }

        /// <summary>
        /// Replaces the current selection with the specified sequence of <see cref="ISelectionItem" />.
        /// </summary>
        /// <param name="itemsToSelect">
        /// The sequence of <see cref="ISelectionItem" /> to be selected.
        /// </param>
        public void Set(IEnumerable<ISelectionItem> itemsToSelect)
        {
            G2Debug.AssertNotNull(itemsToSelect);

            // Clearing without raising Changed means Set raises it only once, after the new items
            // are added.
            ClearInternal();

            Add(itemsToSelect);
        }

        /// <summary>
        /// Adds the specified <see cref="ISelectionItem"/> to the current selection.
        /// </summary>
        /// <param name="item">
        /// The <see cref="ISelectionItem"/> to be added.
        /// </param>
        public void Add(ISelectionItem item)
        {
            G2Debug.AssertNotNull(item);

            Add(item.SingleValue());
        }

        /// <summary>
        /// Adds the specified sequence of <see cref="ISelectionItem" /> to the current selection.
        /// </summary>
        /// <param name="itemsToBeAdded">
        /// The sequence of <see cref="ISelectionItem" /> to be added.
        /// </param>
        public void Add(IEnumerable<ISelectionItem> itemsToBeAdded)
        {
            G2Debug.AssertNotNull(itemsToBeAdded);

            // Each item is checked against the selection as it grows, so the first accepted item
            // fixes the kind for the rest of the sequence; duplicates are skipped.
            foreach (var item in itemsToBeAdded.Where(CanAdd))
            {
                if (!selection.Contains(item))
                {
                    selection.Add(item);
                    var handle = item as ITrackItemHandle;
                    if (handle != null)
                    {
                        // The handle's editor is told of every handle added so its own selected
                        // state stays in step with this list.
                        handle.Editor.Select(handle);
                    }
                }
            }

            RaiseChanged();
        }

        /// <summary>
        /// Removes the specified <see cref="ISelectionItem"/> from the current selection.
        /// </summary>
        /// <param name="itemToRemove">
        /// The <see cref="ISelectionItem"/> to be removed.
        /// </param>
        public void Remove(ISelectionItem itemToRemove)
        {
            G2Debug.AssertNotNull(itemToRemove);

            Remove(itemToRemove.SingleValue());
        }

        /// <summary>
        /// Removes the specified sequence of <see cref="ISelectionItem" /> from the current selection.
        /// </summary>
        /// <param name="itemsToRemove">
        /// The sequence of <see cref="ISelectionItem" /> to be removed.
        /// </param>
        public void Remove(IEnumerable<ISelectionItem> itemsToRemove)
        {
            G2Debug.AssertNotNull(itemsToRemove);

            // Items not currently selected are ignored, so removing them has no effect beyond
            // raising Changed.
            foreach (var item in itemsToRemove.Where(selection.Contains))
            {
                selection.Remove(item);
                var handle = item as ITrackItemHandle;
                if (handle != null)
                {
                    handle.Editor.Unselect(handle);
                }
            }

            RaiseChanged();
        }

        /// <summary>
        /// Toggles selection state of the specified <see cref="ISelectionItem"/>. If it is currently selected, it is
        /// deselected, else the <see cref="ISelectionItem"/> is selected.
        /// </summary>
        /// <param name="itemToToggle">
        /// The <see cref="ISelectionItem"/> to be toggled.
        /// </param>
        public void Switch(ISelectionItem itemToToggle)
        {
            G2Debug.AssertNotNull(itemToToggle);

            Switch(itemToToggle.SingleValue());
        }

        /// <summary>
        /// Toggles the selection state of each item contained in the specified sequence of
        /// <see cref="ISelectionItem" />.
        /// </summary>
        /// <param name="itemsToToggle">
        /// The sequence of <see cref="ISelectionItem" /> to be toggled.
        /// </param>
        public void Switch(IEnumerable<ISelectionItem> itemsToToggle)
        {
            G2Debug.AssertNotNull(itemsToToggle);

            // Items are toggled one by one, so an item added earlier in the same sequence decides
            // what later items may join.
            foreach (var itemToToggle in itemsToToggle)
            {
                if (selection.Contains(itemToToggle))
                {
                    var handle = itemToToggle as ITrackItemHandle;
                    if (handle != null)
                    {
                        handle.Editor.Unselect(handle);
                    }
                    selection.Remove(itemToToggle);
                }
                else if (CanAdd(itemToToggle))
                {
                    var handle = itemToToggle as ITrackItemHandle;
                    if (handle != null)
                    {
                        handle.Editor.Select(handle);
                    }
                    selection.Add(itemToToggle);
                }
            }

            RaiseChanged();
        }

        /// <summary>
        /// Empties the current selection.
        /// </summary>
        public void Clear()
        {
            ClearInternal();

            RaiseChanged();
        }

        private void ClearInternal()
        {
            // Handles are unselected in their editors before the list is emptied, because the list
            // is the only record of which handles to unselect.
            foreach (var handle in Handles)
            {
                handle.Editor.Unselect(handle);
            }
            selection.Clear();
        }

        private void RaiseChanged()
        {
            if (Changed != null)
            {
                // Listeners receive a read-only wrapper over the live list, so it reflects later
                // changes.
                Changed(selection.AsReadOnly());
            }
        }

        /// <summary>
        /// Decides whether an item may join the current selection: it must have a known kind, match
        /// the kind already selected, share the parent for nodes, and for handles be selectable
        /// with the same handle type and editor type as the first handle.
        /// </summary>
        private bool CanAdd(ISelectionItem item)
        {
            var itemType = GetSelectionTypeFromItem(item);

            // The item is not selectable
            if (itemType == SelectionType.Empty)
            {
                return false;
            }

            // We can select if the selection is of type Empty
            if (Type == SelectionType.Empty)
            {
                var selectableItem = item as ITrackItemHandle;
                // A non-handle item can always start a new selection; a handle only if it reports
                // itself selectable.
                return selectableItem == null || selectableItem.IsSelectable();
            }

            // Cannot mix and match different selection types
            if (Type != itemType)
            {
                return false;
            }

            // If we are adding nodes, they must belong to the same parent
            if (itemType == SelectionType.Node)
            {
                // HeadNode is not null here because Type being Node means at least one node is
                // selected.
                return (item as ISequenceNode).Parent == HeadNode.Parent;
            }

            if (itemType == SelectionType.Handle)
            {
                var selectableItem = item as ITrackItemHandle;
                return selectableItem.IsSelectable()
                    && HeadHandle.GetType() == item.GetType()
                    && HeadHandle.Editor.GetType() == selectableItem.Editor.GetType();
            }

            return true;
        }

        private static SelectionType GetSelectionTypeFromItem(ISelectionItem item)
        {
            if (item is ISequenceNode)
            {
                return SelectionType.Node;
            }

            if (item is ITrackItem)
            {
                return SelectionType.Item;
            }

            if (item is ITrackItemHandle)
            {
                return SelectionType.Handle;
            }

            return SelectionType.Empty;
        }

        private static bool IsNode(ISelectionItem item)
        {
            return item is ISequenceNode;
        }

        private static bool IsTrack(ISelectionItem item)
        {
            return item is ITrackItem;
        }

        private static bool IsHandle(ISelectionItem item)
        {
            return item is ITrackItemHandle;
        }
    }
}
