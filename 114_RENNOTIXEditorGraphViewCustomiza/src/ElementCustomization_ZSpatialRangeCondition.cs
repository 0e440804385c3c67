/*
 * Shows a live distance and tints the header by a live boolean condition on a graph element. The
 * data constructor builds the font, brush and the two header colours, then subscribes
 * UpdateEntityEventHandler and runs it once to fill the cached distance text and condition flag.
 * Each pass updates whichever of the two changed and calls OnConditionChanged at most once.
 * Dispose unsubscribes and frees the owned font and brush.
 */
using System;
using System.Drawing;

using RENNOTIX;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomization_ZSpatialRangeCondition: ElementCustomizationBase
    {
        /// <summary>
        /// Skips setup: nothing is subscribed, and the text, font and brush properties return null.
        /// </summary>
        public ElementCustomization_ZSpatialRangeCondition()
        {
        }

        public ElementCustomization_ZSpatialRangeCondition(ElementGadgetCustomizationData data)
            : base(data)
        {
            this.backgroundTextFont = new Font("Verdana", 20.0f);
            this.backgroundTextBrush = new SolidBrush(Color.FromArgb(80, 0, 0, 0));
            this.headerBackgroundColor_ConditionTrue = Color.FromArgb(180, 255, 180);
            this.headerBackgroundColor_ConditionFalse = Color.FromArgb(255, 220, 220);

            SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Entity entity = data.Entity;
                if (entity != null)
                {
                    Singleton<LiveDebugManager>.Instance.Unsubscribe(entity, this.UpdateEntityEventHandler);
                }

                DisposableUtil.DisposeAndNull(ref backgroundTextFont);
                DisposableUtil.DisposeAndNull(ref backgroundTextBrush);
            }
            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(Entity entity)
        {
            // Shared by both reads so that a change in distance, in the condition, or in both
            // gives a single notification.
            bool conditionChanged = false;
            {
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_fGC_Distance");
                if (value != null)
                {
                    // Unboxing needs a boxed float exactly; a boxed double would throw.
                    float floatValue = (float)value;
                    // Uses default float formatting with the current culture and no fixed
                    // precision, so 12.5 gives "12.5" and 3 gives "3".
                    String stringValue = floatValue.ToString();
                    // Compares the formatted text rather than the float, so a change too small to
                    // alter the text raises no notification.
                    if (this.value != stringValue)
                    {
                        this.value = stringValue;
                        conditionChanged = true;
                    }
                }
            }
            {
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bGC_ConditionValue");
                if (value != null)
                {
                    // A boxed value that is not a bool makes this cast throw InvalidCastException.
                    bool conditionValue = (bool)value;
                    if (this.conditionTrue != conditionValue)
                    {
                        this.conditionTrue = conditionValue;
                        conditionChanged = true;
                    }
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
            // Outside a scene nothing subscribes, so the text stays null and the header shows the
            // false colour.
            if ((entity != null) && (entity.Scene != null))
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, this.UpdateEntityEventHandler);
                UpdateEntityEventHandler(entity);
            }
        }

        #region ElementCustomizationBase members

        public override Color? HeaderBackgroundColor
        {
            get
            {
                // With no live value yet, conditionTrue is false, so the false colour is the
                // starting header colour.
                return this.conditionTrue ? this.headerBackgroundColor_ConditionTrue
                                          : this.headerBackgroundColor_ConditionFalse;
            }
        }

        public override String BackgroundText
        {
            get
            {
                return this.value;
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
                // Sets a minimum body 100 wide and 30 high.
                return new Size(100, 30);
            }
        }

        #endregion

        #region members

        private Font backgroundTextFont;
        private Brush backgroundTextBrush;

        private Color headerBackgroundColor_ConditionTrue;
        private Color headerBackgroundColor_ConditionFalse;

        private String value;
        private bool conditionTrue;

        #endregion
    }
}
