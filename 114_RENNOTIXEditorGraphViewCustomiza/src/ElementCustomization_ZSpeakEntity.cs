/*
 * Styles a graph element for a speech entity from live debug values: whether someone is speaking,
 * the audio event name, and the audio event resource. The data constructor builds the colours,
 * font and brushes, then subscribes UpdateEntityEventHandler and runs it once. The handler may
 * rename the entity after the debug event name and, when the resource changes, reloads the set of
 * line file names from ResourceHelperManager. The render properties classify that set into no
 * lines, one line (single) or several (random), and playing overrides the header colour. Dispose
 * unsubscribes and frees the four owned GDI objects.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using RENNOTIX;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.ToolsBase.Model.LiveDebug;

namespace RENNOTIX.Editor.GraphViewCustomization
{
    public class ElementCustomization_ZSpeakEntity : ElementCustomizationBase
    {
        /// <summary>
        /// Skips setup: nothing is subscribed, and the font and brush fields stay null.
        /// </summary>
        public ElementCustomization_ZSpeakEntity()
        {
        }

        public ElementCustomization_ZSpeakEntity(ElementGadgetCustomizationData data)
            : base(data)
        {
            this.backgroundTextFont = new Font("Verdana", 20.0f);
            this.backgroundTextBrush = new SolidBrush(Color.FromArgb(100, 0, 0, 0));
            this.headerBackgroundColor_Playing = Color.FromArgb(180, 255, 180);
            this.headerBackgroundColor_Random = Color.FromArgb(255, 255, 180);
            this.headerBackgroundColor_Single = Color.FromArgb(255, 220, 255);
            // The element background brushes use the same colours as the random and single
            // headers, so header and body match for each kind.
            this.elementBackbrush_Random = new SolidBrush(this.headerBackgroundColor_Random);
            this.elementBackbrush_Single = new SolidBrush(this.headerBackgroundColor_Single);

            SubscribeToLiveUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (data.Entity != null)
                {
                    Singleton<LiveDebugManager>.Instance.Unsubscribe(data.Entity, this.UpdateEntityEventHandler);
                }

                DisposableUtil.DisposeAndNull(ref backgroundTextFont);
                DisposableUtil.DisposeAndNull(ref backgroundTextBrush);
                DisposableUtil.DisposeAndNull(ref elementBackbrush_Random);
                DisposableUtil.DisposeAndNull(ref elementBackbrush_Single);
            }
            base.Dispose(disposing);
        }

        protected void SubscribeToLiveUpdate()
        {
            Entity entity = data.Entity;
            if ((entity != null) && (entity.Scene != null))
            {
                Singleton<LiveDebugManager>.Instance.Subscribe(entity, this.UpdateEntityEventHandler);
                UpdateEntityEventHandler(entity);
            }
        }

        public void UpdateEntityEventHandler(Entity entity)
        {
            // Guards the direct call as well as pushed updates. The other handlers in this group
            // do not have this check.
            if (entity == null)
            {
                return;
            }

            bool conditionChanged = false;
            {
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_rSpeakingActor");
                if (value != null)
                {
                    // Any speaking actor text other than the literal "[None]" counts as playing. A
                    // value that is not a string makes the cast throw InvalidCastException.
                    bool isPlaying = (String)value != "[None]";
                    if (this.m_isPlaying != isPlaying)
                    {
                        this.m_isPlaying = isPlaying;
                        conditionChanged = true;
                    }
                }
            }
            // get name for debug audio event
            {
                object value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_sDebugAudioEventName");
                if (value != null)
                {
                    string valueString = (String)value;
                    // An empty event name leaves m_sName and the entity name untouched.
                    if (!valueString.Equals(""))
                    {
                        // Replace removes every occurrence of "Play_", not only a leading one. For
                        // example, "Play_Greeting" becomes "Greeting" and then "AOL_Greeting".
                        valueString = valueString.Replace("Play_", "");
                        valueString = "AOL_" + valueString;
                        m_sName = valueString;
                        // attempt to set name
                        if (!entity.IsReadOnly && !entity.Name.Equals(m_sName))
                        {
                            entity.Name = m_sName;
                        }
                    }
                }
            }
            {
                // get the new resource id
                ResourceID value = Singleton<LiveDebugManager>.Instance.GetPropertyLiveValue(entity, "m_pAudioEvent") as ResourceID;
                // The "as" cast turns a missing value, or a value of another type, into null.
                // Whether two ResourceID values count as equal here depends on that type's
                // comparison.
                if (value != audioEventResourceId)
                {
                    // The old file names are dropped before the lookup. If the id is null or the
                    // helper is not a RalbetroEventResourceHelper, lineFilenames stays null, which
                    // reads as no lines.
                    audioEventResourceId = value;
                    conditionChanged = true;
                    // reset line filenames
                    lineFilenames = null;

                    // attempt to pull line filenames from resource
                    if (audioEventResourceId != null)
                    {
                        RalbetroEventResourceHelper wwisehelper = ResourceHelperManager.Instance.GetResourceInfo(audioEventResourceId) as RalbetroEventResourceHelper;
                        if (wwisehelper != null)
                        {
                            lineFilenames = wwisehelper.LineFilenames;
                        }
                    }
                }
            }

            if (conditionChanged)
            {
                OnConditionChanged();
            }
        }

        #region ElementCustomizationBase members

        public override Color? HeaderBackgroundColor
        {
            get
            {
                // Playing overrides every other state. Otherwise, with no lines, the header colour
                // is left to the base class.
                if (this.m_isPlaying)
                {
                    return this.headerBackgroundColor_Playing;
                }
                else if (HasNoLines)
                {
                    // The base colour is used whenever lineFilenames is null or empty.
                    return base.HeaderBackgroundColor;
                }
                // there are lines, but it hasnt played yet
                return IsRandomContainer ? this.headerBackgroundColor_Random : this.headerBackgroundColor_Single;
            }
        }

        public override String BackgroundText
        {
            get
            {
                // Example: three file names while not playing gives "Random\nIdle", and one file
                // name while playing gives "Single\nPlaying".
                String state = this.m_isPlaying ? "Playing" : "Idle";
                if (HasNoLines)
                {
                    return "No lines\n"+state;
                }
                else if (IsRandomContainer)
                {
                    return "Random\n" + state;
                }
                return "Single\n" + state;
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

        public override SolidBrush ElementBackBrush
        {
            get
            {
                // Unlike the header, the body ignores the playing state and depends only on the
                // line count.
                if (HasNoLines)
                {
                    return base.ElementBackBrush;
                }
                else if (IsRandomContainer)
                {
                    return elementBackbrush_Random;
                }
                return elementBackbrush_Single;
            }
        }

        public override Size MinBodySize
        {
            get
            {
                // Sets a minimum body 120 wide and 60 high, enough for the two-line background
                // text.
                return new Size(120, 60);
            }
        }

        private bool IsRandomContainer
        {
            get
            {
                // Exactly one file name counts as single, and two or more count as random.
                return lineFilenames != null && lineFilenames.Count > 1;
            }
        }

        private bool HasNoLines
        {
            get
            {
                // A null set (no resource or no helper) and an empty set are treated the same.
                return lineFilenames == null || lineFilenames.Count == 0;
            }
        }

        #endregion

        #region members

        /// <summary>
        /// Starts as a fresh instance rather than null. The first pass compares the live resource
        /// id against it.
        /// </summary>
        private ResourceID audioEventResourceId = new ResourceID();

        private readonly Color headerBackgroundColor_Playing;
        private readonly Color headerBackgroundColor_Single;
        private readonly Color headerBackgroundColor_Random;

        private Font backgroundTextFont;
        private Brush backgroundTextBrush;

        private SolidBrush elementBackbrush_Random;
        private SolidBrush elementBackbrush_Single;

        /// <summary>
        /// Holds the set returned by the helper, or null. It is never modified here.
        /// </summary>
        private ISet<string> lineFilenames;
        private bool m_isPlaying;
        private String m_sName = "";

        #endregion
    }
}
