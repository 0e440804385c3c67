/*
 * ItemBase links a timeline item in a sequence editor to a scene Entity. Start and length come
 * from the entity's m_startTime and m_duration properties, and master/slave links are stored as
 * entity extra data. The constructor registers the item in a static entity-to-item map and
 * subscribes to entity events, and Dispose undoes both. Edits go through CoreEntityCommands, and
 * context-menu actions wrap them in RaiseBeginningChanges/RaiseEndedChanges on the track's
 * SequenceEntityWrapper. Entity change events are passed up to the root SequenceEntityWrapper
 * through RaiseItemChange unless ignorePropertyChange is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Editor.EntityCommands;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    public abstract class ItemBase : ITrackItem, IDisposable, IHasToolTip, ISelectionItem
    {
        /// <summary>
        /// Extra-data keys for the master/slave state. All values are stored as strings except the
        /// follow key, which holds an EntityID.
        /// </summary>
        private const string KEY_MASTERFOLLOW = "MasterItemToFollow";
        private const string KEY_SLAVEMODE = "SlaveMode";
        private const string KEY_RIGHTMASTEROFFSET = "RightEdgeMasterOffset";
        private const string KEY_LEFTMASTEROFFSET = "LeftEdgeMasterOffset";
        private const string KEY_ISMASTERITEM = "IsMasterItem";

        public override string ToString()
        {

            // Formats the item as type name plus time span, e.g. Start 2.5 and Length 1 give
            // "TypeName[2.5,3.5]".
            return string.Format("{0}[{1},{2}]", GetType().Name, Start, Start + Length);
        }


        /// <summary>
        /// Dispose(bool) sets this whether or not it releases anything, so a second call does
        /// nothing.
        /// </summary>
        protected bool disposed;
        private TrackItemOptions flags;
        private ITrack track;
        private int loopCount = 1;
        private string displayText = "";
        private Entity entity;
        // used to separate own property changes from those that we just
        // need to react on to ensure the correct display state
        private bool ignorePropertyChange;

        /// <summary>
        /// The duplicate check runs before subscribing or mapping, so a rejected item leaves no
        /// handlers or map entry behind. Track and entity are cleared before throwing.
        /// </summary>
        protected ItemBase(ITrack track, Entity entity)
        {
            Track = track;
            this.entity = entity;

            if (entityToItemMap.ContainsKey(entity))
            {
                // Make sure our track doesnt try to remove us again
                Track = null;

                this.entity = null;
                // The rejected instance is abandoned without Dispose, so its finalizer is
                // suppressed to keep the debug failure from firing.
                GC.SuppressFinalize(this);
                throw new SequenceInvalidException("Entity " + entity.Name + " with ID {" + entity.ID + "} is referenced multiple times in the same sequence. Please remove the invalid reference.\n" + 
                    "Ignoring this item.");
            }

            // These subscriptions and the map entry below are released only by Dispose(true).
            this.entity.EntityPropertyChanged += OnEntityPropertyChange;
            entity.ExtraDataChanged += OnExtraDataChanged;
            entityToItemMap.Add(entity, this);
        }
        
        /// <summary>
        /// With disposing false, nothing is released and only the flag is set. With true, it
        /// unsubscribes and frees the entity's map slot.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    track = null;
                    entity.EntityPropertyChanged -= OnEntityPropertyChange;
                    entity.ExtraDataChanged -= OnExtraDataChanged;
                    // Removing the mapping lets a new item be created for this entity later;
                    // otherwise that constructor would throw.
                    entityToItemMap.Remove(entity);
                    entity = null;
                }
                
            }
            disposed = true;
        }

        public virtual bool Maximizable
        {
            get { return false; }
        }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Runs only when Dispose was never called, because Dispose suppresses finalization; it
		/// reports a debug failure and releases nothing.
		/// </summary>
		~ItemBase()
		{
			G2Debug.Fail("Dispose() was not called on this Item");
		}

        /// <summary>
        /// Returns 0 when the entity is gone (after Dispose) or has no m_startTime. The setter
        /// writes through CoreEntityCommands rather than directly.
        /// </summary>
        public double Start 
        {
            get
            {
                object obj;
                if (entity != null && entity.TryGetPropertyValue("m_startTime", out obj))
                    return ((GameTime)obj).Time;

                return 0d;
            }

            internal set
            {
                CoreEntityCommands.SetProperty(entity, "m_startTime", new GameTime(value));
            }
        }

        /// <summary>
        /// Reads m_duration the same way Start reads m_startTime, with the same 0 fallback.
        /// </summary>
        public double Length
        {
            get
            {
                object obj;
                if (entity != null && entity.TryGetPropertyValue("m_duration", out obj))
                    return ((GameTime)obj).Time;

                return 0d;
            }
            internal set
            {
                CoreEntityCommands.SetProperty(entity, "m_duration", new GameTime(value));
            }
        }

        /// <summary>
        /// Derived, not stored: Start 4 and Length 2 give End 6.
        /// </summary>
        public double End
        {
            get
            {
                return Start + Length;
            }
        }

        public virtual TrackItemOptions Options
        {
            get { return flags; }
            protected set { flags = value; } 
        }
        public virtual ITrack Track { get { return track; } internal set { track = value; } }
        public int LoopCount { get{ return loopCount; } protected set { loopCount = value; } }
        
        public virtual string DisplayText { get { return displayText; } protected set { displayText = value; } }
        public virtual TrackItemDisplayTextTruncate TruncateEnd { get { return TrackItemDisplayTextTruncate.Right; } }
        public TrackItemTextAlignment TextAlignment { get { return TrackItemTextAlignment.Left;  } }
        
        /// <summary>
        /// Backed by the "GraphComment" extra data, with an empty string when absent. Unlike the
        /// master/slave properties, the setter calls SetExtraData directly instead of going through
        /// CoreEntityCommands.
        /// </summary>
        public string Comment
        {
            get 
            {
                object val;
                if (entity.TryGetExtraData("GraphComment", out val))
                    return val.ToString();

                return "";
            }
            set
            {
                entity.SetExtraData("GraphComment", value);
            }
        }

        public virtual string Name
        {
            get { return entity.Name; }
            set {  CoreEntityCommands.RenameEntity(entity, value); }
        }

        public virtual ITrackItemEditor Editor { get { return null; } }

        /// <summary>
        /// Master items get a light green fill. Color.Empty leaves other items at the control's
        /// default.
        /// </summary>
        public virtual Color CustomBackColor
        { 
            get
            {
                // this is a master item.. its an extra layer so make it green
                if (IsMasterItem)
                    return Color.FromArgb(255, 190, 255, 210);

                return Color.Empty;
            }
        }
        public virtual Color CustomForeColor { get { return Color.Empty; } }
        public virtual TrackItemBorderPaintInfo BorderPaintInfo 
        {
            get 
            {
                // The 2-pixel dark border marks both masters and slaves, meaning items that follow
                // a master.
                bool isMaster = IsMasterItem || MasterItemToFollow != null;
                if (isMaster)
                {
                    TrackItemBorderPaintInfo borderInfo = new TrackItemBorderPaintInfo();
                    borderInfo.Color = Color.FromArgb(230, 50, 50, 50);
                    borderInfo.Width = 2;
                    return borderInfo;
                }

                return null;
            }
        }
        public virtual TrackItemRangePaintInfo RangePaintInfo
        {
            get 
            {
                // Only masters paint a range, labelled with the entity's name.
                if (IsMasterItem)
                {
                    TrackItemRangePaintInfo rangeInfo = new TrackItemRangePaintInfo();
                    rangeInfo.BackColor = Color.FromArgb(24, 0, 0, 0);
                    rangeInfo.TimeLineBackColor = Color.FromArgb(225, 160, 205, 245);
                    rangeInfo.TimeLineForeColor = Color.Empty;
                    rangeInfo.Text = this.entity.Name;
                    return rangeInfo;
                }

                return null;
            }
        }
        public virtual bool AcceptsDraggedObjects { get { return true; } }

        public virtual bool HasErrors { get { return false; } }
        public virtual IEnumerable<ErrorMessage> ErrorMessages { get { return Enumerable.Empty<ErrorMessage>(); } }

        /// <summary>
        /// The Master toggle is disabled while the item follows a master. "Mark items in range"
        /// appears only on masters. The Slave toggle is enabled only when a master range contains
        /// this item and the item is not itself a master.
        /// </summary>
        public virtual IEnumerable<ToolStripItem> GetContextCommands()
        {
            yield return new ToolStripMenuItem("Master Item", null, ToggleMasterItem) { Checked = IsMasterItem, Enabled = (MasterItemToFollow == null) };
           
            if (IsMasterItem)
            {
                yield return new ToolStripMenuItem("Mark items in range as slaves", null, SetSlaveItemsInsideRange);
            }

            // Assumes the track is an EntityWrapper; the same cast is used by the menu handlers
            // and Resize.
            SequenceEntityWrapper sequenceWrapper = ((EntityWrapper)Track).SequenceEntityWrapper;

            bool isInMasterRange = sequenceWrapper.MasterItemUtility.FindMasterRangeForItem(this) != null && !IsMasterItem;
            yield return new ToolStripMenuItem("Slave Item", null, ToggleSlaveItem) { Checked = (MasterItemToFollow != null), Enabled = isInMasterRange };
        }

        public virtual string Tooltip
        {
            get
            {
                string comment = Comment;
                if (!string.IsNullOrEmpty(comment))
                    return DisplayText + "\n" + comment;

                return DisplayText;
            }
        }

        /// <summary>
        /// RaiseEndedChanges is called whether or not RaiseBeginningChanges returned true.
        /// </summary>
        private void ToggleSlaveItem(object sender, EventArgs e)
        {
            SequenceEntityWrapper sequenceWrapper = ((EntityWrapper)Track).SequenceEntityWrapper;

            if (sequenceWrapper.RaiseBeginningChanges("Attach to Master Range"))
            {
                if (MasterItemToFollow == null)
                {
                    // Becomes a slave only if a master range contains this item; otherwise nothing
                    // is stored.
                    sequenceWrapper.MasterItemUtility.SetAsSlaveIfWithinMasterRange(this);
                }
                else
                {
                    // Stores null under the follow key, detaching from the master.
                    MasterItemToFollow = null;
                }
            }

            sequenceWrapper.RaiseEndedChanges();
        }

        private void ToggleMasterItem(object sender, EventArgs e)
        {
            SequenceEntityWrapper sequenceWrapper = ((EntityWrapper)Track).SequenceEntityWrapper;

            if (sequenceWrapper.RaiseBeginningChanges("Setting Master Item"))
            {
                // Turning master mode off also detaches every item that was following this one.
                IsMasterItem = !IsMasterItem;

                if (!IsMasterItem)
                {
                    sequenceWrapper.MasterItemUtility.DetachItemsFromMasterItem(this);
                }
            }
            sequenceWrapper.RaiseEndedChanges();
        }

        private void SetSlaveItemsInsideRange(object sender, EventArgs e)
        {
            SequenceEntityWrapper sequenceWrapper = ((EntityWrapper)Track).SequenceEntityWrapper;

            if (sequenceWrapper.RaiseBeginningChanges("Setting Slave Items"))
            {
                sequenceWrapper.MasterItemUtility.SetSlaveItemsInsideRange(this);
            }

            sequenceWrapper.RaiseEndedChanges();
        }

        /// <summary>
        /// By default any size is accepted and wantedSize is left unchanged.
        /// </summary>
        public virtual bool CanResize(ref double wantedSize, bool suggestSize)
        {
            return true;
        }

        /// <summary>
        /// Length is clamped to at least one snap step, e.g. with SnapStep 0.25 a request of 0.1
        /// gives 0.25 and 1.3 stays 1.3. The mode argument is not used here.
        /// </summary>
        public virtual void Resize(double newLength, ItemResizeMode mode)
        {
            SequenceEntityWrapper sequenceWrapper = ((EntityWrapper)Track).SequenceEntityWrapper;
            SequencePlayer sequencePlayer = (SequencePlayer)sequenceWrapper.SequencePlayer;
            double snapLevel = sequencePlayer.SequenceEditor.Time.SnapStep;

            Length = Math.Max(newLength, snapLevel);
        }

        /// <summary>
        /// Looks the entity up in the static map; returns null for a null entity or one with no
        /// live item.
        /// </summary>
        public static ItemBase GetItemFromEntity(Entity entity)
        {
            if (entity == null)
                return null;

            ItemBase item;

            if (entityToItemMap.TryGetValue(entity, out item))
                return item;

            return null;
        }

        public virtual bool IsValidDragEntity(Entity draggedEntity)
        {
            return false;
        }

        public virtual void SetDragEntity(Entity draggedEntity)
        {
        }

        public virtual void NewEntityCreated()
        {
        }

        /// <summary>
        /// Neighbours are found by position in track.Items and cast to ItemBase. The first item
        /// returns null.
        /// </summary>
        public ItemBase GetPreviousItem()
        {
            List<ITrackItem> allTrackItems = track.Items.ToList();

            int currentIndex = allTrackItems.IndexOf(this);

            if (currentIndex == 0)
                return null;

            return (ItemBase)allTrackItems[currentIndex - 1];
        }

        /// <summary>
        /// The last item in track.Items returns null.
        /// </summary>
        public ItemBase GetNextItem()
        {
            List<ITrackItem> allTrackItems = track.Items.ToList();

            int currentIndex = allTrackItems.IndexOf(this);

            if (currentIndex == allTrackItems.Count - 1)
                return null;

            return (ItemBase)allTrackItems[currentIndex + 1];
        }

        public bool IsMasterItem
        {
            get
            {
                // Stored as "True"/"False"; a missing key reads as False.
                return bool.Parse((string)GetExtraData(KEY_ISMASTERITEM, bool.FalseString));
            }
            set
            {
                SetExtraDataCommand(KEY_ISMASTERITEM, value.ToString(), "Set Master Item");
            }
        }

        public ITrackItem MasterItemToFollow
        {
            get
            {
                // The follow key holds the master's EntityID, not the item itself, so it is
                // resolved through the scene each time.
                EntityID masterFollow = entity.GetExtraData(KEY_MASTERFOLLOW, null) as EntityID;
                if (masterFollow != null)
                {
                    Entity masterEntity = entity.Scene.FindEntity(masterFollow);
                    // Returns null if the master entity no longer exists in the scene or no item
                    // is registered for it.
                    if ((masterEntity == null) || !entityToItemMap.ContainsKey(masterEntity))
                    {
                        return null;
                    }

                    return entityToItemMap[masterEntity];
                }
                
                return null;
            }
            // Setting a non-null master first clears this item's master flag, so an item is never
            // both at once. Setting null stores null.
            set 
            {
                // if we try to become a slave, we need to remove master mode
                Entity itemEntity = (value != null) ? ((ItemBase)value).entity : null;
                EntityID masterEntityID = (itemEntity != null) ? itemEntity.ID : null;

                if (masterEntityID != null)
                    IsMasterItem = false;

                SetExtraDataCommand(KEY_MASTERFOLLOW, masterEntityID, "Set Follow Master"); 
            }
        }

        public double LeftEdgeMasterOffset
        {
            get { 
                // Offsets are written with double.ToString and read with double.Parse, both using
                // the current culture; a missing key reads as 0.
                return double.Parse((string)GetExtraData(KEY_LEFTMASTEROFFSET, 0.ToString()));
            }
            set {
                SetExtraDataCommand(KEY_LEFTMASTEROFFSET, value.ToString(), "Set Left Edge Offset");
            }
        }

        public double RightEdgeMasterOffset
        {
            get { 
                return double.Parse((string)GetExtraData(KEY_RIGHTMASTEROFFSET, 0.ToString()));
            }
            set {
                SetExtraDataCommand(KEY_RIGHTMASTEROFFSET, value.ToString(), "Set Right Edge Offset");
            }
        }
        
        public SlaveFollowMode SlaveMode
        {
            get
            {
                string modeName = (string)GetExtraData(KEY_SLAVEMODE, SlaveFollowMode.None.ToString());
                // Stored by enum name, e.g. "BothEdges", and parsed back by name.
                return (SlaveFollowMode)Enum.Parse(typeof(SlaveFollowMode), modeName);
            }
            set {
                SetExtraDataCommand(KEY_SLAVEMODE, value.ToString(), "Set Slave Mode");
            }
        }

        /// <summary>
        /// BothEdges (3) equals LeftEdge | RightEdge numerically (1 | 2).
        /// </summary>
        public enum SlaveFollowMode
        {
            None = 0,
            LeftEdge = 1,
            RightEdge = 2,
            BothEdges = 3
        }

        /// <summary>
        /// Shared by all items. It enforces one item per entity, is filled by the constructor,
        /// emptied by Dispose, and read by GetItemFromEntity and MasterItemToFollow.
        /// </summary>
        private static readonly Dictionary<Entity, ItemBase> entityToItemMap = new Dictionary<Entity, ItemBase>();

        internal Entity EntityInstance { get { return entity; } }

        /// <summary>
        /// Subclasses react through WhenEntityPropertyChanged, and the item change is raised after
        /// that hook. Both are skipped while ignorePropertyChange is set.
        /// </summary>
        protected virtual void OnEntityPropertyChange(Entity entity, string propertyName, object previousValue)
        {
            // don't react to changes if we are currently modifications
            if (ignorePropertyChange)
                return;

            WhenEntityPropertyChanged(entity, propertyName, previousValue);
            RaiseItemChange();
        }

        protected virtual void OnExtraDataChanged(Entity entityWithChanges, string key)
        {
            // don't react to changes if we are currently modifications
            if (ignorePropertyChange)
                return;

            // Only this item's own entity triggers an update, although the property handler above
            // does no such check.
            if(entityWithChanges == entity)
                RaiseItemChange();
        }

        protected virtual void WhenEntityPropertyChanged(Entity entity, string propertyName, object previousValue)
        {

        }

        /// <summary>
        /// Walks Parent links from the track to the root, and notifies only when the root is a
        /// SequenceEntityWrapper.
        /// </summary>
        protected void RaiseItemChange()
        {
            ISequenceNode node = track;
            while (node.Parent != null)
                node = node.Parent;

            if (node is SequenceEntityWrapper)
                ((SequenceEntityWrapper)node).RaiseItemChange(this);
        }

        object GetExtraData(string key, object defaultValue) 
        {
            return entity.GetExtraData(key, defaultValue);
        }

        /// <summary>
        /// Skips the command when the stored value already equals the new one, e.g. IsMasterItem
        /// already "True" set to true. A null on either side always issues the command.
        /// </summary>
        void SetExtraDataCommand(string key, object value, string commandName) 
        {
            object entityValue = entity.GetExtraData(key, null);
            if (entityValue != null && value != null && entityValue.Equals(value))
                return;

            CoreEntityCommands.SetExtraData(commandName, entity, key, value);
        }
        protected bool IsDisposed { get { return disposed; } }
        /// <summary>
        /// Subclasses set this around their own edits so the change events those edits cause are
        /// not handled as outside changes.
        /// </summary>
        protected bool IgnorePropertyChange { get { return ignorePropertyChange; } set { ignorePropertyChange = value; } }
    }
}
