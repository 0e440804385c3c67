/*
 * Tints an element's header orange while the entity's live m_pItem value is any text other than
 * [None], and leaves the default header otherwise. The constructor subscribes the handler with the
 * LiveDebugManager singleton and runs it once to get the current value. Later updates run it again
 * and request a repaint only when the flag changes. Dispose unsubscribes.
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
    public class ElementCustomization_ZActorItemAction : ElementCustomizationBase
    {
        //
        // Member
        //
        private Color headerBackgroundColor_ConditionTrue;
        private bool conditionTrue = false;

        //
        // Construction / Destruction
        //
        public ElementCustomization_ZActorItemAction()
        {
        }

        public ElementCustomization_ZActorItemAction(ElementGadgetCustomizationData data)
            : base(data)
        {
            // Orange tint used while the live item text is anything but [None].
            this.headerBackgroundColor_ConditionTrue = Color.FromArgb(255, 128, 60);

            SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Entity e = this.data.Entity;
                if (e != null)
                    G2Utility.Singleton<LiveDebugManager>.Instance.Unsubscribe(e, UpdateEntityEventHandler);
            }

            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(Entity entity)
        {
            object val = G2Utility.Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_pItem");
            if (val != null)
            {
                // The live value must be a string. For example, [None] gives false and any other
                // text gives true; the comparison is exact and case-sensitive.
                bool checkConditionTrue = !((string)val).Equals("[None]");
                if (conditionTrue != checkConditionTrue)
                {
                    conditionTrue = checkConditionTrue;
                    OnConditionChanged();
                }
            }
            else if (conditionTrue == true)
            {
                // No live value counts the same as [None], so a tinted header reverts and
                // repaints.
                conditionTrue = false;
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            Entity e = this.data.Entity;
            // Entities outside a scene are not subscribed and keep the default header.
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
                // Null keeps the default header colour.
                return null;
            }
        }
    }
}
