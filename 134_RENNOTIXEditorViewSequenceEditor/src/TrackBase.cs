#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.PluginServices;

using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;

using RENNOTIX.Editor.View.SequenceEditor.Items;
using RENNOTIX.Editor.View.SequenceEditor.Constraints;

#endregion

namespace RENNOTIX.Editor.View.SequenceEditor
{
    /// <summary>
    /// A base class for all sequence-editor tracks
    /// </summary>
    internal class TrackBase : EntityWrapper, ITrack
    {
        /// <summary>
        /// The entity property name for the track's item collection
        /// </summary>
        private const string ITEMS_PROPERTY_NAME = "m_aItems";

        /// <summary>
        /// A collection of track items
        /// </summary>
        private readonly List<ITrackItem> mItems = new List<ITrackItem>();

        /// <summary>
        /// Begins constructing a new instance of TrackBase
        /// </summary>
        /// <param name="instance">The backing entity instance</param>
        /// <param name="parent">The parent node, if any</param>
        public TrackBase(Entity instance, ISequenceNode parent)
            : base(instance, parent)
        {
            // Set up the track's item collection from the entity and subscribe to its property change event
            AddFromEntityProperty(instance, ITEMS_PROPERTY_NAME);
            // Subscribed after the initial load, so building the items does not trigger a refresh
            // from the entity.
            instance.EntityPropertyChanged += OnEntityPropertyChange;
        }

        /// <summary>
        /// Disposes resources
        /// </summary>
        /// <param name="disposing">True if disposing</param>
        protected override void Dispose(bool disposing)
        {
            // Items are disposed only once and only on explicit disposal; the base dispose still
            // runs every time.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // Unsubscribe from the entity's property change event
                    EntityInstance.EntityPropertyChanged -= OnEntityPropertyChange;

                    // Dispose the track items
                    foreach (ITrackItem item in mItems)
                        item.Dispose();
                    mItems.Clear();
                }
            }

