using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.Addons.SituationView.Properties;
using RENNOTIX.Editor.KeywordServices;
using RENNOTIX.Editor.Model.RuntimeParameters;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.SoundServices;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Selection;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using RENNOTIX.ToolsBase.Model.PluginServices;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.ToolsBase.View.ColorPickerDialog;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Exchange;

namespace RENNOTIX.Editor.Addons.SituationView
{
    /// <summary>
    /// All view state lives in the dictionaries below. Every situation ListViewItem in
    /// entityToSituationItemMap has a SituationData under the same ID in situationDataMap, because
    /// both are added and removed together in UpdateEntityLists, so drawing, sorting and selection
    /// code index situationDataMap directly from an item's Tag without checking.
    /// </summary>
    public class SituationViewView : DockWindow
    {
        /// <summary>
        /// Signature of SituationViewRefresh, raised with no arguments after the entity lists are
        /// rebuilt or cleared and after the harvesting or actor reference toggles change.
        /// </summary>
        public delegate void SituationViewRefreshHandler();
        /// <summary>
        /// Kind of entity the main selection consists of. UpdateSelection picks one only when the
        /// selection falls into a single category; mixed or unknown selections give NONE, which
        /// hides the split container.
        /// </summary>
        private enum SelectMode
        {
            NONE,
            ACTOR,
            WAYPOINT,
            KEYWORD,
            SITUATION
        }

        /// <summary>
        /// Sorts the situation list. Column 0 (run state) compares live state values; every other
        /// column compares numerically when both cells parse as integers and as text otherwise.
        /// </summary>
        private class SituationListViewItemComparer : IComparer
        {
            private SituationViewView m_view;

            public SituationListViewItemComparer(SituationViewView view)
            {
                m_view = view;
            }

            public int Compare(object x, object y)
            {
                var item0 = x as ListViewItem;
                var item1 = y as ListViewItem;
                // The list's Tag holds the sort column index; a null Tag falls back to column 1,
                // the name column. The constructor and ClearEntityLists set it to 2 (priority).
                int iColumn = ((item0.ListView.Tag == null) ? 1 : (int)item0.ListView.Tag);
                int comparison = -1;
                if (iColumn == 0)
                {
                    var entity0 = item0.Tag as Entity;
                    var entity1 = item1.Tag as Entity;
                    // Operands are reversed, so in ascending order the higher state value comes
                    // first. Example: item0 state 1, item1 state 3 gives 3 - 1 = 2, placing item0
                    // after item1.
                    comparison = (m_view.situationDataMap[entity1.ID].livevalues.GetStateAsInt()) - (m_view.situationDataMap[entity0.ID].livevalues.GetStateAsInt());
                }
                else
                {
					int testA, testB;
					// Numeric comparison keeps "10" after "9", which a plain text comparison would
					// reverse; this matters for the priority and count columns.
					if (int.TryParse(item0.SubItems[iColumn].Text, out testA) && int.TryParse(item1.SubItems[iColumn].Text, out testB))
					{
						comparison = testA - testB;
					}
					else
					{
						// Culture-sensitive text comparison, used when either cell is not an
						// integer, such as the name column.
						comparison = string.Compare(item0.SubItems[iColumn].Text, item1.SubItems[iColumn].Text);
					}
                }

                // The comparer applies the list's Sorting itself by flipping the sign, so
                // ListView_ColumnClick only has to toggle Sorting and call Sort.
                if (item0.ListView.Sorting == SortOrder.Descending)
                {
                    comparison *= -1;
                }

                return comparison;
            }
        }

        /// <summary>
        /// Shared sorter for the actor, waypoint and keyword lists; same numeric-then-text rule as
        /// the situation sorter, but a null Tag falls back to column 0 (name).
        /// </summary>
        private class ListViewItemComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                var item0 = x as ListViewItem;
                var item1 = y as ListViewItem;
                int iColumn = ((item0.ListView.Tag == null) ? 0 : (int)item0.ListView.Tag);
                int comparison = -1;
				int testA, testB;
				if (int.TryParse(item0.SubItems[iColumn].Text, out testA) && int.TryParse(item1.SubItems[iColumn].Text, out testB))
				{
					comparison = testA - testB;
				}
				else
				{
					comparison = string.Compare(item0.SubItems[iColumn].Text, item1.SubItems[iColumn].Text);

				}
                
                if (item0.ListView.Sorting == SortOrder.Descending)
                {
                    comparison *= -1;
                }

