/*
 * Shows a float entity's live "m_fValue" as large background text with one decimal place. The data
 * constructor creates the font and brush, subscribes the element's entity to live-debug updates
 * and runs one update immediately. Later updates store the value and raise OnConditionChanged only
 * when it differs from the stored one. Dispose unsubscribes and then frees the font and brush.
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
    public class ElementCustomization_ZValueFloat : ElementCustomizationBase
    {
        /// <summary>
        /// Leaves the font and brush null and subscribes to nothing.
        /// </summary>
        public ElementCustomization_ZValueFloat()
        {
        }

        public ElementCustomization_ZValueFloat(ElementGadgetCustomizationData data) : base(data)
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
            var newValue = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_fValue");
            // Uses exact float comparison, so any change raises a redraw event, even one smaller
            // than the displayed precision. A null live value keeps the last value, which starts
            // at 0.
            if (newValue != null && value != (float)newValue)
            {
                value = (float)newValue;
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            var entity = data.Entity;
            // Without a scene no subscription is made, and the text stays at the default.
            if (entity != null && entity.Scene != null)
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, UpdateEntityEventHandler);
                UpdateEntityEventHandler(entity);
            }
        }

        public override string BackgroundText
        {
            // Rounds to one decimal using the current culture: 3.14159 gives "3.1" and 2 gives
            // "2.0". Before any update the text is "0.0".
            get { return string.Format("{0:0.0}", value); }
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

        float value;
    }
}
