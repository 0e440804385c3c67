/*
 * Binds a sequence-editor track item to an animation resource and adds optional cropping from the
 * end on top of the base item's length handling. Cropping is kept as two entity properties: a flag
 * and a GameTime skip amount. Both are read and written through IsCropEnabled and SkipFromEnd, and
 * writes go through CoreEntityCommands.SetProperty. While cropping is on, the item length is
 * expected to equal the resource length minus the skip, and that rule drives length validation,
 * resizing, the context menu entries and the error text. The menu handlers wrap their changes
 * between RaiseBeginningChanges and RaiseEndedChanges on the sequence wrapper, and turning
 * cropping on first asks the user to confirm.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Misc;
using RENNOTIX.Tools.SequenceEditorControl;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Editor.View.SequenceEditor.Items
{
    abstract internal class AnimationResourceItemBase : ResourceWithLengthItemBase
    {
        private const string CROP_PROPERTY_NAME = "m_bCrop";
        private const string SKIP_FROM_END_PROPERTY_NAME = "m_SkipFromEnd";

        public override TrackItemOptions Options
        {
            // The ScaleResizable flag is added only when cropping is on and the length matches;
            // otherwise the base options pass through unchanged.
            get { return base.Options | (IsCropEnabled && IsLengthCorrect ? TrackItemOptions.ScaleResizable : TrackItemOptions.None); }
        }

        public override string DisplayText
        {
            get
            {
                if (ResourceID.IsNullOrEmpty(Resource))
                    return base.DisplayText;
                // Derived resources are followed back to their root source, so the label names the
                // original animation in the form "name?parameters".
                var srcResource = GetTopmostSourceResource(Resource);
                return string.Format("{0}?{1}", srcResource.Root.CharacteristicName, srcResource.RootParameters);
            }
        }

        public override string Tooltip
        {
            get
            {
                if (ResourceID.IsNullOrEmpty(Resource))
                    return base.Tooltip;
                return GetTopmostSourceResource(Resource).ToString();
            }
        }

        public override TrackItemRangePaintInfo RangePaintInfo
        {
            get
            {
                var rangePaintInfo = base.RangePaintInfo;
                if (rangePaintInfo == null)
                    return null;
                // The base range info is reused, but its text is replaced so the range label
                // matches DisplayText.
                rangePaintInfo.Text = DisplayText;
                return rangePaintInfo;
            }
        }

        protected override ErrorMessage GetInvalidLengthErrorMessage()
        {
            if (IsCropEnabled)
                return new ErrorMessage(string.Format("Length of item is invalid: {0} sec. The resource length probably changed since the item was cropped.", StringUtil.FormatDouble(Length, 4)), new ResourceOrigin(Resource));

            return base.GetInvalidLengthErrorMessage();
        }

        protected override bool ValidateResourceHelper(ResourceHelper helper)
        {
            var animHelper = helper as AnimationResourceHelper;
            // Only an animation helper whose derived cutsequence exists counts as valid; a helper
            // of any other type fails.
            return animHelper != null && animHelper.DerivedCutsequenceExists();
        }

        protected override string ResourceType
        {
            get { return "xmdtake"; }
        }

        protected override string ResourcePropertyName
        {
            get { return "m_animationResourceID"; }
        }

        public override Color CustomBackColor
        {
            get { return IsCropEnabled ? Color.FromArgb(255, 150, 150, 230) : Color.Empty; }
        }

        protected override double GetResourceLength(ResourceID resource)
        {
            var animationResourceHelper = AnimationResourceHelper;
            // The resource argument is ignored; the length comes from the item's current helper.
            G2Debug.Assert(animationResourceHelper != null);
            return animationResourceHelper.Length;
        }

        protected AnimationResourceHelper AnimationResourceHelper
        {
            get { return (AnimationResourceHelper)ResourceHelper; }
        }

        private static ResourceID GetTopmostSourceResource(ResourceID id)
        {
            // The loop stops at the first id that is not derived.
            while (id.IsDerived)
                id = id.SourceResourceID;
            return id;
        }

        protected override bool IsLengthCorrect
        {
            // Example: a 10 s resource with a 2 s skip expects an item length of 8 s, so 8 passes
            // and 7 is off by 1 and fails the threshold check.
            get { return IsCropEnabled ? Math.Abs(ResourceLength - SkipFromEnd - Length) < DIFFERENCE_THRESHOLD : base.IsLengthCorrect; }
        }

        public override IEnumerable<ToolStripItem> GetContextCommands()
        {
            var contextCommands = base.GetContextCommands().ToList();

            // An unknown or zero resource length offers no crop-related commands.
            if (ResourceLength <= 0)
                return contextCommands;

            if (!IsLengthCorrect)
            {
                // Cropping can keep the current length only if the resource is longer than the
                // item; an item longer than its resource gets no crop command here.
                if (ResourceLength > Length)
                {
                    string menuItemText = IsCropEnabled ? "Keep length (adjust crop settings)" : "Keep length (enable cropping)";
                    contextCommands.Add(new ToolStripMenuItem(menuItemText, null, HandleCorrectLengthByCropping));
                }
            }
            else
            {
                contextCommands.Add(new ToolStripSeparator());
                // The check mark shows the current flag, and clicking the entry flips it.
                contextCommands.Add(new ToolStripMenuItem("Enable cropping", null, ToggleCropEnabled) { Checked = IsCropEnabled });
            }
            return contextCommands;
        }

        protected AnimationResourceItemBase(ITrack track, Entity entity)
            : base(track, entity)
        {
        }

        /// <summary>
        /// Once the base class corrects the length, cropping is turned off and the skip is reset to
        /// 0.
        /// </summary>
        protected override void DoWhenLengthCorrected()
        {
            UpdateCropSettings(false);
        }

        private void HandleCorrectLengthByCropping(object sender, EventArgs e)
        {
            var seqWrapper = ((EntityWrapper) Track).SequenceEntityWrapper;
            // RaiseEndedChanges runs even when the beginning of changes is refused, so the
            // begin/end pair stays balanced.
            if (seqWrapper.RaiseBeginningChanges("Correct item length by cropping"))
                UpdateCropSettings(true);
            seqWrapper.RaiseEndedChanges();
        }

        private void ToggleCropEnabled(object sender, EventArgs e)
        {
            var seqWrapper = ((EntityWrapper) Track).SequenceEntityWrapper;
            if (seqWrapper.RaiseBeginningChanges("Toggle cropping"))
                UpdateCropSettings(!IsCropEnabled);
            seqWrapper.RaiseEndedChanges();
        }

        public override bool CanResize(ref double wantedSize, bool suggestSize)
        {
            // Example: with a 10 s resource, a wanted size of 12 becomes 10 and returns true if
            // suggestSize is set, and returns false otherwise. Sizes of zero or less are always
            // rejected.
            if (wantedSize > 0 && wantedSize <= ResourceLength)
                return true;
            if (!suggestSize || wantedSize <= 0)
                return false;
            wantedSize = wantedSize > ResourceLength ? ResourceLength : wantedSize;
            return true;
        }

        public override void Resize(double newLength, ItemResizeMode mode)
        {
            // The skip is recomputed before the base resize so the cropped end follows the new
            // length. Example: a 10 s resource resized to 6 gives a skip of 4, and lengths past 10
            // clamp the skip to 0.
            if (IsCropEnabled)
                SkipFromEnd = Math.Max(ResourceLength - newLength, 0);
            base.Resize(newLength, mode);
        }

        private bool ShowCropWarningAndPrompt()
        {
            const string caption = "This will waste memory";
            const string message = "A cropped animation will take up as much memory as the un-cropped source animation.\r\n\r\nIf the cropped animation is significantly smaller than the source animation, consider changing the source animation instead of cropping it.\r\n\r\nAre you sure?";

            var q = new DialogQuestion(caption, message, DialogQuestion.YesNo, DialogQuestion.Yes);
            int buttonPressed = Dialog.Ask(q);

            // The index of the pressed button is mapped back through the YesNo array to decide
            // whether Yes was chosen.
            return DialogQuestion.YesNo[buttonPressed] == DialogQuestion.Yes;
        }

        private void UpdateCropSettings(bool enableCropping)
        {
            // The prompt appears only when cropping goes from off to on. Adjusting an existing
            // crop or disabling it skips the prompt, and answering No leaves both properties
            // untouched.
            if (enableCropping && !IsCropEnabled && !ShowCropWarningAndPrompt())
                return;

            IsCropEnabled = enableCropping;
            // Example: a 10 s resource with a 7 s item gives a skip of 3; disabling cropping
            // resets the skip to 0.
            SkipFromEnd = enableCropping ? Math.Max(ResourceLength - Length, 0) : 0;
        }

        private bool IsCropEnabled
        {
            get { return (bool)EntityInstance.GetPropertyValue(CROP_PROPERTY_NAME); }
            set
            {
                CoreEntityCommands.SetProperty(EntityInstance, CROP_PROPERTY_NAME, value);
            }
        }

        private double SkipFromEnd
        {
            get
            {
                // The property holds a GameTime wrapper, and its Time value is returned as the
                // skip in seconds.
                var gameTime = EntityInstance.GetPropertyValue(SKIP_FROM_END_PROPERTY_NAME) as GameTime;
                return gameTime.Time;
            }
            set
            {
                var gameTime = new GameTime(value);
                CoreEntityCommands.SetProperty(EntityInstance, SKIP_FROM_END_PROPERTY_NAME, gameTime);
            }
        }
    }
}
