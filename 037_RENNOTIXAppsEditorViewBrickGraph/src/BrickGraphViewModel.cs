/*
 * Builds a graph of a scene's bricks inside a GraphControl and keeps it in sync with filters,
 * search, selection and user-dragged positions. Rebuild drives everything: it clears all state,
 * adds scene bricks, optionally walks outward to global bricks through metadata back references,
 * connects forward references, lays elements out in columns, reapplies the search, restores the
 * previous selection and raises RebuiltHandler. The viewModels, elements, sceneBricks and
 * reference-cache collections are shared by these steps and are emptied together in Clear.
 * Positions is not cleared, so a brick the user moved keeps its place across rebuilds. Each filter
 * setter triggers a full rebuild, while search is deferred through a DelayedUpdate.
 */
using RENNOTIX.Tools.Editor.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using MetaDB;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Apps.Editor.View.BrickGraph
{
    /// <summary>
    /// Class to maintain all state for the brick graph window.
    /// </summary>
    public class BrickGraphViewModel : IDisposable
    {
        // Commonly referenced global bricks which are not followed when filtering common references.
        static readonly ResourceID[] commonBricks =
        {
            new ResourceID("assembly:/_PRO/Scenes/Bricks/GlobalData.brick"),
            new ResourceID("assembly:/_PRO/Scenes/Bricks/GameEssentials.brick"),
        };

        #region Public Interface
        /* The constructor takes in the GraphControl to operate on. */
        public BrickGraphViewModel(GraphControl graphControl_)
        {
            // Both handlers are removed again in Dispose, which also sets graphControl to null.
            graphControl = graphControl_;
            graphControl.ElementsMoved += OnElementsMoved;
            graphControl.SizeChanged += OnSizeChanged;

            Positions = new Dictionary<ResourceID, PointD>();

            // DoSearch runs later through this DelayedUpdate and reads searchText at that time;
            // the null check stops the callback from touching the control once Dispose has cleared
            // it.
            searchUpdate = new DelayedUpdate(delegate { if (graphControl != null) DoSearch(); }, TimeSpan.FromMilliseconds(100));

            // Header colours for scene and global bricks; SetElementColor derives each background
            // as 0.75 of the header, and AddConnection colours a connection by whether its source
            // brick is global.
            BrickBackgroundColor = System.Drawing.Color.Gold;
            BrickConnectionColor = ColorTranslator.FromHtml("#0E769C");
            GlobalBackgroundColor = ColorTranslator.FromHtml("#9DD45F");
            GlobalConnectionColor = ColorTranslator.FromHtml("#5D7344");
        }

        /* Called prior to showing the window. Sets up to zoom to all brick when the window first sizes. */
        public void Show()
        {
            // Only the first call arms zoomToAll; OnSizeChanged consumes it on the next size
            // change, so later shows keep the current view.
            if (sceneShownFirstTime)
            {
                zoomToAll = true;
                sceneShownFirstTime = false;
            }
        }

        /* Set a scene to display. */
        public void SetScene(Scene newScene)
        {
            Rebuild(newScene);
            // Unlike the parameterless Rebuild, a new scene always zooms to fit all, even when a
            // selection was carried over.
            graphControl.ZoomToAll();
        }

        /* Reset saved brick positions. */
        public void ResetPositions()
        {
            // Positions is consulted only when UpdatePosition runs, so already placed elements
            // stay where they are until the next layout.
            Positions.Clear();
        }

        /* Dispose of the window. */
        public void Dispose()
        {
            // Clear calls into graphControl, so it has to run before the control reference is
            // dropped.
            Clear();
            graphControl.ElementsMoved -= OnElementsMoved;
            graphControl.SizeChanged -= OnSizeChanged;
            graphControl = null;
        }

        /**
         * Select the specified bricks.
         */
        public void SelectBricks(IEnumerable<ResourceID> bricks)
        {
            // ResourceIDs with no view model in the current graph are dropped, and the result
            // replaces the whole selection.
            var elements = GetElements(bricks);
            graphControl.SetSelection(elements);
        }

        /**
         * Select the specified bricks.
         */
        public void SelectBricks(IEnumerable<BrickViewModel> bricks)
        {
            var elements = GetElements(bricks);
            graphControl.SetSelection(elements);
        }

        /**
         * Search for bricks to select.
         */
        public void SearchBricks(string searchText_)
        {
            // Stored before the blank check so any update still queued reads the newest text.
            searchText = searchText_;
            if (StringUtil.IsNullOrWhiteSpace(searchText))
            {
                // Blank text clears marks at once without queuing a search; highlights and the
                // current selection are left untouched.
                ResetMarks();
                return;
            }

            searchUpdate.QueueUpdate();
        }
        #endregion

        #region Additional Information
        /// <summary>
        /// Both counts are set by Rebuild and reset to 0 by Clear; NumGlobalBricks stays 0 while
        /// global bricks are hidden.
        /// </summary>
        public int NumSceneBricks { get; set; }
        public int NumGlobalBricks { get; set; }
        #endregion

        #region Filtering
        /* Filter out commonly occurring bricks. */
        public bool FilterCommonGlobalReferences
        {
            get
            {
                return filterCommonGlobalReferences;
            }
            set
            {
                // Each filter setter rebuilds immediately, even when the value does not change.
                // Clear also empties the reference caches, so Get evaluates the new filter values
                // during the rebuild.
                filterCommonGlobalReferences = value;
                Rebuild();
            }
        }

        /* Filter out commonly named scenes with QA or TEST in their name. */
        public bool FilterTestBricks
        {
            get
            {
                return filterTestBricks;
            }
            set
            {
                filterTestBricks = value;
                Rebuild();
            }
        }

        /* Display the global bricks.*/
        public bool ShowGlobalBricks
        {
            get
            {
                return showGlobalBricks;
            }
            set
            {
                // When false, AddGlobalBricks is skipped and Get returns no metadata references,
                // leaving only scene-to-scene links.
                showGlobalBricks = value;
                Rebuild();
            }
        }
        #endregion

        #region Highlighting
        public void ResetHighlights()
        {
            // Only elements tracked in the elements dictionary have their frames reset; every
            // connection on the control is un-highlighted.
            foreach (var connection in graphControl.ElementConnections)
            {
                connection.IsHighlighted = false;
            }

            foreach (var element in elements.Values)
            {
                Highlight(element, false);
            }
        }

        public void ResetMarks()
        {
            // Unmarking goes through SetElementColor, which restores the brick's normal scene or
            // global colours.
            foreach (var element in elements.Values)
            {
                Mark(element, false);
            }
        }
        #endregion
        
        #region Layout
        /* Rebuild from the current scene. */
        public void Rebuild()
        {
            // After rebuilding, the view zooms to fit all only if none of the restored selection
            // is visible.
            Rebuild(scene);
            ZoomToAllIfNoSelection();
        }

        /* Move to a position at the specified coordinate. Headers of the resultant
           elements will be aligned */
        public void MoveTo(IEnumerable<IElement> elements, System.Drawing.Point position)
        {
            // Requires a non-empty sequence, because Min throws on an empty one; the sequence is
            // enumerated three times. Layout then runs over the whole graph before the update
            // ends.
            graphControl.BeginUpdate();

            /* Calculate the difference between the element's top left and the position */
            double elementsY = elements.Min(e => e.LocalPosition.Y);
            double elementsX = elements.Min(e => e.LocalPosition.X);
            // The offset moves the group's bounding top-left onto the target, e.g. elements at
            // (50,30) and (80,10) with target (0,0): minimum X is 50 and minimum Y is 10, so diff
            // is (-50,-10) and they land at (0,20) and (30,0).
            PointD diff = new PointD(position.X - elementsX, position.Y - elementsY);

            /* Adjust all the positions to the new position preserving their relative positions to
               the origin */
            PointD elementPosition;
            foreach (var element in elements)
            {
                elementPosition = element.LocalPosition + diff;
                // UpdatePosition gives a saved entry in Positions priority over the offset
                // position.
                UpdatePosition(element, elementPosition);
            }
            Layout();
            graphControl.EndUpdate();
        }

    
        /* Highlight connections to a particular element not including the element itself */
        public void HighlightConnectionsTo(IElement element)
        {
            if (element == null)
            {
                return;
            }
            // Breadth-first walk upstream: each round looks up connections leading into the source
            // elements of the previous round.
            HashSet<IElementConnection> found = new HashSet<IElementConnection>();
            {
                HashSet<IElementConnection> remaining = graphControl.FindElementConnectionsTo(element).ToHashSet();

                while (!remaining.IsEmpty())
                {
                    var next = new HashSet<IElementConnection>();
                    foreach (var connection in remaining)
                    {
                        // Add returns false for a connection already collected, so cycles stop
                        // expanding and the loop ends. Example A->B->C walked from C: round one
                        // finds B->C, round two finds A->B, round three finds nothing.
                        if (found.Add(connection))
                        {
                            next.AddRange(graphControl.FindElementConnectionsTo(connection.FromElement));
                        }
                    }
                    remaining = next;
                }
            }

            // Both ends of every found connection get highlighted, which includes the element the
            // walk started from.
            Highlight(found);
        }

        /* Highlight connections from a particular element not including the element itself */
        public void HighlightConnectionsFrom(IElement element)
        {
            if (element == null)
            {
                return;
            }
            HashSet<IElementConnection> found = new HashSet<IElementConnection>();
            {
                // Same walk as HighlightConnectionsTo, run downstream through each connection's
                // target element.
                HashSet<IElementConnection> remaining = graphControl.FindElementConnectionsFrom(element).ToHashSet();

                while (!remaining.IsEmpty())
                {
                    var next = new HashSet<IElementConnection>();
                    foreach (var connection in remaining)
                    {
                        if (found.Add(connection))
                        {
                            next.AddRange(graphControl.FindElementConnectionsFrom(connection.ToElement));
                        }
                    }
                    remaining = next;
                }
            }

            Highlight(found);
        }

        /// <summary>
        /// Sets the highlight flag on each connection and frames both of its endpoints.
        /// </summary>
        void Highlight(IEnumerable<IElementConnection> highlighted)
        {
            foreach (var connection in highlighted)
            {
                connection.IsHighlighted = true;
                Highlight(connection.ToElement, true);
                Highlight(connection.FromElement, true);
            }
        }

        IEnumerable<ResourceID> SelectedResourceIds
        {
            get
            {
                // Only selected elements tagged with a BrickViewModel count. ToList takes a
                // snapshot so the IDs remain usable after Clear destroys the elements.
                var selectedBricks = graphControl.SelectedElements.Select(e => e.Tag).OfType<BrickViewModel>();
                return selectedBricks.Select(vm => vm.ResourceId).ToList();
            }
        }

        void DoSearch()
        {
            // Marks are cleared through SetElementColor and highlights through Highlight, so a new
            // search starts from plain colours.
            graphControl.BeginUpdate();

            ResetHighlights();
            ResetMarks();

            // Search.
            if (!StringUtil.IsNullOrWhiteSpace(searchText))
            {
                List<IElement> found = new List<IElement>();
                foreach (var element in elements.Values)
                {
                    var model = element.Tag as BrickViewModel;
                    if (model != null)
                    {
                        // Matches against the lowercased ID with the "assembly:/" prefix stripped,
                        // case-insensitively. Example:
                        // "assembly:/_PRO/Scenes/Bricks/GlobalData.brick" becomes
                        // "_pro/scenes/bricks/globaldata.brick", which "GlobalData" matches.
                        string value = (model.ResourceId.ToString()).ToLower().Replace("assembly:/", "");
                        if (StringUtil.Contains(value, searchText, StringComparison.InvariantCultureIgnoreCase))
                        {
                            found.Add(element);
                            Mark(element, true);
                        }
                    }
                }

                // Replaces the selection with the matches, which may be none; Rebuild then
                // overwrites this selection with the one it saved.
                graphControl.SetSelection(found);
            }

            graphControl.EndUpdate();
        }

        void Highlight(IElement element, bool highlight)
        {
            element.IsHighlighted = highlight;
            // Color.Empty is used for the frame whenever highlighting is removed.
            element.FrameColor = highlight ? Color.RoyalBlue : Color.Empty;
        }

        void Mark(IElement element, bool mark)
        {
            if (mark)
            {
                // Violet is (238,130,238); scaled by 0.75 and truncated, this gives a background
                // of (178,97,178).
                element.HeaderColor = Color.Violet;
                element.BackgroundColor = Multiply(element.HeaderColor, 0.75f);
            }
            else
            {
                SetElementColor(element);
            }
        }

        private static System.Drawing.Color Multiply(System.Drawing.Color color, float scalar)
        {
            // Channels are truncated by the int cast and alpha is kept. With the 0.75 used here
            // the channels stay within 0-255, the range FromArgb accepts.
            return System.Drawing.Color.FromArgb(
                color.A,
                (int)(color.R * scalar),
                (int)(color.G * scalar),
                (int)(color.B * scalar));
        }
        #endregion

        #region Internals
        /* Zoom to all elements if no selection */
        void ZoomToAllIfNoSelection()
        {
            // Selected elements that the control reports as not visible are ignored when deciding
            // where to zoom.
            var selects = graphControl.SelectedElements.Where(e => {
                return graphControl.IsVisible(e);
            }).ToList();
            if (selects.IsEmpty())
            {
                graphControl.ZoomToAll();
                return;
            } 
            
            // When something visible is selected, the view only moves if those elements lie
            // outside it.
            graphControl.ZoomToElementsIfOutsideView(selects);
        }

        /* Add the set of scene bricks to the graph. */
        int AddSceneBricks(IEnumerable<BrickFile> brickFiles)
        {
            // Add scene bricks to searchable results
            var bricks = brickFiles.Select(b =>
            {
                // Scene bricks are found in scene.Bricks by AddBricksInternal, so they never
                // become global view models.
                return b.ResourceID;
            }).ToList();

            AddBricksInternal(bricks);
            sceneBricks.AddRange(bricks.Select(Lookup));
            // sceneBricks is a set, so a repeated ID counts once; the returned value is the set's
            // total size.
            return sceneBricks.Count;
        }

        int AddGlobalBricks()
        {
            // Start at the non global bricks
            var start = viewModels.Values.Where(b => !b.IsGlobal).Where(Follow);
            // The walk starts from every non-global brick except the common bricks skipped by
            // Follow, and takes each of their cached back references.
            var remaining = start.SelectMany(b => b.BackReferences).ToHashSet();
            int numAddedBricks = 0;
            while (!remaining.IsEmpty())
            {
                // AddBricksInternal returns only IDs whose view model it just created. Bricks
                // already in the graph therefore drop out of the frontier, and the loop ends once
                // a round adds nothing new.
                remaining = AddBricksInternal(remaining).ToHashSet();
                numAddedBricks += remaining.Count;
                // Each newly created brick already has its back references cached by Get inside
                // AddBricksInternal, so the indexer reads that cache for the next frontier.
                remaining = remaining.SelectMany(b => backReferences[b]).ExceptNull().ToHashSet();
            }
            return numAddedBricks;
        }

        /* Fully rebuild from the given scene. */
        void Rebuild(Scene newScene)
        {
            // The wait cursor covers the whole rebuild, and the selection IDs are captured before
            // Clear destroys the elements they refer to.
            var originalCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            var selection = SelectedResourceIds;

            graphControl.BeginUpdate();

            Clear();
            scene = newScene;
            if (scene != null)
            {
                // Bricks with an empty ResourceID are skipped. A null or empty scene leaves the
                // graph cleared, but search, selection restore and the rebuilt event still run.
                var bricks = scene.Bricks.Where(b => !b.ResourceID.IsEmpty).ToList();
                if (!bricks.IsEmpty())
                {
                    NumSceneBricks = AddSceneBricks(bricks);

                    if (showGlobalBricks)
                    {
                        NumGlobalBricks = AddGlobalBricks();
                    }
                    // Every element is either a scene brick or a global brick added by the walk;
                    // with globals hidden, both sides are zero.
                    G2Debug.Assert(NumGlobalBricks == elements.Count - NumSceneBricks);

                    ConnectInternal();
                    Layout();
                }
            }

            // DoSearch reapplies the current search text to the new elements; its selection is
            // then replaced by the saved one, while its marks remain.
            DoSearch();

            graphControl.SetSelection(GetElements(selection));
            graphControl.EndUpdate();

            // Subscribers added through RebuiltHandler run after the control update has ended.
            if (onUpdateCompleted != null)
            {
                onUpdateCompleted();
            }

            Mouse.OverrideCursor = originalCursor;
        }

        BrickViewModel Lookup(ResourceID resourceId)
        {
            BrickViewModel brick;
            // A miss leaves brick null; callers filter these out with Where or ExceptNull.
            viewModels.TryGetValue(resourceId, out brick);
            return brick;
        }

        // Layout by hub and spoke layout.
        internal void Layout()
        {
            // The root is a scene brick with no scene back references; sceneBricks is a HashSet,
            // so which one is taken when several qualify is not defined. With no such brick,
            // layout is skipped entirely.
            var rootBrick = sceneBricks.FirstOrDefault(b => b.BrickFile.BrickBackReferences.IsEmpty());
            if (rootBrick == null)
            {
                return; 
            }

            // Passed as validBricks: only view models that have a graph element can be placed.
            // This set never shrinks; placedBricks tracks progress instead.
            var remainingElements = elements.Keys.ToHashSet();
            IList<BrickViewModel> currentBricks = new BrickViewModel[] { rootBrick }.ToList();

            // Layout.
            var placedBricks = new HashSet<BrickViewModel>();
            var columnInfos = new List<ColumnInfo>();
            while (!currentBricks.IsEmpty())
            {
                // Each column holds only bricks not placed before, and the next column is built
                // from their forward references. Example: R references A and B, A references C:
                // columns [R], [A,B], [C], then the loop stops on an empty reference list.
                currentBricks = ProcessNextColumn(currentBricks, placedBricks, remainingElements, columnInfos);

                currentBricks = currentBricks.SelectMany(b => b.References).Select(Lookup).Where(b => b != null).ToList();
            }

            // Remaining roots start a fresh chain of columns to the right of the first root's
            // chain, all of them sharing the first of these columns.
            currentBricks = sceneBricks.Where(b => b.BrickFile.BrickBackReferences.IsEmpty() && (b != rootBrick)).ToList();
            while (!currentBricks.IsEmpty())
            {
                currentBricks = ProcessNextColumn(currentBricks, placedBricks, remainingElements, columnInfos);

                currentBricks = currentBricks.SelectMany(b => b.References).Select(Lookup).Where(b => b != null).ToList();
            }

            if (ShowGlobalBricks)
            {
                // Globals are reached through back references of placed bricks; scene bricks among
                // them are already placed and get skipped.
                var globals = placedBricks.SelectMany(b => b.BackReferences).Select(Lookup).Where(b => b != null).ToHashSet();
                currentBricks = globals.ToList();
                while (!currentBricks.IsEmpty())
                {
                    currentBricks = ProcessNextColumn(currentBricks.ToList(), placedBricks, remainingElements, columnInfos);

                    // The global walk keeps following back references outward, so globals that
                    // reference globals end up in further columns.
                    currentBricks = currentBricks.SelectMany(b => b.BackReferences).Select(Lookup).Where(b => b != null).Distinct().ToList();
                }
            }

            // There is always at least one column because the root's column was added, so Max does
            // not see an empty list.
            double maxHeight = columnInfos.Max(columnInfo => columnInfo.height);

            graphControl.BeginUpdate();
            // Example: a tallest column of 300 gives 150; a tallest column of 30 gives max(20, 15)
            // = 20.
            double relativeDistribution = Math.Max(HORIZONTAL_SPACING, maxHeight / 2);
            double columnX = 0;
            {
                for (int i = 0; i < columnInfos.Count; ++i)
                {
                    var columnInfo = columnInfos[i];
                    // Each column is centred vertically against the tallest, e.g. height 100
                    // against 300 starts at y = 100.
                    double columnY = (maxHeight - columnInfo.height) / 2;
                    foreach (var element in columnInfo.elements)
                    {
                        // A saved position in Positions overrides this computed spot.
                        UpdatePosition(element, new PointD(columnX, columnY));
                        columnY += element.Size.Height + VERTICAL_SPACING;
                    }

                    double nextColumnHeight = 0;
                    if (i + 1 < columnInfos.Count)
                    {
                        nextColumnHeight = columnInfos[i + 1].height;
                    }

                    double spacing;
                    // ProcessNextColumn sets every column to DEFAULT, which equals
                    // RELATIVE_TO_NEXT, so the gap is half the next column's height. Example: next
                    // height 100 gives 50; after the last column the gap falls back to 20.
                    switch (columnInfo.distribution)
                    {
                        case ColumnInfo.Distribution.RELATIVE_TO_ALL:
                            spacing = relativeDistribution;
                            break;
                        case ColumnInfo.Distribution.RELATIVE_TO_NEXT:
                            spacing = nextColumnHeight / 2;
                            break;
                        case ColumnInfo.Distribution.CONSTANT:
                        default:
                            spacing = HORIZONTAL_SPACING;
                            break;
                    }
                    // A column whose bricks were all placed earlier has width 0 and height -20, so
                    // it contributes only a gap.
                    columnX += columnInfo.width + Math.Max(spacing, HORIZONTAL_SPACING);
                }
            }
            graphControl.EndUpdate();
        }

        /* Zoom to all once the first layout occurs. */
        void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            // Armed by the first Show, so the initial zoom waits until the control has a real
            // size.
            if (zoomToAll)
            {
                graphControl.ZoomToAll();
                zoomToAll = false;
            }
        }

        /* Remove everything from the graph. */
        void Clear()
        {
            // Positions is left alone so user-moved bricks survive the rebuild; the reference
            // caches are cleared so the current filters apply again.
            NumSceneBricks = 0;
            NumGlobalBricks = 0;
            viewModels.Clear();
            elements.Clear();

            sceneBricks.Clear();

            references.Clear();
            backReferences.Clear();

            graphControl.BeginUpdate();
            graphControl.Clear();
            graphControl.EndUpdate();
        }

        /* Update the local element position. Note brick positions in the scene
         * don't matter so we'll store them off. */
        void UpdatePosition(IElement element, PointD position)
        {
            // Elements without a BrickViewModel tag all share the ResourceID.Empty key.
            ResourceID brickResourceId = GetBrickResourceId(element);

            PointD storedPosition;
            // A stored position always wins, so a dragged brick stays put on every layout until
            // ResetPositions.
            if (Positions.TryGetValue(brickResourceId, out storedPosition))
            {
                element.LocalPosition = storedPosition;
            }
            else
            {
                element.LocalPosition = position;
            }
        }

        static ResourceID GetBrickResourceId(IElement element)
        {
            var viewModel = element.Tag as BrickViewModel;
            if (viewModel == null)
            {
                return ResourceID.Empty;
            }
            return viewModel.ResourceId;
        }

        #region Layout Internals
        /// <summary>
        /// Per-column accumulator filled by ProcessNextColumn and read by Layout to place and space
        /// the columns.
        /// </summary>
        class ColumnInfo
        {
            public enum Distribution
            {
                CONSTANT,
                RELATIVE_TO_ALL,
                RELATIVE_TO_NEXT,
                /// <summary>
                /// DEFAULT is an alias for RELATIVE_TO_NEXT, not a separate mode.
                /// </summary>
                DEFAULT = RELATIVE_TO_NEXT,
            }

            /* List of elements in this column. */
            public readonly List<IElement> elements;

            /* Width of this column. */
            public double width;

            /* Height of this column. */
            public double height;

            /* Distribution method of this column. */
            public Distribution distribution;

            /* Default constructor.*/
            public ColumnInfo()
            {
                elements = new List<IElement>();
                width = 0;
                height = 0;
                distribution = Distribution.DEFAULT;
            }
        }

        /**
         * Collect the elements of the next column that have not been placed yet and
         * measure the column.
         */
        IList<BrickViewModel> ProcessNextColumn(IEnumerable<BrickViewModel> bricksInColumn, 
                                                ISet<BrickViewModel> placedBricks, 
                                                ISet<BrickViewModel> validBricks, 
                                                ICollection<ColumnInfo> columnInfos)
        {
            // Null, already placed, or element-less bricks are skipped. Placed bricks are never
            // revisited, which keeps the column walks finite on cyclic references.
            ColumnInfo columnInfo = new ColumnInfo();
            HashSet<BrickViewModel> addedBricks = new HashSet<BrickViewModel>();
            foreach (var brickViewModel in bricksInColumn)
            {
                // Don't re-layout same nodes if they appear in a different column.
                if (brickViewModel != null && !placedBricks.Contains(brickViewModel) 
                                            && validBricks.Contains(brickViewModel))
                {
                    var element = GetElement(brickViewModel);
                    if (element != null)
                    {
                        addedBricks.Add(brickViewModel);
                        columnInfo.elements.Add(element);
                        columnInfo.width = Math.Max(columnInfo.width, element.Size.Width);
                        // Height adds each element plus one spacing, and the extra trailing
                        // spacing is removed below. Example: heights 40 and 60 give 40+20+60+20-20
                        // = 100; an empty column ends at -20.
                        columnInfo.height += element.Size.Height + VERTICAL_SPACING;
                    }
                }
            }

            placedBricks.UnionWith(addedBricks);
            columnInfo.height -= VERTICAL_SPACING;
            columnInfo.distribution = ColumnInfo.Distribution.DEFAULT;

            columnInfos.Add(columnInfo);

            // Only bricks added here are returned, so the caller's next column grows from these
            // alone.
            return addedBricks.ToList();
        }
        #endregion

        /* Add the set of bricks to the graph. */
        IEnumerable<ResourceID> AddBricksInternal(IEnumerable<ResourceID> brickResourceIds)
        {
            var added = new HashSet<BrickViewModel>();
            BrickViewModel viewModel;
            foreach (var brickResourceId in brickResourceIds)
            {
                // Duplicate IDs in the input reuse the first view model, so each ResourceID gets
                // one view model and one element.
                if (!viewModels.TryGetValue(brickResourceId, out viewModel))
                {
                    // A linear search of scene.Bricks per ID; any ID not found in the scene
                    // becomes a global brick. The scene must already be set, as Rebuild does.
                    var brickFile = scene.Bricks.FirstOrDefault(b => b.ResourceID == brickResourceId);
                    bool isGlobal = brickFile == null;
                    viewModel = isGlobal ? new BrickViewModel(brickResourceId) : new BrickViewModel(brickFile);
                    viewModels[brickResourceId] = viewModel;
                    added.Add(viewModel);

                    // References are computed at creation and use the filter and ShowGlobalBricks
                    // values current at that moment.
                    viewModel.References = Get(viewModel, true);
                    viewModel.BackReferences = Get(viewModel, false);
                }

                IElement element;
                if (!elements.TryGetValue(viewModel, out element))
                {
                    element = CreateElement(viewModel);
                    elements[viewModel] = element;
                }
            }

            return added.Select(b => b.ResourceId);
        }

        /* Connect the internal members of the graph. */
        void ConnectInternal()
        {
            // Connections are made only after all bricks exist, so references among bricks added
            // in any order can resolve.
            foreach (var pair in elements)
            {
                BrickViewModel viewModel = pair.Key;
                IElement element = pair.Value;

                foreach (var reference in viewModel.References)
                {
                    AddConnection(element, Lookup(reference));
                }
            }
        }

        void AddConnection(IElement from, BrickViewModel toBrick)
        {
            // References to bricks not in the graph resolve to null and are skipped. A view model
            // without an element is skipped too, and HasElementConnection prevents duplicate
            // edges.
            if (toBrick == null)
            {
                return;
            }
            IElement to;
            if (elements.TryGetValue(toBrick, out to) && !graphControl.HasElementConnection(from, to))
            {
                var connection = graphControl.CreateElementConnection(from, to);
                var viewModel = (BrickViewModel)from.Tag;
                connection.Color = viewModel.IsGlobal ? GlobalConnectionColor : BrickConnectionColor;
            }
        }

        /* Get the graph element given a brick resource. */
        IElement GetElement(BrickViewModel brick)
        {
            IElement element;
            if (!elements.TryGetValue(brick, out element))
            {
                return null;
            }
            return element;
        }

        IEnumerable<IElement> GetElements(IEnumerable<BrickViewModel> bricks)
        {
            return bricks.Select(GetElement).ExceptNull();
        }

        IEnumerable<IElement> GetElements(IEnumerable<ResourceID> bricks)
        {
            // The HashSet removes duplicate IDs, and unknown IDs are dropped by ExceptNull.
            var viewModels = bricks.Select(Lookup).ExceptNull().ToHashSet();
            return viewModels.Select(GetElement);
        }

        /* Create a graph element from a brick resource. */
        IElement CreateElement(BrickViewModel brick)
        {
            IElement element = graphControl.CreateElement(null);
            // Elements get an empty type header and cannot be expanded; the header shows the
            // brick's Name.
            element.EntityTypeHeader = "";
            element.Tag = brick;
            element.Header = brick.Name;
            element.IsExpandable = false;
            SetElementColor(element, brick);

            return element;
        }

        void SetElementColor(IElement element, BrickViewModel brickViewModel = null)
        {
            // CreateElement passes the view model directly; Mark relies on the fallback to the
            // element's Tag. Example: Gold (255,215,0) gives a background of (191,161,0).
            brickViewModel = brickViewModel ?? element.Tag as BrickViewModel;
            if (brickViewModel != null)
            {
                element.HeaderColor = brickViewModel.IsGlobal ? GlobalBackgroundColor : BrickBackgroundColor;
                element.BackgroundColor = Multiply(element.HeaderColor, 0.75f);
            }
        }

        /* Track element positions so they are restored on rebuild. */
        void OnElementsMoved(IEnumerable<IElement> elements)
        {
            // Every moved element's new position is saved under its ResourceID, so later layouts
            // keep it.
            ResourceID brickResourceId;
            foreach (var element in elements)
            {
                brickResourceId = GetBrickResourceId(element);
                Positions[brickResourceId] = element.LocalPosition;
            }
        }

        /* Determine a brick's links if needed or get a cached version.
           This will use the entity system (excludes globals) and metadb
           (no recursion). */
        IList<ResourceID> Get(BrickViewModel viewModel, bool forwardReferences)
        {
            // Separate caches for each direction, keyed by ResourceID and emptied by Clear.
            var table = forwardReferences ? references : backReferences;

            List<ResourceID> resources;
            if (table.TryGetValues(viewModel.ResourceId, out resources))
            {
                return resources;
            }

            // Calculate the references/back references.
            resources = new List<ResourceID>();
            if (forwardReferences)
            {
                // Scene bricks take forward links only from the scene file. Globals take them from
                // metadata, only while globals are shown, and only for entries that pass
                // IsFiltered and Follow.
                if (!viewModel.IsGlobal)
                {
                    // Use the scene's brick references
                    resources.AddRange(viewModel.BrickFile.BrickReferences.Select(b => b.ResourceID));
                }
                else if (ShowGlobalBricks)
                {
                    resources.AddRange(
                        DisposableSingleton<MetaData2>.Instance.GetReferencedResources(viewModel.ResourceId)
                        .Where(r => !IsFiltered(r))
                        .Where(Follow)
                        );
                }
            }
            else
            {
                // Limit the back references to where it's a brick.
                if (ShowGlobalBricks && Follow(viewModel))
                {
                    resources.AddRange(
                            DisposableSingleton<MetaData2>.Instance.GetReferencingResources(viewModel.ResourceId)
                            .Where(r => !IsFiltered(r))
                            );
                }


                if (!viewModel.IsGlobal)
                {
                    // Use the scene's back references
                    resources.AddRange(viewModel.BrickFile.BrickBackReferences.Select(b => b.ResourceID));
                }
            }
            // Duplicates from the scene and metadata sources are collapsed before caching.
            resources = resources.Distinct().ToList();

            // Cache the result.
            table[viewModel.ResourceId].AddRange(resources);
            return resources;
        }

        bool Follow(BrickViewModel viewModel)
        {
            return Follow(viewModel.ResourceId);
        }

        bool Follow(ResourceID resourceId)
        {
            // Skip commonly linked globals (such as GlobalData)
            if (!FilterCommonGlobalReferences)
            {
                return true;
            }
            // Returns false only when the common-reference filter is on and the ID equals one of
            // commonBricks.
            return commonBricks.All(commonBrick => resourceId != commonBrick);
        }

        /// <summary>
        /// Compared with the default case-sensitive string comparer against ResourceID.Extension.
        /// </summary>
        private static readonly HashSet<string> VALID_EXTENSIONS = new HashSet<string>()
                { "brick", "entity" };

        bool IsFiltered(ResourceID resourceId)
        {
            // Invalid IDs, extensions outside the set and, while test filtering is on, paths
            // containing "/_TEST/" or "/QA_Scenes/" in any letter case are dropped.
            if (!resourceId.IsValidResourceID())
            {
                return true;
            }

            if (!VALID_EXTENSIONS.Contains(resourceId.Extension))
            {
                return true;
            }
     
            if (FilterTestBricks)
            {
                string value = resourceId.ToString();
                if (StringUtil.Contains(value, "/_TEST/", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                if (StringUtil.Contains(value, "/QA_Scenes/", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            
            return false;
        }

        System.Drawing.Color BrickBackgroundColor { get; set; }
        System.Drawing.Color BrickConnectionColor { get; set; }

        System.Drawing.Color GlobalBackgroundColor { get; set; }
        System.Drawing.Color GlobalConnectionColor { get; set; }
        #endregion

        /// <summary>
        /// Used as the gap between stacked elements in a column and as the minimum gap between
        /// columns.
        /// </summary>
        const double HORIZONTAL_SPACING = 20.0;
        const double VERTICAL_SPACING = 20.0;

        /// <summary>
        /// Backing delegate for RebuiltHandler, invoked at the end of Rebuild.
        /// </summary>
        Action onUpdateCompleted;
        GraphControl graphControl;
        Scene scene;
        /// <summary>
        /// Armed by Show and cleared by OnSizeChanged after one zoom.
        /// </summary>
        bool zoomToAll;
        /// <summary>
        /// Defaults to false, so global bricks stay hidden until the property is set.
        /// </summary>
        bool showGlobalBricks;
        string searchText;
        readonly DelayedUpdate searchUpdate;

        /// <summary>
        /// One view model per ResourceID, created by AddBricksInternal and emptied by Clear.
        /// </summary>
        readonly Dictionary<ResourceID, BrickViewModel> viewModels = new Dictionary<ResourceID, BrickViewModel>();

        /// <summary>
        /// Forward and back reference caches filled by Get.
        /// </summary>
        readonly MultiMap<ResourceID, ResourceID> references = new MultiMap<ResourceID, ResourceID>();
        readonly MultiMap<ResourceID, ResourceID> backReferences = new MultiMap<ResourceID, ResourceID>();

        /// <summary>
        /// Maps each view model to its graph element; Tag links each element back to its view
        /// model.
        /// </summary>
        readonly Dictionary<BrickViewModel, IElement> elements = new Dictionary<BrickViewModel, IElement>();

        /* All currently top-level bricks */
        readonly ISet<BrickViewModel> sceneBricks = new HashSet<BrickViewModel>();

        /// <summary>
        /// Saved positions keyed by brick; only OnElementsMoved and ResetPositions change entries,
        /// and they persist across rebuilds and scenes.
        /// </summary>
        public Dictionary<ResourceID, PointD> Positions { get; set; }

        /// <summary>
        /// Cleared by the first Show so only that call arms the initial zoom.
        /// </summary>
        bool sceneShownFirstTime = true;

        /* Whether to filter out test bricks. */
        bool filterTestBricks = true;

        /* Whether to filter out commonly referenced bricks such as GlobalData.
           This is an optimization from full global support. As such filtering bricks ends
           the build early by pruning the traversal of globals on repeated visits. */
        bool filterCommonGlobalReferences = true;

        /// <summary>
        /// Raised when the view is rebuilt.
        /// </summary>
        public event Action RebuiltHandler
        {
            // Lock-free add: it tries to swap in the combined delegate and, if another thread
            // changed the field meanwhile, retries with the value it now holds.
            add
            {
                Action localUpdateCompleted = onUpdateCompleted;
                Action comparand;
                do
                {
                    comparand = localUpdateCompleted;
                    localUpdateCompleted = System.Threading.Interlocked.CompareExchange<Action>(
                         ref onUpdateCompleted, (Action)Delegate.Combine(comparand, value), comparand);
                } while (localUpdateCompleted != comparand);
            }
            remove
            {
                // Same retry loop using Delegate.Remove; removing a handler that is not present
                // leaves the delegate unchanged.
                Action localUpdateCompleted = onUpdateCompleted;
                Action comparand;
                do
                {
                    comparand = localUpdateCompleted;
                    localUpdateCompleted = System.Threading.Interlocked.CompareExchange<Action>(
                         ref onUpdateCompleted, (Action)Delegate.Remove(comparand, value), comparand);
                } while (localUpdateCompleted != comparand);
            }
        }
    }
}
