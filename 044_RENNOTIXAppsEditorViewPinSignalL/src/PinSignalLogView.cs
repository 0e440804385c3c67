/*
 * Records pin signals reported to the view as rows of a virtual list. Every accepted signal is
 * kept in one list, and the subset that passes the context filter is kept in a second list that
 * feeds the list view. Incoming signals are resolved against the current scene to entity paths,
 * and signals whose scene or entities cannot be found are traced and dropped. Renames and
 * hierarchy changes are collected by entity ID and applied to both lists when the document's root
 * transaction ends. A one-second timer turns the count of received signals into a rate, which the
 * window title shows next to the total count.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using JetBrains.Annotations;
using Util = RENNOTIX.Tools.Editor.Model.Util;

namespace RENNOTIX.Apps.Editor.View.PinSignalLogging
{
    /// <summary>
    /// One immutable log row. The DisplayName attributes name the list view columns, and
    /// Browsable(false) hides the full paths and the connection from them. Ordering uses only the
    /// event index, while equality and hashing use all five fields.
    /// </summary>
    public struct PinSignalItem : System.IComparable
    {
        /// <summary>
        /// These fields are set only by the constructor; a path change produces a new item through
        /// ReplaceEntityPaths instead of mutating this one.
        /// </summary>
        private readonly int eventIndex;
        private readonly string fromEntityPath;
        private readonly string toEntityPath;
        private readonly PinConnection connection;
        private readonly object arg;

        public PinSignalItem(int eventIndex, string fromEntityPath, string toEntityPath, PinConnection connection, object arg)
        {
            this.eventIndex = eventIndex;
            this.fromEntityPath = fromEntityPath;
            this.toEntityPath = toEntityPath;
            this.connection = connection;
            this.arg = arg;
        }

        public int CompareTo(object obj)
        {
            // Any other object, including null, makes this item sort first rather than throwing.
            if (!(obj is PinSignalItem))
                return -1;

            return eventIndex.CompareTo(((PinSignalItem) obj).eventIndex);
        }

        /// <summary>
        /// Keeps the index, connection and argument, so the copy equals the original only when both
        /// paths are unchanged.
        /// </summary>
        public PinSignalItem ReplaceEntityPaths(string newSrcEntityPath, string newDstEntityPath)
        {
            return new PinSignalItem(eventIndex, newSrcEntityPath, newDstEntityPath, connection, arg);
        }

        [DisplayName("Index"), UsedImplicitly]
        public int EventIndex { get { return eventIndex; } }

        [Browsable(false)]
        public string SrcEntityPath { get { return fromEntityPath; } }

        [DisplayName("Source"), UsedImplicitly]
        public string SrcEntityName { get { return GetLastSegment(fromEntityPath); } }

        [DisplayName("Output"), UsedImplicitly]
        public string OutputPinName { get { return connection.FromPinName; } }

        [Browsable(false)]
        public string DstEntityPath { get { return toEntityPath; } }

        [DisplayName("Destination"), UsedImplicitly]
        public string DstEntityName { get { return GetLastSegment(toEntityPath); } }

        [DisplayName("Input"), UsedImplicitly]
        public string InputPinName { get { return connection.ToPinName; } }

        [DisplayName("Argument"), UsedImplicitly]
        public object SignalArgument { get { return arg; } }

        [Browsable(false)]
        public PinConnection Connection { get { return connection; } }

        /// <summary>
        /// Hashes the same five fields that Equals compares, so equal items produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            Hasher hash = new Hasher();
            hash.Append(eventIndex);
            hash.Append(fromEntityPath);
            hash.Append(toEntityPath);
            hash.Append(connection);
            hash.AppendObject(arg);

            return hash.Value;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is PinSignalItem))
                return false;
            if (eventIndex != ((PinSignalItem)obj).eventIndex)
                return false;
            if (fromEntityPath != ((PinSignalItem)obj).fromEntityPath)
                return false;
            if (toEntityPath != ((PinSignalItem)obj).toEntityPath)
                return false;
            if (!connection.Equals(((PinSignalItem)obj).connection))
                return false;
            // The argument is an arbitrary object, so it is compared through ObjectUtil.SafeEquals
            // rather than by calling Equals on it directly.
            if (!ObjectUtil.SafeEquals(arg, ((PinSignalItem)obj).arg))
                return false;

            return true;
        }

        public static bool operator ==(PinSignalItem a, PinSignalItem b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(PinSignalItem a, PinSignalItem b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Returns the text after the last separator. When the path has no separator, LastIndexOf
        /// gives -1 and the +1 makes the whole path the result. For a path made of the segments
        /// Root, Group and Lamp joined by the separator, the result is Lamp.
        /// </summary>
        private static string GetLastSegment(string entityPath)
        {
            return entityPath.Substring(entityPath.LastIndexOf(EntityData.EntityPathSeparator) + 1);
        }
    }

    /// <summary>
    /// Dock window that hosts the log; through IUserCustomizable it persists the list view layout.
    /// </summary>
    public class PinSignalLogView : DockWindow, IUserCustomizable
    {
        private IContainer components;
        private VirtualListViewEx listView;
        private ToolStripEx toolStrip;
        private System.Windows.Forms.Timer headerUpdateTimer;
        private double receivedSignalsRate;
        private int receivedSignalsSinceLastTick;
        private IEntityDocument document;
        private Scene scene;
        private IDOMService domService;
        private IEngineService engineService;
        private PinSignalLogViewService service;

        /// <summary>
        /// events holds every accepted item in arrival order. filteredEvents is the in-order subset
        /// that passes PassesFilter and is what the list view shows, so the two must always be
        /// changed together.
        /// </summary>
        private readonly ObservableList<PinSignalItem> events = new ObservableList<PinSignalItem>();
        private readonly ObservableList<PinSignalItem> filteredEvents = new ObservableList<PinSignalItem>();
        /// <summary>
        /// Entities whose paths may have changed, keyed by ID so that repeated changes to one
        /// entity collapse into one entry until the next flush.
        /// </summary>
        private readonly Dictionary<EntityID, Entity> renamedEntities = new Dictionary<EntityID, Entity>();
        private readonly TypedColumnsProvider<PinSignalItem> columnsProvider = new TypedColumnsProvider<PinSignalItem>();

        /// <summary>
        /// Wires the view to its service, toolbar and list view, then binds to the current scene
        /// and document. Scene is assigned before Document, in the same order as
        /// domService_CurrentDocumentChanged.
        /// </summary>
        public PinSignalLogView(PinSignalLogViewService service)
        {
            InitializeComponent();

            this.service = service;
            service.UserOptions.FilterByContext.Changed += service_UserOptions_FilterByContext_Changed;

            // Add toolbar actions
            service.ToolbarActions.RegisterToolStrip(toolStrip);

            // Add list view actions
            listView.RowContextMenuActions.AddAction(service.ContextMenuActions, true);

            // Setup list view
            listView.ColumnsProvider = columnsProvider;
            listView.DataSource = filteredEvents;

            // Initial bindings
            engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            engineService.PlayModeChanged += engineService_PlayModeChanged;
            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            domService.CurrentDocumentChanged += domService_CurrentDocumentChanged;
            Scene = domService.CurrentScene;
            Document = domService.CurrentDocument;

            // Builds filteredEvents from events even when the scene was null and the Scene setter
            // skipped its own UpdateFilter.
            UpdateFilter();
            UpdateTitle();
        }

        /// <summary>
        /// Detaches every handler this view attached. Assigning null to Scene and Document goes
        /// through their setters, which unsubscribe the scene and document events.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();

                if (service != null)
                {
                    listView.RowContextMenuActions.RemoveAction(service.ContextMenuActions, true);
                    service.UserOptions.FilterByContext.Changed -= service_UserOptions_FilterByContext_Changed;
                    service = null;
                }

                if (engineService != null)
                {
                    engineService.PlayModeChanged -= engineService_PlayModeChanged;
                    engineService = null;
                }

                if (domService != null)
                {
                    domService.CurrentDocumentChanged -= domService_CurrentDocumentChanged;
                    domService = null;
                }

                Scene = null;
                Document = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the toolbar above the list view. The header timer is enabled here with a 1000
        /// ms interval, so it ticks from construction onwards.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PinSignalLogView));
            listView = new VirtualListViewEx();
            toolStrip = new ToolStripEx();
            headerUpdateTimer = new System.Windows.Forms.Timer(components);
            SuspendLayout();
            // 
            // listView
            // 
            listView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom
                | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            listView.Location = new Point(0, 28);
            listView.Name = "listView1";
            listView.Size = new Size(400, 175);
            listView.TabIndex = 0;
            listView.ToolTipRequested += listView_ToolTipRequested;
            // 
            // toolStrip
            // 
            toolStrip.ClickThrough = true;
            toolStrip.Location = new Point(0, 0);
            toolStrip.Name = "toolStrip";
            toolStrip.Size = new Size(400, 25);
            toolStrip.TabIndex = 1;
            toolStrip.Text = "toolStripEx1";
            // 
            // headerUpdateTimer
            // 
            headerUpdateTimer.Enabled = true;
            headerUpdateTimer.Interval = 1000;
            headerUpdateTimer.Tick += headerUpdateTimer_Tick;
            // 
            // PinSignalLogView
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(toolStrip);
            Controls.Add(listView);
            Name = "PinSignalLogView";
            Size = new Size(400, 203);
            Tag = "Help: Pin Signal Log";
            Text = "PinSignalLogView";
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Reads the list view layout stored under the given prefix; when no such setting exists,
        /// the current layout stays as it is.
        /// </summary>
        public void LoadSettings(string prefix, IUserSettings settings)
        {
            VirtualListViewExSettings listViewSettings;
            if (settings.TryGetSetting(prefix + "ListViewSettings", out listViewSettings))
                listView.Settings = listViewSettings;
        }

        public void SaveSettings(string prefix, IUserSettings settings)
        {
            settings.SetUserSetting(prefix + "ListViewSettings", listView.Settings);
        }

        /// <summary>
        /// GetPinSignalItems is lazy, so it runs twice here and resolves each signal against the
        /// scene once for each list. The incoming sequence is also enumerated a third time by
        /// Count, so it must be re-enumerable and yield the same items each time.
        /// </summary>
        public void AppendSignals(IEnumerable<PinSignaledEventArgs> outputPinSignaledEvents)
        {
            events.AddRange(GetPinSignalItems(outputPinSignaledEvents));
            filteredEvents.AddRange(GetPinSignalItems(outputPinSignaledEvents).Where(PassesFilter));

            // Trim
            int diff = events.Count - (service.UserOptions.MaxLogCount - 10000);
            // Trimming happens in batches. diff exceeds 10000 only when the log holds more than
            // MaxLogCount items, and then the oldest items are removed until MaxLogCount minus
            // 10000 remain. With MaxLogCount 50000 and 50001 items, diff is 10001, which leaves
            // 40000.
            if (diff > 10000)
            {
                // filteredEvents keeps the passing items of events in the same order. The number
                // of removed items that pass the filter is therefore exactly how many to drop from
                // its front.
                int filteredDiff = events.Take(diff).Count(PassesFilter);
                events.RemoveRange(0, diff);
                filteredEvents.RemoveRange(0, filteredDiff);
            }

            // Counts every signal received, including ones discarded by GetPinSignalItems, for the
            // rate shown in the title.
            receivedSignalsSinceLastTick += outputPinSignaledEvents.Count();
        }

        /// <summary>
        /// The title keeps showing the old count until the next timer tick updates it.
        /// </summary>
        public void Clear()
        {
            events.Clear();
            filteredEvents.Clear();
        }

        /// <summary>
        /// Moves the event handlers from the old scene to the new one. For a non-null scene it
        /// rebuilds the filter and refreshes stored paths from the scene's subtree at once, instead
        /// of waiting for a transaction end.
        /// </summary>
        private Scene Scene
        {
            get { return scene; }
            set
            {
                if (scene != null)
                {
                    scene.EntityRenamed -= scene_EntityRenamed;
                    scene.HierarchyChanged -= scene_HierarchyChanged;
                    scene.ContextEntityChanged -= scene_ContextEntityChanged;
                }

                scene = value;

                if (scene != null)
                {
                    scene.EntityRenamed += scene_EntityRenamed;
                    scene.HierarchyChanged += scene_HierarchyChanged;
                    scene.ContextEntityChanged += scene_ContextEntityChanged;

                    UpdateFilter();

                    AddRenamedEntities(Util.GetFullSubtreeInHierarchyChange(new[] { scene }));
                    FlushRenamedEntities();
                }
            }
        }

        /// <summary>
        /// The document is tracked only for RootTransactionEnded, which triggers the flush of
        /// queued path changes.
        /// </summary>
        private IEntityDocument Document
        {
            get { return document; }
            set
            {
                if (document != null)
                    document.RootTransactionEnded -= document_RootTransactionEnded;

                document = value;

                if (document != null)
                    document.RootTransactionEnded += document_RootTransactionEnded;
            }
        }

        /// <summary>
        /// Clears the log only on a change from Stopped directly to Playing, and only when the
        /// service's ClearOnPlay is set.
        /// </summary>
        private void engineService_PlayModeChanged(EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode)
        {
            if (currentPlayMode == EditorPlayMode.Playing && oldPlayMode == EditorPlayMode.Stopped)
                if (service.ClearOnPlay)
                    Clear();
        }

        /// <summary>
        /// A null document clears both the scene and the document bindings.
        /// </summary>
        private void domService_CurrentDocumentChanged(IEntityDocument newCurrentDocument)
        {
            Scene = newCurrentDocument != null ? newCurrentDocument.SceneEntity : null;
            Document = newCurrentDocument;
        }

        /// <summary>
        /// Only queues the affected entities. Paths are rewritten when the document's root
        /// transaction ends, so several changes in one transaction cost a single pass over the
        /// lists.
        /// </summary>
        public void scene_HierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
        {
            AddRenamedEntities(Util.GetFullSubtreeInHierarchyChange(entities));
        }

        private void scene_EntityRenamed(Entity entity, string name, string oldName)
        {
            AddRenamedEntities(Util.GetFullSubtreeInHierarchyChange(new[] { entity }));
        }

        private void scene_ContextEntityChanged(Entity oldContextEntity, Entity newContextEntity)
        {
            UpdateFilter();
        }

        private void document_RootTransactionEnded(IEntityDocument document)
        {
            FlushRenamedEntities();
        }

        private void service_UserOptions_FilterByContext_Changed(Condition sender)
        {
            UpdateFilter();
        }

        /// <summary>
        /// The rate is the count divided by ticks per second. With the 1000 ms interval there is 1
        /// tick per second, so 250 signals since the last tick show as 250/s.
        /// </summary>
        private void headerUpdateTimer_Tick(object sender, System.EventArgs e)
        {
            double updatesPerSecond = 1000d / headerUpdateTimer.Interval;

            receivedSignalsRate = receivedSignalsSinceLastTick / updatesPerSecond;
            receivedSignalsSinceLastTick = 0;

            UpdateTitle();
        }

        /// <summary>
        /// Columns are identified by their property names. The name columns show only the last path
        /// segment, so their tooltips show the full source or destination path.
        /// </summary>
        private void listView_ToolTipRequested(ToolTipRequestedEventArgs args)
        {
            PinSignalItem item = filteredEvents[args.ItemIndex];
            string columnName = columnsProvider.GetColumnNames().ElementAt(args.ColumnIndex);

            if (columnName == "SrcEntityName")
                args.ToolTipText = item.SrcEntityPath;
            else if (columnName == "DstEntityName")
                args.ToolTipText = item.DstEntityPath;
        }

        private void AddRenamedEntities(IEnumerable<Entity> entities)
        {
            foreach (Entity entity in entities)
                renamedEntities[entity.ID] = entity;
        }

        /// <summary>
        /// Clearing after the update keeps each change from being applied again at the next
        /// transaction end.
        /// </summary>
        private void FlushRenamedEntities()
        {
            UpdateEntityPaths(renamedEntities);
            renamedEntities.Clear();
        }

        /// <summary>
        /// Both lists hold their own copies of each item, so both must be rewritten.
        /// </summary>
        private void UpdateEntityPaths(IDictionary<EntityID, Entity> entities)
        {
            UpdateEntityPaths(events, entities);
            UpdateEntityPaths(filteredEvents, entities);
        }

        /// <summary>
        /// Items are structs, so a changed item is rebuilt with ReplaceEntityPaths and written back
        /// through the indexer. An item is replaced only when at least one of its paths differs
        /// from its entity's current path, and entities not in the dictionary leave their path
        /// untouched.
        /// </summary>
        private static void UpdateEntityPaths(IList<PinSignalItem> events, IDictionary<EntityID, Entity> entities)
        {
            for (int i = 0; i < events.Count; i++)
            {
                bool changed = false;

                string srcEntityPath = events[i].SrcEntityPath;
                {
                    Entity entity;
                    if (entities.TryGetValue(events[i].Connection.FromEntity, out entity))
                        if (srcEntityPath != entity.Path)
                        {
                            srcEntityPath = entity.Path;
                            changed = true;
                        }
                }

                string dstEntityPath = events[i].DstEntityPath;
                {
                    Entity entity;
                    if (entities.TryGetValue(events[i].Connection.ToEntity, out entity))
                        if (dstEntityPath != entity.Path)
                        {
                            dstEntityPath = entity.Path;
                            changed = true;
                        }
                }

                if (changed)
                    events[i] = events[i].ReplaceEntityPaths(srcEntityPath, dstEntityPath);
            }
        }

        /// <summary>
        /// This is an iterator, so the scene check and the lookups run when the result is
        /// enumerated, not when this method is called. With no scene, every signal is dropped with
        /// one warning. A signal whose source or destination is missing from the scene is dropped
        /// with its own warning.
        /// </summary>
        private IEnumerable<PinSignalItem> GetPinSignalItems(IEnumerable<PinSignaledEventArgs> outputPinSignaledEvents)
        {
            if (scene == null)
            {
                TraceSink.TraceWarning(GetType().Name, "Discarded {0} recorded pin signals: Scene is no longer available.", outputPinSignaledEvents.Count());
                yield break;
            }

            foreach (PinSignaledEventArgs outputPinSignaledEvent in outputPinSignaledEvents)
            {
                Entity fromEntity = scene.FindEntity(outputPinSignaledEvent.Connection.FromEntity);
                Entity toEntity = scene.FindEntity(outputPinSignaledEvent.Connection.ToEntity);

                if (fromEntity == null || toEntity == null)
                {
                    TraceSink.TraceWarning(GetType().Name, "Discarded recorded pin signal {0}.{1} ({2}) -> {3}.{4} ({5}) ({6}): Source and/or destination entity not found in scene.",
                        outputPinSignaledEvent.Connection.FromEntity, outputPinSignaledEvent.Connection.FromPinName, fromEntity == null ? "Unknown" : fromEntity.Path,
                        outputPinSignaledEvent.Connection.ToEntity, outputPinSignaledEvent.Connection.ToPinName, toEntity == null ? "Unknown" : toEntity.Path,
                        outputPinSignaledEvent.Data);

                    continue;
                }

                yield return new PinSignalItem(outputPinSignaledEvent.Index, fromEntity.Path, toEntity.Path, outputPinSignaledEvent.Connection, outputPinSignaledEvent.Data);
            }
        }

        /// <summary>
        /// Rebuilds the visible list from scratch. It is called from the constructor, from the
        /// Scene setter, and when the context entity or the filter option changes.
        /// </summary>
        private void UpdateFilter()
        {
            filteredEvents.Replace(events.Where(PassesFilter));
        }

        /// <summary>
        /// With the context filter on, an item passes if either of its ends lies in the context
        /// entity's subtree.
        /// </summary>
        private bool PassesFilter(PinSignalItem item)
        {
            if (!service.UserOptions.FilterByContext)
                return true;

            if (IsInContext(item))
                return true;

            return false;
        }

        private bool IsInContext(PinSignalItem pinSignalItem)
        {
            if (IsInContext(pinSignalItem.Connection.FromEntity))
                return true;

            if (IsInContext(pinSignalItem.Connection.ToEntity))
                return true;

            return false;
        }

        /// <summary>
        /// Returns false when there is no scene, no context entity, or the ID is not found in the
        /// scene.
        /// </summary>
        private bool IsInContext(EntityID entityID)
        {
            Entity entity = scene != null ? scene.FindEntity(entityID) : null;

            return scene != null && scene.ContextEntity != null && entity != null && entity.IsSelfOrDescendantOf(scene.ContextEntity);
        }

        /// <summary>
        /// Shows the total of events, not the filtered count, for example "Pin Signal Log (1200,
        /// 250/s)". Text is assigned only when the string differs.
        /// </summary>
        private void UpdateTitle()
        {
            string newTitle = string.Format("Pin Signal Log ({0}, {1:F0}/s)", events.Count, receivedSignalsRate);

            if (Text != newTitle)
                Text = newTitle;
        }
    }
}
