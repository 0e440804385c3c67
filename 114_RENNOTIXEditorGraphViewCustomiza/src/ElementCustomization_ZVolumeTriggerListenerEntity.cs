/*
 * Colors a volume trigger listener's graph node header from live debug values. The constructor
 * picks two header colors, subscribes to live updates and reads the current values once.
 * UpdateEntityEventHandler keeps two flags in step with the entity's m_bEnabled and
 * m_bDebugTriggerState properties and calls OnConditionChanged only when one of them changes.
 * HeaderBackgroundColor turns the flags into a color, and Dispose removes the same handler from
 * the live debug manager.
 */
using System;
using System.Drawing;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomization_ZVolumeTriggerListenerEntity : ElementCustomizationBase
    {
        public ElementCustomization_ZVolumeTriggerListenerEntity() : base() { }

        public ElementCustomization_ZVolumeTriggerListenerEntity(ElementGadgetCustomizationData data) : base(data)
        {
            // 280 - 100 evaluates to 180, so the true color is RGB (180, 255, 180), a light green,
            // and the false color is a light red.
            this.headerBackgroundColor_ConditionTrue = Color.FromArgb(280 - 100, 255, 280 - 100);
            this.headerBackgroundColor_ConditionFalse = Color.FromArgb(255, 220, 220);

            // using our own update logic just to be safe for now, because trigger listeners might not have states associated with them.
            this.SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                var entity = this.data.Entity;
                if (entity != null)
                {
                    // The handler passed here must be the same method given to Subscribe. When the
                    // entity is null, no subscription was made, so there is nothing to remove.
                    LiveDebugManager.Instance.Unsubscribe(entity, UpdateEntityEventHandler);
                }
            }
            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(RENNOTIX.Tools.Editor.Model.Entity entity)
        {
            bool recustomize = false;

            // A null live value leaves conditionEnabled as it was. A non-null value is cast to
            // bool, so the property must hold a bool.
            object valueOfEnabled = LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_bEnabled");
            if (valueOfEnabled != null)
            {
                if (conditionEnabled != (bool)valueOfEnabled)
                {
                    conditionEnabled = (bool)valueOfEnabled;
                    recustomize = true;
                }
            }

            // Unlike m_bEnabled, a missing trigger state is not ignored. If conditionTrue was set,
            // it falls back to false, so the header shows the false color rather than a stale true
            // one.
            var checkCondition = LiveDebugManager.Instance.GetPropertyLiveValue(entity, "m_bDebugTriggerState");
            if (checkCondition != null)
            {
                if (conditionTrue != (bool)checkCondition)
                {
                    conditionTrue = (bool)checkCondition;
                    recustomize = true;
                }
            }
            else if (conditionTrue)
            {
                conditionTrue = false;
                recustomize = true;
            }

            // Recustomization is requested only when at least one flag actually flipped, not on
            // every live update.
            if (recustomize)
            {
                this.OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            var entity = this.data.Entity;
            // Subscribes only for an entity that belongs to a scene. The immediate handler call
            // fills both flags from current live values, so the header is correct before the first
            // pushed update.
            if (entity != null && entity.Scene != null)
            {
                LiveDebugManager.Instance.Subscribe(entity, UpdateEntityEventHandler);
                UpdateEntityEventHandler(entity);
            }
        }

        public override Color? HeaderBackgroundColor
        {
            get
            {
                // While disabled, null is returned, meaning this element supplies no header color
                // whatever the trigger state is.
                if (conditionEnabled)
                {
                    return (conditionTrue) ? this.headerBackgroundColor_ConditionTrue : this.headerBackgroundColor_ConditionFalse;
                }
                return null;
            }
        }

        private Color headerBackgroundColor_ConditionTrue;

        private Color headerBackgroundColor_ConditionFalse;

        private bool conditionEnabled;

        private bool conditionTrue;
    }
}
