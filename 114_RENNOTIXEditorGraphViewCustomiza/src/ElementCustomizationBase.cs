/*
 * Supplies a neutral default for every member of IElementGadgetCustomization, so a subclass
 * overrides only the looks or behaviour it changes. The getters return null, false, an empty size
 * or the bounds unchanged, meaning no custom value is given; ShowPins is the one exception and
 * returns true. Subclasses keep the shared data object, watch some entity state and call
 * OnConditionChanged when it changes, which asks the graph control to repaint. Disposal at this
 * level releases nothing, so overrides free their own resources and then call the base.
 */
using System.Drawing;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Editor.Model;
using System.Windows.Forms;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using G2Utility = RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomizationBase : G2Utility.DisposableUtil.Disposable, IElementGadgetCustomization
    {
        /// <summary>
        /// Holds the element, entity, provider and graph control this customization draws for. It
        /// stays null when the parameterless constructor is used, and every member that reads it
        /// needs it set.
        /// </summary>
        protected ElementGadgetCustomizationData data;

        public ElementCustomizationBase()
        {
        }

        protected ElementCustomizationBase(ElementGadgetCustomizationData data)
        {
            this.data = data;
        }

        /// <summary>
        /// Nothing is owned at this level; overrides unsubscribe and dispose their own pens, fonts
        /// and brushes before calling here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Subclasses call this after their watched state flips, so the element redraws with the
        /// new colours or text; nothing happens when no graph control is attached.
        /// </summary>
        protected virtual void OnConditionChanged()
        {
            if (data.GraphControl != null)
                data.GraphControl.RequestInvalidate();
        }

        //
        // IElementGadgetCustomization
        //
        public virtual RectangleF ExpandVisibleBounds(RectangleF visibleBounds)
        {
            // Returned unchanged, adding no extra area around the element.
            return visibleBounds;
        }

        public virtual void DrawCustomUnderlay(Graphics g)
        {
        }

        public virtual void DrawCustomElementFace(Graphics g)
        {
        }

        public virtual bool RequestTooltip(out string tooltip, PointF mouseAbsPos)
        {
            // The out parameter must be assigned even though returning false offers no tooltip.
            tooltip = null;
            return false;
        }

        public virtual bool LeftMouseDoubleClickedHandler(PointF mouseAbsPos)
        {
            return false;
        }

        public virtual bool ShowPins
        {
            // Pins are shown by default; a subclass may hide them.
            get { return true; }
        }

        public virtual Color? HeaderBackgroundColor
        {
            get { return null; }
        }

        public virtual bool ShowTypeInNameHeader
        {
            get { return false; }
        }

        public virtual SolidBrush ElementBackBrush
        {
            get { return null; }
        }

        public virtual SolidBrush SelectedElementBackBrush
        {
            get { return null; }
        }

        public virtual SolidBrush FrozenElementBackBrush
        {
            get { return null; }
        }

        public virtual Pen ElementFramePen
        {
            get { return null; }
        }

        public virtual Pen SelectedElementFramePen
        {
            get { return null; }
        }

        public virtual Pen FrozenElementFramePen
        {
            get { return null; }
        }

        public virtual string BackgroundText
        {
            get { return null; }
        }

        public virtual Font BackgroundTextFont
        {
            get { return null; }
        }

        public virtual Brush BackgroundTextBrush
        {
            get { return null; }
        }

        public virtual Size MinBodySize
        {
            // Size.Empty sets no minimum body size.
            get { return Size.Empty; }
        }

        public virtual ContextMenuStrip ContextMenu
        {
            get { return null; }
        }
    }
}
