/*
 * Colours a graph element from live debug values of its entity and shows its priority and pickup
 * count as background text. The data constructor builds the header colours, font and brush, then
 * subscribes UpdateEntityEventHandler to the LiveDebugManager and runs it once so the cached
 * fields start from current values. Each pass reads four properties, updates only the fields that
 * changed, and calls OnConditionChanged at most once. The render properties read only the cached
 * fields. Dispose unsubscribes and frees the owned font and brush.
 */
using System;
using System.Drawing;

using RENNOTIX;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomization_ZSmuggleSituationEntity : ElementCustomizationBase
    {
        /// <summary>
        /// Skips all setup: nothing is subscribed, and the font and brush properties return null.
        /// </summary>
        public ElementCustomization_ZSmuggleSituationEntity()
        {
        }

        public ElementCustomization_ZSmuggleSituationEntity(ElementGadgetCustomizationData data)
            : base(data)
        {
            this.headerBackgroundColor_Disabled = Color.FromArgb(255, 220, 220);
            this.headerBackgroundColor_Waiting = Color.FromArgb(250, 250, 50);
            this.headerBackgroundColor_Running = Color.FromArgb(180, 255, 180);
            this.headerBackgroundColor_Done = Color.FromArgb(150, 150, 150);

            this.backgroundTextFont = new Font("Verdana", 24.0f);
            // Black at alpha 60 of 255, so the text sits faintly behind the element content.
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
            // Collects changes from all four reads so a pass raises at most one
            // OnConditionChanged.
            bool conditionChanged = false;
            {
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bIsEnabled");
                // A null result keeps the cached value. A boxed value of another type makes the
                // cast throw InvalidCastException.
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
                // Both int reads need a boxed int exactly; a boxed long or short would throw when
                // unboxed.
                if ((value != null) && (this.priority != (int)value))
                {
                    this.priority = (int)value;
                    conditionChanged = true;
                }
            }
            {
                // The pickup count only feeds BackgroundText, but a change to it still raises
                // OnConditionChanged so the text is refreshed.
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_nNumberOfPickups");
                if ((value != null) && (this.numberOfPickups != (int)value))
                {
                    this.numberOfPickups = (int)value;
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
            // Without a scene the defaults stay (disabled, not running, 0 and 0), giving the
            // disabled header and "P:0 (0)".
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
                // Disabled wins: any entity not enabled gets the disabled colour. Otherwise
                // running picks the running colour and idle picks the waiting colour.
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
                // Example: priority 2 with 5 pickups gives "P:2 (5)".
                return String.Format("P:{0} ({1})", this.priority, this.numberOfPickups);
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
        private int numberOfPickups;

        #endregion
    }
}
