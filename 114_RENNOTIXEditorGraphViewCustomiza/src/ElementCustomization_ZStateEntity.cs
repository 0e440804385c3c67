/*
 * Colours a graph element from one live boolean of its entity, drawing green-toned or red-toned
 * body brushes for the normal and selected states plus fixed frozen styles. The data constructor
 * creates all brushes and pens, then subscribes UpdateEntityEventHandler to the LiveDebugManager
 * and runs it once to set conditionTrue. The handler calls OnConditionChanged only when the flag
 * actually flips. Dispose unsubscribes and frees every brush and pen, all of which this class
 * owns.
 */
using System;
using System.Drawing;

using RENNOTIX;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomization_ZStateEntity : ElementCustomizationBase
    {
        /// <summary>
        /// Skips setup: nothing is subscribed, and all brush and pen properties return null.
        /// </summary>
        public ElementCustomization_ZStateEntity()
        {
        }

        public ElementCustomization_ZStateEntity(ElementGadgetCustomizationData data)
            : base(data)
        {
            this.elementBackgroundBrush_ConditionFalse = new SolidBrush(Color.FromArgb(255, 100, 100));
            this.elementBackgroundBrush_ConditionTrue = new SolidBrush(Color.FromArgb(100, 255, 100));
            this.selectedElementBackgroundBrush_ConditionFalse = new SolidBrush(Color.FromArgb(140, 20, 20));
            this.selectedElementBackgroundBrush_ConditionTrue = new SolidBrush(Color.FromArgb(20, 140, 20));
            // The frozen brush and pen are fixed and do not follow the condition.
            this.frozenElementBackgroundBrush = new SolidBrush(Color.LightBlue);

            this.elementFramePen = new Pen(Color.Black);
            this.selectedElementFramePen = new Pen(Color.Blue);
            // A Pen built from a colour alone has width 1.
            this.frozenElementFramePen = new Pen(Color.LightBlue);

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

                DisposableUtil.DisposeAndNull(ref elementBackgroundBrush_ConditionFalse);
                DisposableUtil.DisposeAndNull(ref elementBackgroundBrush_ConditionTrue);
                DisposableUtil.DisposeAndNull(ref selectedElementBackgroundBrush_ConditionFalse);
                DisposableUtil.DisposeAndNull(ref selectedElementBackgroundBrush_ConditionTrue);
                DisposableUtil.DisposeAndNull(ref frozenElementBackgroundBrush);

                DisposableUtil.DisposeAndNull(ref elementFramePen);
                DisposableUtil.DisposeAndNull(ref selectedElementFramePen);
                DisposableUtil.DisposeAndNull(ref frozenElementFramePen);
            }
            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(Entity entity)
        {
            // The "m_bIsCurrent" property drives the normal and selected background brushes.
            object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bIsCurrent");
            // A non-null value that is not a bool makes the cast throw InvalidCastException.
            if (value != null)
            {
                // Notifies only on a real change, so repeated identical updates cause no
                // OnConditionChanged call.
                if (this.conditionTrue != (bool)value)
                {
                    this.conditionTrue = (bool)value;
                    OnConditionChanged();
                }
            }
            else if (this.conditionTrue)
            {
                // A missing value counts as false: a state that was true switches back and
                // notifies, and one already false stays quiet.
                this.conditionTrue = false;
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            Entity entity = data.Entity;
            // Outside a scene nothing subscribes and conditionTrue stays false, so the element
            // uses the false brushes.
            if ((entity != null) && (entity.Scene != null))
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, this.UpdateEntityEventHandler);
                UpdateEntityEventHandler(entity);
            }
        }

        #region ElementCustomizationBase members

        public override SolidBrush ElementBackBrush
        {
            get
            {
                // Picks the true or false brush from the cached flag alone, with no read of live
                // values at draw time.
                return this.conditionTrue ? this.elementBackgroundBrush_ConditionTrue : this.elementBackgroundBrush_ConditionFalse;
            }
        }

        public override SolidBrush SelectedElementBackBrush
        {
            get
            {
                // Selected elements use darker versions of the same two condition colours, so the
                // condition is still visible when selected.
                return this.conditionTrue ? this.selectedElementBackgroundBrush_ConditionTrue : this.selectedElementBackgroundBrush_ConditionFalse;
            }
        }

        public override SolidBrush FrozenElementBackBrush
        {
            get
            {
                // The frozen brush is returned whatever the condition, so a frozen element does
                // not show it.
                return this.frozenElementBackgroundBrush;
            }
        }

        public override Pen ElementFramePen
        {
            get
            {
                // The frame pens are fixed per element state and never change with the condition.
                return this.elementFramePen;
            }
        }

        public override Pen SelectedElementFramePen
        {
            get
            {
                return this.selectedElementFramePen;
            }
        }

        public override Pen FrozenElementFramePen
        {
            get
            {
                return this.frozenElementFramePen;
            }
        }

        #endregion

        #region members

        private SolidBrush elementBackgroundBrush_ConditionFalse;
        private SolidBrush elementBackgroundBrush_ConditionTrue;
        private SolidBrush selectedElementBackgroundBrush_ConditionFalse;
        private SolidBrush selectedElementBackgroundBrush_ConditionTrue;
        private SolidBrush frozenElementBackgroundBrush;

        private Pen elementFramePen;
        private Pen selectedElementFramePen;
        private Pen frozenElementFramePen;

        /// <summary>
        /// The default false matches the "no value" case in the handler, so a fresh element and one
        /// with no live value look the same.
        /// </summary>
        private bool conditionTrue;

        #endregion
    }
}
