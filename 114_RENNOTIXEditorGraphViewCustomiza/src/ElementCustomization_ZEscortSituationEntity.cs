/*
 * Colours a graph element from live debug values of its entity. The data constructor builds the
 * header colours, font and brush, then subscribes UpdateEntityEventHandler to the LiveDebugManager
 * and runs it once, so the cached enabled, running and priority fields start from the entity's
 * current values. Each handler pass compares the fresh values with those fields and calls
 * OnConditionChanged at most once per pass. HeaderBackgroundColor and BackgroundText read only the
 * cached fields. Dispose removes the subscription and frees the font and brush, which this class
 * owns.
 */
using System;
using System.Drawing;

using RENNOTIX;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomization_ZEscortSituationEntity : ElementCustomizationBase
    {
        /// <summary>
        /// Skips all setup: nothing is subscribed and the font and brush stay null, so
        /// BackgroundTextFont and BackgroundTextBrush return null.
        /// </summary>
        public ElementCustomization_ZEscortSituationEntity()
        {
        }

        public ElementCustomization_ZEscortSituationEntity(ElementGadgetCustomizationData data)
            : base(data)
        {
            this.headerBackgroundColor_Disabled = Color.FromArgb(255, 220, 220);
            this.headerBackgroundColor_Waiting = Color.FromArgb(250, 250, 50);
            this.headerBackgroundColor_Running = Color.FromArgb(180, 255, 180);
            this.headerBackgroundColor_Done = Color.FromArgb(150, 150, 150);

            this.backgroundTextFont = new Font("Verdana", 24.0f);
            // The four-argument FromArgb takes alpha first, so this is black at alpha 60 of 255, a
            // faint overlay for the priority text.
            this.backgroundTextBrush = new SolidBrush(Color.FromArgb(60, 0, 0, 0));

            SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only a non-null entity is required here, while the subscribe side also required
                // a scene.
                if (data.Entity != null)
                {
                    Singleton<LiveDebugManager>.Instance.Unsubscribe(data.Entity, this.UpdateEntityEventHandler);
                }

                DisposableUtil.DisposeAndNull(ref backgroundTextFont);
                DisposableUtil.DisposeAndNull(ref backgroundTextBrush);
            }
            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(Entity entity)
        {
            // Gathers changes from all three reads, so listeners get a single OnConditionChanged
            // per pass however many values moved.
            bool conditionChanged = false;
            {
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bIsEnabled");
                // A null result leaves the cached flag unchanged. A boxed value that is not a bool
                // makes the cast throw InvalidCastException.
                if ((value != null) && (this.isEnabled != (bool)value))
                {
                    this.isEnabled = (bool)value;
                    conditionChanged = true;
                }
            }
            {
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bIsRunning");
                if ((value != null) && (this.isRunning != (bool)value))
                {
                    this.isRunning = (bool)value;
                    conditionChanged = true;
                }
            }
            {
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_nPriority");
                // Unboxing needs a boxed int exactly; a boxed long or short would throw here.
                if ((value != null) && (this.priority != (int)value))
                {
                    this.priority = (int)value;
                    conditionChanged = true;
                }
            }

            if (conditionChanged)
            {
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            Entity entity = data.Entity;
            // Without a scene nothing subscribes and the fields keep their defaults (disabled, not
            // running, priority 0), which gives the disabled header and the text "P:0".
            if ((entity != null) && (entity.Scene != null))
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, this.UpdateEntityEventHandler);
                // Pulls the current values at once instead of waiting for the first pushed update.
                UpdateEntityEventHandler(entity);
            }
        }

        #region ElementCustomizationBase members

        public override Color? HeaderBackgroundColor
        {
            get
            {
                // Disabled wins over running: isEnabled false gives the disabled colour whatever
                // isRunning holds. Enabled and running gives the running colour, and enabled but
                // not running gives the waiting colour.
                if (!this.isEnabled)
                {
                    return this.headerBackgroundColor_Disabled;
                }
                return this.isRunning ? this.headerBackgroundColor_Running : this.headerBackgroundColor_Waiting;
            }
        }

        public override String BackgroundText
        {
            get
            {
                // Example: a cached priority of 3 gives "P:3".
                return String.Format("P:{0}", this.priority);
            }
        }

        public override Font BackgroundTextFont
        {
            get
            {
                return this.backgroundTextFont;
            }
        }

        public override Brush BackgroundTextBrush
        {
            get
            {
                return this.backgroundTextBrush;
            }
        }

        public override Size MinBodySize
        {
            get
            {
                // Sets no minimum width and a minimum height of 40.
                return new Size(0, 40);
            }
        }

        #endregion

        #region members

        private Color headerBackgroundColor_Disabled;
        private Color headerBackgroundColor_Waiting;
        private Color headerBackgroundColor_Running;
        private Color headerBackgroundColor_Done;

        private Font backgroundTextFont;
        private Brush backgroundTextBrush;

        private bool isEnabled;
        private bool isRunning;
        private int priority;

        #endregion
    }
}
