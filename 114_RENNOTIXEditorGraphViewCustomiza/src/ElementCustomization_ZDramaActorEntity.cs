/*
 * Styles a drama actor element from two flags. hasActor comes from the live m_rActor value and
 * turns the header light green when that value is anything but [None], light red otherwise.
 * isRequired starts from the stored m_bRequired, defaulting to true, and then follows its live
 * value. When true, it selects solid frame pens and shows the stored m_fMaxApproachDistance as
 * background text; when false, it selects dashed pens and the text Optional. The constructor
 * subscribes to the LiveDebugManager singleton and runs the handler once, and each update repaints
 * at most once, however many flags changed.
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
    public class ElementCustomization_ZDramaActorEntity : ElementCustomizationBase
    {
        //
        // Member
        //
        private Color headerBackgroundColor_Unavailable;
        private Color headerBackgroundColor_Available;
        private Font backgroundTextFont;
        private Brush backgroundTextBrush;
        /// <summary>
        /// Dashed frame pens used when the actor is optional. The normal pen is RoyalBlue and the
        /// selected and frozen pens are black, all at alpha 196 and 1.5 wide.
        /// </summary>
        private Pen elementFramePen_Optional;
        private Pen selectedElementFramePen_Optional;
        private Pen frozenElementFramePen_Optional;
        /// <summary>
        /// Solid pens with the same colours and width, used while the actor is required.
        /// </summary>
        private Pen elementFramePen_ApproachDistance;
        private Pen selectedElementFramePen_ApproachDistance;
        private Pen frozenElementFramePen_ApproachDistance;

        private bool isRequired;
        /// <summary>
        /// Starts false, so the header is light red until a live update reports an actor.
        /// </summary>
        private bool hasActor;

        //
        // Construction / Destruction
        //
        public ElementCustomization_ZDramaActorEntity()
        {
        }

        public ElementCustomization_ZDramaActorEntity(ElementGadgetCustomizationData data)
            : base(data)
        {
            this.backgroundTextFont = new Font("Verdana", 24);
            this.backgroundTextBrush = new SolidBrush(Color.FromArgb(60, 0, 0, 0));
            this.headerBackgroundColor_Unavailable = Color.FromArgb(255, 220, 220);
            this.headerBackgroundColor_Available = Color.FromArgb(180, 255, 180);
            this.elementFramePen_Optional = new Pen(Color.FromArgb(196, Color.RoyalBlue), 1.5f);
            this.selectedElementFramePen_Optional = new Pen(Color.FromArgb(196, Color.Black), 1.5f);
            this.frozenElementFramePen_Optional = new Pen(Color.FromArgb(196, Color.Black), 1.5f);
            this.elementFramePen_ApproachDistance = new Pen(Color.FromArgb(196, Color.RoyalBlue), 1.5f);
            this.selectedElementFramePen_ApproachDistance = new Pen(Color.FromArgb(196, Color.Black), 1.5f);
            this.frozenElementFramePen_ApproachDistance = new Pen(Color.FromArgb(196, Color.Black), 1.5f);

            // Five units drawn and five skipped, applied to the optional pens only.
            float[] dashValues = new float[] { 5, 5 };
            this.elementFramePen_Optional.DashPattern = dashValues;
            this.selectedElementFramePen_Optional.DashPattern = dashValues;
            this.frozenElementFramePen_Optional.DashPattern = dashValues;

            // Defaults to required when the entity has no m_bRequired property, and the later live
            // value overrides it. Unlike Dispose, this line reads data.Entity without a null
            // check, so the entity must be set.
            this.isRequired = true;
            object val = null;
            if (data.Entity.TryGetPropertyValue("m_bRequired", out val))
                this.isRequired = (bool)val;

            // Runs last, since it calls the handler immediately and needs the pens and flags
            // already set.
            SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.data.Entity != null)
                    G2Utility.Singleton<LiveDebugManager>.Instance.Unsubscribe(this.data.Entity, UpdateEntityEventHandler);

                // The font and brush were created by this instance and are released with it.
                G2Utility.DisposableUtil.DisposeAndNull(ref this.backgroundTextFont);
                G2Utility.DisposableUtil.DisposeAndNull(ref this.backgroundTextBrush);
            }

            base.Dispose(disposing);
        }

        public void UpdateEntityEventHandler(Entity entity)
        {
            // Collects changes to both properties so that a single OnConditionChanged covers them.
            // For example, isRequired going from true to false while an actor appears triggers one
            // repaint.
            bool invalidate = false;

            object val = G2Utility.Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bRequired");
            // A missing live value leaves the flag as it was.
            if (val != null)
            {
                if (this.isRequired != (bool)val)
                {
                    this.isRequired = (bool)val;
                    invalidate = true;
                }
            }

            val = G2Utility.Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_rActor");
            if (val != null)
            {
                // The live m_rActor value must be a string; only the exact text [None] means no
                // actor.
                bool checkHasActor = (string)val != "[None]";
                if (hasActor != checkHasActor)
                {
                    hasActor = checkHasActor;
                    invalidate = true;
                }
            }

            if (invalidate)
                OnConditionChanged();
        }

        protected void SubscribeToLiveUpdate()
        {
            Entity e = this.data.Entity;
            // Outside a scene no subscription is made, so isRequired keeps its stored value and
            // hasActor stays false.
            if (e != null && e.Scene != null)
            {
                G2Utility.Singleton<LiveDebugManager>.Instance.Subscribe(e, UpdateEntityEventHandler);
                UpdateEntityEventHandler(e);
            }
        }

        public override Color? HeaderBackgroundColor
        {
            get { return hasActor ? this.headerBackgroundColor_Available : this.headerBackgroundColor_Unavailable; }
        }

        public override Pen ElementFramePen
        {
            get { return this.isRequired ? this.elementFramePen_ApproachDistance : this.elementFramePen_Optional; }
        }

        public override Pen SelectedElementFramePen
        {
            get { return this.isRequired ? this.selectedElementFramePen_ApproachDistance : this.selectedElementFramePen_Optional; }
        }

        public override Pen FrozenElementFramePen
        {
            get { return this.isRequired ? this.frozenElementFramePen_ApproachDistance : this.frozenElementFramePen_Optional; }
        }

        public override string BackgroundText
        {
            get
            {
                if (this.isRequired)
                {
                    object val = null;
                    // Reads the stored property on each call rather than a live value, and returns
                    // null when the property is absent.
                    if (data.Entity.TryGetPropertyValue("m_fMaxApproachDistance", out val))
                        return val.ToString();
                    return null;
                }
                return "Optional";
            }
        }
        
        public override Font BackgroundTextFont
        {
            get { return this.backgroundTextFont; }
        }

        public override Brush BackgroundTextBrush
        {
            get { return this.backgroundTextBrush; }
        }

        public override Size MinBodySize
        {
            get
            {
                // Sets a height of 40 with no minimum width.
                return new Size(0, 40);
            }
        }
    }
}
