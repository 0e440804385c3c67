using System;
using Util = RENNOTIX.Tools.Editor.Model.Util;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.GraphViewCustomization;

using RENNOTIX.Base.Model.Progress;

using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.Editor.EntityGraph;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Issues;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Services;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;

using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.ToolsBase.Model.PluginServices;


namespace RENNOTIX.Tools.Editor
{
    /// <summary>
    /// Map the current set of entities onto a graph control.
    /// </summary>
    public sealed partial class GraphBinder : StrictDisposable, RENNOTIX.Editor.GraphViewCustomization.IElementCustomizationProvider
    {
        #region Constants

        private const double GRAPH_PASTE_OFFSET = 40d;

        #endregion Constants
        #region Events

        /// <summary>
        /// Event that is called when the graph elements are rebuilt.
        /// </summary>
        public event GraphElementsRebuiltHandler GraphElementsRebuilt;

        #endregion Events
        #region View related fields.

        /// <summary>
        /// The graph view, owner of the graph control.
        /// </summary>
        private readonly GraphView graphView;

        /// <summary>
        /// The graph control.
        /// </summary>
        private readonly IGraphControl graphControl;

        /// <summary>
        /// The graph path.
        /// </summary>
        private readonly GraphPath graphPath;

        #endregion View related fields.
        #region Entities model

        /// <summary>
        /// The document being edited.
        /// </summary>
        private EntityDocument document;

        /// <summary>
        /// The visual elements associated with entities.
        /// </summary>
        private readonly Dictionary<Entity, EntityBinder> entityBinders = new Dictionary<Entity, EntityBinder>();

        /// <summary>
        /// Visualization information associated with entities, such as their expanded state and position
        /// in the graph control.
        /// </summary>
        private readonly Dictionary<Entity, ViewInfo> viewInfos = new Dictionary<Entity, ViewInfo>();

        /// <summary>
        /// The event handlers registered to graph control events.
        /// </summary>
        private readonly GraphEventHandlers graphEventHandlers;

        /// <summary>
        /// The event handlers registered to scene events in the document.
        /// </summary>
        private readonly SceneEventHandlers sceneEventHandlers;

        #endregion Entities model
        #region Runtime debugging fields.

        /// <summary>
        /// The engine and scene services.
        /// </summary>
        private IDOMService domService;
        private IEngineService engineService;
        private IPanelService panelService;

        /// <summary>
        /// The action to remove all pin signal logging events.
        /// </summary>
        private RENNOTIX.Tools.ActionSystem.Action clearAllPinSignalLoggingEvents;

        /// <summary>
        /// Map of pin connections to the number of times the connection has been signaled since clearing
        /// all entity events.
        /// </summary>
        private readonly Dictionary<PinConnection, int> signalledConnections = new Dictionary<PinConnection, int>();

        /// <summary>
        /// Mapping between pin connections and graph control connections within the context entity.
        /// </summary>
        private readonly Dictionary<PinConnection, IPinConnection> localConnections = new Dictionary<PinConnection, IPinConnection>();

        /// <summary>
        /// Mapping between pin connections and graph control connections that a connection is forwarded to through
        /// evaluation of exposed entities.
        /// </summary>
        private readonly MultiMap<PinConnection, IPinConnection> forwards = new MultiMap<PinConnection, IPinConnection>();

        /// <summary>
        /// Mapping between pin connections and drawn pins. There may be more than one target for each connection
        /// (for example: property -> this entity), so a multimap is required.
        /// </summary>
        private readonly MultiMap<PinConnection, Tuple<PinConnection, IPinConnection>> directPins = new MultiMap<PinConnection, Tuple<PinConnection, IPinConnection>>();

        /// <summary>
        /// Map state entity current states.
        /// </summary>
        private readonly Dictionary<Entity, string> stateEntities = new Dictionary<Entity, string>();

        #endregion Runtime debugging fields.
        #region Graph construction fields.

        /// <summary>
        /// Set to <c>true</c> when the graph is being rebuilt.
        /// </summary>
        private readonly ScopeFlag rebuildingGraph = new ScopeFlag();

