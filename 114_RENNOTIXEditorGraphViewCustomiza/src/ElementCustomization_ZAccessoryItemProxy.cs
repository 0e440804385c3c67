/*
 * Tints an element's header light green while the entity's live debug boolean
 * m_bGC_DebugHasItemState is true, and leaves the default header otherwise. The constructor
 * subscribes the handler with the LiveDebugManager singleton and calls it once to get the current
 * value. Later updates run the same handler, which requests a repaint only when the boolean
 * changes. Dispose unsubscribes.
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
    public class ElementCustomization_ZAccessoryItemProxy : ElementCustomizationBase
    {
        //
        // Member
        //
        private Color headerBackgroundColor_ConditionTrue;
        private bool conditionTrue = false;

        //
        // Construction / Destruction
        //
        public ElementCustomization_ZAccessoryItemProxy()
        {
        }

        public ElementCustomization_ZAccessoryItemProxy(ElementGadgetCustomizationData data)
            : base(data)
        {
            this.headerBackgroundColor_ConditionTrue = Color.FromArgb(180, 255, 180);

            // Called after the colour is set, because it runs the handler straight away.
            SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Entity e = this.data.Entity;
                // Unsubscribes whenever an entity is set, even if no scene was present at
                // construction and no subscription was made.
                if (e != null)
                    G2Utility.Singleton<LiveDebugManager>.Instance.Unsubscribe(e, UpdateEntityEventHandler);
            }

            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(Entity entity)
        {
            object val = G2Utility.Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bGC_DebugHasItemState");
            if (val != null)
            {
                // The live value must be a boxed bool; a null value is handled in the else branch
                // instead.
                bool checkConditionTrue = (bool)val;
                if (conditionTrue != checkConditionTrue)
                {
                    conditionTrue = checkConditionTrue;
                    OnConditionChanged();
                }
            }
            else if (conditionTrue == true)
            {
                // No live value is treated as false, so a tinted header reverts and repaints.
                conditionTrue = false;
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            Entity e = this.data.Entity;
            // Only entities in a scene are subscribed; others keep the default header.
            if (e != null && e.Scene != null)
            {
                G2Utility.Singleton<LiveDebugManager>.Instance.Subscribe(e, UpdateEntityEventHandler);
                UpdateEntityEventHandler(e);
            }
        }

        public override Color? HeaderBackgroundColor
        {
            get
            {
                if (conditionTrue)
                    return this.headerBackgroundColor_ConditionTrue;
                // Null leaves the header colour to the default.
                return null;
            }
        }
    }
}
