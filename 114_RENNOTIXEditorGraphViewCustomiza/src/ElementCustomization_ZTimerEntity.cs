/*
 * Shows a timer element's live countdown as large background text and tints its header while the
 * timer is enabled. The data constructor builds the font and brush, subscribes the element's own
 * entity to live-debug updates and runs one update at once. Each update reads the enabled flag,
 * the interval and the remaining time, builds the display text, and raises OnConditionChanged when
 * the text or the enabled flag changed. Dispose unsubscribes before releasing the font and brush.
 */
using System;
using System.Drawing;
using RENNOTIX;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomization_ZTimerEntity : ElementCustomizationBase
    {
        /// <summary>
        /// Leaves the font, brush and text null and subscribes to nothing.
        /// </summary>
        public ElementCustomization_ZTimerEntity()
        {
        }

        public ElementCustomization_ZTimerEntity(ElementGadgetCustomizationData data) : base(data)
        {
            backgroundTextFont = new Font("Verdana", 20);
            backgroundTextBrush = new SolidBrush(Color.FromArgb(80, 0, 0, 0));

            headerBackgroundColor_ConditionTrue = Color.FromArgb(160, 160, 255);

            SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Entity entity = data.Entity;
                if (entity != null)
                {
                    Singleton<LiveDebugManager>.Instance.Unsubscribe(entity, UpdateEntityEventHandler);
                }

                DisposableUtil.DisposeAndNull(ref backgroundTextFont);
                DisposableUtil.DisposeAndNull(ref backgroundTextBrush);
            }

            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(Entity entity)
        {
            // Collects every visible change into one flag, so OnConditionChanged fires at most
            // once per update.
            var liveChanged = false;

            // condition
            var isEnabled_Raw = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bEnabled");
            if (isEnabled_Raw != null)
            {
                var isEnabled = (bool)isEnabled_Raw;
                if (conditionEnabled != isEnabled)
                {
                    conditionEnabled = isEnabled;
                    liveChanged = true;
                }
            }
            else
            {
                // With no live enabled value the timer counts as enabled, and this is not recorded
                // as a change.
                conditionEnabled = true;
            }

            // interval
            var interval = 0f;
            // When m_nInterval has no live value, a second property name is tried; if neither
            // exists, the interval stays 0.
            var intervalRaw = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_nInterval");
            if (intervalRaw == null)
            {
                intervalRaw = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "Delay time (ms)");
            }
            if (intervalRaw != null)
            {
                interval = (int)intervalRaw;
            }

            // remaining time
            var remaining = 0f;
            // When m_nRemaining is missing, the remaining time stays 0.
            var remainingRaw = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_nRemaining");
            if (remainingRaw != null)
            {
                remaining = (int)remainingRaw;
            }

            // value
            var value = conditionEnabled ? remaining : interval;
            // An enabled timer shows its remaining time and a disabled one shows its interval.
            // Both values pass through float, so whole numbers print without decimals: enabled
            // with 1500 remaining gives "1500".
            var newValue = value.ToString();

            // A change of the enabled flag forces a rewrite even when the number is unchanged,
            // which adds or removes the parentheses. For example, disabled with an interval of
            // 2000 is stored as "(2000)".
            if (this.value != newValue || liveChanged)
            {
                this.value = conditionEnabled ? newValue : "(" + newValue + ")";
                liveChanged = true;
            }

            // finish
            if (liveChanged)
            {
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            var entity = data.Entity;
            // Without a scene no subscription is made, and the text stays null.
            if (entity != null && entity.Scene != null)
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, UpdateEntityEventHandler);
                UpdateEntityEventHandler(entity);
            }
        }

        public override string BackgroundText
        {
            get { return value; }
        }

        public override Font BackgroundTextFont
        {
            get { return backgroundTextFont; }
        }

        public override Brush BackgroundTextBrush
        {
            get { return backgroundTextBrush; }
        }

        public override Size MinBodySize
        {
            // The minimum body size is fixed at 300 by 30, whatever the text is.
            get { return new Size(300, 30); }
        }

        public override Color? HeaderBackgroundColor
        {
            // Returns no color while the timer is disabled.
            get { return conditionEnabled ? (Color?)headerBackgroundColor_ConditionTrue : null; }
        }

        Font backgroundTextFont;
        Brush backgroundTextBrush;
        
        Color headerBackgroundColor_ConditionTrue;

        string value;
        /// <summary>
        /// False until the first update sets it.
        /// </summary>
        bool conditionEnabled;
    }
}