        /// <summary>
        /// Set to <c>true</c> when binding or otherwise updating is going on in response to a context entity
        /// change.
        /// </summary>
        private readonly ScopeFlag settingContextEntity = new ScopeFlag();

        #endregion Graph construction fields.
        #region Navigation history

        /// <summary>
        /// The graph history.
        /// </summary>
        private readonly GraphHistory history = new GraphHistory();

        #endregion Navigation history
        #region Initialization

        /// <summary>
        /// Initialize a new instance of the entity graph viewer and binder.
        /// </summary>
        /// <param name="graphView">The graph view.</param>
        /// <param name="graphPath">The graph path.</param>
        public GraphBinder(GraphView graphView, GraphPath graphPath)
        {
            panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            panelService.InitializationFinished += panelService_InitializationFinished;

            engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();
            engineService.PlayModeChanged += engineService_PlayModeChanged;

            domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();

            EntityCopyPasteData.EntitiesPasted += OnEntitiesPasted;

            this.graphView = graphView;
            graphControl = graphView.GraphControl;
            this.graphPath = graphPath;
            graphEventHandlers = new GraphEventHandlers(this, graphControl);
            sceneEventHandlers = new SceneEventHandlers(this, graphControl, graphPath);

            domService.EntityVisibilityChanged += OnEntityVisibilityChanged;

            history.NavigationOccurred += HistoryNavigationOccurred;
        }

        #endregion Initialization
        #region Pin information

        /// <summary>
        /// Get the name of the pin based on the model entity portrayed by the
        /// visual pin. This method requires the pin to be based on a model entity
        /// (thus it must be a left or right pin).
        /// </summary>
        /// <param name="pin">The visual pin based on a model entity.</param>
        /// <returns>THe name of the model entity pin.</returns>
        public static string GetEntityPinName(IPin pin)
        {
            G2Debug.Assert(
                pin.Placement == Placement.Left || pin.Placement == Placement.Right,
                "Only left and right pins are based on entity pins.");
            // Entity-based pins keep their model name in Tag, so the name here is Tag.ToString().
            // The same applies to top and bottom pins.
            return pin.Tag.ToString();
        }

        /// <summary>
        /// Determines if the pin is an input pin as compared to an output pin.
        /// </summary>
        /// <param name="pin">The pin to test.</param>
        /// <returns>
        /// <c>true</c> if the pin is an entity input,
        /// <c>false</c> if the pin is an entity output.
        /// </returns>
        public static bool IsInputPin(IPin pin)
        {
            G2Debug.Assert(
                pin.Placement == Placement.Left || pin.Placement == Placement.Right, 
                "Only left and right pins are based on entity pins.");

            // Left pins are inputs and right pins are outputs. Top and bottom pins must not be
            // passed here.
            return pin.Placement == Placement.Left;
        }

        /// <summary>
        /// Determines if a pin exists with information on the entity.
        /// </summary>
        public static bool HasPinInfo(Entity entity, IPin pin)
        {
            string name = GetEntityPinName(pin);
            return IsInputPin(pin)
                ? entity.HasInputPinInfo(name)
                : entity.HasOutputPinInfo(name);
        }

        /// <summary>
        /// Retrieve the pindescription exactly associated with a pin.
        /// </summary>
        public static bool TryGetPinInfo(Entity entity, IPin pin, out PinInfo pinInfo)
        {
            string name = GetEntityPinName(pin);
            return IsInputPin(pin)
                ? entity.TryGetInputPinInfo(name, out pinInfo)
                : entity.TryGetOutputPinInfo(name, out pinInfo);
        }

        /// <summary>
        /// Get the pin info exactly associated with a pin. The pin must have an associated pindescription.
        /// </summary>
        public static PinInfo GetPinInfo(Entity entity, IPin pin)
        {
            PinInfo pinInfo;
            // When no info is found, the debug failure reports it, and the method then returns the
            // default PinInfo.
            if (!TryGetPinInfo(entity, pin, out pinInfo))
            {
                G2Debug.Fail(string.Format("Entity has no pin named {0}", GetEntityPinName(pin)));
            }
            return pinInfo;
        }

