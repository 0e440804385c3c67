/*
 * Shows, as large background text, the track index that a track-connector entity reports during
 * live debugging. The data constructor builds the font and brush, subscribes the element's entity
 * to live-debug updates and runs one update immediately. Each update turns
 * "m_nGC_DebugCurrentTrack" into text and raises OnConditionChanged only when that text changes.
 * Dispose unsubscribes before releasing the font and brush.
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
    public class ElementCustomization_ZTrackConnectorEntity : ElementCustomizationBase
    {
        /// <summary>
        /// Leaves the font, brush and text null and subscribes to nothing.
        /// </summary>
        public ElementCustomization_ZTrackConnectorEntity()
        {
        }

        public ElementCustomization_ZTrackConnectorEntity(ElementGadgetCustomizationData data) : base(data)
        {
            backgroundTextFont = new Font("Verdana", 20);
            backgroundTextBrush = new SolidBrush(Color.FromArgb(80, 0, 0, 0));

            headerBackgroundColor_ConditionTrue = Color.FromArgb(160, 160, 255);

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
            var liveChanged = false;

            var currentTrack = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_nGC_DebugCurrentTrack");
            // A missing live value keeps the previous text instead of clearing it, and before any
            // value arrives BackgroundText is null.
            if (currentTrack != null)
            {
                var trackIndex = (int)currentTrack;

                var newValue = trackIndex.ToString();
                // Because strings are compared, a track that stays at 2 raises nothing, while a
                // move from 2 to 3 replaces "2" with "3" and raises one change.
                if (value != newValue)
                {
                    value = newValue;
                    liveChanged = true;
                }
            }

            if (liveChanged)
            {
                OnConditionChanged();
            }
        }

        protected void SubscribeToLiveUpdate()
        {
            var e = data.Entity;
            // Both an entity and a scene are required before subscribing; without them the element
            // never gets live updates.
            if (e != null && e.Scene != null)
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(e, UpdateEntityEventHandler);
                UpdateEntityEventHandler(e);
            }
        }

        public override string BackgroundText
        {
            get { return value; }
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
            // Sets a fixed minimum body of 100 by 30.
            get { return new Size(100, 30); }
        }

        Font backgroundTextFont;
        Brush backgroundTextBrush;
        
        Color headerBackgroundColor_ConditionTrue;

        string value;
    }
}
