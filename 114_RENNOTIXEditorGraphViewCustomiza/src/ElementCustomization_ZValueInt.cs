/*
 * Shows an integer entity's live "m_nValue" as large background text. The data constructor creates
 * the font and brush, subscribes the element's entity to live-debug updates and runs one update at
 * once. Each later update stores the value and raises OnConditionChanged only when it changed.
 * Dispose unsubscribes before freeing the font and brush.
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
    public class ElementCustomization_ZValueInt : ElementCustomizationBase
    {
        /// <summary>
        /// Leaves the font and brush null and subscribes to nothing.
        /// </summary>
        public ElementCustomization_ZValueInt()
        {
        }

        public ElementCustomization_ZValueInt(ElementGadgetCustomizationData data) : base(data)
        {
            backgroundTextFont = new Font("Verdana", 24);
            backgroundTextBrush = new SolidBrush(Color.FromArgb(60, 0, 0, 0));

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
            var newValue = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_nValue");
            // A null live value keeps the stored number, which starts at 0. A change from 7 to 7
            // raises nothing, while a change from 7 to 8 raises one event.
            if (newValue != null && value != (int)newValue)
            {
                value = (int)newValue;
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            var entity = data.Entity;
            // Without a scene no subscription is made and the element keeps showing "0".
            if (entity != null && entity.Scene != null)
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, UpdateEntityEventHandler);
                UpdateEntityEventHandler(entity);
            }
        }

        public override string BackgroundText
        {
            // Formats the stored number with the current culture, so 7 gives "7" and -12 gives
            // "-12".
            get { return value.ToString(); }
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
            // Only the height of 30 is enforced; a width of zero sets no minimum width.
            get { return new Size(0, 30); }
        }

        Font backgroundTextFont;
        Brush backgroundTextBrush;

        int value;
    }
}
