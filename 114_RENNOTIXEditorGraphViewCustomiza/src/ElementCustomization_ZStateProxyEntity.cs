/*
 * Colors a graph element by the live state of the entity that its own "m_rState" property points
 * to. The data constructor builds the brushes and pens, listens for property changes on the
 * element's entity and resolves the reference. The private StateEntity setter then moves the
 * live-debug subscription to the resolved entity and reads its "m_bIsCurrent" value at once. Each
 * live update stores that value in conditionTrue and raises OnConditionChanged only when it flips.
 * The background brush getters choose among the not-connected, true and false brushes from
 * StateEntity and conditionTrue, and Dispose drops both subscriptions before releasing the drawing
 * objects.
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
    public class ElementCustomization_ZStateProxyEntity : ElementCustomizationBase
    {
        /// <summary>
        /// Leaves every brush, pen and the state reference null and subscribes to nothing, so only
        /// the data constructor produces an instance that can draw.
        /// </summary>
        public ElementCustomization_ZStateProxyEntity()
        {
        }

        public ElementCustomization_ZStateProxyEntity(ElementGadgetCustomizationData data) : base(data)
        {
            // Brushes and pens are built before RefreshReferencedObjects because the StateEntity
            // setter runs UpdateEntityEventHandler straight away and can raise OnConditionChanged
            // while the constructor is still running.
            elementBackgroundBrush_ConditionFalse = new SolidBrush(Color.FromArgb(255, 170, 170));
            elementBackgroundBrush_ConditionTrue = new SolidBrush(Color.FromArgb(170, 255, 170));
            elementBackgroundBrush_NotConnected = new SolidBrush(Color.FromArgb(255, 196, 136));
            selectedElementBackgroundBrush_ConditionFalse = new SolidBrush(Color.FromArgb(160, 60, 60));
            selectedElementBackgroundBrush_ConditionTrue = new SolidBrush(Color.FromArgb(60, 160, 60));
            selectedElementBackgroundBrush_NotConnected = new SolidBrush(Color.FromArgb(170, 85, 0));
            frozenElementBackgroundBrush = new SolidBrush(Color.LightBlue);

            elementFramePen = new Pen(Color.Black);
            selectedElementFramePen = new Pen(Color.Blue);
            frozenElementFramePen = new Pen(Color.LightBlue);

            // When m_rState is edited on the element's entity, this handler resolves the target
            // entity again.
            data.Entity.EntityPropertyChanged += EntityPropertyChangedHandler;
            RefreshReferencedObjects();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // StateEntity is null when the reference never resolved, and in that case there is
                // no live subscription to remove.
                if (StateEntity != null)
                {
                    Singleton<LiveDebugManager>.Instance.Unsubscribe(StateEntity, UpdateEntityEventHandler);
                }

                data.Entity.EntityPropertyChanged -= EntityPropertyChangedHandler;

                DisposableUtil.DisposeAndNull(ref elementBackgroundBrush_ConditionFalse);
                DisposableUtil.DisposeAndNull(ref elementBackgroundBrush_ConditionTrue);
                DisposableUtil.DisposeAndNull(ref elementBackgroundBrush_NotConnected);
                DisposableUtil.DisposeAndNull(ref selectedElementBackgroundBrush_ConditionFalse);
                DisposableUtil.DisposeAndNull(ref selectedElementBackgroundBrush_ConditionTrue);
                DisposableUtil.DisposeAndNull(ref selectedElementBackgroundBrush_NotConnected);
                DisposableUtil.DisposeAndNull(ref frozenElementBackgroundBrush);
                DisposableUtil.DisposeAndNull(ref elementFramePen);
                DisposableUtil.DisposeAndNull(ref selectedElementFramePen);
                DisposableUtil.DisposeAndNull(ref frozenElementFramePen);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// A missing live value counts as false. If conditionTrue is true and the lookup returns
        /// null, the flag drops to false and one change is raised, and a second null raises
        /// nothing.
        /// </summary>
        public void UpdateEntityEventHandler(Entity entity)
        {
            var isCurrent = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_bIsCurrent");
            if (isCurrent != null)
            {
                if (conditionTrue != (bool)isCurrent)
                {
                    conditionTrue = (bool)isCurrent;
                    OnConditionChanged();
                }
            }
            else
            {
                if (conditionTrue)
                {
                    conditionTrue = false;
                    OnConditionChanged();
                }
            }
        }

        /// <summary>
        /// Only m_rState is relevant here, so a change to any other property leaves the resolved
        /// entity as it is.
        /// </summary>
        public void EntityPropertyChangedHandler(Entity entity, string propertyName, object previousValue)
        {
            if (propertyName == "m_rState")
                RefreshReferencedObjects();
        }

        /// <summary>
        /// The reference is resolved only when both a reference and a scene exist. Otherwise
        /// StateEntity is cleared, which also unsubscribes the previous target and switches the
        /// element to the not-connected brush.
        /// </summary>
        protected void RefreshReferencedObjects()
        {
            EntityReference stateEntityReference = (EntityReference)data.Entity.GetPropertyValue("m_rState");
            if (stateEntityReference != null && data.Entity.Scene != null)
            {
                StateEntity = data.Entity.Scene.FindEntity(stateEntityReference);
            }
            else
            {
                StateEntity = null;
            }
        }

        /// <summary>
        /// A missing target takes priority over the live flag: when StateEntity is null the result
        /// ignores conditionTrue.
        /// </summary>
        public override SolidBrush ElementBackBrush
        {
            get
            {
                if (StateEntity != null)
                {
                    if (conditionTrue)
                        return elementBackgroundBrush_ConditionTrue;
                    else
                        return elementBackgroundBrush_ConditionFalse;
                }
                else
                    return elementBackgroundBrush_NotConnected;
            }
        }

        /// <summary>
        /// Makes the same three-way choice as ElementBackBrush, using the darker selected brushes.
        /// </summary>
        public override SolidBrush SelectedElementBackBrush
        {
            get
            {
                if (StateEntity != null)
                {
                    if (conditionTrue)
                        return selectedElementBackgroundBrush_ConditionTrue;
                    else
                        return selectedElementBackgroundBrush_ConditionFalse;
                }
                else
                    return selectedElementBackgroundBrush_NotConnected;
            }
        }

        public override SolidBrush FrozenElementBackBrush
        {
            get { return frozenElementBackgroundBrush; }
        }

        public override Pen ElementFramePen
        {
            get { return elementFramePen; }
        }

        public override Pen SelectedElementFramePen
        {
            get { return selectedElementFramePen; }
        }

        public override Pen FrozenElementFramePen
        {
            get { return frozenElementFramePen; }
        }

        SolidBrush elementBackgroundBrush_ConditionFalse;
        SolidBrush elementBackgroundBrush_ConditionTrue;
        SolidBrush elementBackgroundBrush_NotConnected;
        SolidBrush selectedElementBackgroundBrush_ConditionFalse;
        SolidBrush selectedElementBackgroundBrush_ConditionTrue;
        SolidBrush selectedElementBackgroundBrush_NotConnected;
        SolidBrush frozenElementBackgroundBrush;
        Pen elementFramePen;
        Pen selectedElementFramePen;
        Pen frozenElementFramePen;

        Entity stateEntity;
        /// <summary>
        /// The setter unsubscribes the old target before storing the new one, so there is at most
        /// one live subscription. Assigning the same entity again unsubscribes it and subscribes it
        /// once more.
        /// </summary>
        Entity StateEntity
        {
            get { return stateEntity; }
            set
            {
                if (stateEntity != null)
                {
                    Singleton<LiveDebugManager>.Instance.Unsubscribe(stateEntity, UpdateEntityEventHandler);
                }

                stateEntity = value;

                if (stateEntity != null)
                {
                    Singleton<LiveDebugManager>.Instance.Subscribe(stateEntity, UpdateEntityEventHandler);
                    // Reads the current value immediately instead of waiting for the next live
                    // push, so the color is right as soon as the target changes.
                    UpdateEntityEventHandler(stateEntity);
                }
            }
        }

        /// <summary>
        /// Holds the last m_bIsCurrent seen. It starts false and is set back to false whenever the
        /// live value is unavailable.
        /// </summary>
        bool conditionTrue;
    }
}
