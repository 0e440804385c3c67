/*
 * Shows a live remaining-time value on a graph element and tints its header while the entity
 * reports itself enabled. The data constructor builds the font, brush and header colour, then
 * subscribes UpdateEntityEventHandler and runs it once to fill the cached text and flag. The
 * handler reads the enabled flag first because the text built next depends on it, and it raises
 * OnConditionChanged once if either part changed. Dispose unsubscribes and frees the owned font
 * and brush.
 */
using System;
using System.Drawing;

using RENNOTIX;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomization_ZRandomTimerEntity: ElementCustomizationBase
    {
        /// <summary>
        /// Skips setup: nothing is subscribed, and BackgroundText, font and brush all return null.
        /// </summary>
        public ElementCustomization_ZRandomTimerEntity()
        {
        }

        public ElementCustomization_ZRandomTimerEntity(ElementGadgetCustomizationData data)
            : base(data)
        {
            this.backgroundTextFont = new Font("Verdana", 20.0f);
            this.backgroundTextBrush = new SolidBrush(Color.FromArgb(80, 0, 0, 0));
            this.headerBackgroundColor_ConditionTrue = Color.FromArgb(160, 160, 255);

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
            // Set by the enabled block and read again by the text block, so a flip of the enabled
            // flag forces the text to be rebuilt with or without parentheses even when the number
            // is unchanged.
            bool conditionChanged = false;
            {
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bEnabled");
                if (value != null)
                {
                    // A boxed value that is not a bool makes this cast throw InvalidCastException.
                    bool conditionEnabled = (bool)value;
                    if (conditionEnabled != this.conditionEnabled)
                    {
                        this.conditionEnabled = conditionEnabled;
                        conditionChanged = true;
                    }
                }
            }
            {
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_fRemaining");
                if (value != null)
                {
                    // Unboxing needs a boxed float exactly; a boxed double would throw.
                    float remaining = (float)value;
                    // Formats to two decimals, so a remaining value of 1.5 becomes "1.50". The
                    // decimal separator follows the current culture.
                    string valueString = String.Format("{0:0.00}", remaining);
                    if ((this.value != valueString) || conditionChanged)
                    {
                        // A disabled timer shows its value in parentheses, such as "(1.50)", and
                        // an enabled one shows "1.50".
                        this.value = this.conditionEnabled ? valueString : ("(" + valueString + ")");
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
            // Outside a scene nothing subscribes and value stays null, so BackgroundText returns
            // null.
            if ((entity != null) && (entity.Scene != null))
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, this.UpdateEntityEventHandler);
                UpdateEntityEventHandler(entity);
            }
        }

        #region ElementCustomizationBase members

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
                // Sets a minimum body 300 wide and 30 high.
                return new Size(300, 30);
            }
        }

        public override Color? HeaderBackgroundColor
        {
            get
            {
                // Returns no colour while disabled, so only an enabled timer gets the tinted
                // header.
                return conditionEnabled ? this.headerBackgroundColor_ConditionTrue : (Color?)null;
            }
        }

        #endregion

        #region members

        private Font backgroundTextFont;
        private Brush backgroundTextBrush;

        private Color headerBackgroundColor_ConditionTrue;

        private String value;
        private bool conditionEnabled;

        #endregion
    }
}