                return comparison;
            }
        }

        /// <summary>
        /// One actor referenced by a situation. referenceLevel is 0 when a screenplay role names
        /// the actor directly and grows by one for each hop through a waypoint's m_pActor role;
        /// isRequired is inherited from the role chain's m_bRequired; pathList records each role
        /// path through which it was found.
        /// </summary>
        private class ActorData
        {
            public EntityID entityID;
            public int referenceLevel;
            public bool isRequired = true;
            public System.Collections.Generic.List<string> pathList = new System.Collections.Generic.List<string>();

            public ActorData(EntityID id)
            {
                this.entityID = id;
            }

            /// <summary>
            /// Joins every path with a trailing newline; an empty pathList gives an empty string.
            /// </summary>
            public string GetTooltipText()
            {
                string toolTipText = "";
                foreach (var path in pathList)
                {
                    toolTipText += path + "\n";
                }
                return toolTipText;
            }
        }

        /// <summary>
        /// One waypoint referenced by a situation. Unlike actors, only the first path that reaches
        /// it is recorded. actBehaviorSet collects act behaviors bound to the owning role, which
        /// UpdateEngineActBehaviorReferences sends as this waypoint's harvesting list.
        /// </summary>
        private class WaypointData
        {
            public EntityID entityID;
            public int referenceLevel;
            public bool isRequired = true;
            public System.Collections.Generic.List<string> pathList = new System.Collections.Generic.List<string>();
            public System.Collections.Generic.HashSet<EntityID> actBehaviorSet = new System.Collections.Generic.HashSet<EntityID>();

            public WaypointData(EntityID id)
            {
                this.entityID = id;
            }

            public string GetTooltipText()
            {
                string toolTipText = "";
                foreach (var path in pathList)
                {
                    toolTipText += path + "\n";
                }
                return toolTipText;
            }
        }

        /// <summary>
        /// A keyword a role requires through m_rRequirements; keyed by the keyword string rather
        /// than an entity.
        /// </summary>
        private class KeywordData
        {
            public string keyword;
            public int referenceLevel;
            public bool isRequired = true;
            public System.Collections.Generic.List<string> pathList = new System.Collections.Generic.List<string>();

            public KeywordData(string keyword)
            {
                this.keyword = keyword;
            }

            public string GetTooltipText()
            {
                string toolTipText = "";
                foreach (var path in pathList)
                {
                    toolTipText += path + "\n";
                }
                return toolTipText;
            }

            /// <summary>
            /// Appends the keyword to each path; used when actors carrying the keyword are pulled
            /// into the actor list.
            /// </summary>
            public string GetTooltipTextKeyword()
            {
                string toolTipText = "";
                foreach (var path in pathList)
                {
                    toolTipText += path + "/" + keyword + "\n";
                }
                return toolTipText;
            }
        }

        /// <summary>
        /// An IWaypoint-typed entity reached through a situation's pin connections. actBehaviorSet
        /// holds the further IWaypoint-typed entities reached downstream from it, sent to the
        /// engine as its triggered list.
        /// </summary>
        private class ActBehaviorData
        {
            public EntityID entityID;
            public System.Collections.Generic.HashSet<EntityID> actBehaviorSet = new System.Collections.Generic.HashSet<EntityID>();

            public ActBehaviorData(EntityID id)
            {
                this.entityID = id;
            }
        }

        /// <summary>
        /// Everything computed for one situation entity, rebuilt from scratch whenever the
        /// situation or something it references changes.
        /// </summary>
        private class SituationData
        {
            /// <summary>
            /// Runtime values refreshed by UpdateSituationEntityEventHandler; they supply the row
            /// background, the charm states and the run-state sort key.
            /// </summary>
            public ZDramaSituationEntityUtils.SituationLiveValues livevalues = new ZDramaSituationEntityUtils.SituationLiveValues();
            public System.Collections.Generic.HashSet<ActorData> actorSet = new System.Collections.Generic.HashSet<ActorData>();
            public System.Collections.Generic.HashSet<WaypointData> waypointSet = new System.Collections.Generic.HashSet<WaypointData>();
            public System.Collections.Generic.HashSet<KeywordData> keywordSet = new System.Collections.Generic.HashSet<KeywordData>();
            public System.Collections.Generic.HashSet<ActBehaviorData> actBehaviorSet = new System.Collections.Generic.HashSet<ActBehaviorData>();

            /// <summary>
            /// Entities subscribed to live debug on this situation's behalf. The list is cleared
            /// right after unsubscribing, so ClearListViews and the removal path in
            /// UpdateListViewsBasedOnKeywords never unsubscribe the same entities twice.
            /// </summary>
            public System.Collections.Generic.List<Entity> subscribedAssociatedLiveUpdateEntities = new System.Collections.Generic.List<Entity>();

            /// <summary>
            /// Set when the situation's runtime type is the actor-drama-state template; such
            /// situations take actors from their own m_aActors instead of screenplay roles, and
            /// every live update marks them as the current drama set.
            /// </summary>
            public bool isActorDramaState;

            /// <summary>
            /// Linear scans with SingleOrDefault, which throws if two entries match; the builders
            /// check for an existing entry before adding, so each ID or keyword appears at most
            /// once per set.
            /// </summary>
            public ActorData GetActorData(EntityID entityID)
            {
                return actorSet.SingleOrDefault(delegate (ActorData actorData)
                {
                    return actorData.entityID == entityID;
                });
            }

            public WaypointData GetWaypointData(EntityID entityID)
            {
                return waypointSet.SingleOrDefault(delegate (WaypointData waypointData)
                {
                    return waypointData.entityID == entityID;
                });
            }

            public KeywordData GetKeywordData(string keyword)
            {
                return keywordSet.SingleOrDefault(delegate (KeywordData keywordData)
                {
                    return keywordData.keyword == keyword;
                });
            }
            public ActBehaviorData GetActBehaviorData(EntityID entityID)
            {
                return actBehaviorSet.SingleOrDefault(delegate (ActBehaviorData actBehaviorData)
                {
                    return actBehaviorData.entityID == entityID;
                });
            }

            public bool ContainsActor(EntityID entityID)
            {
                return GetActorData(entityID) != null;
            }

            public bool ContainsWaypoint(EntityID entityID)
            {
                return GetWaypointData(entityID) != null;
            }

            public bool ContainsKeyword(string keyword)
            {
                return GetKeywordData(keyword) != null;
            }
            public bool ContainsActBehavior(EntityID entityID)
            {
                return GetActBehaviorData(entityID) != null;
            }

            /// <summary>
            /// Charm index 0 to 3, matching the four charms drawn and hit-tested on the situation
            /// rows.
            /// </summary>
            public ZDramaSituationEntityUtils.CharmIndexState GetCharmIndexState(int iCharm)
            {
                return ZDramaSituationEntityUtils.GetCharmIndexState(iCharm, livevalues);
            }
        }

        /// <summary>
        /// Recursion budget for following roles through waypoints. With 3,
        /// ExtractDependenciesFromRole collects reference levels 0, 1 and 2: the screenplay role
        /// plus up to two further roles reached through waypoint actors.
        /// </summary>
        private const int WAYPOINT_ITERATION_DEPTH = 3;
        /// <summary>
        /// Gap in pixels before the first charm; also subtracted from the row height to get the
        /// charm step when drawing.
        /// </summary>
        private const float RUNTIME_CHARM_HORIZONTAL_PADDING = 2f;
        /// <summary>
        /// Negative, so hit-test squares in SituationListView_MouseMove step by row height minus 2
        /// and overlap slightly; keep it in step with charmDiameter in
        /// SituationListView_DrawSubItem.
        /// </summary>
        private const float RUNTIME_CHARM_SPACING = -2f;

        /// <summary>
        /// Bit flags combined with |= across the selected situations. Example: an actor required by
        /// one selected situation and optional in another gives 1 | 2 = 3, the mixed state.
        /// </summary>
        const int LISTVIEWITEMSTATE_NONE = 0;
        const int LISTVIEWITEMSTATE_REQUIRED = 1;
        const int LISTVIEWITEMSTATE_OPTIONAL = 2;
        const int LISTVIEWITEMSTATE_MIXED = 3;

        /// <summary>
        /// Services resolved once in the constructor from the service manager; every later call
        /// assumes they are present.
        /// </summary>
        private readonly IDOMService domService;
        private readonly IEngineService engineService;

        /// <summary>
        /// Supplies keyword-to-entity and entity-to-keyword lookups and the keyword add/remove
        /// events.
        /// </summary>
        private readonly KeywordServices.IKeywordService keywordService;

        /// <summary>
        /// Held inside a using block while this view writes m_Color; while set,
        /// SceneEntity_EntityModified returns immediately so the view does not rebuild in response
        /// to its own edit.
        /// </summary>
        private readonly ScopeFlag modifyingEntity = new ScopeFlag();
        /// <summary>
        /// Held while SituationListView_SelectedIndexChanged rebuilds the reference lists, so
        /// ActorListView_SelectedIndexChanged skips its redraw for each intermediate change.
        /// </summary>
        private readonly ScopeFlag modifyingSituationList = new ScopeFlag();

        // IContainer members
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Keyed by situation entity ID.
        /// </summary>
        private Dictionary<EntityID, SituationData> situationDataMap = new Dictionary<EntityID, SituationData>();
        /// <summary>
        /// Maps screenplay, role and act-behavior entity IDs to the situations that use them, so
        /// selecting one of those counts as selecting its situations. Keys stay after their sets
        /// are emptied by a rebuild.
        /// </summary>
        private Dictionary<EntityID, System.Collections.Generic.HashSet<EntityID>> entityToSituationAssociationMap = new Dictionary<EntityID, System.Collections.Generic.HashSet<EntityID>>();
        /// <summary>
        /// Cached rows are reused across populations rather than recreated, so subitem text written
        /// in SituationListView_SelectedIndexChanged (reference level, tooltip, counts) is
        /// overwritten each time a row is added back.
        /// </summary>
        private Dictionary<EntityID, ListViewItem> entityToSituationItemMap = new Dictionary<EntityID, ListViewItem>();
        private Dictionary<EntityID, ListViewItem> entityToActorItemMap = new Dictionary<EntityID, ListViewItem>();
        private Dictionary<EntityID, ListViewItem> entityToWaypointItemMap = new Dictionary<EntityID, ListViewItem>();
        /// <summary>
        /// Keyword rows have no Tag; KeywordListView_DrawSubItem identifies them by Text.
        /// </summary>
        private Dictionary<string, ListViewItem> keywordToKeywordItemMap = new Dictionary<string, ListViewItem>();

        private SplitContainer splitContainer;
        private Label labelActors;
        private Label labelWaypoints;
        private DoubleBufferedListView situationListView;
        private ColumnHeader situationName;
        private ColumnHeader situationActors;
        private ColumnHeader situationWaypoints;
        private Label labelSituations;
        private DoubleBufferedListView actorListView;
        private ColumnHeader actorName;
        private ColumnHeader actorSituation;
        private DoubleBufferedListView waypointListView;
        private ColumnHeader waypointName;
        private ColumnHeader waypointSituations;
        private ContextMenuStrip contextMenuStrip;
        private ToolStripMenuItem zoomSelectedMenuItem;
        private ToolStripMenuItem findInGraphViewMenuItem;
        private ColumnHeader situationPriority;
        private SplitContainer splitContainerActorWaypoints;
        private Label selectSceneItemLabel;
        private ToolStripMenuItem expandInGraphViewMenuItem;
        private Timer tooltipTimer;
        private ToolStripMenuItem setActBehaviorColorToolStripMenuItem;

        private ToolStrip situationViewOptionsToolstrip;
        private ToolStripButton enableGraphViewHarvestReferences;
        private ToolStripButton enableGraphViewActorReferences;
        private ToolStripButton enableShowHarvestedSituations;
        private ColumnHeader situationRunState;
        private ToolStripButton enableShowTriggeredActs;

        /// <summary>
        /// Mode chosen by the last UpdateSelection; PopulateListViews, the keyword handlers and the
        /// draw handlers all branch on it.
        /// </summary>
        private SelectMode selectMode;

        /// <summary>
        /// Scene whose events are attached; assigned when the window becomes visible or the scene
        /// changes, and set to null when hidden.
        /// </summary>
        private Scene scene;

        private TelmeVex.NxTooltipWindow tooltip;
        private ColumnHeader waypointReferenceLevel;
        private ColumnHeader actorReferenceLevel;
        /// <summary>
        /// Row under the mouse in the situation list, tracked for charm hover shadows and the
        /// delayed charm tooltip.
        /// </summary>
        private ListViewItem mouseOverListViewItem;
        /// <summary>
        /// Charm under the mouse, 0 to 3, or -1 when the pointer is over no charm; -1 also makes
        /// double-click fall back to selecting entities.
        /// </summary>
        private int mouseOverCharmIndex = -1;
        private SplitContainer splitContainerKeywords;
        private DoubleBufferedListView keywordListView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private Label labelKeywords;
        private ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader situationKeywords;
        private System.Windows.Forms.Timer timerUpdateSituationListView;
        /// <summary>
        /// Raised through RaiseSituationViewRefresh.
        /// </summary>
        public event SituationViewRefreshHandler SituationViewRefresh;

        /// <summary>
        /// Cleans up resources.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // components owns the two timers and the context menu created in InitializeComponent.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a toolstrip of four check buttons, a hint label, and a hidden split
        /// container holding the situation list above the actor, waypoint and keyword lists. All
        /// lists are owner-drawn; the situation list starts sorted descending, the others
        /// ascending. The hover timer fires after 400 ms and the refresh timer runs every 1000 ms
        /// from the start.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.situationListView = new DoubleBufferedListView();
            this.situationRunState = new System.Windows.Forms.ColumnHeader();
            this.situationName = new System.Windows.Forms.ColumnHeader();
            this.situationPriority = new System.Windows.Forms.ColumnHeader();
            this.situationActors = new System.Windows.Forms.ColumnHeader();
            this.situationWaypoints = new System.Windows.Forms.ColumnHeader();
            this.situationKeywords = new System.Windows.Forms.ColumnHeader();
            this.labelSituations = new System.Windows.Forms.Label();
            this.splitContainerActorWaypoints = new System.Windows.Forms.SplitContainer();
            this.actorListView = new DoubleBufferedListView();
            this.actorName = new System.Windows.Forms.ColumnHeader();
            this.actorSituation = new System.Windows.Forms.ColumnHeader();
            this.actorReferenceLevel = new System.Windows.Forms.ColumnHeader();
            this.labelActors = new System.Windows.Forms.Label();
            this.splitContainerKeywords = new System.Windows.Forms.SplitContainer();
            this.waypointListView = new DoubleBufferedListView();
            this.waypointName = new System.Windows.Forms.ColumnHeader();
            this.waypointSituations = new System.Windows.Forms.ColumnHeader();
            this.waypointReferenceLevel = new System.Windows.Forms.ColumnHeader();
            this.labelWaypoints = new System.Windows.Forms.Label();
            this.keywordListView = new DoubleBufferedListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.labelKeywords = new System.Windows.Forms.Label();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.expandInGraphViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.findInGraphViewMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.zoomSelectedMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setActBehaviorColorToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectSceneItemLabel = new System.Windows.Forms.Label();
            this.tooltipTimer = new System.Windows.Forms.Timer(this.components);
            this.situationViewOptionsToolstrip = new System.Windows.Forms.ToolStrip();
            this.enableShowHarvestedSituations = new System.Windows.Forms.ToolStripButton();
            this.enableGraphViewHarvestReferences = new System.Windows.Forms.ToolStripButton();
            this.enableGraphViewActorReferences = new System.Windows.Forms.ToolStripButton();
            this.enableShowTriggeredActs = new System.Windows.Forms.ToolStripButton();
            this.timerUpdateSituationListView = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerActorWaypoints)).BeginInit();
            this.splitContainerActorWaypoints.Panel1.SuspendLayout();
            this.splitContainerActorWaypoints.Panel2.SuspendLayout();
            this.splitContainerActorWaypoints.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerKeywords)).BeginInit();
            this.splitContainerKeywords.Panel1.SuspendLayout();
            this.splitContainerKeywords.Panel2.SuspendLayout();
            this.splitContainerKeywords.SuspendLayout();
            this.contextMenuStrip.SuspendLayout();
            this.situationViewOptionsToolstrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 25);
            this.splitContainer.Name = "splitContainer";
            this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.situationListView);
            this.splitContainer.Panel1.Controls.Add(this.labelSituations);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.splitContainerActorWaypoints);
            this.splitContainer.Size = new System.Drawing.Size(832, 427);
            this.splitContainer.SplitterDistance = 167;
            this.splitContainer.TabIndex = 1;
            this.splitContainer.Visible = false;
            // 
            // situationListView
            // 
            this.situationListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.situationRunState,
            this.situationName,
            this.situationPriority,
            this.situationActors,
            this.situationWaypoints,
            this.situationKeywords});
            this.situationListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.situationListView.FullRowSelect = true;
            this.situationListView.GridLines = true;
            this.situationListView.HideSelection = false;
            this.situationListView.Location = new System.Drawing.Point(0, 23);
            this.situationListView.Name = "situationListView";
            this.situationListView.OwnerDraw = true;
            this.situationListView.Size = new System.Drawing.Size(832, 144);
            this.situationListView.Sorting = System.Windows.Forms.SortOrder.Descending;
            this.situationListView.TabIndex = 2;
            this.situationListView.UseCompatibleStateImageBehavior = false;
            this.situationListView.View = System.Windows.Forms.View.Details;
            this.situationListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ListView_ColumnClick);
            this.situationListView.ColumnWidthChanging += new System.Windows.Forms.ColumnWidthChangingEventHandler(this.SituationListView_ColumnWidthChanging);
            this.situationListView.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.ListView_DrawColumnHeader);
            this.situationListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.SituationListView_DrawSubItem); 
			this.situationListView.SelectedIndexChanged += new System.EventHandler(this.SituationListView_SelectedIndexChanged);
            this.situationListView.DoubleClick += new System.EventHandler(this.SituationListView_DoubleClick);
            this.situationListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ListView_MouseClick);
            this.situationListView.MouseLeave += new System.EventHandler(this.SituationListView_MouseLeave);
            this.situationListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SituationListView_MouseMove);
            // 
            // situationRunState
            // 
            this.situationRunState.Width = 10;
            // 
            // situationName
            // 
            this.situationName.Text = "Name";
            this.situationName.Width = 268;
            // 
            // situationPriority
            // 
            this.situationPriority.Text = "Priority";
            // 
            // situationActors
            // 
            this.situationActors.Text = "Actors";
            // 
            // situationWaypoints
            // 
            this.situationWaypoints.Text = "Waypoints";
            this.situationWaypoints.Width = 64;
            // 
            // situationKeywords
            // 
            this.situationKeywords.Text = "Keywords";
            this.situationKeywords.Width = 61;
            // 
            // labelSituations
            // 
            this.labelSituations.BackColor = System.Drawing.Color.DarkGray;
            this.labelSituations.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelSituations.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSituations.Location = new System.Drawing.Point(0, 0);
            this.labelSituations.Name = "labelSituations";
            this.labelSituations.Size = new System.Drawing.Size(832, 23);
            this.labelSituations.TabIndex = 3;
            this.labelSituations.Text = "Situations";
            this.labelSituations.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // splitContainerActorWaypoints
            // 
            this.splitContainerActorWaypoints.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerActorWaypoints.Location = new System.Drawing.Point(0, 0);
            this.splitContainerActorWaypoints.Name = "splitContainerActorWaypoints";
            // 
            // splitContainerActorWaypoints.Panel1
            // 
            this.splitContainerActorWaypoints.Panel1.Controls.Add(this.actorListView);
            this.splitContainerActorWaypoints.Panel1.Controls.Add(this.labelActors);
            // 
            // splitContainerActorWaypoints.Panel2
            // 
            this.splitContainerActorWaypoints.Panel2.Controls.Add(this.splitContainerKeywords);
            this.splitContainerActorWaypoints.Size = new System.Drawing.Size(832, 256);
            this.splitContainerActorWaypoints.SplitterDistance = 275;
            this.splitContainerActorWaypoints.TabIndex = 7;
            // 
            // actorListView
            // 
            this.actorListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.actorName,
            this.actorSituation,
            this.actorReferenceLevel});
            this.actorListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.actorListView.FullRowSelect = true;
            this.actorListView.GridLines = true;
            this.actorListView.HideSelection = false;
            this.actorListView.Location = new System.Drawing.Point(0, 23);
            this.actorListView.Name = "actorListView";
            this.actorListView.OwnerDraw = true;
            this.actorListView.Size = new System.Drawing.Size(275, 233);
            this.actorListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.actorListView.TabIndex = 6;
            this.actorListView.UseCompatibleStateImageBehavior = false;
            this.actorListView.View = System.Windows.Forms.View.Details;
            this.actorListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ListView_ColumnClick);
            this.actorListView.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.ListView_DrawColumnHeader);
            this.actorListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.ActorListView_DrawSubItem);
            this.actorListView.ItemMouseHover += new System.Windows.Forms.ListViewItemMouseHoverEventHandler(this.ListView_ItemMouseHover);
            this.actorListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ListView_MouseClick);
            this.actorListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ListView_DoubleClick);
			this.actorListView.SelectedIndexChanged += new System.EventHandler(this.ActorListView_SelectedIndexChanged);
            this.actorListView.MouseLeave += new System.EventHandler(this.ListView_MouseLeave);
            this.actorListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ListView_MouseMove);
            // 
            // actorName
            // 
            this.actorName.Text = "Name";
            this.actorName.Width = 147;
            // 
            // actorSituation
            // 
            this.actorSituation.Text = "Situations";
            this.actorSituation.Width = 61;
            // 
            // actorReferenceLevel
            // 
            this.actorReferenceLevel.Text = "Ref Level";
            // 
            // labelActors
            // 
            this.labelActors.BackColor = System.Drawing.Color.DarkGray;
            this.labelActors.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelActors.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelActors.Location = new System.Drawing.Point(0, 0);
            this.labelActors.Name = "labelActors";
            this.labelActors.Size = new System.Drawing.Size(275, 23);
            this.labelActors.TabIndex = 5;
            this.labelActors.Text = "Referenced Actors";
            this.labelActors.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // splitContainerKeywords
            // 
            this.splitContainerKeywords.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerKeywords.Location = new System.Drawing.Point(0, 0);
            this.splitContainerKeywords.Name = "splitContainerKeywords";
            // 
            // splitContainerKeywords.Panel1
            // 
            this.splitContainerKeywords.Panel1.Controls.Add(this.waypointListView);
            this.splitContainerKeywords.Panel1.Controls.Add(this.labelWaypoints);
            // 
            // splitContainerKeywords.Panel2
            // 
            this.splitContainerKeywords.Panel2.Controls.Add(this.keywordListView);
            this.splitContainerKeywords.Panel2.Controls.Add(this.labelKeywords);
            this.splitContainerKeywords.Size = new System.Drawing.Size(553, 256);
            this.splitContainerKeywords.SplitterDistance = 275;
            this.splitContainerKeywords.TabIndex = 6;
            // 
            // waypointListView
            // 
            this.waypointListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.waypointName,
            this.waypointSituations,
            this.waypointReferenceLevel});
            this.waypointListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.waypointListView.FullRowSelect = true;
            this.waypointListView.GridLines = true;
            this.waypointListView.HideSelection = false;
            this.waypointListView.Location = new System.Drawing.Point(0, 23);
            this.waypointListView.Name = "waypointListView";
            this.waypointListView.OwnerDraw = true;
            this.waypointListView.Size = new System.Drawing.Size(275, 233);
            this.waypointListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.waypointListView.TabIndex = 5;
            this.waypointListView.UseCompatibleStateImageBehavior = false;
            this.waypointListView.View = System.Windows.Forms.View.Details;
            this.waypointListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ListView_ColumnClick);
            this.waypointListView.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.ListView_DrawColumnHeader);
            this.waypointListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.WaypointListView_DrawSubItem);
            this.waypointListView.ItemMouseHover += new System.Windows.Forms.ListViewItemMouseHoverEventHandler(this.ListView_ItemMouseHover);
            this.waypointListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ListView_MouseClick);
            this.waypointListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.ListView_DoubleClick);
            this.waypointListView.MouseLeave += new System.EventHandler(this.ListView_MouseLeave);
            this.waypointListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ListView_MouseMove);
            // 
            // waypointName
            // 
            this.waypointName.Text = "Name";
            this.waypointName.Width = 144;
            // 
            // waypointSituations
            // 
            this.waypointSituations.Text = "Situations";
            // 
            // waypointReferenceLevel
            // 
            this.waypointReferenceLevel.Text = "Ref Level";
            // 
            // labelWaypoints
            // 
            this.labelWaypoints.BackColor = System.Drawing.Color.DarkGray;
            this.labelWaypoints.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelWaypoints.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelWaypoints.Location = new System.Drawing.Point(0, 0);
            this.labelWaypoints.Name = "labelWaypoints";
            this.labelWaypoints.Size = new System.Drawing.Size(275, 23);
            this.labelWaypoints.TabIndex = 4;
            this.labelWaypoints.Text = "Referenced Waypoints";
            this.labelWaypoints.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // keywordListView
            // 
            this.keywordListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.keywordListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.keywordListView.FullRowSelect = true;
            this.keywordListView.GridLines = true;
            this.keywordListView.HideSelection = false;
            this.keywordListView.Location = new System.Drawing.Point(0, 23);
            this.keywordListView.Name = "keywordListView";
            this.keywordListView.OwnerDraw = true;
            this.keywordListView.Size = new System.Drawing.Size(274, 233);
            this.keywordListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.keywordListView.TabIndex = 6;
            this.keywordListView.UseCompatibleStateImageBehavior = false;
            this.keywordListView.View = System.Windows.Forms.View.Details;
            this.keywordListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ListView_ColumnClick);
            this.keywordListView.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.ListView_DrawColumnHeader);
            this.keywordListView.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.KeywordListView_DrawSubItem);
            this.keywordListView.ItemMouseHover += new System.Windows.Forms.ListViewItemMouseHoverEventHandler(this.ListView_ItemMouseHover);
            this.keywordListView.MouseClick += new System.Windows.Forms.MouseEventHandler(this.ListView_MouseClick);
            this.keywordListView.MouseLeave += new System.EventHandler(this.ListView_MouseLeave);
            this.keywordListView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ListView_MouseMove);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Name";
            this.columnHeader1.Width = 141;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Situations";
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Ref Level";
            // 
            // labelKeywords
            // 
            this.labelKeywords.BackColor = System.Drawing.Color.DarkGray;
            this.labelKeywords.Dock = System.Windows.Forms.DockStyle.Top;
            this.labelKeywords.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelKeywords.Location = new System.Drawing.Point(0, 0);
            this.labelKeywords.Name = "labelKeywords";
            this.labelKeywords.Size = new System.Drawing.Size(274, 23);
            this.labelKeywords.TabIndex = 5;
            this.labelKeywords.Text = "Referenced Keywords";
            this.labelKeywords.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // contextMenuStrip
            // 
            this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.expandInGraphViewMenuItem,
            this.findInGraphViewMenuItem,
            this.zoomSelectedMenuItem,
            this.setActBehaviorColorToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            this.contextMenuStrip.Size = new System.Drawing.Size(257, 92);
            // 
            // expandInGraphViewMenuItem
            // 
            this.expandInGraphViewMenuItem.Name = "expandInGraphViewMenuItem";
            this.expandInGraphViewMenuItem.Size = new System.Drawing.Size(256, 22);
            this.expandInGraphViewMenuItem.Text = "Expand in Graph View";
            this.expandInGraphViewMenuItem.Click += new System.EventHandler(this.expandInGraphViewMenuItem_Click);
            // 
            // findInGraphViewMenuItem
            // 
            this.findInGraphViewMenuItem.Name = "findInGraphViewMenuItem";
            this.findInGraphViewMenuItem.Size = new System.Drawing.Size(256, 22);
            this.findInGraphViewMenuItem.Text = "Find in Graph View";
            this.findInGraphViewMenuItem.Click += new System.EventHandler(this.findInGraphViewMenuItem_Click);
            // 
            // zoomSelectedMenuItem
            // 
            this.zoomSelectedMenuItem.Image = global::RENNOTIX.Editor.Addons.SituationView.Properties.Resources.zoom;
            this.zoomSelectedMenuItem.Name = "zoomSelectedMenuItem";
            this.zoomSelectedMenuItem.Size = new System.Drawing.Size(256, 22);
            this.zoomSelectedMenuItem.Text = "Zoom Selected";
            this.zoomSelectedMenuItem.Click += new System.EventHandler(this.zoomSelectedMenuItem_Click);
            // 
            // setActBehaviorColorToolStripMenuItem
            // 
            this.setActBehaviorColorToolStripMenuItem.Name = "setActBehaviorColorToolStripMenuItem";
            this.setActBehaviorColorToolStripMenuItem.Size = new System.Drawing.Size(256, 22);
            this.setActBehaviorColorToolStripMenuItem.Text = "Set Referenced ActBehaviors Color";
			this.setActBehaviorColorToolStripMenuItem.Visible = false;
            this.setActBehaviorColorToolStripMenuItem.Click += new System.EventHandler(this.setActBehaviorColorToolStripMenuItem_Click);
            // 
            // selectSceneItemLabel
            // 
            this.selectSceneItemLabel.BackColor = System.Drawing.SystemColors.Control;
            this.selectSceneItemLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.selectSceneItemLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.selectSceneItemLabel.Location = new System.Drawing.Point(0, 25);
            this.selectSceneItemLabel.Name = "selectSceneItemLabel";
            this.selectSceneItemLabel.Size = new System.Drawing.Size(832, 427);
            this.selectSceneItemLabel.TabIndex = 7;
            this.selectSceneItemLabel.Text = "Select an Actor, Waypoint, Situation (including Screenplay, Role, or ActBehaviors" +
    "),\r\nor Keyword in the Scene List.";
            this.selectSceneItemLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tooltipTimer
            // 
            this.tooltipTimer.Interval = 400;
            this.tooltipTimer.Tick += new System.EventHandler(this.tooltipTimer_Tick);
            // 
            // situationViewOptionsToolstrip
            // 
            this.situationViewOptionsToolstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.enableShowHarvestedSituations,
            this.enableGraphViewHarvestReferences,
            this.enableGraphViewActorReferences,
            this.enableShowTriggeredActs});
            this.situationViewOptionsToolstrip.Location = new System.Drawing.Point(0, 0);
            this.situationViewOptionsToolstrip.Name = "situationViewOptionsToolstrip";
            this.situationViewOptionsToolstrip.Size = new System.Drawing.Size(832, 25);
            this.situationViewOptionsToolstrip.TabIndex = 8;
            // 
            // enableShowHarvestedSituations
            // 
            this.enableShowHarvestedSituations.CheckOnClick = true;
            this.enableShowHarvestedSituations.Image = global::RENNOTIX.Editor.Addons.SituationView.Properties.Resources.showgraphviewharvestedsituations;
            this.enableShowHarvestedSituations.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.enableShowHarvestedSituations.Name = "enableShowHarvestedSituations";
            this.enableShowHarvestedSituations.Size = new System.Drawing.Size(135, 22);
            this.enableShowHarvestedSituations.Text = "Harvested Situations";
            this.enableShowHarvestedSituations.CheckStateChanged += new System.EventHandler(this.enableShowHarvestedSituations_CheckStateChanged);
            // 
            // enableGraphViewHarvestReferences
            // 
            this.enableGraphViewHarvestReferences.CheckOnClick = true;
            this.enableGraphViewHarvestReferences.Image = global::RENNOTIX.Editor.Addons.SituationView.Properties.Resources.showgraphviewharvestrefs;
            this.enableGraphViewHarvestReferences.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.enableGraphViewHarvestReferences.Name = "enableGraphViewHarvestReferences";
            this.enableGraphViewHarvestReferences.Size = new System.Drawing.Size(144, 22);
            this.enableGraphViewHarvestReferences.Text = "Harvesting References";
            this.enableGraphViewHarvestReferences.CheckedChanged += new System.EventHandler(this.enableGraphViewHarvestReferences_CheckedChanged);
            // 
            // enableGraphViewActorReferences
            // 
            this.enableGraphViewActorReferences.CheckOnClick = true;
            this.enableGraphViewActorReferences.Image = global::RENNOTIX.Editor.Addons.SituationView.Properties.Resources.showgraphviewactorrefs;
            this.enableGraphViewActorReferences.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.enableGraphViewActorReferences.Name = "enableGraphViewActorReferences";
            this.enableGraphViewActorReferences.Size = new System.Drawing.Size(116, 22);
            this.enableGraphViewActorReferences.Text = "Actor References";
            this.enableGraphViewActorReferences.CheckedChanged += new System.EventHandler(this.enableGraphViewActorReferences_CheckedChanged);
            // 
            // enableShowTriggeredActs
            // 
            this.enableShowTriggeredActs.CheckOnClick = true;
            this.enableShowTriggeredActs.Image = global::RENNOTIX.Editor.Addons.SituationView.Properties.Resources.showgraphviewtriggeredrefs;
            this.enableShowTriggeredActs.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.enableShowTriggeredActs.Name = "enableShowTriggeredActs";
            this.enableShowTriggeredActs.Size = new System.Drawing.Size(104, 22);
            this.enableShowTriggeredActs.Text = "Triggered Acts";
            this.enableShowTriggeredActs.CheckStateChanged += new System.EventHandler(this.enableShowTriggeredActs_CheckStateChanged);
            // 
            // timerUpdateSituationListView
            // 
            this.timerUpdateSituationListView.Enabled = true;
            this.timerUpdateSituationListView.Interval = 1000;
            this.timerUpdateSituationListView.Tick += new System.EventHandler(this.timerUpdateSituationListView_Tick);
            // 
            // SituationViewView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer);
            this.Controls.Add(this.selectSceneItemLabel);
            this.Controls.Add(this.situationViewOptionsToolstrip);
            this.Name = "SituationViewView";
            this.Size = new System.Drawing.Size(832, 452);
            this.Text = "Situation View";
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.splitContainerActorWaypoints.Panel1.ResumeLayout(false);
            this.splitContainerActorWaypoints.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerActorWaypoints)).EndInit();
            this.splitContainerActorWaypoints.ResumeLayout(false);
            this.splitContainerKeywords.Panel1.ResumeLayout(false);
            this.splitContainerKeywords.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainerKeywords)).EndInit();
            this.splitContainerKeywords.ResumeLayout(false);
            this.contextMenuStrip.ResumeLayout(false);
            this.situationViewOptionsToolstrip.ResumeLayout(false);
            this.situationViewOptionsToolstrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public SituationViewView()
        {
            InitializeComponent();
            // The window name is the tool window key, used to identify this dock window.
            Name = SituationView.ToolWindowKey;

            // The hover timer must start only from SituationListView_MouseMove, which restarts it
            // whenever the hovered row or charm changes.
            tooltipTimer.Stop();

            engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            keywordService = ServiceManager.Instance.GetServiceInstance<KeywordServices.IKeywordService>();

            // Sort column 2 for every list: priority in the situation list, reference level in the
            // others. ListView_ColumnClick casts Tag to int, so Tag must never be null.
            situationListView.Tag = (int)2;
            actorListView.Tag = (int)2;
            waypointListView.Tag = (int)2;
            keywordListView.Tag = (int)2;

            // The situation sorter needs the view to read live state from situationDataMap when
            // sorting on column 0.
            situationListView.ListViewItemSorter = new SituationListViewItemComparer(this);
            actorListView.ListViewItemSorter = new ListViewItemComparer();
            waypointListView.ListViewItemSorter = new ListViewItemComparer();
            keywordListView.ListViewItemSorter = new ListViewItemComparer();

        }

        /// <summary>
        /// For a situation entity, returns its level-0 waypoints and actors (as enabled by the two
        /// reference toggles) paired with the role name, which is the last segment of the first
        /// recorded path. Example: path "Ambush/Guards/Sniper" gives role name "Sniper". Any entity
        /// that is not a known situation yields an empty list.
        /// </summary>
        public IEnumerable<EntityRoleReference> GetRoleReferencesForEntity(Entity entity)
        {
            var roleReferences = new List<EntityRoleReference>();

            if (!situationDataMap.ContainsKey(entity.ID))
            {
                return roleReferences;
            }

            if (enableGraphViewHarvestReferences.Checked)
            {
                foreach (var waypointData in situationDataMap[entity.ID].waypointSet)
                {
                    if (waypointData.referenceLevel == 0)
                    {
                        // Waypoints deleted since the last rebuild are skipped.
                        var waypointEntity = scene.FindEntity(waypointData.entityID);

                        if (waypointEntity != null)
                        {
                            string roleName = "";
                            if (waypointData.pathList.Count > 0) {
                                // A path with no slash is used whole as the role name;
                                // actor-drama-state situations record only the situation name, so
                                // that name becomes the role name.
                                var iSlash = waypointData.pathList[0].LastIndexOf("/");
                                roleName = (iSlash >= 0) ? waypointData.pathList[0].Substring(iSlash + 1) : waypointData.pathList[0];
                            }

                            roleReferences.Add(new EntityRoleReference(waypointEntity.Name, roleName, waypointEntity));
                        }
                    }
                }
            }

            if (enableGraphViewActorReferences.Checked)
            {
                foreach (ActorData actorData in situationDataMap[entity.ID].actorSet)
                {
                    if (actorData.referenceLevel == 0)
                    {
                        var actorEntity = scene.FindEntity(actorData.entityID);

                        if (actorEntity != null) {

                            string roleName = "";
                            if (actorData.pathList.Count > 0) {
                                var iSlash = actorData.pathList[0].LastIndexOf("/");
                                roleName = (iSlash >= 0) ? actorData.pathList[0].Substring(iSlash + 1) : actorData.pathList[0];
                            }

                            roleReferences.Add(new EntityRoleReference(actorEntity.Name, roleName, actorEntity));
                        }
                    }
                }
            }

            return roleReferences;
        }

        /// <summary>
        /// Returns a list holding at most the entity itself, and only when the harvested-situations
        /// toggle is on and the entity is a known situation. It is included when the situation's
        /// waypoint set has a level-0 entry under the situation's own ID or under one of its
        /// children's IDs.
        /// </summary>
        public IEnumerable<Entity> GetHarvestingSituationsForEntity(Entity entity)
        {
            var situationEntities = new List<Entity>();

            if (enableShowHarvestedSituations.Checked)
            {
                if (entityToSituationItemMap.ContainsKey(entity.ID))
                {
                    var waypointData = situationDataMap[entity.ID].GetWaypointData(entity.ID);

                    if (waypointData != null && waypointData.referenceLevel == 0)
                    {
                        situationEntities.Add(entity);
                    }
                    else
                    {
						// Stops at the first child that matches, so the entity is added once.
						foreach (Entity situationEntity in entity.Children)
						{
							var waypointData2 = situationDataMap[entity.ID].GetWaypointData(situationEntity.ID);

							if (waypointData2 != null && waypointData2.referenceLevel == 0)
							{
								situationEntities.Add(entity);
								break;
							}
						}
					}
                }
            }

            return situationEntities;
        }

        private void OnPlayModeChanged(EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode)
        {
            // Row colors and charms depend on the play mode, so a redraw is enough.
            situationListView.Refresh();
        }

        private void OnSceneResetComplete(IEngineController engine)
        {
            // A reset or sync may leave the engine without the harvesting and triggered links, so
            // they are sent again.
            UpdateEngineActBehaviorReferences();
        }

        private void OnSceneSynchronizedComplete(IEngineController engine)
        {
            UpdateEngineActBehaviorReferences();
        }

        /// <summary>
        /// The new document's scene replaces the old one, then the lists are repopulated for the
        /// current selection.
        /// </summary>
        private void OnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
        {
            OnSceneChanged(domService.CurrentScene);
            UpdateSelection();
        }

        private void OnCurrentDocumentChanging()
        {
            // Drops all cached rows and live-debug subscriptions before the document switches.
            ClearEntityLists();
        }

        /// <summary>
        /// Only acts when the scene instance differs: detaches the old scene's events, clears
        /// everything, attaches the new scene's events and rebuilds from all of its entities. A
        /// null scene leaves the view empty.
        /// </summary>
        private void OnSceneChanged(Scene currentScene)
        {
            if (scene != currentScene)
            {
                if (scene != null)
                {
                    scene.EntityPropertyValueChanged -= SceneEntity_EntityPropertyValueChanged;
                    scene.EntityReferenceChanged -= SceneEntity_EntityReferenceChanged;
                    scene.EntityRenamed -= SceneEntity_EntityRenamed;
                    scene.PinConnectionsAdded -= SceneEntity_PinConnectionsAdded;
                    scene.PinConnectionsRemoved -= SceneEntity_PinConnectionsRemoved;
                }

                scene = currentScene;

                ClearEntityLists();

                if (scene != null) {
                    scene.EntityPropertyValueChanged += SceneEntity_EntityPropertyValueChanged;
                    scene.EntityReferenceChanged += SceneEntity_EntityReferenceChanged;
                    scene.EntityRenamed += SceneEntity_EntityRenamed;
                    scene.PinConnectionsAdded += SceneEntity_PinConnectionsAdded;
                    scene.PinConnectionsRemoved += SceneEntity_PinConnectionsRemoved;

                    // A full rebuild passes every entity; later edits pass only the modified ones.
                    UpdateEntityLists(scene.AllEntitiesRecursive);
                }
            }
        }

        private void OnActiveSelectionContextChanged()
        {
            situationListView.Refresh();
        }

        private void OnMainSelectionChanged(IEnumerable<Type> changedSelectionTypes)
        {
            // Selection events that changed no selection types are ignored.
            if (changedSelectionTypes.Count() > 0)
            {
                UpdateSelection();
            }
        }

        /// <summary>
        /// Decides whether a new keyword on an entity affects what is shown. In ACTOR mode it does
        /// when the entity is in the main selection; otherwise it does when some listed situation
        /// requires the keyword and the entity is a known actor.
        /// </summary>
        private void OnEntityKeywordAdded(EntityKeyword item)
        {
            bool doUpdate = false;

            if (selectMode == SelectMode.ACTOR)
            {
				if (SelectionManager.Instance.GetMainSelection<Entity>().Any(selected => selected == item.entity))
				{
					doUpdate = true;
				}
            }
            else
            {
                foreach (ListViewItem listViewItem in situationListView.Items)
                {
                    var situationEntity = listViewItem.Tag as Entity;
                    if (situationDataMap[situationEntity.ID].ContainsKeyword(item.keyword))
                    {
						if (entityToActorItemMap.ContainsKey(item.entity.ID))
						{
							doUpdate = true;
						}
                    }
                }
            }

            if (doUpdate)
            {
                UpdateListViewsBasedOnKeywords();
            }
        }

        /// <summary>
        /// Same test as for an added keyword, applied after a keyword is removed.
        /// </summary>
        private void OnEntityKeywordRemoved(EntityKeyword item)
        {
			bool doUpdate = false;

			if (selectMode == SelectMode.ACTOR)
			{
				if (SelectionManager.Instance.GetMainSelection<Entity>().Any(selected => selected == item.entity))
				{
					doUpdate = true;
				}
			}
			else
			{
				foreach (ListViewItem listViewItem in situationListView.Items)
				{
					var situationEntity = listViewItem.Tag as Entity;
					if (situationDataMap[situationEntity.ID].ContainsKeyword(item.keyword))
					{
						if (entityToActorItemMap.ContainsKey(item.entity.ID))
						{
							doUpdate = true;
						}
					}
				}
			}

			if (doUpdate)
			{
				UpdateListViewsBasedOnKeywords();
			}
		}

		/// <summary>
		/// Every scene edit handler below funnels into SceneEntity_EntityModified.
		/// </summary>
		private void SceneEntity_EntityPropertyValueChanged(Entity entity, string propertyName, object previousValue)
        {
            SceneEntity_EntityModified(entity);
        }

        /// <summary>
        /// Besides the entity itself, entities that alias the changed property are treated as
        /// modified, so situations that reach it only through those aliases are rebuilt as well.
        /// </summary>
        private void SceneEntity_EntityReferenceChanged(Entity entity, string sPropertyName, object previousValue)
        {
            var modifiedEntityList = new List<Entity>();
            modifiedEntityList.Add(entity);

            var propertyReferenceAliases = entity.GetPropertyAliases(sPropertyName);
            foreach (var propertyReferenceAlias in propertyReferenceAliases)
            {
                var dependentEntity = scene.FindEntity(propertyReferenceAlias.EntityID);
                if (dependentEntity != null)
                {
                    modifiedEntityList.Add(dependentEntity);
                }
            }

            SceneEntity_EntityModified(modifiedEntityList);
        }

        private void SceneEntity_EntityRenamed(Entity entity, string name, string oldName)
        {
            SceneEntity_EntityModified(entity);
        }

        private void SceneEntity_PinConnectionsAdded(Entity context, IEnumerable<PinConnection> connections)
        {
            SceneEntity_EntityModified(context);
        }

        private void SceneEntity_PinConnectionsRemoved(Entity context, IEnumerable<PinConnection> connections)
        {
            SceneEntity_EntityModified(context);
        }

        private void SceneEntity_EntityModified(Entity entity)
        {
            var list = new List<Entity>();
            list.Add(entity);
            SceneEntity_EntityModified(list);
        }

        /// <summary>
        /// Order matters: remember the selected situations, remove the engine links while the old
        /// data still lists them, rebuild the affected data, notify listeners, repopulate the
        /// lists, send the new engine links, then restore the situation selection.
        /// </summary>
        private void SceneEntity_EntityModified(IEnumerable<Entity> entities)
        {
            // Set only while this view writes act-behavior colors.
            if (modifyingEntity)
            {
                return;
            }

			var situationEntityList = new HashSet<EntityID>();

			// In ACTOR and WAYPOINT mode the situation selection is user-chosen and is restored
			// after repopulating; the other modes reselect everything anyway.
			if (selectMode == SelectMode.ACTOR || selectMode == SelectMode.WAYPOINT)
			{
				foreach (ListViewItem listViewItem in situationListView.SelectedItems)
				{
					var situationEntity = listViewItem.Tag as Entity;
					situationEntityList.Add(situationEntity.ID);
				}
			}
			
			// ClearEngineActBehaviorReferences already returns early when all three toggles are
			// off; this check only skips the call.
			if (enableShowHarvestedSituations.Checked || enableGraphViewHarvestReferences.Checked || enableShowTriggeredActs.Checked)
			{
				ClearEngineActBehaviorReferences();
			}

			UpdateEntityLists(entities);

			RaiseSituationViewRefresh();

			PopulateListViews();
			UpdateEngineActBehaviorReferences();

			if (selectMode == SelectMode.ACTOR || selectMode == SelectMode.WAYPOINT)
			{
                if (situationListView.SelectedItems.Count == 1)
                {
                    // PopulateListViews has just selected every situation row; with one row
                    // selected it is set selected again, otherwise rows absent from the remembered
                    // set are deselected.
                    situationListView.SelectedItems[0].Selected = true;
                }
                else
                {
                    foreach (ListViewItem listViewItem in situationListView.SelectedItems)
                    {
                        var situationEntity = listViewItem.Tag as Entity;
                        listViewItem.Selected = situationEntityList.Contains(situationEntity.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes each listed situation and its associated entities before the rows are
        /// removed, since the listed rows are the only record of which situations are subscribed.
        /// Cached rows stay in the maps for reuse.
        /// </summary>
        private void ClearListViews()
        {
            foreach (ListViewItem situationSelectedListItem in situationListView.Items)
            {
                var entity = situationSelectedListItem.Tag as Entity;

                LiveDebugManager.Instance.Unsubscribe(entity, UpdateSituationEntityEventHandler);
                var entityList = situationDataMap[entity.ID].subscribedAssociatedLiveUpdateEntities;
                entityList.ForEach(delegate (Entity situationEntity)
                {
                    LiveDebugManager.Instance.Unsubscribe(situationEntity, UpdateAssociatedEntityEventHandler);
                });
                situationDataMap[entity.ID].subscribedAssociatedLiveUpdateEntities.Clear();
            }

            situationListView.Items.Clear();
            actorListView.Items.Clear();
            waypointListView.Items.Clear();
            keywordListView.Items.Clear();
        }

        /// <summary>
        /// Full reset: rows, subscriptions, sort columns (back to 2) and every map.
        /// </summary>
        private void ClearEntityLists()
        {
            ClearListViews();

            situationListView.Tag = (int)2;
            actorListView.Tag = (int)2;
            waypointListView.Tag = (int)2;
            keywordListView.Tag = (int)2;

            situationDataMap.Clear();
            entityToSituationAssociationMap.Clear();
            entityToSituationItemMap.Clear();
            entityToActorItemMap.Clear();
            entityToWaypointItemMap.Clear();
            keywordToKeywordItemMap.Clear();
        }

        /// <summary>
        /// Incremental rebuild for a set of changed entities. Entities are sorted by type, then
        /// widened to the known situations they affect: through a changed setup, actor-drama role,
        /// waypoint or keyword. Each affected situation is rebuilt, and actor, waypoint and keyword
        /// rows are recreated for everything the old and new data reference. On a full rebuild the
        /// situations arrive directly from the scan, since the item map is still empty.
        /// </summary>
        private void UpdateEntityLists(IEnumerable<Entity> entities)
        {
            var situationEntityList = new List<Entity>();
            var actorEntityList = new List<Entity>();
            var waypointEntityList = new List<Entity>();
            var actorDramaEntityList = new List<Entity>();
            var dramaEntityList = new List<Entity>();
            var keywords = new List<string>();

            foreach (Entity entity in entities)
            {
                // Checks run in this order and the first match wins, so an entity supporting
                // several types is filed once.
                if (entity.SupportedTypes.Contains("ZDramaSituationEntity"))
                {
                    situationEntityList.Add(entity);
                }
                else if (entity.SupportedTypes.Contains("ZActor"))
                {
                    actorEntityList.Add(entity);
                }
                else if (entity.SupportedTypes.Contains("IWaypoint"))
                {
                    waypointEntityList.Add(entity);
                }
                else if (entity.SupportedTypes.Contains("ZDramaActorEntity"))
                {
                    actorDramaEntityList.Add(entity);
                }
                else if (entity.SupportedTypes.Contains("ZDramaSetupEntity"))
                {
                    dramaEntityList.Add(entity);
                }
                else if (entity.SupportedTypes.Contains("ZKeywordEntity"))
                {
                    // Keyword entities contribute their keyword string; entities without
                    // m_sKeyword are skipped.
                    string keyword = GetKeywordFromEntity(entity);

                    if (keyword != null)
                    {
                        keywords.Add(keyword);
                    }
                }
            }

            // A changed setup entity affects every known situation whose m_rDrama points at it.
            foreach (var dramaEntity in dramaEntityList)
            {
                foreach (var item in entityToSituationItemMap.Values)
                {
                    var situation = item.Tag as Entity;
                    var refEntity = situation.GetInitialPropertyValue("m_rDrama");

					if (refEntity != null)
					{
						var refEntityInstance = refEntity as EntityReference;
						if (!refEntityInstance.IsNull && refEntityInstance.entityID == dramaEntity.ID)
						{
							if (!situationEntityList.Contains(situation))
							{
								situationEntityList.Add(situation);
							}
						}
					}
				}
            }

            // A changed actor-drama entity affects situations whose screenplay lists it as a role,
            // or whose roles reach it through waypoint actors within WAYPOINT_ITERATION_DEPTH.
            foreach (var actorDramaEntity in actorDramaEntityList)
            {
                foreach (var item in entityToSituationItemMap.Values)
                {
                    var situation = item.Tag as Entity;
                    Entity screenplayEntity = null;
                    var roleEntityList = ExtractRolesFromSituation(situation, out screenplayEntity);

                    foreach (var refEntity in roleEntityList)
                    {
                        if (!refEntity.IsNull)
                        {
                            if (refEntity.entityID == actorDramaEntity.ID)
                            {
                                if (!situationEntityList.Contains(situation))
                                {
                                    situationEntityList.Add(situation);
                                }
                            }
                            else
                            {
                                var roleEntity = scene.FindEntity(refEntity.entityID);
                                if (roleEntity != null && RoleReferencedFromRole(actorDramaEntity.ID, roleEntity, WAYPOINT_ITERATION_DEPTH))
                                {
                                    if (!situationEntityList.Contains(situation))
                                    {
                                        situationEntityList.Add(situation);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // A changed waypoint affects situations whose roles reach it within
            // WAYPOINT_ITERATION_DEPTH.
            foreach (var waypointEntity in waypointEntityList)
            {
                foreach (var item in entityToSituationItemMap.Values)
                {
                    var situation = item.Tag as Entity;
                    Entity screenplayEntity = null;
                    var roleEntityList = ExtractRolesFromSituation(situation, out screenplayEntity);

                    foreach (var refEntity in roleEntityList)
                    {
                        if (!refEntity.IsNull)
                        {
                            var roleEntity = scene.FindEntity(refEntity.entityID);
                            if (roleEntity != null && WaypointReferencedFromRole(waypointEntity.ID, roleEntity, WAYPOINT_ITERATION_DEPTH))
                            {
                                if (!situationEntityList.Contains(situation))
                                {
                                    situationEntityList.Add(situation);
                                }
                            }
                        }
                    }
                }

                // When the waypoint lies inside a situation, that situation's act-behavior sets
                // are cleared and recomputed in place for each of its roles, keeping the existing
                // actor, waypoint and keyword data.
                var roleEntityTemp = waypointEntity.Parent;
                if (roleEntityTemp.SupportedTypes.Contains("ZDramaSituationEntity"))
                {
                    ClearActBehaviorSets(roleEntityTemp);

                    Entity screenplayEntity = null;
                    var roleEntityList = ExtractRolesFromSituation(roleEntityTemp, out screenplayEntity);

                    foreach (var refEntity in roleEntityList)
                    {
                        if (!refEntity.IsNull)
                        {
                            var roleEntity = scene.FindEntity(refEntity.entityID);
                            if (roleEntity != null)
                            {
                                UpdateActBehaviorSets(screenplayEntity, roleEntityTemp, roleEntity, new HashSet<Entity>());
                            }
                        }
                    }
                }
            }

            // A changed keyword affects situations with a role whose m_rRequirements names it.
            foreach (var keyword in keywords)
            {
                foreach (var item in entityToSituationItemMap.Values)
                {
                    var situation = item.Tag as Entity;
                    Entity screenplayEntity = null;
                    var roleEntityList = ExtractRolesFromSituation(situation, out screenplayEntity);

                    foreach (var refEntity in roleEntityList)
                    {
                        if (!refEntity.IsNull)
                        {
                            var roleEntity = scene.FindEntity(refEntity.entityID);
                            if (roleEntity != null && KeywordReferencedFromRole(keyword, roleEntity))
                            {
                                if (!situationEntityList.Contains(situation))
                                {
                                    situationEntityList.Add(situation);
                                }
                            }
                        }
                    }
                }
            }

            foreach (var situation in situationEntityList)
            {
                // Entities referenced by the old data are queued too, so rows for entities a
                // situation no longer references get their counts recomputed.
                if (situationDataMap.ContainsKey(situation.ID))
                {
                    foreach (var actorData in situationDataMap[situation.ID].actorSet)
                    {
                        var actorEntity = scene.FindEntity(actorData.entityID);
                        if (actorEntity != null)
                        {
                            if (!actorEntityList.Contains(actorEntity))
                            {
                                actorEntityList.Add(actorEntity);
                            }
                        }
                    }

                    foreach (var waypointData in situationDataMap[situation.ID].waypointSet)
                    {
                        var waypointEntity = scene.FindEntity(waypointData.entityID);
                        if (waypointEntity != null)
                        {
                            if (!waypointEntityList.Contains(waypointEntity))
                            {
                                waypointEntityList.Add(waypointEntity);
                            }
                        }
                    }

                    foreach (var keywordData in situationDataMap[situation.ID].keywordSet)
                    {
                        if (!keywords.Contains(keywordData.keyword))
                        {
                            keywords.Add(keywordData.keyword);
                        }
                    }
                }

                // Old data, row and association entries are dropped first; association sets keep
                // their keys even when emptied.
                situationDataMap.Remove(situation.ID);
                entityToSituationItemMap.Remove(situation.ID);

                foreach (var entitylist in entityToSituationAssociationMap.Values)
                {
                    entitylist.Remove(situation.ID);
                }

                //
                // Update situation
                //

                if (scene.FindEntity(situation.ID) != null)
                {
                    // Situations no longer in the scene stop after the removal above and disappear
                    // from every map.
                    situationDataMap[situation.ID] = new SituationData();

                    // Decided by the runtime type's display name, not by SupportedTypes.
                    situationDataMap[situation.ID].isActorDramaState = situation.EntityType.RuntimeType.DisplayName == "actordramastate.entitytemplate";

                    if (situationDataMap[situation.ID].isActorDramaState)
                    {
                        // Actor-drama-state situations list their actors directly: each is
                        // required, at level 0, with the situation name as its only path segment.
                        var refEntities = situation.GetInitialPropertyValue("m_aActors");
                        if (refEntities != null)
                        {
                            var refEntityList = refEntities as List<EntityReference>;

                            foreach (var refEntity in refEntityList)
                            {
                                if (!refEntity.IsNull)
                                {
                                    // An actor listed twice gains a second path instead of a
                                    // second entry.
                                    var actorData = situationDataMap[situation.ID].actorSet.SingleOrDefault(delegate (ActorData data) { return data.entityID == refEntity.entityID; });
                                    if (actorData == null)
                                    {
                                        actorData = new ActorData(refEntity.entityID);
                                        actorData.isRequired = true;
                                        actorData.referenceLevel = 0;
                                        situationDataMap[situation.ID].actorSet.Add(actorData);
                                    }

                                    actorData.pathList.Add(situation.Name);
                                }
                            }
                        }
                    }
                    else
                    {
                        Entity screenplayEntity = null;
                        var roleEntityList = ExtractRolesFromSituation(situation, out screenplayEntity);

                        if (screenplayEntity != null)
                        {
                            // The screenplay is associated with the situation so selecting it
                            // selects this situation.
                            AssociatedEntityWithSituation(screenplayEntity.ID, situation.ID);
                        }

                        foreach (var refEntity in roleEntityList)
                        {
                            if (!refEntity.IsNull)
                            {
                                var roleEntity = scene.FindEntity(refEntity.entityID);
                                if (roleEntity != null)
                                {
                                    AssociatedEntityWithSituation(roleEntity.ID, situation.ID);

                                    // screenplayEntity is non-null here, since
                                    // ExtractRolesFromSituation returns roles only after finding
                                    // the screenplay. Example path: "Ambush/Guards/Sniper".
                                    var path = situation.Name + "/" + screenplayEntity.Name + "/" + roleEntity.Name;
                                    // Must run before UpdateActBehaviorSets below, which looks up
                                    // the waypoint data this call creates for the role's
                                    // waypoints.
                                    ExtractDependenciesFromRole(roleEntity, path, true, WAYPOINT_ITERATION_DEPTH, 0, situationDataMap[situation.ID].actorSet, situationDataMap[situation.ID].waypointSet, situationDataMap[situation.ID].keywordSet);

                                    // The pin walk starts at the screenplay with an empty visited
                                    // set.
                                    UpdateActBehaviorSets(screenplayEntity, situation, roleEntity, new HashSet<Entity>());
                                }
                            }
                        }
                    }

                    // Newly referenced actors, waypoints and keywords are queued so their rows are
                    // built or refreshed below.
                    foreach (var actorData in situationDataMap[situation.ID].actorSet)
                    {
                        var actorEntity = scene.FindEntity(actorData.entityID);
                        if (actorEntity != null)
                        {
                            if (!actorEntityList.Contains(actorEntity))
                            {
                                actorEntityList.Add(actorEntity);
                            }
                        }
                    }

                    foreach (var waypointData in situationDataMap[situation.ID].waypointSet)
                    {
                        var waypointEntity = scene.FindEntity(waypointData.entityID);
                        if (waypointEntity != null)
                        {
                            if (!waypointEntityList.Contains(waypointEntity))
                            {
                                waypointEntityList.Add(waypointEntity);
                            }
                        }
                    }

                    foreach (var keywordData in situationDataMap[situation.ID].keywordSet)
                    {
                        if (!keywords.Contains(keywordData.keyword))
                        {
                            keywords.Add(keywordData.keyword);
                        }
                    }

                    // Subitems: 0 run state (empty, background only), 1 name (drawn after the
                    // charms), 2 priority, then actor, waypoint and keyword counts, matching the
                    // situation list columns.
                    var situationItem = new ListViewItem("");
                    situationItem.SubItems.Add(situation.Name);

                    // Uses the current priority value and shows "0" when the property is unset.
                    var itemPriority = situation.GetPropertyValue("m_nPriority");
                    if (itemPriority != null)
                    {
                        situationItem.SubItems.Add(itemPriority.ToString());
                    }
                    else
                    {
                        situationItem.SubItems.Add("0");
                    }

                    situationItem.SubItems.Add(situationDataMap[situation.ID].actorSet.Count.ToString());
                    situationItem.SubItems.Add(situationDataMap[situation.ID].waypointSet.Count.ToString());
                    situationItem.SubItems.Add(situationDataMap[situation.ID].keywordSet.Count.ToString());
                    situationItem.Tag = situation;

                    entityToSituationItemMap[situation.ID] = situationItem;
                }
            }

            // Actor rows are rebuilt with "0" placeholders for situation count and reference
            // level; SituationListView_SelectedIndexChanged writes the real values when the row is
            // listed.
            foreach (Entity actor in actorEntityList)
            {
                if (entityToActorItemMap.ContainsKey(actor.ID))
                {
                    entityToActorItemMap.Remove(actor.ID);
                }

                if (scene.FindEntity(actor.ID) != null)
                {
                    var actorItem = new ListViewItem(actor.Name);
                    actorItem.SubItems.Add("0");
                    actorItem.SubItems.Add("0");
                    actorItem.Tag = actor;
                    entityToActorItemMap[actor.ID] = actorItem;
                }
            }

            // Waypoint rows get their situation count here by scanning every situation's waypoint
            // set; only the reference level is filled later.
            foreach (Entity waypoint in waypointEntityList)
            {
                if (entityToWaypointItemMap.ContainsKey(waypoint.ID))
                {
                    entityToWaypointItemMap.Remove(waypoint.ID);
                }

                if (scene.FindEntity(waypoint.ID) != null)
                {
                    var waypointItem = new ListViewItem(waypoint.Name);

                    var waypointSituations = 0;
                    foreach (SituationData situationData in situationDataMap.Values)
                    {
                        if (situationData.ContainsWaypoint(waypoint.ID))
                        {
                            ++waypointSituations;
                        }
                    }

                    waypointItem.SubItems.Add(waypointSituations.ToString());
                    waypointItem.SubItems.Add("0");
                    waypointItem.Tag = waypoint;
                    entityToWaypointItemMap[waypoint.ID] = waypointItem;
                }
            }

            // Keyword rows are built for every queued keyword without a scene check, with a
            // situation count from all situations and a placeholder reference level.
            foreach (var keyword in keywords)
            {
                if (keywordToKeywordItemMap.ContainsKey(keyword))
                {
                    keywordToKeywordItemMap.Remove(keyword);
                }

                var situations = 0;
                foreach (SituationData situationData in situationDataMap.Values)
                {
                    if (situationData.ContainsKeyword(keyword))
                    {
                        ++situations;
                    }
                }
                var keywordItem = new ListViewItem(keyword);
                keywordItem.SubItems.Add(situations.ToString());
                keywordItem.SubItems.Add("0");
                keywordToKeywordItemMap[keyword] = keywordItem;
            }
        }

        /// <summary>
        /// Follows situation.m_rDrama to the screenplay and returns its Roles list, passing the
        /// screenplay out. Any missing link yields an empty list, with screenplayEntity null when
        /// the screenplay itself was not found.
        /// </summary>
        private List<EntityReference> ExtractRolesFromSituation(Entity situation, out Entity screenplayEntity)
        {
            screenplayEntity = null;

            var refEntity = situation.GetInitialPropertyValue("m_rDrama");
            if (refEntity != null)
            {
                var refEntityInstance = refEntity as EntityReference;
                if (!refEntityInstance.IsNull)
                {
                    screenplayEntity = scene.FindEntity(refEntityInstance.entityID);
                    if (screenplayEntity != null)
                    {
                        refEntity = screenplayEntity.GetInitialPropertyValue("Roles");
                        if (refEntity != null)
                        {
                            return refEntity as List<EntityReference>;
                        }
                    }
                }
            }

            return new List<EntityReference>();
        }

        /// <summary>
        /// Empties every waypoint's act-behavior set and the situation's own act-behavior list;
        /// unknown situations are ignored.
        /// </summary>
        private void ClearActBehaviorSets(Entity situation)
        {
            if (!situationDataMap.ContainsKey(situation.ID))
            {
                return;
            }

            foreach (var waypointData in situationDataMap[situation.ID].waypointSet)
            {
                waypointData.actBehaviorSet.Clear();
            }
            situationDataMap[situation.ID].actBehaviorSet.Clear();
        }

        /// <summary>
        /// Depth-first walk of the situation's pin connections starting from entity. Non-waypoint
        /// nodes are passed through; each IWaypoint-typed node gets one ActBehaviorData in the
        /// situation and is added to the caller's set when the walk came through another such node.
        /// visitedEntities is removed on the way out, so it guards cycles only along the current
        /// chain.
        /// </summary>
        private void UpdateActBehaviorSets(Entity entity, Entity situation, Entity roleEntity, HashSet<Entity> visitedEntities, ActBehaviorData actBehaviorData = null)
        {
            if (!situationDataMap.ContainsKey(situation.ID))
            {
                return;
            }

            visitedEntities.Add(entity);

            foreach (var pinConneciton in situation.PinConnections)
            {
                // Only connections leaving the current entity are followed.
                if (pinConneciton.FromEntity != entity.ID)
                {
                    continue;
                }
                var pinEntity = scene.FindEntity(pinConneciton.ToEntity);
                if (pinEntity != null && !visitedEntities.Contains(pinEntity))
                {
                    if (!pinEntity.SupportedTypes.Contains("IWaypoint"))
                    {
                        UpdateActBehaviorSets(pinEntity, situation, roleEntity, visitedEntities, actBehaviorData);
                    }
                    else
                    {
                        if (actBehaviorData != null)
                        {
                            actBehaviorData.actBehaviorSet.Add(pinEntity.ID);
                        }

                        // Created once per situation and associated with it, so selecting the act
                        // behavior selects the situation.
                        var newActBehaviorData = situationDataMap[situation.ID].GetActBehaviorData(pinEntity.ID);
                        if (newActBehaviorData == null)
                        {
                            newActBehaviorData = new ActBehaviorData(pinEntity.ID);
                            situationDataMap[situation.ID].actBehaviorSet.Add(newActBehaviorData);
                            AssociatedEntityWithSituation(pinEntity.ID, situation.ID);
                        }

                        var actorRef = pinEntity.GetInitialPropertyValue("m_pActor") as EntityReference;
                        // Act behaviors not bound to this role are walked through with their own
                        // data as the new parent.
                        if (actorRef == null || actorRef.entityID != roleEntity.ID)
                        {
                            UpdateActBehaviorSets(pinEntity, situation, roleEntity, visitedEntities, newActBehaviorData);
                        }
                        else
                        {
                            // Only the first act behavior on a chain that is bound to the role is
                            // added to every one of the role's waypoints as a harvesting act
                            // behavior; deeper ones are recorded only as triggered.
                            if (actBehaviorData == null)
                            {
                                var waypointRefs = roleEntity.GetInitialPropertyValue("m_aWaypoints");
                                if (waypointRefs != null)
                                {
                                    var waypointRefList = waypointRefs as List<EntityReference>;
                                    foreach (var waypointRef in waypointRefList)
                                    {
                                        if (!waypointRef.IsNull)
                                        {
                                            var waypointData = situationDataMap[situation.ID].GetWaypointData(waypointRef.entityID);
                                            waypointData.actBehaviorSet.Add(pinEntity.ID);
                                        }
                                    }
                                }
                            }

                            UpdateActBehaviorSets(pinEntity, situation, roleEntity, visitedEntities, newActBehaviorData);
                        }
                    }
                }
            }

            visitedEntities.Remove(entity);
        }

        /// <summary>
        /// Collects the actors, waypoints and keyword a role references into the given sets at the
        /// given referenceLevel, then follows each newly seen waypoint's m_pActor role one level
        /// deeper. iterationDepth counts down to 0, where it stops.
        /// </summary>
        private void ExtractDependenciesFromRole(Entity roleEntity, string path, bool isRoleRequired, int iterationDepth, int referenceLevel, HashSet<ActorData> actorSet, HashSet<WaypointData> waypointSet, HashSet<KeywordData> keywordSet)
        {
            if (iterationDepth == 0)
            {
                return;
            }

            // Once a role in the chain is optional, everything reached through it stays optional:
            // m_bRequired is read only while the chain is still required.
            if (isRoleRequired)
            {
                var isRequired = roleEntity.GetPropertyValue("m_bRequired");
                if (isRequired != null)
                {
                    isRoleRequired = (bool)isRequired;
                }
            }

            object refEntity;
            if ((refEntity = roleEntity.GetInitialPropertyValue("m_aActors")) != null)
            {
                var acevleRiatities = refEntity as List<EntityReference>;

                foreach (EntityReference refEntityInstance in acevleRiatities)
                {
                    if (!refEntityInstance.IsNull)
                    {
                        // An actor seen again keeps its first reference level and requirement and
                        // only gains the new path.
                        var actorData = actorSet.SingleOrDefault(delegate (ActorData data) { return data.entityID == refEntityInstance.entityID; });
                        if (actorData == null)
                        {
                            actorData = new ActorData(refEntityInstance.entityID);
                            actorData.referenceLevel = referenceLevel;
                            actorData.isRequired = isRoleRequired;
                            actorSet.Add(actorData);
                        }
                        actorData.pathList.Add(path);
                    }
                }
            }

            if ((refEntity = roleEntity.GetInitialPropertyValue("m_aWaypoints")) != null)
            {
                var waypointRefEntities = refEntity as List<EntityReference>;

                foreach (EntityReference refEntityInstance in waypointRefEntities)
                {
                    if (!refEntityInstance.IsNull)
                    {
                        var waypointData = waypointSet.SingleOrDefault(delegate (WaypointData data) { return data.entityID == refEntityInstance.entityID; });
                        // A waypoint is recorded and followed only on first sight; this doubles as
                        // the guard against role cycles, and later paths to it are not recorded.
                        if (waypointData == null)
                        {
                            waypointData = new WaypointData(refEntityInstance.entityID);
                            waypointData.isRequired = isRoleRequired;
                            waypointData.referenceLevel = referenceLevel;
                            waypointData.pathList.Add(path);
                            waypointSet.Add(waypointData);

                            var waypointEntity = scene.FindEntity(refEntityInstance.entityID);
                            if (waypointEntity != null)
                            {
                                if ((refEntity = waypointEntity.GetInitialPropertyValue("m_pActor")) != null)
                                {
                                    var actorRef = refEntity as EntityReference;
                                    if (!actorRef.IsNull)
                                    {
                                        var actorEntity = scene.FindEntity(actorRef.entityID);
                                        // Only targets that do not expose the ZActor interface are
                                        // followed as further roles. Example new path:
                                        // "Ambush/Guards/Sniper/Tower/Spotter" at level 1.
                                        if (actorEntity != null && actorEntity.GetExposedInterfaceEntity("ZActor") == null)
                                        {
                                            var newPath = path + "/" + waypointEntity.Name + "/" + actorEntity.Name;
                                            ExtractDependenciesFromRole(actorEntity, newPath, isRoleRequired, iterationDepth - 1, referenceLevel + 1, actorSet, waypointSet, keywordSet);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // m_rRequirements is a single reference; its keyword is added once per set with the
            // first path that reaches it.
            if ((refEntity = roleEntity.GetInitialPropertyValue("m_rRequirements")) != null)
            {
                var keywordRef = refEntity as EntityReference;
                if (!keywordRef.IsNull)
                {
                    var keywordEntity = scene.FindEntity(keywordRef.entityID);
                    if (keywordEntity != null)
                    {
                        string keyword = GetKeywordFromEntity(keywordEntity);

                        if (keyword != null && !keywordSet.Any(delegate (KeywordData data) { return data.keyword == keyword; }))
                        {
                            var keywordData = new KeywordData(keyword);
                            keywordData.isRequired = isRoleRequired;
                            keywordData.referenceLevel = referenceLevel;
                            keywordData.pathList.Add(path);
                            keywordSet.Add(keywordData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether findRole is reached from roleEntity through waypoint m_pActor roles
        /// within iterationDepth hops. traversedEntities skips waypoints listed more than once on
        /// the same role.
        /// </summary>
        private bool RoleReferencedFromRole(EntityID findRole, Entity roleEntity, int iterationDepth)
        {
            if (iterationDepth == 0)
            {
                return false;
            }

            object refEntity;
            if ((refEntity = roleEntity.GetInitialPropertyValue("m_aWaypoints")) != null)
            {
                var waypointRefEntities = refEntity as List<EntityReference>;

                var traversedEntities = new List<EntityID>();

                foreach (EntityReference refEntityInstance in waypointRefEntities)
                {
                    if (!refEntityInstance.IsNull && !traversedEntities.Contains(refEntityInstance.entityID))
                    {
                        traversedEntities.Add(refEntityInstance.entityID);

                        var waypointEntity = scene.FindEntity(refEntityInstance.entityID);
                        if (waypointEntity != null)
                        {
                            if ((refEntity = waypointEntity.GetInitialPropertyValue("m_pActor")) != null)
                            {
                                var actorRef = refEntity as EntityReference;
                                if (!actorRef.IsNull)
                                {
                                    var roleEntity2 = scene.FindEntity(actorRef.entityID);
                                    if (roleEntity2 != null && roleEntity2.GetExposedInterfaceEntity("ZActor") == null)
                                    {
                                        if (roleEntity2.ID == findRole)
                                        {
                                            return true;
                                        }

                                        return RoleReferencedFromRole(findRole, roleEntity2, iterationDepth - 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reports whether findWaypoint is listed on roleEntity or, recursively, on roles reached
        /// through its waypoints' m_pActor within iterationDepth hops.
        /// </summary>
        private bool WaypointReferencedFromRole(EntityID findWaypoint, Entity roleEntity, int iterationDepth)
        {
            if (iterationDepth == 0)
            {
                return false;
            }

            object refEntity;
            if ((refEntity = roleEntity.GetInitialPropertyValue("m_aWaypoints")) != null)
            {
                var waypointRefEntities = refEntity as List<EntityReference>;

                var traversedEntities = new List<EntityID>();

                foreach (EntityReference refEntityInstance in waypointRefEntities)
                {
                    if (refEntityInstance.entityID == findWaypoint)
                    {
                        return true;
                    }

                    if (!refEntityInstance.IsNull && !traversedEntities.Contains(refEntityInstance.entityID))
                    {
                        traversedEntities.Add(refEntityInstance.entityID);

                        var waypointEntity = scene.FindEntity(refEntityInstance.entityID);
                        if (waypointEntity != null)
                        {
                            if ((refEntity = waypointEntity.GetInitialPropertyValue("m_pActor")) != null)
                            {
                                var actorRef = refEntity as EntityReference;
                                if (!actorRef.IsNull)
                                {
                                    var roleEntity2 = scene.FindEntity(actorRef.entityID);
                                    if (roleEntity2 != null && roleEntity2.GetExposedInterfaceEntity("ZActor") == null)
                                    {
                                        return WaypointReferencedFromRole(findWaypoint, roleEntity2, iterationDepth - 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when the role's m_rRequirements keyword entity carries exactly this keyword string.
        /// </summary>
        private bool KeywordReferencedFromRole(string keyword, Entity roleEntity)
        {
            object refEntity;
            if ((refEntity = roleEntity.GetInitialPropertyValue("m_rRequirements")) != null)
            {
                var keywordRef = refEntity as EntityReference;
                if (!keywordRef.IsNull)
                {
                    var keywordEntity = scene.FindEntity(keywordRef.entityID);
                    if (keywordEntity != null)
                    {
                        string roleKeyword = GetKeywordFromEntity(keywordEntity);
                        if (roleKeyword != null && keyword == roleKeyword)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Live-debug callback for a listed situation. Work is done only when UpdateLiveValues
        /// reports a change; then keyword-driven lists are refreshed, the list is re-sorted if
        /// sorted by run state (column 0), and the rows are redrawn.
        /// </summary>
        private void UpdateSituationEntityEventHandler(Entity entity)
        {
            if (situationDataMap.ContainsKey(entity.ID) && situationDataMap[entity.ID].livevalues.UpdateLiveValues(entity))
            {
                if ( situationDataMap[entity.ID].isActorDramaState ) {
                    situationDataMap[entity.ID].livevalues.isCurrentDramaSet = true;
                }

                UpdateListViewsBasedOnKeywords();

                if (situationListView.Tag != null && (int)situationListView.Tag == (int)0)
                {
                    situationListView.Sort();
                }

                situationListView.Refresh();
            }
        }

        /// <summary>
        /// Creates the set on first use; HashSet keeps each situation once per entity.
        /// </summary>
        private void AssociatedEntityWithSituation(EntityID entityID, EntityID situationID)
        {
            if (!entityToSituationAssociationMap.ContainsKey(entityID))
            {
                entityToSituationAssociationMap[entityID] = new System.Collections.Generic.HashSet<EntityID>();
            }
            entityToSituationAssociationMap[entityID].Add(situationID);
        }

        private void UpdateAssociatedEntityEventHandler(Entity entity)
        {
        }

        /// <summary>
        /// Sorts each selected entity into one category, checking situation rows first, then
        /// associated entities, actors, waypoints and keywords; anything else counts as other and
        /// forces NONE. A mode is chosen only when exactly one category is non-zero. Example: one
        /// actor plus one waypoint gives NONE and hides the lists.
        /// </summary>
        private void UpdateSelection()
        {
            // Repaints are suspended on all four lists until repopulation finishes.
            situationListView.BeginUpdate();
            waypointListView.BeginUpdate();
            actorListView.BeginUpdate();
			keywordListView.BeginUpdate();

			entityToSituationItemMap.Values.Run(delegate (ListViewItem item) { item.Selected = false; });
			entityToActorItemMap.Values.Run(delegate (ListViewItem item) { item.Selected = false; });
			entityToWaypointItemMap.Values.Run(delegate (ListViewItem item) { item.Selected = false; });
			keywordToKeywordItemMap.Values.Run(delegate (ListViewItem item) { item.Selected = false; });

			var selected = SelectionManager.Instance.GetMainSelection<Entity>();

            int numSituationsSelected = 0;
            int numActorsSelected = 0;
            int numWaypointsSelected = 0;
            int numKeywordsSelected = 0;
			int numOthersSelected = 0;

			foreach (var sel in selected)
			{
				if (entityToSituationItemMap.ContainsKey(sel.ID))
				{
					numSituationsSelected++;
				}
				else if (entityToSituationAssociationMap.ContainsKey(sel.ID))
				{
					// An associated entity counts as many situations as its set holds; an emptied
					// set adds zero but still keeps the entity out of the other category.
					numSituationsSelected += entityToSituationAssociationMap[sel.ID].Count();
				}
				else if (entityToActorItemMap.ContainsKey(sel.ID))
				{
					numActorsSelected++;
				}
				else if (entityToWaypointItemMap.ContainsKey(sel.ID))
				{
					numWaypointsSelected++;
				}
				else
				{
					string keyword = GetKeywordFromEntity(sel);
					if (keyword != null && keywordToKeywordItemMap.ContainsKey(keyword))
					{
						numKeywordsSelected++;
					}
					else
					{
						numOthersSelected++;
					}
				}
			}

			bool displaySelection = false;

            if (numOthersSelected > 0)
            {
                selectMode = SelectMode.NONE;
            }
			else if (numActorsSelected + numWaypointsSelected + numSituationsSelected + numKeywordsSelected == 0)
			{
				selectMode = SelectMode.NONE;
			}
			else if (numActorsSelected > 0 && numWaypointsSelected == 0 && numSituationsSelected == 0 && numKeywordsSelected == 0)
			{
				selectMode = SelectMode.ACTOR;
				displaySelection = true;
			}
			else if (numActorsSelected == 0 && numWaypointsSelected > 0 && numSituationsSelected == 0 && numKeywordsSelected == 0)
			{
				selectMode = SelectMode.WAYPOINT;
				displaySelection = true;
			}
			else if (numActorsSelected == 0 && numWaypointsSelected == 0 && numSituationsSelected > 0 && numKeywordsSelected == 0)
			{
				selectMode = SelectMode.SITUATION;
				displaySelection = true;
			}
			else if (numActorsSelected == 0 && numWaypointsSelected == 0 && numSituationsSelected == 0 && numKeywordsSelected > 0)
			{
				selectMode = SelectMode.KEYWORD;
				displaySelection = true;
			}
			else
            {
                selectMode = SelectMode.NONE;
            }

            PopulateListViews();

			situationListView.EndUpdate();
			actorListView.EndUpdate();
			waypointListView.EndUpdate();
			keywordListView.EndUpdate();

            if (displaySelection)
            {
                splitContainer.Visible = true;
            }
            else
            {
                splitContainer.Visible = false;
            }
        }

        /// <summary>
        /// Clears the lists (unsubscribing), adds situation rows for the current mode and
        /// subscribes each one and its associated entities to live debug, then applies the keyword
        /// rules. Selecting every situation row then fills the reference lists, and rows matching
        /// the main selection are selected. NONE leaves the lists empty and header colors
        /// unchanged.
        /// </summary>
        private void PopulateListViews()
        {
            ClearListViews();

            switch (selectMode)
            {
                case SelectMode.SITUATION:
                    {
                        foreach (Entity selectedEntity in SelectionManager.Instance.GetMainSelection<Entity>())
                        {
                            if (!entityToSituationItemMap.ContainsKey(selectedEntity.ID))
                            {
                                // Associated situations
                                if (entityToSituationAssociationMap.ContainsKey(selectedEntity.ID))
                                {
                                    // Situations reached through an associated screenplay, role or
                                    // act behavior.
                                    foreach (var situationEntity in scene.FindEntities(entityToSituationAssociationMap[selectedEntity.ID]))
                                    {
                                        if (entityToSituationItemMap.ContainsKey(situationEntity.ID))
                                        {
                                            ListViewItem situationItem = entityToSituationItemMap[situationEntity.ID];
                                            // The row check keeps a situation shared by several
                                            // selected entities from being added and subscribed
                                            // twice.
                                            if (!situationListView.Items.Contains(situationItem))
                                            {
                                                situationListView.Items.Add(situationItem);

                                                LiveDebugManager.Instance.Subscribe(situationEntity, UpdateSituationEntityEventHandler);

                                                situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities = ZDramaSituationEntityUtils.GetAssociatedLiveUpdateEntitiesForSituation(situationEntity, domService);
                                                var entityList = situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities;
                                                entityList.ForEach(delegate (Entity entity)
                                                {
                                                    LiveDebugManager.Instance.Subscribe(entity, UpdateAssociatedEntityEventHandler);
                                                });
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //
                                // Situation selected
                                //

                                ListViewItem situationItem = entityToSituationItemMap[selectedEntity.ID];
                                if (!situationListView.Items.Contains(situationItem))
                                {
                                    situationListView.Items.Add(situationItem);

                                    LiveDebugManager.Instance.Subscribe(selectedEntity, UpdateSituationEntityEventHandler);

                                    situationDataMap[selectedEntity.ID].subscribedAssociatedLiveUpdateEntities = ZDramaSituationEntityUtils.GetAssociatedLiveUpdateEntitiesForSituation(selectedEntity, domService);
                                    var entityList = situationDataMap[selectedEntity.ID].subscribedAssociatedLiveUpdateEntities;
                                    entityList.ForEach(delegate (Entity entity)
                                    {
                                        LiveDebugManager.Instance.Subscribe(entity, UpdateAssociatedEntityEventHandler);
                                    });
                                }
                            }
                        }

                        // The highlighted header marks which list the main selection belongs to.
                        labelSituations.BackColor = Color.DodgerBlue;
                        labelActors.BackColor = Color.DarkGray;
                        labelWaypoints.BackColor = Color.DarkGray;
                        labelKeywords.BackColor = Color.DarkGray;

                        break;
                    }
                // Situations whose actor set contains any selected actor.
                case SelectMode.ACTOR:
                    {
                        foreach (Entity actorEntity in SelectionManager.Instance.GetMainSelection<Entity>())
                        {
                            foreach (ListViewItem situationItem in entityToSituationItemMap.Values)
                            {
                                var situationEntity = situationItem.Tag as Entity;
                                if (situationDataMap[situationEntity.ID].ContainsActor(actorEntity.ID))
                                {
                                    if (!situationListView.Items.Contains(situationItem))
                                    {
                                        situationListView.Items.Add(situationItem);

                                        LiveDebugManager.Instance.Subscribe(situationEntity, UpdateSituationEntityEventHandler);

                                        situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities = ZDramaSituationEntityUtils.GetAssociatedLiveUpdateEntitiesForSituation(situationEntity, domService);
                                        var entityList = situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities;
                                        entityList.ForEach(delegate (Entity entity)
                                        {
                                            LiveDebugManager.Instance.Subscribe(entity, UpdateAssociatedEntityEventHandler);
                                        });
                                    }
                                }
                            }
                        }

                        labelSituations.BackColor = Color.DarkGray;
                        labelActors.BackColor = Color.DodgerBlue;
                        labelWaypoints.BackColor = Color.DarkGray;
                        labelKeywords.BackColor = Color.DarkGray;

                        break;
                    }
                // Situations whose waypoint set contains any selected waypoint.
                case SelectMode.WAYPOINT:
                    {
                        foreach (Entity waypointEntity in SelectionManager.Instance.GetMainSelection<Entity>())
                        {
                            foreach (ListViewItem situationItem in entityToSituationItemMap.Values)
                            {
                                var situationEntity = situationItem.Tag as Entity;
                                if (situationDataMap[situationEntity.ID].ContainsWaypoint(waypointEntity.ID))
                                {
                                    if (!situationListView.Items.Contains(situationItem))
                                    {
                                        situationListView.Items.Add(situationItem);

                                        LiveDebugManager.Instance.Subscribe(situationEntity, UpdateSituationEntityEventHandler);

                                        situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities = ZDramaSituationEntityUtils.GetAssociatedLiveUpdateEntitiesForSituation(situationEntity, domService);
                                        var entityList = situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities;
                                        entityList.ForEach(delegate (Entity entity)
                                        {
                                            LiveDebugManager.Instance.Subscribe(entity, UpdateAssociatedEntityEventHandler);
                                        });
                                    }
                                }
                            }
                        }

                        labelSituations.BackColor = Color.DarkGray;
                        labelActors.BackColor = Color.DarkGray;
                        labelWaypoints.BackColor = Color.DodgerBlue;
                        labelKeywords.BackColor = Color.DarkGray;

                        break;
                    }
                // Situations requiring any selected keyword. Keyword rows are added directly only
                // when no situation matched; otherwise the situation selection fills the keyword
                // list.
                case SelectMode.KEYWORD:
                    {
                        var keywordMatchItems = new HashSet<ListViewItem>();
                        foreach (Entity selectedEntity in SelectionManager.Instance.GetMainSelection<Entity>())
                        {
                            string keyword = GetKeywordFromEntity(selectedEntity);
                            if (keyword != null)
                            {
                                if (keywordToKeywordItemMap.ContainsKey(keyword))
                                {
                                    ListViewItem keywordItem = keywordToKeywordItemMap[keyword];
                                    if (!keywordMatchItems.Contains(keywordItem))
                                    {
                                        keywordMatchItems.Add(keywordItem);
                                    }
                                }

                                foreach (ListViewItem situationItem in entityToSituationItemMap.Values)
                                {
                                    var situationEntity = situationItem.Tag as Entity;
                                    if (situationDataMap[situationEntity.ID].ContainsKeyword(keyword))
                                    {
                                        if (!situationListView.Items.Contains(situationItem))
                                        {
                                            situationListView.Items.Add(situationItem);

                                            LiveDebugManager.Instance.Subscribe(situationEntity, UpdateSituationEntityEventHandler);

                                            situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities = ZDramaSituationEntityUtils.GetAssociatedLiveUpdateEntitiesForSituation(situationEntity, domService);
                                            var entityList = situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities;
                                            entityList.ForEach(delegate (Entity entity)
                                            {
                                                LiveDebugManager.Instance.Subscribe(entity, UpdateAssociatedEntityEventHandler);
                                            });
                                        }
                                    }
                                }
                            }
                        }

                        if (situationListView.Items.Count == 0)
                        {
                            foreach (ListViewItem keywordItem in keywordMatchItems)
                            {
                                keywordListView.Items.Add(keywordItem);
                            }
                        }

                        labelSituations.BackColor = Color.DarkGray;
                        labelActors.BackColor = Color.DarkGray;
                        labelWaypoints.BackColor = Color.DarkGray;
                        labelKeywords.BackColor = Color.DodgerBlue;

                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // Adds keyword-matched situations in ACTOR mode, or rebuilds the reference lists from
            // the current situation selection in the other modes.
            UpdateListViewsBasedOnKeywords();

            foreach (ListViewItem situationListItem in situationListView.Items)
            {
                // Each Selected change raises SelectedIndexChanged, which rebuilds the reference
                // lists from the rows selected so far.
                situationListItem.Selected = true;
            }

            foreach (ListViewItem selectedItem in actorListView.SelectedItems)
            {
                selectedItem.Selected = false;
            }

            foreach (ListViewItem selectedItem in waypointListView.SelectedItems)
            {
                selectedItem.Selected = false;
            }

            foreach (ListViewItem selectedItem in keywordListView.SelectedItems)
            {
                selectedItem.Selected = false;
            }

            // Reference rows are matched to selected entities by instance; keyword rows are
            // matched by keyword text.
            foreach (Entity selectedEntity in SelectionManager.Instance.GetMainSelection<Entity>())
            {
                foreach (ListViewItem actorListItem in actorListView.Items)
                {
                    if (actorListItem.Tag == selectedEntity)
                    {
                        actorListItem.Selected = true;
                    }
                }

                foreach (ListViewItem waypointListItem in waypointListView.Items)
                {
                    if (waypointListItem.Tag == selectedEntity)
                    {
                        waypointListItem.Selected = true;
                    }
                }

                string keyword = GetKeywordFromEntity(selectedEntity);
                if (keyword != null)
                {
                    foreach (ListViewItem keywordListItem in keywordListView.Items)
                    {
                        if (keywordListItem.Text == keyword)
                        {
                            keywordListItem.Selected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skipped while playing. In ACTOR mode it reshapes the situation list to the situations
        /// that list a selected entity as an actor or require a keyword one of them carries. A
        /// situation matching neither is still kept while it runs with a role bound live to a
        /// selected entity. Other modes just rerun the situation selection handler.
        /// </summary>
        private void UpdateListViewsBasedOnKeywords()
        {
            if (engineService.PlayMode == EditorPlayMode.Playing)
            {
                return;
            }

            if (selectMode == SelectMode.ACTOR)
            {
                var numSelectedSituationItems = situationListView.Items.Count;

                // Records whether every listed situation was selected before the changes, so the
                // all-selected state can be restored once rows are added.
                bool isSituationListFullySelected = true;
                foreach (ListViewItem situationListItem in situationListView.Items)
                {
                    if (!situationListItem.Selected)
                    {
                        isSituationListFullySelected = false;
                        break;
                    }
                }

                var entityList = SelectionManager.Instance.GetMainSelection<Entity>();

                var removeSituationItemList = new List<ListViewItem>();

                foreach (ListViewItem situationItem in situationListView.Items)
                {
                    var situationEntity = situationItem.Tag as Entity;
                    // Provisionally removed: no selected entity is a direct actor of this
                    // situation; a keyword match below can still keep it.
                    if (!entityList.Any(delegate (Entity entity) { return situationDataMap[situationEntity.ID].ContainsActor(entity.ID); }))
                    {
                        removeSituationItemList.Add(situationItem);
                    }
                }

                foreach (ListViewItem situationItem in entityToSituationItemMap.Values)
                {
                    var situationEntity = situationItem.Tag as Entity;
                    foreach (var entity in entityList)
                    {
                        foreach (string keyword in keywordService.GetKeywordsForEntity(entity))
                        {
                            if (situationDataMap[situationEntity.ID].ContainsKeyword(keyword))
                            {
                                if (!situationListView.Items.Contains(situationItem))
                                {
                                    situationListView.Items.Add(situationItem);

                                    LiveDebugManager.Instance.Subscribe(situationEntity, UpdateSituationEntityEventHandler);

                                    situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities = ZDramaSituationEntityUtils.GetAssociatedLiveUpdateEntitiesForSituation(situationEntity, domService);
                                    var associatedEntityList = situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities;
                                    associatedEntityList.ForEach(delegate (Entity associatedEntity)
                                    {
                                        LiveDebugManager.Instance.Subscribe(associatedEntity, UpdateAssociatedEntityEventHandler);
                                    });
                                }
                                else
                                {
                                    // Already listed and matched by keyword, so it stays.
                                    removeSituationItemList.Remove(situationItem);
                                }
                            }
                        }
                    }
                }

                foreach (ListViewItem situationItem in removeSituationItemList)
                {
                    var situationEntity = situationItem.Tag as Entity;
                    bool isFinished = false;

                    if (situationDataMap[situationEntity.ID].livevalues.isRunning)
                    {

                        //
                        // Check if actors but not fired
                        //

                        Entity screenplayEntity = null;
                        var roleEntityList = ExtractRolesFromSituation(situationEntity, out screenplayEntity);

                        foreach (var refEntity in roleEntityList)
                        {
                            if (!refEntity.IsNull)
                            {
                                var roleEntity = scene.FindEntity(refEntity.entityID);
                                if (roleEntity != null)
                                {
                                    // The role's live m_rActor value is a name string, with
                                    // "[None]" meaning no binding. Example: live value
                                    // "Level/Guard" matches a selected entity named "Guard".
                                    var entityName = LiveDebugManager.Instance.GetPropertyLiveValue(roleEntity, "m_rActor") as string;
                                    if (entityName != null && entityName != "[None]")
                                    {
                                        var newCanBeFired = entityList.Any(delegate (Entity sel) { return entityName.EndsWith(sel.Name); });
                                        if (newCanBeFired)
                                        {
                                            // A running situation bound to a selected entity is
                                            // kept even without a static match.
                                            isFinished = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (!isFinished)
                    {
                        // Same cleanup as ClearListViews, for one row.
                        LiveDebugManager.Instance.Unsubscribe(situationEntity, UpdateSituationEntityEventHandler);
                        var associatedEntityList = situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities;
                        associatedEntityList.ForEach(delegate (Entity associatedEntity)
                        {
                            LiveDebugManager.Instance.Unsubscribe(associatedEntity, UpdateAssociatedEntityEventHandler);
                        });
                        situationDataMap[situationEntity.ID].subscribedAssociatedLiveUpdateEntities.Clear();

                        situationListView.Items.Remove(situationItem);
                    }
                }

                // Reselects every row when all were selected before or none are selected now.
                if (isSituationListFullySelected || situationListView.SelectedItems.Count == 0)
                {
                    foreach (ListViewItem situationItem in situationListView.Items)
                    {
                        situationItem.Selected = true;
                    }
                }

                // With no actor row selected, rows for the selected entities are selected.
                if (actorListView.SelectedItems.Count == 0)
                {
                    foreach (ListViewItem actorListItem in actorListView.Items)
                    {
						var entitySel = entityList.Where(delegate (Entity entity) { return actorListItem.Tag == entity; } ).FirstOrDefault();
						if (entitySel != null)
						{
							actorListItem.Selected = true;
						}
					}
                }

                situationListView.Sort();
            }
            else
            {
                SituationListView_SelectedIndexChanged(situationListView, null);
            }
        }

        /// <summary>
        /// Sends a clear call for each known situation's level-0 waypoints and for each act
        /// behavior that has a triggered set. It reads the current situation data, so it must run
        /// before that data is rebuilt; with all toggles off nothing is sent.
        /// </summary>
        private void ClearEngineActBehaviorReferences()
        {
            if (!enableShowHarvestedSituations.Checked && !enableGraphViewHarvestReferences.Checked && !enableShowTriggeredActs.Checked)
            {
                return;
            }
            
            foreach (ListViewItem situationListItem in entityToSituationItemMap.Values)
            {
                var situationEntity = situationListItem.Tag as Entity;
                foreach (var waypointData in situationDataMap[situationEntity.ID].waypointSet)
                {
                    if (waypointData.referenceLevel == 0)
                    {
                        engineService.ActiveEngine.Connection.CallNoReturn("ActBehaviorClearHarvestingActBehaviors", engineService.ActiveEngine.MapEntityReference64(new EntityReference(waypointData.entityID)));
                    }
                }

                foreach (var actBehaviorData in situationDataMap[situationEntity.ID].actBehaviorSet)
                {
                    if (actBehaviorData.actBehaviorSet.Count > 0)
                    {
                        engineService.ActiveEngine.Connection.CallNoReturn("ActBehaviorClearTriggeredActBehaviors", engineService.ActiveEngine.MapEntityReference64(new EntityReference(actBehaviorData.entityID)));
                    }
                }
            }
        }

        /// <summary>
        /// Clears and then resends the engine links for every known situation. Each level-0
        /// waypoint gets its act behaviors followed by the situation itself as harvesting entries;
        /// each act behavior with a downstream set gets that set as triggered entries. Example:
        /// waypoint W with act behaviors A and B in situation S sends A and B (in set order), then
        /// S.
        /// </summary>
        private void UpdateEngineActBehaviorReferences()
        {
            if (!enableShowHarvestedSituations.Checked && !enableGraphViewHarvestReferences.Checked && !enableShowTriggeredActs.Checked)
            {
                return;
            }

            ClearEngineActBehaviorReferences();

            foreach (ListViewItem situationListItem in entityToSituationItemMap.Values)
            {
                var situationEntity = situationListItem.Tag as Entity;
                foreach (var waypointData in situationDataMap[situationEntity.ID].waypointSet)
                {
                    if (waypointData.referenceLevel == 0)
                    {
                        var waypointEntity = scene.FindEntity(waypointData.entityID);
                        if (waypointEntity != null)
                        {
                            var actBehaviorEntities = new List<EntityReference>();

                            if (waypointData.actBehaviorSet.Count > 0)
                            {
                                foreach (var actBehaviorEntityID in waypointData.actBehaviorSet)
                                {
                                    actBehaviorEntities.Add(new EntityReference(actBehaviorEntityID));
                                }
                            }

                            actBehaviorEntities.Add(situationEntity.Ref);

                            engineService.ActiveEngine.Connection.CallNoReturn("ActBehaviorAppendHarvestingActBehaviors", engineService.ActiveEngine.MapEntityReference64(new EntityReference(waypointData.entityID)), engineService.ActiveEngine.MapEntityReferences64(actBehaviorEntities));
                        }
                    }
                }

                foreach (var actBehaviorData in situationDataMap[situationEntity.ID].actBehaviorSet)
                {
                    if (actBehaviorData.actBehaviorSet.Count > 0)
                    {
                        var triggeredActBehaviorEntities = new List<EntityReference>();

                        foreach (var actBehaviorEntityID in actBehaviorData.actBehaviorSet)
                        {
                            triggeredActBehaviorEntities.Add(new EntityReference(actBehaviorEntityID));
                        }

                        engineService.ActiveEngine.Connection.CallNoReturn("ActBehaviorAppendTriggeredActBehaviors", engineService.ActiveEngine.MapEntityReference64(new EntityReference(actBehaviorData.entityID)), engineService.ActiveEngine.MapEntityReferences64(triggeredActBehaviorEntities));
                    }
                }
            }
        }

        public override void OnToolWindowVisibleChanged()
        {
            // Becoming visible attaches every event and rebuilds from the current scene; becoming
            // hidden removes engine links, resets runtime parameters, clears the lists and
            // detaches everything.
            if (Parent.Visible)
            {
                // The scene is assigned here directly, so its events are attached below rather
                // than through OnSceneChanged.
                scene = domService.CurrentScene;
                if (scene != null)
                {
                    engineService.PlayModeChanged += OnPlayModeChanged;
                    engineService.SceneResetComplete += OnSceneResetComplete;
                    engineService.SceneSynchronizedComplete += OnSceneSynchronizedComplete;

                    domService.SceneChanged += OnSceneChanged;
                    domService.CurrentDocumentChanging += OnCurrentDocumentChanging;
                    domService.CurrentDocumentChanged += OnCurrentDocumentChanged;

					SelectionManager.Instance.ActiveSelectionContextChanged += OnActiveSelectionContextChanged;
                    SelectionManager.Instance.MainSelectionChanged += OnMainSelectionChanged;

                    keywordService.EntityKeywordAdded += OnEntityKeywordAdded;
                    keywordService.EntityKeywordRemoved += OnEntityKeywordRemoved;

                    scene.EntityPropertyValueChanged += SceneEntity_EntityPropertyValueChanged;
                    scene.EntityReferenceChanged += SceneEntity_EntityReferenceChanged;
                    scene.EntityRenamed += SceneEntity_EntityRenamed;
                    scene.PinConnectionsAdded += SceneEntity_PinConnectionsAdded;
                    scene.PinConnectionsRemoved += SceneEntity_PinConnectionsRemoved;

                    ClearEntityLists();
                    UpdateEntityLists(scene.AllEntitiesRecursive);

                    RaiseSituationViewRefresh();
                    UpdateSelection();
                }

                UpdateEngineActBehaviorReferences();

                // Runtime parameters mirror the toggles as 1 or 0; they are forced to 0 while the
                // window is hidden.
                RuntimeParameterManager.Instance.SetRuntimeParameterValue("ActBehavior_ShowHarvestedActBehaviors", enableShowHarvestedSituations.Checked ? 1 : 0);
                RuntimeParameterManager.Instance.SetRuntimeParameterValue("ActBehavior_ShowHarvestingReferences", enableGraphViewHarvestReferences.Checked ? 1 : 0);
                RuntimeParameterManager.Instance.SetRuntimeParameterValue("ActBehavior_ShowTriggeredActBehaviors", enableShowTriggeredActs.Checked ? 1 : 0);
            }
            else
            {
                ClearEngineActBehaviorReferences();

                RuntimeParameterManager.Instance.SetRuntimeParameterValue("ActBehavior_ShowHarvestedActBehaviors", 0);
                RuntimeParameterManager.Instance.SetRuntimeParameterValue("ActBehavior_ShowHarvestingReferences", 0);
                RuntimeParameterManager.Instance.SetRuntimeParameterValue("ActBehavior_ShowTriggeredActBehaviors", 0);

                ClearEntityLists();
                RaiseSituationViewRefresh();

                // Events are detached only when a scene was held, matching the visible branch,
                // which attaches them only when a scene exists.
                if (scene != null)
                {
                    engineService.PlayModeChanged -= OnPlayModeChanged;
                    engineService.SceneResetComplete -= OnSceneResetComplete;
                    engineService.SceneSynchronizedComplete -= OnSceneSynchronizedComplete;

                    domService.SceneChanged -= OnSceneChanged;
                    domService.CurrentDocumentChanging -= OnCurrentDocumentChanging;
                    domService.CurrentDocumentChanged -= OnCurrentDocumentChanged;

					SelectionManager.Instance.ActiveSelectionContextChanged -= OnActiveSelectionContextChanged;
                    SelectionManager.Instance.MainSelectionChanged -= OnMainSelectionChanged;

                    keywordService.EntityKeywordAdded -= OnEntityKeywordAdded;
                    keywordService.EntityKeywordRemoved -= OnEntityKeywordRemoved;

                    scene.EntityPropertyValueChanged -= SceneEntity_EntityPropertyValueChanged;
                    scene.EntityReferenceChanged -= SceneEntity_EntityReferenceChanged;
                    scene.EntityRenamed -= SceneEntity_EntityRenamed;
                    scene.PinConnectionsAdded -= SceneEntity_PinConnectionsAdded;
                    scene.PinConnectionsRemoved -= SceneEntity_PinConnectionsRemoved;

                    scene = null;
                }
            }
        }

        /// <summary>
        /// Rebuilds the actor, waypoint and keyword lists from the selected situations. A row
        /// listed by several situations gains each situation's tooltip paths and shows the lowest
        /// reference level. Example: an actor at level 2 in one situation and level 0 in another
        /// shows 0.
        /// </summary>
        private void SituationListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            using (var modifyingGuard = modifyingSituationList.Set())
            {
                actorListView.Items.Clear();
                waypointListView.Items.Clear();
                keywordListView.Items.Clear();

                foreach (ListViewItem listViewItemSelected in situationListView.SelectedItems)
                {
                    var situationEntity = listViewItemSelected.Tag as Entity;

                    foreach (ActorData actorData in situationDataMap[situationEntity.ID].actorSet)
                    {
                        if (entityToActorItemMap.ContainsKey(actorData.entityID))
                        {
                            ListViewItem actorItem = entityToActorItemMap[actorData.entityID];

                            if (actorListView.Items.Contains(actorItem))
                            {
                                actorItem.ToolTipText += actorData.GetTooltipText();
                                // Subitem 2 always holds an integer because the builders write "0"
                                // and this handler writes only levels.
                                if (int.Parse(actorItem.SubItems[2].Text) > actorData.referenceLevel)
                                {
                                    actorItem.SubItems[2].Text = actorData.referenceLevel.ToString();
                                }
                            }
                            else
                            {
                                actorItem.ToolTipText = actorData.GetTooltipText();
                                actorItem.SubItems[2].Text = actorData.referenceLevel.ToString();
                                actorListView.Items.Add(actorItem);
                            }
                        }
                    }

                    foreach (WaypointData waypointData in situationDataMap[situationEntity.ID].waypointSet)
                    {
                        if (entityToWaypointItemMap.ContainsKey(waypointData.entityID))
                        {
                            ListViewItem waypointItem = entityToWaypointItemMap[waypointData.entityID];

                            if (waypointListView.Items.Contains(waypointItem))
                            {
                                waypointItem.ToolTipText += waypointData.GetTooltipText();
                                if (int.Parse(waypointItem.SubItems[2].Text) > waypointData.referenceLevel)
                                {
                                    waypointItem.SubItems[2].Text = waypointData.referenceLevel.ToString();
                                }
                            }
                            else
                            {
                                waypointItem.ToolTipText = waypointData.GetTooltipText();
                                waypointItem.SubItems[2].Text = waypointData.referenceLevel.ToString();
                                waypointListView.Items.Add(waypointItem);
                            }
                        }
                    }

                    foreach (var keywordData in situationDataMap[situationEntity.ID].keywordSet)
                    {
                        // Actors carrying a required keyword are listed at level 0 with
                        // "path/keyword" tooltip lines.
                        foreach (var keywordEntity in keywordService.GetEntitiesForKeyword(keywordData.keyword))
                        {
                            if (entityToActorItemMap.ContainsKey(keywordEntity.ID))
                            {
                                ListViewItem actorItem = entityToActorItemMap[keywordEntity.ID];

                                actorItem.SubItems[2].Text = "0";

                                if (actorListView.Items.Contains(actorItem))
                                {
                                    actorItem.ToolTipText += keywordData.GetTooltipTextKeyword();
                                }
                                else
                                {
                                    actorItem.ToolTipText = keywordData.GetTooltipTextKeyword();
                                    actorListView.Items.Add(actorItem);
                                }
                            }
                        }

                        if (keywordToKeywordItemMap.ContainsKey(keywordData.keyword))
                        {
                            ListViewItem keywordItem = keywordToKeywordItemMap[keywordData.keyword];

                            if (keywordListView.Items.Contains(keywordItem))
                            {
                                keywordItem.ToolTipText += keywordData.GetTooltipText();
                                if (int.Parse(keywordItem.SubItems[2].Text) > keywordData.referenceLevel)
                                {
                                    keywordItem.SubItems[2].Text = keywordData.referenceLevel.ToString();
                                }
                            }
                            else
                            {
                                keywordItem.ToolTipText = keywordData.GetTooltipText();
                                keywordItem.SubItems[2].Text = keywordData.referenceLevel.ToString();
                                keywordListView.Items.Add(keywordItem);
                            }
                        }
                    }
                }

                // Situation counts cover every known situation, not just the selected ones; a
                // situation counts if it lists the actor directly or requires any keyword the
                // actor carries.
                foreach (ListViewItem actorItem in actorListView.Items)
                {
                    var actorEntity = actorItem.Tag as Entity;

                    int numOtherCommonSituations = 0;
                    foreach (SituationData situationCompareData in situationDataMap.Values)
                    {
                        if (!situationCompareData.ContainsActor(actorEntity.ID) &&
                           !keywordService.GetKeywordsForEntity(actorEntity).Any(delegate (string keyword) { return situationCompareData.ContainsKeyword(keyword); }))
                        {
                            continue;
                        }

                        ++numOtherCommonSituations;
                    }

                    actorItem.SubItems[1].Text = numOtherCommonSituations.ToString();
                }

                // Rows were appended in situation order, so each list is sorted again by its
                // current column.
                actorListView.Sort();
                waypointListView.Sort();
                keywordListView.Sort();
            }
        }

        private void SituationListView_DoubleClick(object sender, EventArgs e)
        {
            // Double-clicking a charm opens its jump list; elsewhere it selects the selected
            // situations in the main selection.
            if (mouseOverCharmIndex >= 0)
            {
                var entity = mouseOverListViewItem.Tag as Entity;
                var data = situationDataMap[entity.ID];
                ZDramaSituationEntityUtils.ShowCharmJumpList(mouseOverCharmIndex, data.livevalues, entity, domService, engineService);
            }
            else
            {
                ListView_DoubleClick(sender, null);
            }
        }

        private void SituationListView_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            // The run-state column has a fixed width; resizing it is cancelled.
            if (e.ColumnIndex == 0)
            {
                e.Cancel = true;
                e.NewWidth = situationListView.Columns[e.ColumnIndex].Width;
            }
        }

        private void ActorListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Situation backgrounds depend on which actor rows are selected, so they are redrawn
            // unless the change came from rebuilding the lists.
            if (modifyingSituationList)
            {
                return;
            }

            situationListView.Refresh();
        }

        /// <summary>
        /// Puts the entities of the selected rows into the main selection, which raises
        /// OnMainSelectionChanged and repopulates this view.
        /// </summary>
        private void ListView_DoubleClick(object sender, MouseEventArgs e)
        {
            ListView listView = sender as ListView;
            var selectedEntityList = new List<Entity>();

            foreach (ListViewItem listViewItemSelected in listView.SelectedItems)
            {
                selectedEntityList.Add(listViewItemSelected.Tag as Entity);
            }

            SelectionManager.Instance.SetMainSelection<Entity>(selectedEntityList);
        }

        /// <summary>
        /// Clicking a new column sorts it ascending; clicking the current column toggles the
        /// direction. The column index is stored in Tag for the sorters.
        /// </summary>
        private void ListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            ListView list = sender as ListView;
            int iColumn = (int)list.Tag;

            if (e.Column != iColumn)
            {
                list.Tag = e.Column;
                list.Sorting = SortOrder.Ascending;
            }
            else
            {
                if (list.Sorting == SortOrder.Ascending)
                {
                    list.Sorting = SortOrder.Descending;
                }
                else
                {
                    list.Sorting = SortOrder.Ascending;
                }
            }

            list.Sort();
        }

        /// <summary>
        /// A right-click on a multi-row selection narrows it to the row under the cursor. The menu
        /// opens only with exactly one row selected; its Tag records the source list for the menu
        /// handlers, and the color item is shown only for the actor list.
        /// </summary>
        private void ListView_MouseClick(object sender, MouseEventArgs e)
        {
            ListView list = sender as ListView;
            if (e.Button == MouseButtons.Right)
            {
                if (list.SelectedItems.Count > 1)
                {
                    foreach (ListViewItem listViewItem in list.SelectedItems)
                    {
                        listViewItem.Selected = false;
                    }

                    ListViewItem hoverItem = list.GetItemAt(e.X, e.Y);
                    if (hoverItem != null)
                    {
                        hoverItem.Selected = true;
                    }
                }

                if (list.SelectedItems.Count == 1)
                {
                    contextMenuStrip.Tag = sender;
					setActBehaviorColorToolStripMenuItem.Visible = (list == actorListView);
					contextMenuStrip.Show(Cursor.Position);
                }
            }
        }

        /// <summary>
        /// Replaces any open tooltip with the hovered row's ToolTipText, 20 pixels right and below
        /// the cursor; the row is kept in Tag so the move handler can close it once the pointer
        /// leaves that row.
        /// </summary>
        private void ListView_ItemMouseHover(object sender, ListViewItemMouseHoverEventArgs e)
        {
            if (tooltip != null)
            {
                tooltip.Hide();
                tooltip = null;
            }

            tooltip = CreateTooltip();
            var position = Cursor.Position;
            position.Offset(20, 20);
            tooltip.Tag = e.Item;
            tooltip.Show(e.Item.ToolTipText, position);
        }

        private void ListView_MouseMove(object sender, MouseEventArgs e)
        {
            if (tooltip != null)
            {
                ListView listView = sender as ListView;

                var listViewItem = tooltip.Tag as ListViewItem;
                ListViewItem hoverItem = listView.GetItemAt(e.X, e.Y);
                if (hoverItem != listViewItem)
                {
                    tooltip.Hide();
                    tooltip = null;
                }
            }
        }

        private void ListView_MouseLeave(object sender, EventArgs e)
        {
            if (tooltip != null)
            {
                tooltip.Hide();
                tooltip = null;
            }
        }

        /// <summary>
        /// One-shot: the timer stops itself and shows a charm tooltip only if the pointer is still
        /// over a charm.
        /// </summary>
        private void tooltipTimer_Tick(object sender, EventArgs e)
        {
            tooltipTimer.Stop();

            if (tooltip != null)
            {
                tooltip.Hide();
                tooltip = null;
            }

            if (mouseOverListViewItem != null && mouseOverCharmIndex >= 0)
            {
                tooltip = CreateTooltip();
                var position = Cursor.Position;
                position.Offset(20, 20);
                tooltip.Tag = mouseOverListViewItem;

                var entity = mouseOverListViewItem.Tag as Entity;
                var data = situationDataMap[entity.ID];

                tooltip.Show(ZDramaSituationEntityUtils.CreateCharmTooltipText(mouseOverCharmIndex, data.livevalues, entity, domService, engineService), position);
            }
        }

        private void timerUpdateSituationListView_Tick(object sender, EventArgs e)
        {
            // Periodic redraw so live state colors and charms stay current without a live update.
            situationListView.Refresh();
        }

        private void SituationListView_MouseLeave(object sender, EventArgs e)
        {
            ListView situationListView = sender as ListView;
            mouseOverCharmIndex = -1;
            mouseOverListViewItem = null;
            situationListView.Refresh();
            tooltipTimer.Stop();

            if (tooltip != null)
            {
                tooltip.Hide();
                tooltip = null;
            }
        }

        /// <summary>
        /// Hit-tests four charm squares, each the row height on a side, the first starting 2 pixels
        /// into the row and each next one height minus 2 further along. Example: row X 0, height 17
        /// gives squares starting at 2, 17, 32 and 47. A change of row or charm redraws and
        /// restarts the tooltip delay.
        /// </summary>
        private void SituationListView_MouseMove(object sender, MouseEventArgs e)
        {
            ListView situationListView = sender as ListView;
            ListViewItem hoverItem = situationListView.GetItemAt(e.X, e.Y);

            // Charm hover is disabled while playing, matching the plain drawing used then.
            if (hoverItem != null && engineService.PlayMode != EditorPlayMode.Playing)
            {
                Rectangle boundRect = hoverItem.Bounds;

                var curCharmBound = new Rectangle((int)(boundRect.X + RUNTIME_CHARM_HORIZONTAL_PADDING), boundRect.Y, boundRect.Height, boundRect.Height);

                var oldCharmIndex = mouseOverCharmIndex;

                mouseOverCharmIndex = -1;
                for (int iCharm = 0; iCharm < 4; iCharm++)
                {
                    if (curCharmBound.Contains(e.X, e.Y))
                    {
                        mouseOverCharmIndex = iCharm;
                        break;
                    }

                    curCharmBound.X += (int)((float)boundRect.Height + RUNTIME_CHARM_SPACING);
                }

                if (mouseOverListViewItem != hoverItem)
                {
                    mouseOverListViewItem = hoverItem;
                    situationListView.Refresh();
                    tooltipTimer.Stop();
                    tooltipTimer.Start();
                }
                else if (mouseOverCharmIndex != oldCharmIndex)
                {
                    situationListView.Refresh();
                    tooltipTimer.Stop();
                    tooltipTimer.Start();
                }
            }

            // revert blindly once we hover over a new item
            if (tooltip != null)
            {
                // Closes a tooltip shown for another row.
                var hoverListViewItem = tooltip.Tag as ListViewItem;

                if (hoverItem != hoverListViewItem)
                {
                    tooltip.Hide();
                    tooltip = null;
                }
            }
        }

        private void ListView_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            // Headers use the default look; only rows are custom-drawn.
            e.DrawDefault = true;
        }

        /// <summary>
        /// While playing, rows use plain system colors. Otherwise the background comes from live
        /// state, or the waiting color when actor rows are selected and this situation is not
        /// running with a role bound to one of them; selected rows are bold. Column 1 draws the
        /// four charms followed by the name.
        /// </summary>
        private void SituationListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            ListView listView = sender as ListView;
            if (engineService.PlayMode == EditorPlayMode.Playing)
            {
                // Unfocused selected rows use the control color instead of the highlight.
                e.SubItem.BackColor = e.Item.Selected ? (Parent.ContainsFocus ? SystemColors.Highlight : SystemColors.Control) : listView.BackColor;
                e.SubItem.ForeColor = e.Item.Selected && Parent.ContainsFocus ? SystemColors.HighlightText : listView.ForeColor;
                if (e.SubItem.Font.Bold)
                {
                    e.SubItem.Font = listView.Font;
                }
                e.DrawBackground();
                e.DrawText();
                return;
            }

            e.SubItem.ForeColor = listView.ForeColor;

            Entity situationEntity = e.Item.Tag as Entity;
            if (actorListView.SelectedItems.Count > 0)
            {
                bool isSituationFullfilled = false;

                if (situationDataMap[situationEntity.ID].livevalues.isRunning)
                {
                    Entity screenplayEntity = null;
                    var roleEntityList = ExtractRolesFromSituation(situationEntity, out screenplayEntity);

                    foreach (var refEntity in roleEntityList)
                    {
                        if (!refEntity.IsNull)
                        {
                            var roleEntity = scene.FindEntity(refEntity.entityID);
                            if (roleEntity != null)
                            {
                                var entityName = LiveDebugManager.Instance.GetPropertyLiveValue(roleEntity, "m_rActor") as string;
                                if (entityName != null && entityName != "[None]")
                                {
                                    foreach (ListViewItem actorListItem in actorListView.SelectedItems)
                                    {
                                        var selectedActorEntity = actorListItem.Tag as Entity;
                                        if (selectedActorEntity != null)
                                        {
                                            if (entityName.EndsWith(selectedActorEntity.Name))
                                            {
                                                isSituationFullfilled = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            if (isSituationFullfilled)
                            {
                                break;
                            }
                        }
                    }
                }

                // Without a live binding to a selected actor, the row shows the waiting color even
                // if its own state is active.
                e.SubItem.BackColor = isSituationFullfilled ? situationDataMap[situationEntity.ID].livevalues.GetBackColor() : ZDramaSituationEntityUtils.BackgroundColor_Waiting;
            }
            else
            {
                e.SubItem.BackColor = situationDataMap[situationEntity.ID].livevalues.GetBackColor();
            }

            // The font is replaced only when its boldness must change, so a new Font is not
            // created on every paint.
            if (e.Item.Selected)
            {
                if (!e.SubItem.Font.Bold)
                {
                    e.SubItem.Font = new Font(listView.Font, FontStyle.Bold);
                }
            }
            else
            {
                if (e.SubItem.Font.Bold)
                {
                    e.SubItem.Font = listView.Font;
                }
            }

            // Draw gradient background and selection highlight
            var bounds = e.SubItem.Bounds;
            // One pixel is trimmed so the gradient and focus rectangle leave the grid line
            // visible.
            bounds.Height -= 1;


            // Vertical gradient from a lightened to a darkened shade of the state color.
            using (var shade = new LinearGradientBrush(bounds, TelmeVex.NxColors.LightenColor(e.SubItem.BackColor, 1.2f), TelmeVex.NxColors.LightenColor(e.SubItem.BackColor, 0.8f), LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(shade, e.Bounds);
            }

            // Draw runtime charm
            if (e.ColumnIndex == 1)
            {
                // Example: bounds at (0,0) with height 16 gives radius 7 and center (9,7).
                float radius = bounds.Height / 2f - 1f;
                var center = new Point((int)(bounds.X + RUNTIME_CHARM_HORIZONTAL_PADDING + radius), (int)(bounds.Y + radius));

                float wrongSectorRadius = 0.5f;
                float rightSectorRadius = 0.866f;

                // A closed three-point outline whose tip points right, used for the enabled and
                // undefined states.
                var rightHexagonSymbol = new GraphicsPath();
                rightHexagonSymbol.AddLines(new PointF[]
                {
                    new PointF(-radius * wrongSectorRadius + center.X, -radius * rightSectorRadius + center.Y),
                    new PointF(-radius * wrongSectorRadius + center.X, radius * rightSectorRadius + center.Y),
                    new PointF(radius + center.X, center.Y),
                    new PointF(-radius * wrongSectorRadius + center.X, -radius * rightSectorRadius + center.Y)
                });

                // A six-vertex outline one pixel smaller, used for the disabled state.
                var hexagonSymbol = new GraphicsPath();
                var pointylilradiusSYMBL = radius - 1f;
                hexagonSymbol.AddLines(new PointF[]
                {
                    new PointF(-pointylilradiusSYMBL + center.X, center.Y),
                    new PointF(-pointylilradiusSYMBL * wrongSectorRadius + center.X, pointylilradiusSYMBL * rightSectorRadius + center.Y),
                    new PointF(pointylilradiusSYMBL * wrongSectorRadius + center.X, pointylilradiusSYMBL * rightSectorRadius + center.Y),
                    new PointF(pointylilradiusSYMBL + center.X, center.Y),
                    new PointF(pointylilradiusSYMBL * wrongSectorRadius + center.X, -pointylilradiusSYMBL * rightSectorRadius + center.Y),
                    new PointF(-pointylilradiusSYMBL * wrongSectorRadius + center.X, -pointylilradiusSYMBL * rightSectorRadius + center.Y),
                    new PointF(-pointylilradiusSYMBL + center.X, center.Y),
                });

                // Distance between charm centers. Example: height 16 gives 14.
                float charmDiameter = bounds.Height - RUNTIME_CHARM_HORIZONTAL_PADDING;

                // The hover shadow is built around the origin and moved onto the hovered charm at
                // center.X plus charmDiameter times its index.
                if (mouseOverCharmIndex >= 0 && e.Item == mouseOverListViewItem)
                {
                    var shadowMark = new GraphicsPath();
                    var charmIndexState = situationDataMap[situationEntity.ID].GetCharmIndexState(mouseOverCharmIndex);
                    switch (charmIndexState)
                    {
                        case ZDramaSituationEntityUtils.CharmIndexState.DISABLED:
                            float ganesh1 = 1;
                            float ganesh5 = rightSectorRadius * 2;
                            shadowMark.AddLines(new PointF[]
                            {
                                new PointF(-pointylilradiusSYMBL-2, 0),
                                new PointF(-pointylilradiusSYMBL * wrongSectorRadius -ganesh1, pointylilradiusSYMBL * rightSectorRadius + ganesh5),
                                new PointF(pointylilradiusSYMBL * wrongSectorRadius + ganesh1, pointylilradiusSYMBL * rightSectorRadius + ganesh5),
                                new PointF(pointylilradiusSYMBL + 2, 0),
                                new PointF(pointylilradiusSYMBL * wrongSectorRadius + ganesh1, -pointylilradiusSYMBL * rightSectorRadius - ganesh5),
                                new PointF(-pointylilradiusSYMBL * wrongSectorRadius - ganesh1, -pointylilradiusSYMBL * rightSectorRadius-ganesh5),
                                new PointF(-pointylilradiusSYMBL-2, 0),
                            });
                            break;
                        case ZDramaSituationEntityUtils.CharmIndexState.ENABLED:
                        case ZDramaSituationEntityUtils.CharmIndexState.UNDEFINED:
                            shadowMark.AddLines(new PointF[]
                            {
                                new PointF(-radius*wrongSectorRadius-2, -radius*rightSectorRadius-3.464f),
                                new PointF(-radius*wrongSectorRadius-2, radius*rightSectorRadius+3.464f),
                                new PointF(radius+4, 0),
                                new PointF(-radius*wrongSectorRadius-2, -radius*rightSectorRadius-3.464f),
                            });
                            break;
                    }

                    var downShadowMark = new Matrix();
                    downShadowMark.Translate(center.X + charmDiameter * mouseOverCharmIndex, center.Y);
                    shadowMark.Transform(downShadowMark);
                    e.Graphics.FillPath(new SolidBrush(Color.FromArgb(60, 0, 0, 0)), shadowMark);
                }

                // After each charm both outlines are shifted one slot right, so the next iteration
                // draws beside it; the shifted paths are rebuilt on every paint.
                var matrix = new Matrix();
                matrix.Translate(charmDiameter, 0);

                for (int iCharm = 0; iCharm < 4; iCharm++)
                {
                    // Disabled draws a red hexagon, enabled a green outline and undefined a gray
                    // one; any other state leaves the slot empty but still advances.
                    switch (situationDataMap[situationEntity.ID].GetCharmIndexState(iCharm))
                    {
                        case ZDramaSituationEntityUtils.CharmIndexState.DISABLED:
                            e.Graphics.FillPath(Brushes.Red, hexagonSymbol);
                            e.Graphics.DrawPath(Pens.Black, hexagonSymbol);
                            break;
                        case ZDramaSituationEntityUtils.CharmIndexState.ENABLED:
                            e.Graphics.FillPath(Brushes.LightGreen, rightHexagonSymbol);
                            e.Graphics.DrawPath(Pens.Black, rightHexagonSymbol);
                            break;
                        case ZDramaSituationEntityUtils.CharmIndexState.UNDEFINED:
                            e.Graphics.FillPath(Brushes.LightGray, rightHexagonSymbol);
                            e.Graphics.DrawPath(Pens.Black, rightHexagonSymbol);
                            break;
                    }

                    hexagonSymbol.Transform(matrix);
                    rightHexagonSymbol.Transform(matrix);
                }

                var textRectangle = bounds;
                // Text starts after the four charm slots. Example: center.X 9, diameter 14, radius
                // 7 gives 9 + 56 - 7 + 2 = 60.
                int textOffsetX = (int)(center.X + charmDiameter * 4 - radius + RUNTIME_CHARM_HORIZONTAL_PADDING);

                textRectangle.Width -= textOffsetX - textRectangle.X;
                textRectangle.X = textOffsetX;

                e.Graphics.DrawString(e.SubItem.Text, e.SubItem.Font, new SolidBrush(e.SubItem.ForeColor), textRectangle);
            }
            else
            {
                e.DrawText();
            }

            if (e.Item.Selected)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, bounds);
            }
        }

        /// <summary>
        /// Combines the actor's required or optional flag across the selected situations and draws
        /// the row accordingly.
        /// </summary>
        private void ActorListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            ListView listView = sender as ListView;

            Entity entity = e.Item.Tag as Entity;

            int accumState = LISTVIEWITEMSTATE_NONE;
            if (selectMode == SelectMode.SITUATION)
            {
                foreach (ListViewItem situationItem in situationListView.SelectedItems)
                {
                    var situationEntity = situationItem.Tag as Entity;
                    if (situationEntity != null)
                    {
                        var actorData = situationDataMap[situationEntity.ID].GetActorData(entity.ID);
                        if (actorData != null)
                        {
                            accumState |= actorData.isRequired ? LISTVIEWITEMSTATE_REQUIRED : LISTVIEWITEMSTATE_OPTIONAL;
                        }
                    }
                }
            }
            else
            {
                foreach (ListViewItem situationItem in situationListView.SelectedItems)
                {
                    var situationEntity = situationItem.Tag as Entity;
                    var actorData = situationDataMap[situationEntity.ID].GetActorData(entity.ID);
                    if (actorData != null)
                    {
                        accumState |= actorData.isRequired ? LISTVIEWITEMSTATE_REQUIRED : LISTVIEWITEMSTATE_OPTIONAL;
                    }
                }
            }

            ListViewDrawSubItemState(e, listView, accumState);
        }

        /// <summary>
        /// Same requirement combination for a waypoint row.
        /// </summary>
        private void WaypointListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            ListView listView = sender as ListView;

            Entity entity = e.Item.Tag as Entity;

            int accumState = LISTVIEWITEMSTATE_NONE;
            if (selectMode == SelectMode.SITUATION)
            {
                foreach (ListViewItem situationItem in situationListView.SelectedItems)
                {
                    var situationEntity = situationItem.Tag as Entity;
                    if (situationEntity != null)
                    {
                        var waypointData = situationDataMap[situationEntity.ID].GetWaypointData(entity.ID);
                        if (waypointData != null)
                        {
                            accumState |= waypointData.isRequired ? LISTVIEWITEMSTATE_REQUIRED : LISTVIEWITEMSTATE_OPTIONAL;
                        }
                    }
                }
            }
            else
            {
                foreach (ListViewItem situationItem in situationListView.SelectedItems)
                {
                    var situationEntity = situationItem.Tag as Entity;
                    var waypointData = situationDataMap[situationEntity.ID].GetWaypointData(entity.ID);
                    if (waypointData != null)
                    {
                        accumState |= waypointData.isRequired ? LISTVIEWITEMSTATE_REQUIRED : LISTVIEWITEMSTATE_OPTIONAL;
                    }
                }
            }

            ListViewDrawSubItemState(e, listView, accumState);
        }

        /// <summary>
        /// Same requirement combination for a keyword row, matched by row text.
        /// </summary>
        private void KeywordListView_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            ListView listView = sender as ListView;

            string keyword = e.Item.Text;

            int accumState = LISTVIEWITEMSTATE_NONE;
            if (selectMode == SelectMode.SITUATION)
            {
                foreach (ListViewItem situationItem in situationListView.SelectedItems)
                {
                    var situationEntity = situationItem.Tag as Entity;
                    if (situationEntity != null)
                    {
                        var keywordData = situationDataMap[situationEntity.ID].GetKeywordData(keyword);
                        if (keywordData != null)
                        {
                            accumState |= keywordData.isRequired ? LISTVIEWITEMSTATE_REQUIRED : LISTVIEWITEMSTATE_OPTIONAL;
                        }
                    }
                }
            }
            else
            {
                foreach (ListViewItem situationItem in situationListView.SelectedItems)
                {
                    var situationEntity = situationItem.Tag as Entity;
                    var keywordData = situationDataMap[situationEntity.ID].GetKeywordData(keyword);
                    if (keywordData != null)
                    {
                        accumState |= keywordData.isRequired ? LISTVIEWITEMSTATE_REQUIRED : LISTVIEWITEMSTATE_OPTIONAL;
                    }
                }
            }

            ListViewDrawSubItemState(e, listView, accumState);
        }

        /// <summary>
        /// Fills the row with selection or list color, then hatches it only when every selected
        /// situation references the entry as optional. Required, mixed and unreferenced rows draw
        /// plain text.
        /// </summary>
        private void ListViewDrawSubItemState(DrawListViewSubItemEventArgs e, ListView listview, int accumState)
        {
            e.SubItem.ForeColor = e.Item.Selected && Parent.ContainsFocus ? SystemColors.HighlightText : listview.ForeColor;

            Color faded = e.Item.Selected ? (Parent.ContainsFocus ? SystemColors.Highlight : SystemColors.Control) : listview.BackColor;

            var bounds = e.Bounds;
            bounds.Height -= 1;

            e.Graphics.FillRectangle(new SolidBrush(faded), bounds);

            // Masking with 3 keeps only the two requirement bits.
            switch (accumState & LISTVIEWITEMSTATE_MIXED)
            {
                case LISTVIEWITEMSTATE_OPTIONAL:
                    using (var brush = new HatchBrush(HatchStyle.WideUpwardDiagonal, Color.FromArgb(45, 0, 0, 0), Color.Transparent))
                    {
                        e.Graphics.FillRectangle(brush, e.Bounds);
                    }
                    e.DrawText();
                    break;

                case LISTVIEWITEMSTATE_NONE:
                case LISTVIEWITEMSTATE_MIXED:
                default:
                    e.DrawText();
                    break;
            }
        }

        private void expandInGraphViewMenuItem_Click(object sender, EventArgs e)
        {
            // Acts on the list that opened the menu and only with exactly one row selected.
            var listView = contextMenuStrip.Tag as ListView;
            if (listView.SelectedItems.Count == 1)
            {
                var listViewItem = listView.SelectedItems[0];
                var entity = listViewItem.Tag as Entity;

                domService.SetGraphViewContext(entity);
            }
        }

        /// <summary>
        /// From the situation list the camera frames every listed waypoint and actor; from another
        /// list it frames only the selected rows.
        /// </summary>
        private void zoomSelectedMenuItem_Click(object sender, EventArgs e)
        {
            var entityRefs = new List<EntityReference>();

            if (contextMenuStrip.Tag == situationListView)
            {
                foreach (ListViewItem listViewItem in waypointListView.Items)
                {
                    var entity = listViewItem.Tag as Entity;
                    entityRefs.Add(entity.Ref);
                }

                foreach (ListViewItem listViewItem in actorListView.Items)
                {
                    var entity = listViewItem.Tag as Entity;
                    entityRefs.Add(entity.Ref);
                }

                domService.MoveCameraToEntities(entityRefs.AsReadOnly());
            }
            else
            {
                var listView = contextMenuStrip.Tag as ListView;

                foreach (ListViewItem listViewItem in listView.SelectedItems)
                {
                    var entity = listViewItem.Tag as Entity;
                    entityRefs.Add(entity.Ref);
                }
            }

            domService.MoveCameraToEntities(entityRefs.AsReadOnly());
        }

        private void findInGraphViewMenuItem_Click(object sender, EventArgs e)
        {
            var listView = contextMenuStrip.Tag as ListView;
            if (listView.SelectedItems.Count == 1)
            {
                var listViewItem = listView.SelectedItems[0];
                var entity = listViewItem.Tag as Entity;

                domService.FindInGraphView(entity);
            }
        }
        /// <summary>
        /// After a color is picked, collects act behaviors whose role reaches the chosen actor,
        /// checks the m_Color change against entity constraints and file write access, then writes
        /// the color. The write happens inside the modifyingEntity guard, so
        /// SceneEntity_EntityModified calls raised during it return early.
        /// </summary>
        private void setActBehaviorColorToolStripMenuItem_Click(object sender, EventArgs e)
        {
			var listView = contextMenuStrip.Tag as ListView;
			if (listView.SelectedItems.Count == 1)
			{
				var listViewItem = listView.SelectedItems[0];
				var entity = listViewItem.Tag as Entity;

				var colorPickerDialog = new ColorPickerDialogForm(Color.FromArgb(230, 0, 193))
				{
					StartPosition = FormStartPosition.CenterScreen,
					DisplayName = string.Format("Select color for ActBehaviors referenced by \"{0}\"", entity.Name),
				};

				if (colorPickerDialog.ShowDialog(this) == DialogResult.OK)
				{
					var entitiesUpdate = new HashSet<Entity>();
					// Collection runs once for each known situation containing the actor; the
					// per-ID check in GetActBehaviorsReferencingActor keeps repeats out of the
					// set.
					foreach (ListViewItem situationListItem in entityToSituationItemMap.Values)
					{
						var situationEntity = situationListItem.Tag as Entity;
						if (situationDataMap[situationEntity.ID].ContainsActor(entity.ID))
						{
							GetActBehaviorsReferencingActor(entity, entitiesUpdate);
						}
					}

					var constraintResultGraphPins = EntityConstraints.CheckChangePropertiesConstraint(entitiesUpdate, new[] { "m_Color" });
					// May show a dialog; when the files cannot be made modifiable, IsAllowed is
					// false and nothing is written.
					constraintResultGraphPins = EntityFileActions.TryEnsureModifiableWithDialogOnError(constraintResultGraphPins);
					if (constraintResultGraphPins.IsAllowed)
					{
						using (var modifyingGuard = modifyingEntity.Set())
						{
							foreach (var actBehaviorEntity in entitiesUpdate)
							{
								actBehaviorEntity.SetPropertyValue("m_Color", new ColorRGB(colorPickerDialog.Color));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Changes what GetRoleReferencesForEntity returns and what the engine is told.
		/// </summary>
		private void enableGraphViewHarvestReferences_CheckedChanged(object sender, EventArgs e)
        {
            RaiseSituationViewRefresh();
            UpdateEngineActBehaviorReferences();

            RuntimeParameterManager.Instance.SetRuntimeParameterValue("ActBehavior_ShowHarvestingReferences", enableGraphViewHarvestReferences.Checked ? 1 : 0);
        }

        /// <summary>
        /// Only changes GetRoleReferencesForEntity, so listeners are notified but nothing is sent
        /// to the engine.
        /// </summary>
        private void enableGraphViewActorReferences_CheckedChanged(object sender, EventArgs e)
        {
            RaiseSituationViewRefresh();
        }

        private void enableShowHarvestedSituations_CheckStateChanged(object sender, EventArgs e)
        {
            RaiseSituationViewRefresh();
            UpdateEngineActBehaviorReferences();

            RuntimeParameterManager.Instance.SetRuntimeParameterValue("ActBehavior_ShowHarvestedActBehaviors", enableShowHarvestedSituations.Checked ? 1 : 0);
        }

        /// <summary>
        /// Only the engine links and the runtime parameter change; SituationViewRefresh is not
        /// raised.
        /// </summary>
        private void enableShowTriggeredActs_CheckStateChanged(object sender, EventArgs e)
        {
            UpdateEngineActBehaviorReferences();

            RuntimeParameterManager.Instance.SetRuntimeParameterValue("ActBehavior_ShowTriggeredActBehaviors", enableShowTriggeredActs.Checked ? 1 : 0);
        }

        private void RaiseSituationViewRefresh()
        {
            // The handler is copied to a local first so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var situationViewRefresh = SituationViewRefresh;

            if (situationViewRefresh != null)
            {
                situationViewRefresh();
            }
        }

        /// <summary>
        /// One styled tooltip window per showing; each caller hides and discards the previous one
        /// before creating the next.
        /// </summary>
        private TelmeVex.NxTooltipWindow CreateTooltip()
        {
            return new TelmeVex.NxTooltipWindow
            {
                DrawSeparatorLine = true,
                BackGradientMode = LinearGradientMode.Vertical,
                Margin = 4,
                MaxOpacity = 0.9,
                FadeTime = 200,
                BackColor = Color.White,
                BackColor2 = Color.DarkGray,
                ForeColor = Color.Black,
                SeparatorColor = Color.DimGray,
                TitleColor = Color.RoyalBlue
            };
        }
        /// <summary>
        /// Scans every entity in the current scene for act behaviors. For each, it extracts its
        /// m_pActor role's dependencies with fresh sets and the full depth, and adds the act
        /// behavior when the actor appears among them. The whole scene is walked on every call.
        /// </summary>
        private void GetActBehaviorsReferencingActor(Entity actorEntity, HashSet<Entity> actBehaviorSet)
        {
            var actBehaviorEntities = new List<Entity>();
            foreach (var entity in domService.CurrentScene.AllEntitiesRecursive)
            {
                if (entity.SupportedTypes.Contains("ZActBehaviorEntity"))
                {
                    actBehaviorEntities.Add(entity);
                }
            }

            foreach (var actbehavior in actBehaviorEntities)
            {
                object refEntity;
                if ((refEntity = actbehavior.GetInitialPropertyValue("m_pActor")) != null)
                {
                    var actorRef = refEntity as EntityReference;
                    if (!actorRef.IsNull)
                    {
                        var roleEntity = scene.FindEntity(actorRef.entityID);
                        if (roleEntity != null)
                        {
                            var actorDataSet = new HashSet<ActorData>();
                            var waypointSet = new HashSet<WaypointData>();
                            var keywordSet = new HashSet<KeywordData>();

                            ExtractDependenciesFromRole(roleEntity, roleEntity.Name, true, WAYPOINT_ITERATION_DEPTH, 0, actorDataSet, waypointSet, keywordSet);

                            if (actorDataSet.SingleOrDefault(delegate(ActorData actorData) { return actorData.entityID == actorEntity.ID; }) != null)
                            {
                                // Matching by ID keeps one entry per act behavior in the set.
                                if (actBehaviorSet.SingleOrDefault(delegate (Entity item) { return item.ID == actbehavior.ID; }) == null)
                                {
                                    actBehaviorSet.Add(actbehavior);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the m_sKeyword string of a keyword entity, or null when the entity is not a
        /// keyword entity, has no such property, or the value is not a string.
        /// </summary>
        private string GetKeywordFromEntity(Entity entity)
        {
            if (!entity.SupportedTypes.Contains("ZKeywordEntity"))
            {
                return null;
            }

            object refEntity;
            if ((refEntity = entity.GetInitialPropertyValue("m_sKeyword")) != null)
            {
                return refEntity as string;
            }

            return null;
        }
    }
}
