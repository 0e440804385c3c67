/*
 * Colours a drama situation node's header from the entity's live debug values. At construction the
 * node subscribes to live updates for its entity, but only when the entity belongs to a scene, and
 * it pulls the values once at once. Each update passes the entity to liveValues, and only a real
 * change raises OnConditionChanged. HeaderBackgroundColor is read from liveValues. Dispose
 * unsubscribes the handler for any non-null entity.
 */
using System.Drawing;

using RENNOTIX.Editor.GraphViewCustomization;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace RENNOTIX.Editor.Addons.SituationView {
    /// <summary>
    /// Node customization for drama situations: the header takes the situation view's state colour
    /// (done, disabled, waiting, running) from the situation's live values.
    /// </summary>
    public class ElementCustomization_ZDramaSituationEntity : ElementCustomizationBase {
        public ElementCustomization_ZDramaSituationEntity(ElementGadgetCustomizationData data) : base(data) {
            // liveValues already exists here, because field initialisers run before the base
            // constructor.
            this.SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (this.data.Entity != null) {
                    Singleton<LiveDebugManager>.Instance.Unsubscribe(this.data.Entity, this.UpdateEntityEventHandler);
                }
            }
            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(Entity entity) {
            // Redraws only when a live value changed.
            if (this.liveValues.UpdateLiveValues(entity)) {
                this.OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate() {
            Entity entity = this.data.Entity;
            // An entity without a scene gets no subscription and no first update, so its header
            // keeps the colour that liveValues gives with no values read.
            if ((entity != null) && (entity.Scene != null)) {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, this.UpdateEntityEventHandler);
                // The first update is pulled at once, so the header is coloured before any live
                // change arrives.
                this.UpdateEntityEventHandler(entity);
            }
        }

        public override Color? HeaderBackgroundColor {
            get { return this.liveValues.GetBackColor(); }
        }

        private readonly ZDramaSituationEntityUtils.SituationLiveValues liveValues = new ZDramaSituationEntityUtils.SituationLiveValues();
    }
}
