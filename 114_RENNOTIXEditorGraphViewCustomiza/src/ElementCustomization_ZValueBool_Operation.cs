/*
 * Shows a boolean operation's live result on its graph element. The live "m_eEvaluation" string
 * becomes large background text, and the live "m_bValue" flag picks a green or a red header. The
 * data constructor creates the colors, font and brush, subscribes the element's entity to
 * live-debug updates and runs one update at once. Each update compares the two values with the
 * stored ones separately, so one update can raise OnConditionChanged twice when both change.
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
    public class ElementCustomization_ZValueBool_Operation : ElementCustomizationBase
    {
        /// <summary>
        /// Leaves the font, brush and text null and subscribes to nothing.
        /// </summary>
        public ElementCustomization_ZValueBool_Operation()
        {
        }

        public ElementCustomization_ZValueBool_Operation(ElementGadgetCustomizationData data) : base(data)
        {
            headerBackgroundColor_ConditionTrue = Color.FromArgb(180, 255, 180);
            headerBackgroundColor_ConditionFalse = Color.FromArgb(255, 220, 220);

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
            var evaluation = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_eEvaluation");
            // A null live value keeps the previous text. A non-null value is cast to string.
            if (evaluation != null && this.evaluation != (string)evaluation)
            {
                this.evaluation = (string)evaluation;
                OnConditionChanged();
            }

            var value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bValue");
            // A missing value keeps the last result. The result starts false, so the header shows
            // the false color until a true value arrives.
            if (value != null && this.value != (bool)value)
            {
                this.value = (bool)value;
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            var entity = data.Entity;
            // Without a scene there is no subscription: the text stays null and the header keeps
            // the false color.
            if (entity != null && entity.Scene != null)
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, UpdateEntityEventHandler);
                UpdateEntityEventHandler(entity);
            }
        }

        public override Color? HeaderBackgroundColor
        {
            // Always returns one of the two colors and never null.
            get { return value == true ? headerBackgroundColor_ConditionTrue : headerBackgroundColor_ConditionFalse; }
        }

        public override string BackgroundText
        {
            get { return evaluation; }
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
            // A width of zero sets no minimum width; only the height of 30 is enforced.
            get { return new Size(0, 30); }
        }

        Color headerBackgroundColor_ConditionFalse;
        Color headerBackgroundColor_ConditionTrue;

        Font backgroundTextFont;
        Brush backgroundTextBrush;

        string evaluation;
        bool value;
    }
}
