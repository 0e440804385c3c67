/*
 * Shows a vector entity's live "m_vValue" as background text in a smaller 12-point font. The data
 * constructor creates the font and brush, subscribes the element's entity to live-debug updates
 * and runs one update at once. Later updates store the vector and raise OnConditionChanged only
 * when Equals reports a difference. Dispose unsubscribes before freeing the font and brush.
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
    public class ElementCustomization_ZValueVector3 : ElementCustomizationBase
    {
        /// <summary>
        /// Leaves the font and brush null and subscribes to nothing.
        /// </summary>
        public ElementCustomization_ZValueVector3()
        {
        }

        public ElementCustomization_ZValueVector3(ElementGadgetCustomizationData data) : base(data)
        {
            backgroundTextFont = new Font("Verdana", 12);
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
            var newValue = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_vValue");
            // A null live value keeps the stored vector. Otherwise Vector3's Equals decides
            // whether anything changed, and a redraw is raised only in that case.
            if (newValue != null && !value.Equals((Vector3)newValue))
            {
                value = (Vector3)newValue;
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            var entity = data.Entity;
            // Without a scene no subscription is made, and the stored vector is never updated.
            if (entity != null && entity.Scene != null)
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, UpdateEntityEventHandler);
                UpdateEntityEventHandler(entity);
            }
        }

        public override string BackgroundText
        {
            // Returns whatever Vector3.ToString produces for the stored vector.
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

        Vector3 value;
    }
}
