/*
 * Colours an element's header from a single boolean read live from the debugger: light green while
 * the named property is true, and light red while it is false or has no live value. The
 * constructor subscribes to the LiveDebugManager singleton for the entity and at once runs the
 * handler to pick up the current state. Each later update runs the same handler, which repaints
 * only when the boolean flips. Dispose removes the subscription.
 */
using System;
using System.Drawing;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Editor.Model;
using System.Windows.Forms;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using G2Utility = RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomization_SingleBoolStateVisualizer : ElementCustomizationBase
    {
        //
        // Member
        //
        private String boolStatePropertyName = null;
        private Color headerBackgroundColor_ConditionFalse;
        private Color headerBackgroundColor_ConditionTrue;
        private bool conditionTrue = false;

        //
        // Construction / Destruction
        //
        public ElementCustomization_SingleBoolStateVisualizer()
        {
        }

        public ElementCustomization_SingleBoolStateVisualizer(ElementGadgetCustomizationData data, string boolStatePropertyName)
            : base(data)
        {
            // Names the live property read on every update; its live value must be a boxed bool or
            // null.
            this.boolStatePropertyName = boolStatePropertyName;
            this.headerBackgroundColor_ConditionTrue = Color.FromArgb(180, 255, 180);
            this.headerBackgroundColor_ConditionFalse = Color.FromArgb(255, 220, 220);

            // Runs after the colours are set, because subscribing also runs the handler once.
            SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribes whenever an entity is set, whether or not SubscribeToLiveUpdate
                // found a scene and subscribed.
                Entity e = this.data.Entity;
                if (e != null)
                    G2Utility.Singleton<LiveDebugManager>.Instance.Unsubscribe(e, UpdateEntityEventHandler);
            }

            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(Entity entity)
        {
            object val = G2Utility.Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, boolStatePropertyName);
            if (val != null)
            {
                // Compares before assigning, so OnConditionChanged and the repaint it requests run
                // only on a real change. For example, false followed by a live true sets true and
                // repaints once; a second true does nothing.
                if (conditionTrue != (bool)val)
                {
                    conditionTrue = (bool)val;
                    OnConditionChanged();
                }
            }
            else if (conditionTrue == true)
            {
                // A missing live value counts as false, so a true state falls back to the false
                // colour and repaints.
                conditionTrue = false;
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            Entity e = this.data.Entity;
            // Entities without a scene are not subscribed and keep the false colour.
            if (e != null && e.Scene != null)
            {
                G2Utility.Singleton<LiveDebugManager>.Instance.Subscribe(e, UpdateEntityEventHandler);
                // Syncs the initial state now rather than waiting for the first live update.
                UpdateEntityEventHandler(e);
            }
        }

        public override Color? HeaderBackgroundColor
        {
            get
            {
                return conditionTrue ? this.headerBackgroundColor_ConditionTrue : this.headerBackgroundColor_ConditionFalse;
            }
        }
    }
}