        /// <summary>
        /// Find a pin info associated with a pin, potentially in an exposed entity if the pin is not local.
        /// </summary>
        public static PinInfo? FindExposedPinInfo(Entity entity, IPin pin)
        {
            string name = GetEntityPinName(pin);
            return IsInputPin(pin)
                ? entity.FindExposedInputPin(name)
                : entity.FindExposedOutputPin(name);
        }

        /// <summary>
        /// Get the name of the property based on the model entity portrayed by the
        /// visual pin. This method requires the pin to be based on a model entity
        /// (thus it must be a bottom pin).
        /// </summary>
        /// <param name="pin">The visual pin based on a model entity.</param>
        /// <returns>THe name of the model entity pin.</returns>
        public static string GetPropertyName(IPin pin)
        {
            G2Debug.Assert(
                pin.Placement == Placement.Bottom,
                "Only bottom pins are based on entity properties.");
            return pin.Tag.ToString();
        }

        #endregion Pin information
        #region Exposed entity information

        /// <summary>
        /// Get the name of the exposed entity based on the model entity portrayed by the
        /// visual pin. This method requires the pin to be based on a model entity
        /// (thus it must be a top pin).
        /// </summary>
        /// <param name="pin">The visual pin based on a model entity.</param>
        /// <returns>The name of the model entity pin.</returns>
        public static string GetExposedEntityName(IPin pin)
        {
            G2Debug.Assert(
                pin.Placement == Placement.Top,
                "Only top pins are based on exposed entities.");
            return pin.Tag.ToString();
        }

        /// <summary>
        /// Get the exposed entity info associated with a pin, if any.
        /// </summary>
        /// <param name="entity">The entity that exposed the entity.</param>
        /// <param name="pin">The pin the pertains to the entity's exposed entity.</param>
        /// <returns>The exposed entity information, the null value of no info exists.</returns>
        private static ExposedEntityInfo? GetExposedEntityInfo(Entity entity, IPin pin)
        {
            ExposedEntityInfo info;
            var found = entity.TryGetExposedEntityInfo(GetExposedEntityName(pin), out info);
            // When no exposed entity info exists, this returns null rather than the default struct
            // value.
            return found ? info : (ExposedEntityInfo?)null;
        }

        #endregion Exposed entity information
        #region Pin exposure state information

        /// <summary>
        /// Determine if a pin is an exposed pin, meaning it is embedded in this entity from
        /// another entity.
        /// </summary>
        /// <param name="entity">The entity that owns the pin.</param>
        /// <param name="pin">The pin to test for exposure.</param>
        /// <returns><c>true</c> if the pin is exposed, <c>false</c> if not.</returns>
        public static bool IsExposed(Entity entity, IPin pin)
        {
            // Bottom pins refer to properties, left and right pins to entity pins, and top pins to
            // exposed entities. Each kind is looked up by its own Tag name.
            switch (pin.Placement)
            {
                case Placement.Bottom:
                    var property = entity.FindExposedProperty(GetPropertyName(pin));
                    return property != null;

                case Placement.Left:
                case Placement.Right:
                    var pinInfo = FindExposedPinInfo(entity, pin);
                    return pinInfo.HasValue;

                case Placement.Top:
                    // For top pins, only exposed entity info stored locally on this entity
                    // counts.
                    return entity.HasLocalExposedEntityInfo(GetExposedEntityName(pin));

                default:
                    G2Debug.Assert(false, string.Format("Unexpected pin placement '{0}'.", pin.Placement));
                    return false;
            }
        }

        #endregion Pin exposure state information
        #region Issue reporting

        internal void UpdateSceneIssues()
        {
            if (Scene != null)
            {
                // With no scene, both error flags are reset, so stale error markers do not stay
                // visible.
                graphView.SceneHasErrors = (Scene.SceneIssues.GetCount(IssueSeverity.ERROR) > 0);
                // This only checks whether the context entity itself has an error. Errors in its
                // children do not set this flag.
                graphView.ContextEntityHasErrors = Scene.SceneIssues.GetAffectedEntities(IssueSeverity.ERROR).Contains(ContextEntity);
            }
            else
            {
                graphView.SceneHasErrors = false;
                graphView.ContextEntityHasErrors = false;
            }
        }