            base.Dispose(disposing);
        }

        #region ITrack and IIndentableNode members - Currently not implemented, but required by SequenceControl

        /// <summary>
        /// Gets or sets an active flag that tells us whether the track's indent area is active or not
        /// </summary>
        public bool IndentAreaIsActive
        {
            get { return false; }
            set { }
        }

        public void PaintIndentArea(Graphics g, Rectangle r)
        {
        }

        #endregion

        #region Overrides/Stubs for EntityWrapper

        /// <summary>
        /// Adds track-specific context commands to a list of commands
        /// </summary>
        /// <param name="editor">The sequence editor control</param>
        /// <param name="hitTestInfo">The object representing the last context click</param>
        /// <param name="commands">The list of commands to which the track-specific context commands are added</param>
        public override void AddContextCommandsToList(SequenceEditorControl editor, HitTestInfo hitTestInfo, List<ToolStripItem> commands)
        {
            // Add enable/visibility commands
            base.AddContextCommandsToList(editor, hitTestInfo, commands);

            // Add other commands
            switch (hitTestInfo.Area)
            {
                case HitTestArea.TitleAreaIndent:
                    commands.Add(new ToolStripMenuItem((Enabled ? "Disable" : "Enable") + " this track", Properties.Resources.deny, (param0, param1) =>
                        {
                            Enabled = !Enabled;
                            editor.Invalidate();
                        }) { Checked = !Enabled });
                    commands.Add(new ToolStripMenuItem("Disable/Enable all other tracks", null, (param0, param1) =>
                        {
                            SequenceEntityWrapper.EnableAllTracksExcept(this);
                            editor.Invalidate();
                        }));
                    break;
                default:
                    if (hitTestInfo.Area == HitTestArea.TrackItem)
                    {
                        var itemCommands = GetItemsContextCommands(editor, hitTestInfo);
                        commands.AddRange(itemCommands);
                    }
                    break;
            }
        }

        /// <summary>
        /// Gets an enumerable sequence with all possible item-creation commands
        /// </summary>
        public IEnumerable<ToolStripItem> GetItemsContextCommands(SequenceEditorControl editor, HitTestInfo hitTestInfo)
        {
            // create the item at the current cursor time
            var itemStartCursor = editor.Time.ClientPixelXToSeconds(hitTestInfo.Pos.X);
            var itemDurationCursor = DEFAULT_ITEM_DURATION;
            // Values are fitted once when the menu is built; the click handlers use these captured
            // results, not a fresh fit.
            bool adjustedCursor = TryToFitItem(ref itemStartCursor, ref itemDurationCursor);

            // create the item at the play-back time
            var itemStartPlayMarker = editor.SequencePlayer.Time;
            var itemDurationPlayMarker = DEFAULT_ITEM_DURATION;
            bool adjustedPlayMarker = TryToFitItem(ref itemStartPlayMarker, ref itemDurationPlayMarker);

            // Enumerate all available bindings
            foreach (var binding in SequenceEditorService.Instance.Bindings.Items)
            {
                // if we have a proper binding and this is the right track type
                if (binding.AllowUserCreation && IsValueSourceCompatible(binding))
                {
                    // Capture the current value source
                    var localBindingVariable = binding;

                    // Create a tool-strip-item for the value source
                    var newMenuItem = new ToolStripMenuItem("Insert " + binding.Name, null, (param0, param1) =>
                        {
                            // create an item from the whatever value source was captured
                            if (editor.RaiseBeginningChanges("Add new item to sequence"))
                            {
                                var newEntry = CreateItemFromValueSource(localBindingVariable,
                                    itemStartCursor,
                                    itemDurationCursor,
                                    itemStartPlayMarker,
                                    itemDurationPlayMarker);
                                if (newEntry != null)
                                {
                                    editor.ResetItemZoom(newEntry);
                                    RaiseItemsChanged();
                                }
                                editor.Invalidate();
                            }
                            // RaiseEndedChanges is called even when RaiseBeginningChanges refused
                            // the change, so begin and end always come in pairs.
                            editor.RaiseEndedChanges();
                        });
                    // The menu entry is usable when either the cursor position or the play marker
                    // position has room for a new item, though creation itself uses the cursor
                    // values.
                    newMenuItem.Enabled = adjustedCursor || adjustedPlayMarker;
                    yield return newMenuItem;
                }
            }
        }

        /// <summary>
        /// Gets the first item that starts after the specified time
        /// </summary>
        /// <param name="time">The time in seconds</param>
        /// <returns>The first item starting after the time, or null if there is none</returns>
        public ITrackItem GetItemAfterTime(double time)
        {
            return Items.FirstOrDefault(item => item.Start > time);
        }

        /// <summary>
        /// Gets the last item that starts at or before the specified time, extending the time by the end of each passed item
        /// </summary>
        /// <param name="time">The time in seconds</param>
        /// <returns>The last item before the time, or null if there is none</returns>
        public ITrackItem GetItemBeforeTime(double time)
        {
            ITrackItem itemBefore = null;
            foreach (ITrackItem item in Items)
            {
                // Relies on mItems being sorted by start; the first item starting after the
                // running time ends the scan.
                if (item.Start > time)
                    return itemBefore;

                itemBefore = item;
                // Advancing the time to each passed item's end makes a later item that starts
                // inside an earlier item's span count as "before"; e.g. items [0,5] and [4,6] with
                // time 4.5 give the second item, and time then becomes 6.
                time = Math.Max(time, itemBefore.End());
            }
            return itemBefore;
        }

        /// <summary>
        /// Gets or sets a flag indicating whether the node is enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                var engine = ServiceManager.Instance.GetServiceInstance<IEngineService>();
                // Without an engine connection every track reads as enabled, and setting Enabled
                // then has no effect.
                return !engine.IsConnected
                    || engine.IsSequenceTrackEnabled(EntityInstance.ID);
            }
            set
            {
                var engine = ServiceManager.Instance.GetServiceInstance<IEngineService>();
                if (engine.IsConnected)
                    engine.EnableSequenceTrack(EntityInstance.ID, value);
            }
        }

        /// <summary>
        /// Gets a flag indicating whether this node can be renamed
        /// </summary>
        public override bool CanRename
        {
            get { return false; }
        }

        #endregion

        #region Child item collection access

        /// <summary>
        /// Gets the collection of track items
        /// </summary>
        public IEnumerable<ITrackItem> Items
        {
            get { return mItems; }
        }

        #endregion

        #region Track appearance

        /// <summary>
        /// Gets the track's icon (from the embedded resources)
        /// </summary>
        public override Image Icon
        {
            get { return (Enabled) ? null : Properties.Resources.deny; }
        }

        /// <summary>
        /// Gets the default item duration
        /// </summary>
        protected virtual double DEFAULT_ITEM_DURATION { get { return 2.0; } }

        /// <summary>
        /// Gets the gap text for this track
        /// </summary>
        public virtual string GapText { get { return null; } }

        /// <summary>
        /// Gets the end text for this track
        /// </summary>
        public virtual string EndText { get { return null; } }

        #endregion

        #region Track item creation

        /// <summary>
        /// Creates a new track item at the specified time; not supported by the base track
        /// </summary>
        /// <param name="startTime">Signed time in seconds to insert the new item - can be in the past</param>
        /// <returns>Always null</returns>
        public ITrackItem CreateItemAt(double startTime)
        {
            return null;
        }

        /// <summary>
        /// Factory method for creating a new track item from whatever is being dropped on this track - must be overridable
        /// </summary>
        /// <param name="e">The drag-event data for the drop action</param>
        /// <returns>An instance of a track item for this track (not necessarily added to the item collection yet)</returns>
        public virtual TrackItemCreateInfo CreateItemInfoFromDrag(DragEventArgs e)
        {
            return null;
        }

        /// <summary>
        /// When a track item create info is being dragged across the sequence editor view, this function is polled to check
        /// if the change would be valid - when this function returns false, the drop position indicator will turn red to indicate
        /// the operation is invalid.
        /// </summary>
        public virtual bool CanDragObjectTo(TrackItemCreateInfo info, DragEventArgs e, double time)
        {
            return false;
        }

        /// <summary>
        /// Factory method for inserting a new track item from an entity after the user has finished dragging one on to this track
        /// </summary>
        /// <param name="info">Info about the object being dragged</param>
        /// <param name="e">The drag-event data for the drop action</param>
        /// <returns>An instance of a track item for this track that has been added to the item collection</returns>
        public virtual ITrackItem DropObject(TrackItemCreateInfo info, DragEventArgs e)
        {
            return null;
        }

        /// <summary>
        /// Removes an item from the track's item collection
        /// </summary>
        /// <param name="item">The item to remove</param>
        public virtual void DeleteItem(ITrackItem item)
        {
            G2Debug.Assert(!SequenceEntityWrapper.IsPreviewing);            // we should not be deleting clips during preview

            // Ensure that we can destroy the entity
            var itemEntity = ((ItemBase)item).EntityInstance;

            // Deleting is refused silently when the document check disallows it; nothing in the
            // track changes in that case.
            var result = DocumentActions.TryEnsureCanDeleteEntities(new[] { itemEntity });

            if (!result.IsAllowed)
                return;

            // Delete the item
            mItems.Remove(item);
            // The item is removed and disposed before its entity is deleted, and the property is
            // rewritten afterwards so the stored references no longer include the deleted entity.
            item.Dispose();
            CoreEntityCommands.DeleteEntity(itemEntity);

            UpdateEntityItemsProperty();
            RaiseItemsChanged();
        }

        /// <summary>
        /// Determines if an item on this track can be moved to a new start time
        /// </summary>
        /// <param name="item">The item to move</param>
        /// <param name="time">The new item start time in seconds</param>
        ///<returns>True if we can move else false</returns>
        public bool CanMoveItemTo(ITrackItem item, double time)
        {
            var localItem = item as ItemBase;
            if (localItem == null)
                return false;

            // The target time is not checked here; only the edit constraint of the item decides.
            var result = SequenceEditorConstraints.CheckEditItemConstraint(localItem);

            return result.IsAllowed;
        }

        /// <summary>
        /// Moves an item on this track to a new start time
        /// </summary>
        /// <param name="item">The item to move</param>
        /// <param name="time">The new item start time in seconds</param>
        public void MoveItemTo(ITrackItem item, double time)
        {
            // step 1: modify the actual item start time
            ((ItemBase)item).Start = time;

            // step 2: sort our items
            mItems.Sort(CompareTrackItems);

            // step 3: update the entity property
            UpdateEntityItemsProperty();
            RaiseItemsChanged();
        }

        /// <summary>
        /// This moves a track item from some track to a new start time on this track
        /// </summary>
        /// <param name="item">The item to move</param>
        /// <param name="track">The new track for the item (can be the same as self)</param>
        /// <param name="time">The new item start time in seconds</param>
        public void MoveItemToTrack(ItemBase item, TrackBase track, double time)
        {
            // The item must belong to this track; when track is this same track, it is removed and
            // then re-added below.
            G2Debug.Assert(mItems.Contains(item));

            // step 1: remove the item from self
            mItems.Remove(item);
            item.Track = null;

            // step 2: update our entity property
            UpdateEntityItemsProperty();
            RaiseItemsChanged();

            // step 3: add the item to the other track
            track.mItems.Add(item);
            item.Track = track;
            item.Start = time;

            // step 4: sort our items
            track.mItems.Sort(CompareTrackItems);

            // step 5: update entity property for the other track
            track.UpdateEntityItemsProperty();
            track.RaiseItemsChanged();
        }

        /// <summary>
        /// Returned true if an item can be looped with a new loop value, otherwise false
        /// </summary>
        /// <param name="item">The item to test</param>
        /// <param name="newloopvalue">The new loop count</param>
        /// <returns>True if the item allows the new loop value</returns>
        public bool CanLoopItem(ITrackItem item, int newloopvalue)
        {
            return false;
        }

        /// <summary>
        /// Loops an item for a specified number of times; not supported by the base track
        /// </summary>
        /// <param name="item">The item to loop</param>
        /// <param name="loop">Loop count</param>
        public void LoopItem(ITrackItem item, int loop)
        {
        }

        /// <summary>
        /// Adjusts an item's length within certain constraints
        /// </summary>
        /// <param name="item">The item to adjust</param>
        /// <param name="length">The new length of the item in seconds</param>
        /// <param name="option">A resize option to constrain the actions</param>
        public void ResizeItem(ITrackItem item, double length, ItemResizeMode option)
        {
            // Ensure we can edit the entity properties
            if (!TryEnsureCanEditItem(item))
                return;

            // Resize the entity
            var itemBase = (ItemBase)item;
            // Unlike MoveItemTo, no re-sort or items-changed event follows a resize.
            itemBase.Resize(length, option);

            UpdateEntityItemsProperty();
        }

        /// <summary>
        /// Polls the track about what kind of zooming we should use when double-clicking on an item on the track
        /// </summary>
        /// <param name="trackitemeditortype">The type of window editor that will be used as the zoom editor</param>
        /// <returns>True if the TrackItemEditor can be shown for the given TrackItemEditor type</returns>
        public virtual bool CanZoomEditor(Type trackitemeditortype)
        {
            return trackitemeditortype == typeof(CurveItemEditor);
        }

        #endregion

        #region Overridable defaults

        /// <summary>
        /// Gets the preferred DefaultHeight of the track
        /// </summary>
        public override int DefaultHeight { get { return 30; } }

        /// <summary>
        /// Gets the DefaultHeight used for editing the track's properties
        /// </summary>
        public override int EditHeight { get { return 30; } }

        #endregion

        /// <summary>
        /// Delegate type for the ItemsChanged event
        /// </summary>
        /// <param name="track">The track who's items have changed</param>
        public delegate void ItemsChangedDelegate(TrackBase track);

        #region Item creation helpers

        /// <summary>
        /// Creates a new item for this track based on entity data
        /// </summary>
        /// <param name="e">The entity data</param>
        /// <returns>The new item, or null if no item could be created for the specified entity data</returns>
        public ItemBase InsertNewItemFromEntity(Entity e)
        {
            // wrap adding to our current set of track items with a command scope
            CommandManager.BeginCommand("Add new item to sequence");
            ItemBase newItem;
            try
            {
                newItem = (ItemBase)SequenceEditorService.Instance.Bindings.CreateItemFromEntity(e, this);
                if (newItem != null)
                {
                    mItems.Add(newItem);
                    mItems.Sort(CompareTrackItems);
                    UpdateEntityItemsProperty();
                }
            }
            finally
            {
                // The command scope is closed even when item creation or the cast fails, but the
                // items-changed event is raised only after a successful insert.
                CommandManager.EndCommand();
            }
            RaiseItemsChanged();
            return newItem;
        }

        /// <summary>
        /// Determines if a new item can be inserted across the duration specified.
        /// </summary>
        /// <param name="startTime">The new item's start time</param>
        /// <param name="endTime">The new item's end time</param>
        /// <returns>True if this new item can be placed on this track else false</returns>
        public bool CanFitNewItem(double startTime, double endTime)
        {
            // is our new item outside of all currently existing items on the track?

            foreach (ITrackItem item in Items)
            {
                double t = item.Start + item.Length;

                // Touching ends do not overlap: an item ending exactly at startTime, or starting
                // exactly at endTime, is allowed.
                if ((startTime >= t) || (endTime <= item.Start))
                    continue;
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Determines if the track is compatible with the supplied value source
        /// </summary>
        /// <param name="valueSource">The value source</param>
        /// <returns>True if the track is compatible with the supplied value source</returns>
        public virtual bool IsValueSourceCompatible(ValueSourceWrapperBinding valueSource)
        {
            return valueSource.IsTrackTypeSupported(GetType());
        }

        /// <summary>
        /// The internal method that creates a new item based on entity backing generated from a selected value source.
        /// </summary>
        /// <param name="valueSource">The value source</param>
        /// <param name="itemStartCursor">The new item start time for the edit cursor</param>
        /// <param name="itemDurationCursor">The new item duration for the edit cursor</param>
        /// <param name="itemStartPlayMarker">The new item start time for the playback marker</param>
        /// <param name="itemDurationPlayMarker">The new item duration for the playback maker</param>
        /// <returns>A newly added item of base type ItemBase</returns>
        protected virtual ITrackItem CreateItemFromValueSource(ValueSourceWrapperBinding valueSource,
            double itemStartCursor, double itemDurationCursor, double itemStartPlayMarker, double itemDurationPlayMarker)
        {
            // Check constraints
            var result = SequenceEditorConstraints.CheckCreateTrackItemConstraint(EntityInstance);
            // The document check may show a dialog and can turn an allowed result into a refused
            // one.
            result = DisposableSingleton<Workspace>.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(result);

            if (!result.IsAllowed)
                return null;

            // create the item at the cursor
            using (var scope = new CompositeCommandScope("Creating new " + valueSource.Name))
            {
                // Only the cursor start and duration are used here; the play-marker values passed
                // in are not used by this base implementation.
                ItemBase newEntry = (ItemBase)SequenceEditorService.Instance.Bindings.CreateItemFromInfo(valueSource, this, itemStartCursor, itemDurationCursor);
                mItems.Add(newEntry);
                mItems.Sort(CompareTrackItems);

                UpdateEntityItemsProperty();
                // Without Commit the scope leaves the creation uncommitted, for example when
                // creation throws.
                scope.Commit();

                return newEntry;
            }
        }

        /// <summary>
        /// Attempts to adjust the desired start time and duration of a new item so that it fits without overlapping any other existing item
        /// on the track
        /// </summary>
        /// <param name="wantedStart">The ideal start time of the new item</param>
        /// <param name="wantedDuration">The ideal duration of the new item</param>
        /// <returns>True if the parameters were adjusted to make a fit without overlapping any other item</returns>
        protected bool TryToFitItem(ref double wantedStart, ref double wantedDuration)
        {
            // if our wanted length is 0 or less, then we can't fit anything
            if (wantedDuration <= 0.0)
                return false;

            // don't generate items in negative time
            wantedStart = Math.Max(0, wantedStart);

            ITrackItem itemLower = GetItemBeforeTime(wantedStart);
            double clampLower = (itemLower != null) ? itemLower.End() : 0.0;

            // Search from the end of the item found before, not from the wanted start, so the
            // upper neighbour is the first item beyond the occupied run; when no item precedes,
            // items starting at exactly zero are not counted as the upper limit.
            ITrackItem itemUpper = GetItemAfterTime(clampLower);
            // With no item after, the gap is open-ended; double.MaxValue keeps the later
            // subtraction and Min calls finite.
            double gapBetweenClampLowerAndClampUpper = (itemUpper != null) ? itemUpper.Start : double.MaxValue;

            // if the gap between the item after and the item before is null or negative then there's no free space
            if (gapBetweenClampLowerAndClampUpper - clampLower <= 0.0)
                return false;

            // we need something that fits between our two limits - but first give the wanted duration the highest priority: can we shift left/right without changing its length?
            var clampUpperForWantedDuration = Math.Max(gapBetweenClampLowerAndClampUpper - wantedDuration, clampLower);
            // Shift the start into [clampLower, gapEnd - duration] so the full duration fits if
            // possible. Example: neighbours ending at 3 and starting at 10, wanted start 9 and
            // duration 2: the upper clamp is 8, so the start becomes 8 and the duration stays 2.
            wantedStart = G2Math.Clamp(wantedStart, clampLower, clampUpperForWantedDuration);

            // if we cannot shift the item without changing its duration, then clamp its duration to make it fit between its two neighbors without overlapping any other item
            wantedDuration = Math.Min(wantedDuration, gapBetweenClampLowerAndClampUpper - wantedStart);

            // if we can't fit anything, make sure we return false
            return (wantedDuration > 0.0);
        }

        #endregion

        #region Entity management

        /// <summary>
        /// Updates the track item collection property on the backing entity
        /// </summary>
        protected void UpdateEntityItemsProperty()
        {
            // get access to the item bindings
            SequenceBindings bindings = SequenceEditorService.Instance.Bindings;

            // generate the list of entities that form this track according to our current collection
            var itemEntities = new List<EntityReference>();
            foreach (ITrackItem item in mItems)
            {
                Entity itemEntity = bindings.GetEntityFromItem(item);
                // Items without a backing entity are left out of the stored reference list, though
                // they stay in mItems.
                if (itemEntity != null)
                    itemEntities.Add(itemEntity.Ref);
            }

            // Marks the change as self-caused so OnEntityPropertyChange skips rebuilding the items
            // from the entity while this property is set.
            using (propertyChangeIsTriggeredBySelf.Set())
                CoreEntityCommands.SetProperty(EntityInstance, ITEMS_PROPERTY_NAME, itemEntities);
        }

        /// <summary>
        /// Adds an item to the current item collection
        /// </summary>
        /// <param name="newItem"></param>
        protected void AddItem(ITrackItem newItem)
        {
            mItems.Add(newItem);
            mItems.Sort(CompareTrackItems);

            RaiseItemsChanged();
        }

        /// <summary>
        /// Synchronizes the item collection with the backing entity's item collection property
        /// </summary>
        /// <param name="instance">The backing entity instance</param>
        /// <param name="property">The property name to query</param>
        private void AddFromEntityProperty(Entity instance, string property)
        {
            SequenceBindings bindings = SequenceEditorService.Instance.Bindings;
            object obj;
            if (instance.TryGetPropertyValue(property, out obj))
            {
                if (obj is List<EntityReference>)
                {
                    // because we have a list of entity refs, convert them to entities
                    foreach (EntityReference entityRef in (List<EntityReference>)obj)
                    {
                        // find the corresponding entity...
                        var curScene = ServiceManager.Instance.GetServiceInstance<IDOMService>().CurrentScene;
                        Entity itemEntity = curScene.FindEntity(entityRef);

                        if (itemEntity != null)
                        {
                            ITrackItem newItem = bindings.CreateItemFromEntity(itemEntity, this);

                            // no item may be created for the entity supplied, so "newItem" can be null here.

                            if (newItem != null)
                                mItems.Add(newItem);
                        }
                    }
                }
            }
            // Sorting runs even when the property is missing or of another type, leaving an empty,
            // sorted list.
            mItems.Sort(CompareTrackItems);
            RaiseItemsChanged();
        }

        /// <summary>
        /// Compares two track items by start time to assist in track item collection sorting
        /// </summary>
        /// <param name="x">Left-hand item</param>
        /// <param name="y">Right-hand item</param>
        /// <returns>An integer based on the x.Start.CompareTo(y.Start) result</returns>
        private static int CompareTrackItems(ITrackItem x, ITrackItem y)
        {
            // Items with equal start times have no defined relative order after a sort.
            return x.Start.CompareTo(y.Start);
        }

        #endregion

        #region Entity changes

        /// <summary>
        /// Handle an entity property change event
        /// </summary>
        /// <param name="entity">The entity that was changed</param>
        /// <param name="propertyName">The property that was changed</param>
        /// <param name="previousValue">The previous value of the property before the change</param>
        private void OnEntityPropertyChange(Entity entity, string propertyName, object previousValue)
        {
            // When we changed the property ourselves, then we are already handling it. In that case
            // we do not need to refresh the items from the entity again.
            if (propertyChangeIsTriggeredBySelf)
                return;

            // Our item ordering property is changed, so let's sync up our items
            // with that of the entity.
            if (propertyName == ITEMS_PROPERTY_NAME)
            {
                // get access to the item bindings
                SequenceBindings bindings = SequenceEditorService.Instance.Bindings;

                // get the list of child items from the entity
                object obj;
                if (!EntityInstance.TryGetPropertyValue(ITEMS_PROPERTY_NAME, out obj))
                    return;
                List<EntityReference> itemEntities = obj as List<EntityReference>;
                if (itemEntities == null)
                    return;

                // Now we have have to adjust our items to match the entity.
                // 1. Create items for every new item.
                List<ITrackItem> newOrderItemList = new List<ITrackItem>(mItems.Count);
                foreach (EntityReference entityRef in itemEntities)
                {
                    // Is this an entity that we already have?
                    ITrackItem existingItem = null;
                    foreach (ITrackItem item in mItems)
                    {
                        // GetEntityFromItem can return null for an item without a backing entity,
                        // as in the check in step 2 below.
                        Entity itemEntity = bindings.GetEntityFromItem(item);
                        if (itemEntity != null && itemEntity.Ref == entityRef)
                        {
                            existingItem = item;
                            break;
                        }
                    }

                    // Add the item. We will check for null value later. It should not happen, but we have to check it.
                    if (existingItem == null)
                    {
                        IDOMService domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
                        // FindEntity may return nothing for a stale reference; the binding's
                        // result is null-tested on the next line.
                        existingItem = bindings.CreateItemFromEntity(domService.CurrentScene.FindEntity(entityRef), this);
                    }
                    // References that yield no item are dropped, so the item list can end up
                    // shorter than the entity's reference list.
                    if (existingItem != null)
                        newOrderItemList.Add(existingItem);
                }

                // 2. Delete the items that don't belong to the new order.
                foreach (ITrackItem item in mItems)
                {
                    bool exists = false;
                    foreach (EntityReference entityRef in itemEntities)
                    {
                        Entity e = bindings.GetEntityFromItem(item);
                        if (e != null && e.Ref == entityRef)
                        {
                            exists = true;
                            break;
                        }
                    }

                    // if not, then dispose it
                    if (!exists)
                        item.Dispose();
                }

                // 3. Change the track item order
                mItems.Clear();
                mItems.AddRange(newOrderItemList.ToArray());
                // The entity's reference order is not kept; items are always re-sorted by start
                // time so the start-ordered lookups stay valid.
                mItems.Sort(CompareTrackItems);

                // 4. Tell the view to update
                RaiseItemsChanged();
                RaiseNodeChange();
            }
        }

        #endregion

        /// <summary>
        /// Notifies subscribers that the track's item collection has changed
        /// </summary>
        private void RaiseItemsChanged()
        {
            if (ItemsChanged != null)
                ItemsChanged(this);
        }

        /// <summary>
        /// Determines whether the specified track item can be edited.
        /// </summary>
        /// <returns>True if we can edit the item else false</returns>
        private bool TryEnsureCanEditItem(ITrackItem item)
        {
            var result = SequenceEditorConstraints.CheckEditItemConstraint((ItemBase)item);
            result = DisposableSingleton<Workspace>.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(result);

            return result.IsAllowed;
        }

        /// <summary>
        /// Defines an event raised when the item collection has changed
        /// </summary>
        public event ItemsChangedDelegate ItemsChanged;
    }
}
