/*
 * Writes the entity's live m_eDebugTensionState value as large, faint text behind the element
 * body, with everything up to and including the first underscore cut off. The constructor creates
 * the font and brush, subscribes the handler with the LiveDebugManager singleton and runs it once.
 * Each update strips the prefix and repaints only when the text differs from the last one. Dispose
 * unsubscribes and frees the font and brush, and MinBodySize asks for a body at least 30 high.
 */
using System;
using System.Drawing;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Editor.Model;
using System.Windows.Forms;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.LiveDebug;
using G2Utility = RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomization_ZActorTensionEntity : ElementCustomizationBase
    {
        //
        // Member
        //

        private Font backgroundTextFont;
        private Brush backgroundTextBrush;
        /// <summary>
        /// Holds the last text shown. It is null until a live value arrives, and BackgroundText
        /// passes it on unchanged.
        /// </summary>
        private string value;

        //
        // Construction / Destruction
        //
        public ElementCustomization_ZActorTensionEntity()
        {
        }

        public ElementCustomization_ZActorTensionEntity(ElementGadgetCustomizationData data)
            : base(data)
        {
            backgroundTextFont = new Font("Verdana", 24);
            // Black at alpha 60 out of 255, so the text appears faint behind the element.
            backgroundTextBrush = new SolidBrush(Color.FromArgb(60, 0, 0, 0));

            SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Entity e = this.data.Entity;
                if (e != null)
                    G2Utility.Singleton<LiveDebugManager>.Instance.Unsubscribe(e, UpdateEntityEventHandler);

                // The font and brush were created by this instance, so it releases them here after
                // unsubscribing.
                G2Utility.DisposableUtil.DisposeAndNull(ref this.backgroundTextFont);
                G2Utility.DisposableUtil.DisposeAndNull(ref this.backgroundTextBrush);
            }

            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(Entity entity)
        {
            object val = G2Utility.Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_eDebugTensionState");
            // A null live value keeps the last text shown.
            if (val != null)
            {
                // The live value must be a string.
                string checkValue = (string)val;

                // Drops everything up to and including the first underscore: A_B becomes B, X_Y_Z
                // becomes Y_Z, and text without an underscore stays whole. The Length check always
                // holds when an underscore is found, so a trailing underscore yields an empty
                // string.
                int idx = checkValue.IndexOf("_");
                if (idx >= 0 && checkValue.Length > idx)
                    checkValue = checkValue.Substring(idx + 1);

                // String inequality is ordinal, so identical text from repeated updates triggers
                // no repaint.
                if (this.value != checkValue)
                {
                    this.value = checkValue;
                    OnConditionChanged();
                }
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            Entity e = this.data.Entity;
            if (e != null && e.Scene != null)
            {
                G2Utility.Singleton<LiveDebugManager>.Instance.Subscribe(e, UpdateEntityEventHandler);
                UpdateEntityEventHandler(e);
            }
        }

        public override string BackgroundText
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
                // Sets a height of 30 with no minimum width.
                return new Size(0, 30);
            }
        }
    }
}