        #endregion Issue reporting
        #region Construction

        /// <summary>
        /// Handle dispose event.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> if managed objects should be disposed, <c>false</c> if finalizing.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // NOTE: we do want to clean up some events and event handlers here, but only when disposing is true,
            // we have a potential internal loop problem where while unbinding the document, an unrelated object
            // can become dependent on an event (listening through a lambda) that would need us to be around to
            // have an event sent from its clean-up.

            if (disposing)
            {
                // Unbind needs the document to still be set, so the document is cleared only
                // afterwards.
                if (document != null)
                {
                    Unbind();
                    document = null;
                }

                if (panelService != null)
                {
                    panelService.InitializationFinished -= panelService_InitializationFinished;
                    panelService = null;
                }

                if (engineService != null)
                {
                    engineService.PlayModeChanged -= engineService_PlayModeChanged;
                    engineService = null;
                }

                if (domService != null)
                {
                    domService.EntityVisibilityChanged -= OnEntityVisibilityChanged;
                    domService = null;
                }

                history.NavigationOccurred -= HistoryNavigationOccurred;

                EntityCopyPasteData.EntitiesPasted -= OnEntitiesPasted;
            }
        }

        #endregion Construction
        #region Properties

        /// <summary>
        /// Get or set an entity model service.
        /// </summary>
        public IEntityCreator EntityCreator { get; set; }

        /// <summary>
        /// Get the root entity.
        /// </summary>
        private Entity RootEntity
        {
            get
            {
                return document == null ? null : document.SceneEntity;
            }
        }

        /// <summary>
        /// Access the document currently bound to the graph control.
        /// </summary>
        public EntityDocument Document
        {
            get { return document; }

            set
            {
                using (Progress.Start("Populating GraphView", 0, 1))
                {
                    if (value != document)
                    {
                        // Expanded state and positions belong to the old document, so they are
                        // dropped before unbinding. This happens only when the document actually
                        // changes, so assigning the same document keeps them.
                        viewInfos.Clear();

                        if (document != null)
                        {
                            // Unbind must run while the old document is still assigned, because it
                            // only detaches its handlers when document is not null.
                            Unbind();
                        }

                        document = value;

                        // Bind is also called for a null document. In that case it only clears the
                        // history.
                        Bind();
                    }
                }
            }
        }

        /// <summary>
        /// Access the scene being in the graph.
        /// </summary>
        private Scene Scene
        {
            get { return Document == null ? null : Document.SceneEntity; }
        }

        /// <summary>
        /// Access the entity inside the scene currently acting as a context
        /// for the displayed graph.
        /// </summary>
        private Entity ContextEntity
        {
            get { return @Scene == null ? null : @Scene.ContextEntity; }
        }

        #endregion Properties
        #region Binding access

        /// <summary>
        /// Retrieve the model entity that owns the visual element.
        /// </summary>
        /// <param name="element">The visual element.</param>
        /// <returns>The entity owner.</returns>
        public static Entity GetEntityFromGraphElement(IElement element)
        {
            // The cast assumes every element's Tag holds an EntityBinder, as set in
            // GetOrCreateGraphElementFromEntity.
            EntityBinder binder = (EntityBinder)element.Tag;
            return binder.Entity;
        }

        /// <summary>
        /// Retrieve the visual element associated exactly with a given model entity.
        /// </summary>
        /// <param name="entity">The entity in the model.</param>
        /// <returns>The visual element bound to that exact entity.</returns>
        public IElement GetGraphElementFromEntity(Entity entity)
        {
            EntityBinder binder;
            bool found = entityBinders.TryGetValue(entity, out binder);
            return found ? binder.Element : null;
        }

