/*
 * Customizes how one graph element is drawn and how it reacts to input, based on its entity's live
 * state and on the entities the situation view reports as harvesting it. The constructor resolves
 * the panel, DOM and engine services and finds the situation view control. It hooks
 * RefreshReferencing to that view's refresh event and to the provider's rebuild event, so the
 * harvesting list is cleared and rebuilt whenever either fires. Live debug updates of the entity's
 * m_eState string drive the header colour and the background text. Drawing, tooltip and
 * double-click handlers share the harvesting list and the mouseOverHarvestIcon flag, and Dispose
 * undoes the subscriptions.
 */
namespace RENNOTIX.Editor.Addons.SituationView {
    using RENNOTIX.Editor.Addons.SituationView.Properties;
    using RENNOTIX.Editor.GraphViewCustomization;
    using RENNOTIX.Editor.Services;
    using RENNOTIX.Tools.Editor.Model;
    using RENNOTIX.Tools.Editor.Model.Files;
    using RENNOTIX.Tools.EntityModel;
    using RENNOTIX.Tools.GraphControl;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Services;
    using RENNOTIX.ToolsBase.Model.PluginServices;
    using RENNOTIX.ToolsBase.Model.LiveDebug;
    using TelmeVex;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using Xceed.DockingWindows;
    using RENNOTIX.Editor.EntityCommands;
    using static RENNOTIX.Tools.Editor.Model.Scene;