        /// <summary>
        /// Retrieve the visual element associated exactly with a given model entity, automatically
        /// creating one if it doesn't already exist.
        /// </summary>
        /// <param name="entity">The entity in the model.</param>
        /// <returns>The visual element bound to that exact entity.</returns>
        public IElement GetOrCreateGraphElementFromEntity(Entity entity)
        {
            IElement element = GetGraphElementFromEntity(entity);
            if (element != null) return element;

            // Only create elements on demand, when the entity is shown in the context entity,
            // the is visible, etc..
            if (entity.Parent != ContextEntity || !domService.IsEntityVisible(entity)) return null;

            IElement parent = GetGraphElementFromEntity(ContextEntity);
            if (parent == null) return null;

            IElement newElement = graphControl.CreateElement(parent);
            // New on-demand elements start as not expandable. The binder is stored both in the
            // dictionary and in the element's Tag, because GetEntityFromGraphElement reads it back
            // through the Tag.
            newElement.IsExpandable = false;
            EntityBinder newBinding = new EntityBinder(this, newElement, entity);
            entityBinders.Add(entity, newBinding);
            newElement.Tag = newBinding;
            return newElement;
        }

        #endregion Binding access
        #region History

        /// <summary>
        /// Get the navigation history.
        /// </summary>
        public GraphHistory History
        {
            get { return history; }
        }

        #endregion History
        #region Reference Extension

        /// <summary>
        /// Update all entities with their references to other entities, adding to them
        /// as necessary.
        /// </summary>
        public void UpdateAllReferencingEntities()
        {
            var refs = Util.GetAllEntityReferencesFrom(Scene.AllEntitiesRecursive);
            foreach (var reference in refs)
            {
                foreach (var o in reference.GetEntityReferences())
                {
                    var to = Scene.FindEntity(o);
                    if (to != null)
                    {
                        // References are only recorded on target entities that are currently shown
                        // in the view. Targets outside the view are skipped.
                        if (IsEntityInView(to))
                        {
                            var toBinder = GetBinderFromEntity(to);
                            toBinder.AddReferencingEntity(reference.FromEntity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear out all references to other entities.
        /// </summary>
        public void ClearAllReferencingEntities()
        {
            foreach (var binder in entityBinders.Values)
            {
                binder.ClearReferencingEntities();
                if (binder.ThisPin != null)
                {
                    // Clearing the references also resets the inner colour of ThisPin, for binders
                    // that have one.
                    binder.ThisPin.ResetInnerColor();
                }
            }
        }

        #endregion Reference Extension
        #region Pin signal event handing and highlighting

        private void HandlePinSignaledEvents(IEnumerable<PinSignaledEventArgs> pinSignaledEvents)
        {
            var highlights = new List<Tuple<IPinConnection, int>>(); // Keep track of highlights.

            // Each signal increments the count before the highlights are gathered. This way a
            // connection signalled several times in one batch shows its final count.
            foreach (PinConnection connection in pinSignaledEvents.Select(e => e.Connection))
            {
                RegisterConnectionSignal(connection);
                CollectHighlights(connection, highlights);
            }

            // Apply highlights all at once.
            Highlight(highlights);
        }

        private void RegisterConnectionSignal(PinConnection connection)
        {
            // The first signal for a connection stores 1, and each later one adds 1.
            if (signalledConnections.ContainsKey(connection))
            {
                signalledConnections[connection] += 1;
            }
            else
            {
                signalledConnections[connection] = 1;
            }
        }

        /// <summary>
        /// Collect highlights for the connection.
        /// </summary>
        /// <param name="connection">The connection to collect highlights for.</param>
        /// <param name="highlights">The highlights list to append the highlight to.</param>
        private void CollectHighlights(PinConnection connection, ICollection<Tuple<IPinConnection, int>> highlights)
        {
            IPinConnection localConnection;
            if (localConnections.TryGetValue(connection, out localConnection))
            {
                // The same count is shown both on the local connection and on every graph
                // connection it is forwarded to through exposed entities.
                highlights.Add(Tuple.Create(localConnection, signalledConnections[connection]));
            }

            List<IPinConnection> forwardConnections;
            if (forwards.TryGetValues(connection, out forwardConnections))
            {
                foreach (var forwardedConnection in forwardConnections)
                {
                    highlights.Add(Tuple.Create(forwardedConnection, signalledConnections[connection]));
                }
            }
        }

        /// <summary>
        /// Highlight a list of connections and pins.
        /// </summary>
        /// <param name="highlights">A list of highlights to apply.</param>
        private void Highlight(IReadOnlyCollection<Tuple<IPinConnection, int>> highlights)
        {
            // For an empty batch nothing happens, and no update scope is opened.
            if (!highlights.IsEmpty())
            {
                // All highlights are applied inside one BeginUpdate/EndUpdate pair, so the control
                // redraws once per batch instead of once per connection.
                graphControl.BeginUpdate();
                {
                    foreach (var highlight in highlights)
                    {
                        var connection = highlight.Item1;
                        connection.IsHighlighted = true;
                        connection.HighlightCount = highlight.Item2;
                    }
                }
                graphControl.EndUpdate();
            }
        }

        private void StateUpdateHandler(IDictionary<EntityReference, String> stateUpdates)
        {
            IEnumerator<KeyValuePair<EntityReference, String>> enumerator = stateUpdates.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var update = enumerator.Current;
                // State updates for entities that are not in the scene are ignored. Known entities
                // always have their state recorded, even when no binder is shown for them, so the
                // state is available later through GetStateValue.
                var entity = Scene.FindEntity(update.Key.entityID);
                if (entity != null)
                {
                    var binder = GetBinderFromEntity(entity);
                    if (binder != null)
                    {
                        binder.StateValue = update.Value;
                    }
                    if (stateEntities.ContainsKey(entity))
                    {
                        stateEntities[entity] = update.Value;
                    }
                    else
                    {
                        stateEntities.Add(entity, update.Value);
                    }
                }
            }
        }

        private void StatesReset(object sender, EventArgs e)
        {
            // This clears only the stored states. Values already pushed to binders are not reset
            // here.
            stateEntities.Clear();
        }

        private string GetStateValue(Entity entity)
        {
            if (stateEntities.ContainsKey(entity))
            {
                return stateEntities[entity];
            }
            // Entities with no recorded update since the last reset report this placeholder text.
            return "<Initial>";
        }

        internal void ClearConnectionSignals()
        {
            signalledConnections.Clear();
            // This resets both the counts and what is drawn, so the next signal is shown as the
            // first one.
            graphControl.RemoveAllConnectionHighlights();
        }

        #endregion Pin signal event handling
        #region Model access.

        /// <summary>
        /// Get a value indicating if a pin is a pin that belongs to the entity it is displayed within.
        /// </summary>
        /// <param name="pin">The pin to check.</param>
        /// <returns><c>true</c> if the pin is the entity's pin <c>false</c> otherwise.</returns>
        internal static bool IsThisPin(IPin pin)
        {
            // The pin's element Tag must hold a binder. The check compares references to the
            // binder's own ThisPin.
            return ReferenceEquals(pin, GetBinderFromElement(pin.Element).ThisPin);
        }

        #endregion Model access.
        #region Model editing.

        /// <summary>
        /// Set the comment box extra data on an entity.
        /// </summary>
        /// <param name="entity">The Entity to set the extra data on.</param>
        /// <param name="commentBoxes">The comment boxes to set on the Entity.</param>
        internal static void SetCommentBoxesExtraData(Entity entity, IEnumerable<ElementCommentBox> commentBoxes)
        {
            string value = ElementCommentBox.SerializeCommentBoxesToString(commentBoxes);
            // An empty serialization clears the key rather than storing an empty string.
            if (String.IsNullOrEmpty(value))
            {
                CoreEntityCommands.ClearExtraData("Entity comment boxes removed in graph",
                    entity, GraphCommentBoxesKey);
            }
            else
            {
                CoreEntityCommands.SetExtraData("Entity comment boxes changed in graph",
                    entity, GraphCommentBoxesKey, value);
            }
        }

        #endregion
        #region commentbox Transform.

        /// <summary>
        /// Transforms a <see cref="ElementCommentBox"/> into a <see cref="CompositeEntity"/>.
        /// </summary>
        /// <param name="box">The comment box to transform.</param>
        private void TransformCommentBoxToComposite(ElementCommentBox box)
        {
            List<IElement> elements = new List<IElement>(graphControl.FindElementsInRect(box.Bounds));
            // FindElementsInRect decides what belongs to the box. An empty result stops the
            // transform before any command is started.
            if (elements.Count == 0)
            {
                Dialog.ShowError("There are no Entities inside the CommentBox!");
                return;
            }

            List<Entity> entities = new List<Entity>();
            var oldPositions = new Dictionary<Entity, PointD>();
            foreach (IElement element in elements)
            {
                var entity = GetEntityFromGraphElement(element);
                // One invalid entity aborts the whole transform, so a composite is never built
                // from only part of the selection.
                if (entity.ID.IsInvalid)
                {
                    Dialog.ShowError("There are invalid entities in the CommentBox. First resolve them!");
                    return;
                }
                entities.Add(entity);
                oldPositions.Add(entity, element.LocalPosition);
            }

            // This only guards the case where the box held no elements, which the check above
            // already rules out.
            if (entities.Count == 0) return;

            // Calculate an offset by evaluating the topmost left corner.
            PointD offset = new PointD(double.MaxValue, double.MaxValue);
            foreach (PointD pointD in oldPositions.Values)
            {
                offset.X = Math.Min(pointD.X, offset.X);
                offset.Y = Math.Min(pointD.Y, offset.Y);
            }

            string title = box.Title;
            var commentBoxes = EntityBinder.GetCommentBoxes(ContextEntity);

            // Keep track of commentboxes that move into the CompositeEntity.
            var childBoxes = new List<ElementCommentBox>();
            // Comment boxes that overlap the selection, even only partly, also pull the origin up
            // and left. This means any box that moves along can be moved into the composite's
            // space without getting a negative position.
            foreach (var commentboxFromQuery in commentBoxes.Where(o => o.Bounds.IntersectsWith(box.Bounds)))
            {
                offset.X = Math.Min(offset.X, commentboxFromQuery.Bounds.X);
                offset.Y = Math.Min(offset.Y, commentboxFromQuery.Bounds.Y);
            }

            // Pull the origin 10 units further up and left, so the moved entities and boxes keep a
            // margin inside the new composite instead of touching its top-left edge.
            offset.X -= 10;
            offset.Y -= 10;

            // The index only advances when nothing is removed. RemoveAt shifts the next box down
            // into the current slot, so increasing the index in that case would skip a box.
            int index = 0;
            bool commentBoxFoundOnCurrentEntity = false;
            while (index < commentBoxes.Count)
            {
                if (commentBoxes[index] == box)
                {
                    commentBoxes.RemoveAt(index);
                    commentBoxFoundOnCurrentEntity = true;
                }
                else
                {
                    var rect = box.Bounds;
                    // Only boxes wholly contained in the selection move into the composite, and
                    // they are shifted by the same offset as the entities. Boxes that only partly
                    // overlap stay on the context entity, although they still affected the offset.
                    if (rect.Contains(commentBoxes[index].Bounds))
                    {
                        var newBox = commentBoxes[index];
                        var newBoxRect = newBox.Bounds;
                        newBoxRect.Location = (PointF)((PointD)newBox.Bounds.Location - offset);
                        newBox.Bounds = newBoxRect;
                        childBoxes.Add(newBox);
                        commentBoxes.RemoveAt(index);
                        commentBoxFoundOnCurrentEntity = true;
                    }
                    else
                    {
                        index++;
                    }
                }
            }

            // Every edit up to EndCommand is grouped into one command, so the whole transform is
            // undone as a single step. The early returns above all happen before this point, so no
            // command is ever left open.
            CommandManager.BeginCommand("Transform CommentBox to Composite");

            // Remove commentboxes from current entity, and place them in the CompositeEntity.
            if (commentBoxFoundOnCurrentEntity)
            {
                SetCommentBoxesExtraData(ContextEntity, commentBoxes);
            }

            // Move all entities.
            foreach (Entity entity in entities)
            {
                // Entity positions are made relative to the shared offset, so the smallest entity
                // position inside the composite becomes (10, 10) or more. The same holds for the
                // moved boxes.
                var movePoint = oldPositions[entity] - offset;
                CoreEntityCommands.SetExtraData("Move entity", entity, GraphLocalPositionKey, movePoint);
            }

            // Create a new CompositeEntity with the commentBoxes bounds.
            var composite = EntityActions.InsertEntityInEntity(Scene.ContextEntity, EntityActions.COMPOSITE_ENTITY_TYPE_RESOURCE,
                                                  true, "Composite");
            // The composite is placed where the comment box stood, so the group stays at the same
            // spot in the context entity's graph.
            CoreEntityCommands.SetExtraData("Move entity", composite, GraphLocalPositionKey, (PointD)box.Bounds.Location);

            // Apply name
            if (!String.IsNullOrEmpty(title))
            {
                CoreEntityCommands.SetExtraData("Set comment", composite, GraphCommentKey, title);
            }

            // Apply the child commentboxes.
            if (childBoxes.Count > 0)
            {
                SetCommentBoxesExtraData(composite, childBoxes);
            }

            // Resize the new CompositeEntity.
            SizeD newSize = (SizeD)box.Bounds.Size;
            // Grow the composite by the same 10 units as the origin margin, so content that was
            // near the box's far edge still fits once everything has moved. For example, a 300x200
            // box gives an expanded size of 310x210.
            newSize.Width += 10;
            newSize.Height += 10;

            CoreEntityCommands.SetExtraData("Expand composite", composite, GraphExpandedSizeKey, newSize);

            // The entities are reparented only after their new local positions have been stored.
            // The context then switches to the composite so the result is shown straight away.
            CoreEntityCommands.MoveEntities(document.SceneEntity, entities, composite);
            CoreEntityCommands.SetContextEntity(composite);

            CommandManager.EndCommand();
        }

        #endregion
        #region Editing.

        #region Undo / Redo

        /// <summary>
        /// Notify view infos that entities have been removed.
        /// </summary>
        /// <param name="entities">The entities that have been removed.</param>
        private void NotifyEntitiesRemoved(IEnumerable<Entity> entities)
        {
            foreach (var e in entities)
            {
                // View infos of removed entities are dropped, so positions and expanded state are
                // not kept for them.
                viewInfos.Remove(e);
            }
        }

        #endregion

        #endregion
        ////////////////////////////////////////////////////////////////////////////////

        void engineService_PlayModeChanged(EditorPlayMode currentPlayMode, EditorPlayMode oldPlayMode)
        {
            // When entering play mode, clear pin signal logging events if enabled.
            if (currentPlayMode == EditorPlayMode.Playing &&
                oldPlayMode == EditorPlayMode.Stopped &&
                graphView.UserOptions.ClearOnPlay)
            {
                // The action is fetched only when the panel service finishes initializing.
                // Entering play mode from edit mode with ClearOnPlay set uses it.
                clearAllPinSignalLoggingEvents.ExecuteOnly();
            }
        }

        void panelService_InitializationFinished()
        {
            clearAllPinSignalLoggingEvents = Singleton<ActionManager>.Instance.GetAction("PinSignalLogging.ClearAllEvents");
        }

        private void Bind()
        {
            // History entries refer to the previous document, so they are always cleared on bind,
            // even when the new document is null.
            history.Clear();
            if (document != null)
            {
                // Signal counts start again from zero for each bound document. Otherwise highlight
                // counts from an earlier scene would carry over.
                signalledConnections.Clear();
                UpdateFromContextEntity();
                sceneEventHandlers.Bind(document);
                // These handlers are attached to the engine scene that is active at bind time.
                // Unbind detaches from whatever ActiveEngine returns then, so the active engine is
                // expected to be the same engine at both points.
                engineService.ActiveEngine.Scene.PinsSignaled += HandlePinSignaledEvents;
                engineService.ActiveEngine.Scene.StateUpdate += StateUpdateHandler;
                engineService.ActiveEngine.Scene.StatesReset += StatesReset;
            }
        }

        private void Unbind()
        {
            if (document != null)
            {
                signalledConnections.Clear();
                sceneEventHandlers.Unbind();
                engineService.ActiveEngine.Scene.PinsSignaled -= HandlePinSignaledEvents;
                engineService.ActiveEngine.Scene.StateUpdate -= StateUpdateHandler;
                engineService.ActiveEngine.Scene.StatesReset -= StatesReset;
            }
        }
    }
}