    public class ElementCustomization_ZActBehaviorEntity : ElementCustomizationBase {
        /// <summary>
        /// Initializes none of the services, pens, fonts or the situation view that the drawing and
        /// event members read.
        /// </summary>
        public ElementCustomization_ZActBehaviorEntity() : base() { }
        public ElementCustomization_ZActBehaviorEntity(ElementGadgetCustomizationData data) : base(data) {
            // The text brush is black at alpha 60, so the state text is drawn faintly behind the
            // element body.
            this.backgroundTextFont = new Font("Verdana", 24);
            this.backgroundTextBrush = new SolidBrush(Color.FromArgb(60, 0, 0, 0));
            this.headerBackgroundColor_Playing = Color.FromArgb(180, 255, 180);
            // The outline pens are 16 units wide and are stroked centred on the frame path, so
            // about half of each stroke falls outside the element's frame.
            this.outlinePenHarvestingDisabled = new Pen(NxColors.LightenColor(ZDramaSituationEntityUtils.BackgroundColor_Disabled, 0.8f), 16f);
            this.outlinePenHarvestingWaiting = new Pen(ZDramaSituationEntityUtils.BackgroundColor_Waiting, 16f);
            this.outlinePenHarvestingRunning = new Pen(ZDramaSituationEntityUtils.BackgroundColor_Running, 16f);

            this.panelService = ServiceManager.Instance.GetServiceInstance<IPanelService>();
            this.domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
            this.engineService = ServiceManager.Instance.GetServiceInstance<IEngineService>();

            // The situation view is found by searching the tool window's controls recursively for
            // a control named with the tool window key, and the first match is used. With no
            // controls or no match, situationView stays null and RefreshReferencing then only
            // clears the list.
            ToolWindow dockWindow = this.panelService.GetToolWindow(SituationView.ToolWindowKey);
            if (!dockWindow.Controls.IsEmpty()) {
                Control[] controls = dockWindow.Controls.Find(SituationView.ToolWindowKey, true);
                if (!controls.IsEmpty()) {
                    this.situationView = controls[0] as SituationViewView;
                    this.situationView.SituationViewRefresh += RefreshReferencing;
                }
                else { this.situationView = null; }
            }
            else { this.situationView = null; }

            data.Provider.GraphElementsRebuilt += RefreshReferencing;
            // This fires for pin connections added anywhere in the current scene entity;
            // PinConnectionsAddedHandler filters for connections leaving this element's entity.
            this.domService.CurrentDocument.SceneEntity.PinConnectionsAdded += PinConnectionsAddedHandler;
            // Subscribing last means the immediate UpdateEntityEventHandler call runs after every
            // field above is set.
            this.SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing) {
            // Harvesting situations are unsubscribed from live updates on both the dispose and the
            // finalizer path; the remaining steps run only when disposing.
            this.ClearHarvestingDramaSituations();
            if (disposing) {
                Entity e1 = this.data.Entity;
                if (e1 != null) {
                    // A new delegate over the same method and instance compares equal to the one
                    // passed to Subscribe.
                    LiveDebugManager.Instance.Unsubscribe(e1, new ToolsBase.Model.LiveDebug.LiveDebugManager.UpdateEntityEventHandler(UpdateEntityEventHandler));
                }
                if (this.situationView != null) {
                    this.situationView.SituationViewRefresh -= RefreshReferencing;
                    this.situationView = null;
                }
                data.Provider.GraphElementsRebuilt -= RefreshReferencing;
                this.domService.CurrentDocument.SceneEntity.PinConnectionsAdded -= PinConnectionsAddedHandler;
                DisposableUtil.DisposeAndNull<Font>(ref this.backgroundTextFont);
                DisposableUtil.DisposeAndNull<Brush>(ref this.backgroundTextBrush);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Clearing first detaches and drops the old situations before the current ones are added,
        /// so entries never accumulate across refreshes. The repaint request makes the outline and
        /// icon reflect the new list.
        /// </summary>
        void RefreshReferencing() {
            this.ClearHarvestingDramaSituations();
            if (this.situationView != null) { this.AddHarvestingDramaSituations(this.situationView.GetHarvestingSituationsForEntity(this.data.Entity)); }
            data.GraphControl.RequestInvalidate();
        }

        /// <summary>
        /// Replaces a direct connection from this entity's "Trans" pin to another entity's "Trans"
        /// pin with a separate transition entity. It applies only when the source supports
        /// ITransitionSource and the target supports ITransitionTarget.
        /// </summary>
        public void PinConnectionsAddedHandler(Entity context, IEnumerable<PinConnection> connections) {
            string from = "Trans";
            string to = "Trans";
            foreach (PinConnection pinConnection in connections) {
                if (pinConnection.FromEntity == this.data.Entity.ID && pinConnection.FromPinName.Equals(from) && pinConnection.ToPinName.Equals(to)) {
                    Entity parent = this.data.Entity.Scene.FindEntity(pinConnection.FromEntity);
                    Entity target = this.data.Entity.Scene.FindEntity(pinConnection.ToEntity);
                    if (parent.SupportsType("ITransitionSource") && target.SupportsType("ITransitionTarget")) {
                        EntityReference reference = new EntityReference(pinConnection.FromEntity);
                        EntityReference other = new EntityReference(pinConnection.ToEntity);

                        IElement parentElement = this.data.Provider.GetGraphElementFromEntity(parent);
                        IElement targetElement = this.data.Provider.GetGraphElementFromEntity(target);

                        // Each centre is the stored graph position plus half the element size. For
                        // example, position (100,40) with size 80x20 gives (140,50); with a target
                        // centre of (300,150), the midpoint is (220,100).
                        PointD parentPosition = (((PointD)parent.GetExtraData("GraphLocalPosition", new PointD(0, 0))) + new PointD(parentElement.Size.Width * 0.5, parentElement.Size.Height * 0.5));
                        PointD targetPosition = (((PointD)target.GetExtraData("GraphLocalPosition", new PointD(0, 0))) + new PointD(targetElement.Size.Width * 0.5, targetElement.Size.Height * 0.5));
                        PointD midPosition = parentPosition + (targetPosition - parentPosition) * 0.5f;

                        // Entity creation, property setup and pin removal all happen between
                        // BeginUpdate and EndUpdate on the graph control.
                        this.data.GraphControl.BeginUpdate();

                        ResourceID entityTemplate = new ResourceID("[assembly:/_pro/design/gamecore/behaviortransition.template?/ActDuration.entitytemplate].entitytype");
                        // The new entity is created under this entity's parent, named "Trans",
                        // from the template resource, and placed at the midpoint.
                        Entity entity = CoreEntityCommands.CreateEntity(this.data.Entity.Parent, entityTemplate, "Trans", true, null);
                        entity.SetExtraData("GraphLocalPosition", midPosition);
                        // m_aFrom holds a one-element list with the source reference, and m_rTo
                        // holds the single target reference.
                        var from2 = new List<EntityReference> { { reference } };
                        entity.SetPropertyValue("m_aFrom", from2);
                        entity.SetPropertyValue("m_rTo", other);
                        // Removing the direct pin connection leaves the new entity as the only
                        // link between the two entities.
                        context.RemovePinConnection(pinConnection);
                        this.data.GraphControl.EndUpdate();
                    }
                }
            }
        }

        /// <summary>
        /// Only a repaint is needed, because DrawCustomUnderlay recomputes the outline pen from
        /// each situation's current flags.
        /// </summary>
        private void HarvestingDramaSituations_ActiveChanged() {
            this.data.GraphControl.RequestInvalidate();
        }

        /// <summary>
        /// A null live value is ignored and the previous state is kept. OnConditionChanged fires
        /// only when the state string actually changes.
        /// </summary>
        public void UpdateEntityEventHandler(Entity entity) {
            object liveState = LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_eState");
            if (liveState != null && this.value != (string)liveState) {
                this.value = (string)liveState;
                this.OnConditionChanged();
            }
        }

        /// <summary>
        /// Subscribes only for an entity that belongs to a scene. The immediate call seeds value
        /// with the current live state.
        /// </summary>
        protected void SubscribeToLiveUpdate() {
            Entity e1 = this.data.Entity;
            if ((e1 != null) && (e1.Scene != null)) {
                LiveDebugManager.Instance.Subscribe(e1, this.UpdateEntityEventHandler);
                this.UpdateEntityEventHandler(e1);
            }
        }

        /// <summary>
        /// The outline pen is chosen as follows. In Paused mode it is always the waiting pen.
        /// Otherwise it is the disabled pen if no situation is enabled, the running pen if any is
        /// running, and the waiting pen in all other cases. For example, one enabled situation that
        /// is not running gives the waiting pen.
        /// </summary>
        public override void DrawCustomUnderlay(Graphics g) {
            if (this.data.Entity.IsContextEntity) { return; }

            RectangleF? rf = this.data.GraphControl.GetElementFrameBounds(this.data.Element);
            if (!rf.HasValue) { return; }

            if (this.harvestingSituations.Count > 0) {
                // Determine outline pen
                Pen pen = this.outlinePenHarvestingWaiting;
                if (this.engineService.PlayMode != EditorPlayMode.Paused) {
                    if (this.harvestingSituations.Find(harvest => harvest.isEnabled) == null) { pen = this.outlinePenHarvestingDisabled; } else if (this.harvestingSituations.Find(harvest => harvest.isRunning) != null) { pen = this.outlinePenHarvestingRunning; }
                }

                GraphicsPath drawingPath = NxPaint.RoundedRectPath(rf.Value, 2);
                g.DrawPath(pen, drawingPath);
            }
        }

        /// <summary>
        /// The icon fills a HeaderHeight square at the header's right end, inset 1.5 on each side.
        /// With HeaderHeight 20 and a frame right edge 200 and top 50, this gives (181.5, 51.5, 17,
        /// 17).
        /// </summary>
        public override void DrawCustomElementFace(Graphics g) {
            if (this.data.Entity.IsContextEntity) { return; }

            // Resets the hover flag once the mouse is over another element, so the next tooltip
            // request counts as entering the icon again.
            if (this.data.GraphControl.CurrentMouseOverElement != this.data.Element) { this.mouseOverHarvestIcon = false; }
            if (this.harvestingSituations.Count > 0) {
                RectangleF? rf = this.data.GraphControl.GetElementFrameBounds(this.data.Element);
                if (!rf.HasValue) { return; }
                RectangleF rfimg = new RectangleF();
                rfimg.Height = this.data.GraphControl.HeaderHeight;
                rfimg.Width = this.data.GraphControl.HeaderHeight;
                rfimg.X = rf.Value.Right - this.data.GraphControl.HeaderHeight;
                rfimg.Y = rf.Value.Top;
                rfimg.Inflate(-1.5f, -1.5f);
                g.DrawImage(Resources.showgraphviewharvestedsituations, rfimg);
            }
        }

        /// <summary>
        /// The icon rectangle matches DrawCustomElementFace. The method returns true only when the
        /// hover state changes. Entering the icon returns true with one path per line. Staying over
        /// it returns false, though the tooltip text is still set. Leaving returns true with a null
        /// tooltip.
        /// </summary>
        public override bool RequestTooltip(out String tooltip, PointF mouseAbsPos) {
            var graphBounds = this.data.GraphControl.GetElementFrameBounds(this.data.Element);
            tooltip = null;

            if (!graphBounds.HasValue || this.data.Entity.IsContextEntity) { return false; }

            if (this.harvestingSituations.Count > 0) {
                RectangleF? rf = this.data.GraphControl.GetElementFrameBounds(this.data.Element);
                RectangleF rfimg = new RectangleF();
                rfimg.Height = this.data.GraphControl.HeaderHeight;
                rfimg.Width = this.data.GraphControl.HeaderHeight;
                rfimg.X = rf.Value.Right - this.data.GraphControl.HeaderHeight;
                rfimg.Y = rf.Value.Top;
                rfimg.Inflate(-1.5f, -1.5f);
                if (rfimg.Contains(mouseAbsPos)) {
                    var tooltipb = new StringBuilder();
                    foreach (var harvest in this.harvestingSituations) {
                        tooltipb.Append(harvest.targetEntity.Path);
                        tooltipb.Append("\n");
                    }
                    tooltip = tooltipb.ToString();
                    if (!this.mouseOverHarvestIcon) {
                        this.mouseOverHarvestIcon = true;
                        return true;
                    }
                }
                else if (this.mouseOverHarvestIcon) {
                    this.mouseOverHarvestIcon = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Acts only while the hover flag is set. It selects every harvesting entity in the graph
        /// view and returns true to mark the click handled.
        /// </summary>
        public override bool LeftMouseDoubleClickedHandler(PointF mouseAbsPos) {
            if (this.mouseOverHarvestIcon) {
                var harvestingSituationReferences = new List<EntityReference>();
                foreach (var harvest in this.harvestingSituations) {
                    harvestingSituationReferences.Add(harvest.targetEntity.Ref);
                }
                ZDramaSituationEntityUtils.FindAndSelectEntitiesInGraphView(harvestingSituationReferences, this.domService);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The header turns light green for any non-null state other than "IDLE". A null result
        /// leaves the header colour unchanged.
        /// </summary>
        public override Color? HeaderBackgroundColor {
            get {
                bool statePlaying = (value != null && !value.Equals("IDLE"));
                if (statePlaying) { return this.headerBackgroundColor_Playing; }
                return null;
            }
        }

        /// <summary>
        /// Shows the raw live state string, or nothing before any live value has arrived.
        /// </summary>
        public override string BackgroundText { get { return value; } }
        public override Font BackgroundTextFont { get { return this.backgroundTextFont; } }
        public override Brush BackgroundTextBrush { get { return this.backgroundTextBrush; } }
        /// <summary>
        /// Sets only a minimum body height of 30, leaving the width unconstrained.
        /// </summary>
        public override System.Drawing.Size MinBodySize {
            get {
                return new System.Drawing.Size(0, 30);
            }
        }

        private Color headerBackgroundColor_Playing;
        private Font backgroundTextFont;
        private Brush backgroundTextBrush;

        /// <summary>
        /// Set and cleared by RequestTooltip, also cleared by DrawCustomElementFace, and read by
        /// the double-click handler.
        /// </summary>
        bool mouseOverHarvestIcon = false;

        /// <summary>
        /// Last non-null live value of the entity's m_eState property.
        /// </summary>
        private string value;

        /// <summary>
        /// Each entry has ActiveChanged hooked and live updates subscribed until
        /// ClearHarvestingDramaSituations removes it.
        /// </summary>
        private readonly List<HarvestingSituation> harvestingSituations = new List<HarvestingSituation>();

        private readonly IDOMService domService;
        private readonly IPanelService panelService;
        private readonly IEngineService engineService;
        private SituationViewView situationView;

        private Pen outlinePenHarvestingDisabled;
        private Pen outlinePenHarvestingWaiting;
        private Pen outlinePenHarvestingRunning;

        /// <summary>
        /// For each entity, the situation is wrapped, its ActiveChanged event is hooked, it is
        /// subscribed to live updates and then added. Duplicate entities in the input give
        /// duplicate entries.
        /// </summary>
        private void AddHarvestingDramaSituations(IEnumerable<Entity> harvestingList) {
            foreach (Entity harvestTarget in harvestingList) {
                HarvestingSituation dramaSituation = new HarvestingSituation(harvestTarget);
                dramaSituation.ActiveChanged += HarvestingDramaSituations_ActiveChanged;
                dramaSituation.SubscribeToLiveUpdate();
                this.harvestingSituations.Add(dramaSituation);
            }
        }

        /// <summary>
        /// Each situation is unsubscribed from live updates and detached from ActiveChanged before
        /// the list is emptied, so none keeps calling back into this object.
        /// </summary>
        private void ClearHarvestingDramaSituations() {
            this.harvestingSituations.ForEach((refHarvest) => {
                refHarvest.UnsubscribeFromLiveUpdate();
            });
            this.harvestingSituations.ForEach((refHarvest) => {
                refHarvest.ActiveChanged -= HarvestingDramaSituations_ActiveChanged;
            });
            this.harvestingSituations.Clear();
        }
    }    
}
