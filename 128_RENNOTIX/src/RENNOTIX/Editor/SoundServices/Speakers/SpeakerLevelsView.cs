/*
 * A dialog that edits a SpeakerLevels property through three edit modes (a preset list, a
 * dot-driven manipulator and a speaker matrix), picking which modes are offered from the channel
 * count of the source. EditSpeakerLevels loads the levels from the first entity, maps the channel
 * count to a SoundSourceType, fills the preset list and restores the mode, preset and dot position
 * saved in each entity's extra data. Changes are applied to the levels while the dialog is open;
 * the caller then calls SaveExtraData to keep the dialog state or RestoreSpeakerLevels to undo.
 * The propagatePresets flag and the controls' SetPropagateValue calls stop programmatic updates
 * from being pushed on as if the user had made them.
 */
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using MetaDB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Linq;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.SoundControls;

using System.Xml.Serialization;

namespace RENNOTIX.Editor.SoundServices.Speakers
{
    public partial class SpeakerLevelsView : Form
    {
        /// <summary>
        /// Passed to the matrix control as its left margin.
        /// </summary>
        const int leftMargin = 70;
        /// <summary>
        /// Declared alongside the other margins but not read by this class.
        /// </summary>
        const int leftMarginManipulator = 140;
        const int topMargin = 250;

        /// <summary>
        /// Stays true only while no saved extra data is found; SourceTypeChanged then picks Preset
        /// mode and a default preset.
        /// </summary>
        private bool isCompletelyNew;
        /// <summary>
        /// When false, comboBoxPresets_SelectedIndexChanged ignores selection changes, so restoring
        /// a saved preset does not overwrite the levels.
        /// </summary>
        private bool propagatePresets;
        /// <summary>
        /// The entities last passed to EditSpeakerLevels; SaveExtraData writes to these.
        /// </summary>
        private IEnumerable<Entity> savedEntities;
        /// <summary>
        /// A placeholder until EditSpeakerLevels swaps in the entity's own SpeakerLevels.
        /// </summary>
        private SpeakerLevels speakers;
        private SpeakerMatrixControl speakerMatrix;
        private SpeakerManipulatorControl speakerManipulator;
        private SoundSourceType sourceType;

        public SpeakerLevelsView()
        {
            InitializeComponent();

            // Off during construction so no combo event applies a preset before the controls
            // exist.
            this.propagatePresets = false;

            // Each radio button carries its edit mode in Tag, which radioButtons_CheckedChanged
            // casts back.
            this.radioButtonManipulator.Tag = SpeakerEditMode.Manipulator;
            this.radioButtonPreset.Tag = SpeakerEditMode.Preset;
            this.radioButtonSpeakerMatrix.Tag = SpeakerEditMode.Matrix;

            this.speakers = new SpeakerLevels();

            // SpeakerManipulatorControl

            this.speakerManipulator = new SpeakerManipulatorControl();
            // The width is 250, so the next line centres the control at x = 340: 340 - 250 / 2 =
            // 215.
            this.speakerManipulator.Size = new Size(topMargin, 200);
            this.speakerManipulator.Location = new Point(340 - this.speakerManipulator.Size.Width / 2, 0);
            this.speakerManipulator.BorderStyle = BorderStyle.Fixed3D;

            this.Controls.Add(this.speakerManipulator);

            // SpeakerMatrixControl

            this.speakerMatrix = new SpeakerMatrixControl(this.speakers, leftMargin);
            // Propagation stays off while the controls are built and wired, and is switched on at
            // the end of the constructor.
            this.speakerMatrix.SetPropagateValue(false);

            this.speakerMatrix.Location = new Point(0, 230);

            this.Controls.Add(this.speakerMatrix);

            // By default the source type is unknown until we receive the number of channels

            this.sourceType = SoundSourceType.Unknown;

            // Bind callbacks

            this.speakerManipulator.OnVolumesRowUpdated += this.speakerMatrix.UpdateVolumesRow;

            // From here a preset selection is applied to the levels.
            this.propagatePresets = true;
            this.speakerMatrix.SetPropagateValue(true);

            // Restores the last bounds saved for this form type by OnClosed; an empty rectangle
            // means none was saved, so the designer layout is kept.
            EditorBoundsSaver editorBoundsSaver = Singleton<EditorBoundsSaver>.Instance;
            Rectangle rectangle = editorBoundsSaver[this.GetType()];

            if (!rectangle.IsEmpty)
            {
                this.Bounds = rectangle;
            }
        }

        // This functions is the main entry point
        public void EditSpeakerLevels(IEnumerable<Entity> entities, string propertyName, int numChannels)
        {
            // Assumed new until any extra-data key is found on an entity.
            this.isCompletelyNew = true;
            this.savedEntities = entities;

            this.speakerMatrix.SetSavedEntities(entities);

            this.speakerMatrix.SetPropertyName(propertyName);
            this.speakerMatrix.SetPropagateValue(false);

            object speakerLevelsData = null;
            object presetData = null;

            ResourceID rid = new ResourceID();

            // Only the first entity supplies the levels and the resource id; at least one entity
            // is needed, since otherwise speakers is null when levelsArray is read below.
            foreach (Entity entity in entities)
            {
                speakerLevelsData = (SpeakerLevels)entity.GetPropertyValue(propertyName);

                rid = (ResourceID)entity.GetPropertyValue("m_WaveBankResourceID");

                break;
            }

            // The matrix gets the same SpeakerLevels object, so its edits change the entity's
            // value directly.
            this.speakers = (SpeakerLevels)speakerLevelsData;

            this.speakerMatrix.SetSpeakers(this.speakers);

            // Holds the saved edit mode; the saved value is an int, which unboxes to the enum.
            object editModeBuffer = default;
            SpeakerEditMode editMode;
            string dataBuffer;
            EnumConverter enumConverter;

            // Get extra data if it can
            // At the end, always propagate the source type as parameters can be affected by it

            float originalSub = this.speakers.levelsArray[3];

            // For example 8 channels give Surround71, while 6 channels fall to Other; only Mono
            // and Stereo later enable the preset and manipulator modes.
            switch ((numChannels))
            {
                case (-1): this.sourceType = SoundSourceType.Unknown; break;
                case (1): this.sourceType = SoundSourceType.Mono; break;
                case (2): this.sourceType = SoundSourceType.Stereo; break;
                case (8): this.sourceType = SoundSourceType.Surround71; break;
                default: this.sourceType = SoundSourceType.Other; break;
            }

            // Filled before the loop so a saved preset can be found in the list when it is
            // selected.
            this.CreatePresetsFromSourceType();

            // Each entity is processed in turn, so with several entities the last one's saved
            // mode, preset and dot position win.
            foreach (Entity entity in entities)
            {
                // New and empty, reverting is not needed as we start with empty levels
                // We can remove extra data in case it exists

                if (this.speakers.IsDefault())
                {
                    // Default levels mean any saved dialog state is stale, so it is dropped and
                    // the entity is treated as new.
                    entity.RemoveExtraData("SpeakerEditMode");
                    entity.RemoveExtraData("SurroundOutputPreset");
                    entity.RemoveExtraData("DotPositionX");
                    entity.RemoveExtraData("DotPositionY");
                }

                if (entity.TryGetExtraData("SpeakerEditMode", out editModeBuffer))
                {
                    this.isCompletelyNew = false;
                    editMode = (SpeakerEditMode)editModeBuffer;

                    switch (editMode)
                    {
                        // Checking a radio button also fires radioButtons_CheckedChanged; only
                        // Preset mode leaves propagatePresets on, so the saved preset selected
                        // next re-applies its volumes.
                        case SpeakerEditMode.Preset: this.radioButtonPreset.Checked = true; this.propagatePresets = true; break;
                        case SpeakerEditMode.Manipulator: this.radioButtonManipulator.Checked = true; this.propagatePresets = false; break;
                        case SpeakerEditMode.Matrix: this.radioButtonSpeakerMatrix.Checked = true; this.propagatePresets = false; break;
                    }

                    this.EnableBasedOnEditMode(editMode);
                }

                if (entity.TryGetExtraData("SurroundOutputPreset", out presetData))
                {
                    this.isCompletelyNew = false;

                    dataBuffer = (string)presetData;

                    enumConverter = new EnumConverter(typeof(SurroundOutputPreset));
                    try
                    {
                        // The preset was saved as its enum name by SaveExtraData.
                        this.comboBoxPresets.SelectedItem = (SurroundOutputPreset)enumConverter.ConvertFromString(dataBuffer);
                    }
                    catch (NotSupportedException)
                    {
                        // An unreadable name falls back to None.
                        this.comboBoxPresets.SelectedItem = SurroundOutputPreset.None;
                    }
                }

                object dotXData = null;
                object dotYData = null;

                float dotX = 0.0f, dotY = 0.0f;

                if (entity.TryGetExtraData("DotPositionX", out dotXData))
                {
                    this.isCompletelyNew = false;
                    // Dot coordinates are stored as strings by SaveExtraData and parsed back here
                    // with the current culture.
                    dotX = float.Parse((string)dotXData);
                }

                if (entity.TryGetExtraData("DotPositionY", out dotYData))
                {
                    this.isCompletelyNew = false;
                    dotY = float.Parse((string)dotYData);
                }

                // Runs after the saved state is read, so isCompletelyNew decides whether a default
                // preset is forced or the saved one kept.
                this.SourceTypeChanged();

                // Called after SourceTypeChanged, which may already have applied a default preset
                // to the levels.
                this.speakerMatrix.MemorizeMatrix();

                // Set speaker manipulator after matrix, to avoid updating it while we are in the processing of its data

                this.speakerManipulator.SetPropagateValue(false);

                if (this.radioButtonManipulator.Checked)
                {
                    // In Manipulator mode the saved dot replaces the position SourceTypeChanged
                    // derived from the preset.
                    this.speakerManipulator.SetDotPositionDirect(new PointF(dotX, dotY), true);

                    // originalSub was read before any preset could reset the subwoofer to 1.0, so
                    // the entity's own value is put back on both controls.
                    this.speakerManipulator.SetSubwoofer(originalSub);
                    this.speakerMatrix.SetSubwoofer(this.sourceType, (decimal)originalSub);
                }

                this.speakerManipulator.SetPropagateValue(true);
            }

            // Propagation is switched back on only once every entity has been processed.
            this.speakerMatrix.SetPropagateValue(true);
            this.propagatePresets = true;
            this.Activate();
        }

        // This function stores the dialog's state in the entity extra data, so that it can be reconstructed
        // the next time the dialog is opened, in case the user saves changes

        public void SaveExtraData()
        {
            SpeakerEditMode editMode;

            // Every entity receives the same state, taken from the dialog's current controls.
            foreach (Entity entity in this.savedEntities)
            {
                switch (this.radioButtonManipulator.Checked)
                {
                    case true: editMode = SpeakerEditMode.Manipulator; break;
                    default: editMode = this.radioButtonPreset.Checked ? SpeakerEditMode.Preset : SpeakerEditMode.Matrix; break;
                }

                // Stored as an int; EditSpeakerLevels unboxes it back to SpeakerEditMode.
                CoreEntityCommands.SetExtraData("Saving Edit mode", entity, "SpeakerEditMode", (int)editMode);
                // With no selection the name "None" is stored, which EditSpeakerLevels parses back
                // to SurroundOutputPreset.None.
                CoreEntityCommands.SetExtraData("Saving preset data", entity, "SurroundOutputPreset", this.comboBoxPresets.SelectedItem?.ToString() ?? "None");

                // The dot position is saved whatever the mode, but it is only re-applied when
                // Manipulator mode is restored.
                var position = this.speakerManipulator.GetDotPosition();
                CoreEntityCommands.SetExtraData("Saving (left) dot position X", entity, "DotPositionX", string.Format("{0:R}", position.X.ToString()));
                CoreEntityCommands.SetExtraData("Saving (left) dot position Y", entity, "DotPositionY", string.Format("{0:R}", position.Y.ToString()));
            }
        }

        // This function is needed when the user cancels the changes. The dialog has been applying the changes in stealth

        public void RestoreSpeakerLevels()
        {
            this.speakerMatrix.Restore();
        }

        protected override void OnClosed(EventArgs e)
        {
            // Saved per form type so the constructor can reopen the dialog at the same bounds.
            Singleton<EditorBoundsSaver>.Instance[this.GetType()] = this.Bounds;

            base.OnClosed(e);
        }

        private bool IsMonoOrStereo()
        {
            // Only these two source types have presets and the manipulator; every other type is
            // limited to the matrix.
            return (this.sourceType == SoundSourceType.Mono || this.sourceType == SoundSourceType.Stereo);
        }

        private void radioButtons_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;

            // CheckedChanged fires on the button being unchecked too, so only the newly checked
            // one updates the controls.
            if (!radioButton.Checked)
                return;

            G2Debug.Assert(radioButton.Tag != null);

            SpeakerEditMode editMode = (SpeakerEditMode)radioButton.Tag;

            this.EnableBasedOnEditMode(editMode);
        }

        private void EnableBasedOnEditMode(SpeakerEditMode mode)
        {
            this.comboBoxPresets.Enabled = (mode == SpeakerEditMode.Preset);
            this.speakerManipulator.Enabled = (mode == SpeakerEditMode.Manipulator);
            // The matrix is hidden outside Matrix mode, while the manipulator stays visible but
            // disabled.
            this.speakerMatrix.Visible = (mode == SpeakerEditMode.Matrix);
        }

        private void GetVolumesFromMonoPreset(SurroundOutputPreset preset, out float[] volumeL)
        {
            // One volume per 7.1 output: subwoofer outputs start at 1.0 and all others at 0, then
            // the preset overrides some outputs. For example IR gives C = 1.0 plus the subwoofer,
            // and an unlisted preset leaves only the subwoofer.
            volumeL = new float[8];

            for (var i = 0; i < 8; i++)
                volumeL[i] = Surround71Properties.IsSubwoofer(i) ? 1.0f : 0.0f;

            switch (preset)
            {
                case SurroundOutputPreset.ToneTest:
                    volumeL[Surround71Properties.GetIndexOf("L")] = 0.71f;
                    volumeL[Surround71Properties.GetIndexOf("R")] = 0.71f;
                    break;
                case SurroundOutputPreset.IR:
                    volumeL[Surround71Properties.GetIndexOf("C")] = 1.0f;
                    break;
                case SurroundOutputPreset.Mono_C25:
                    volumeL[Surround71Properties.GetIndexOf("L")] = 1.0f;
                    volumeL[Surround71Properties.GetIndexOf("R")] = 1.0f;
                    break;
                case SurroundOutputPreset.Mono_C25_3W:
                    volumeL[Surround71Properties.GetIndexOf("L")] = 1.0f;
                    volumeL[Surround71Properties.GetIndexOf("C")] = 0.707f;
                    volumeL[Surround71Properties.GetIndexOf("R")] = 1.0f;
                    break;
                // Every non-subwoofer output is set: L and R to 1.0, the rest to 0.707.
                case SurroundOutputPreset.Mono_3_7_11_50:
                    for (var i = 0; i < 8; i++)
                    {
                        if (Surround71Properties.IsSubwoofer(i))
                            continue;

                        if (Surround71Properties.GetNameAt(i) == "L" || Surround71Properties.GetNameAt(i) == "R")
                            volumeL[i] = 1.0f;
                        else
                            volumeL[i] = 0.707f;
                    }
                    break;
                // Sets all eight outputs, subwoofer included, to 1.0.
                case SurroundOutputPreset.Mono_0_0_0_50:
                    for (var i = 0; i < 8; i++)
                        volumeL[i] = 1.0f;
                    break;
            }
        }

        private void GetVolumesFromStereoPreset(SurroundOutputPreset preset, out float[] volumeL, out float[] volumeR)
        {
            volumeL = new float[8];
            volumeR = new float[8];

            // Same starting point as the mono case, once for each input channel; presets not
            // listed below leave only the subwoofer on in both.
            for (var i = 0; i < 8; i++)
            {
                volumeL[i] = Surround71Properties.IsSubwoofer(i) ? 1.0f : 0.0f;
                volumeR[i] = Surround71Properties.IsSubwoofer(i) ? 1.0f : 0.0f;
            }

            switch (preset)
            {
                case SurroundOutputPreset.Stereo_C25:
                    volumeL[Surround71Properties.GetIndexOf("L")] = 1.0f;
                    volumeR[Surround71Properties.GetIndexOf("R")] = 1.0f;
                    break;

                // C is fed by both channels, each at 0.707, while L and R each take only their own
                // side.
                case SurroundOutputPreset.Stereo_C25_3W:
                    volumeL[Surround71Properties.GetIndexOf("L")] = 1.0f;
                    volumeL[Surround71Properties.GetIndexOf("C")] = 0.707f;
                    volumeR[Surround71Properties.GetIndexOf("C")] = 0.707f;
                    volumeR[Surround71Properties.GetIndexOf("R")] = 1.0f;
                    break;

                // Each side feeds its front, side and back outputs, and both feed C at 0.5.
                case SurroundOutputPreset.Stereo_3_7_11_50:
                    volumeL[Surround71Properties.GetIndexOf("L")] = 1.0f;
                    volumeL[Surround71Properties.GetIndexOf("LS")] = 0.707f;
                    volumeL[Surround71Properties.GetIndexOf("LB")] = 0.707f;
                    volumeL[Surround71Properties.GetIndexOf("C")] = 0.5f;
                    volumeR[Surround71Properties.GetIndexOf("R")] = 1.0f;
                    volumeR[Surround71Properties.GetIndexOf("RS")] = 0.707f;
                    volumeR[Surround71Properties.GetIndexOf("RB")] = 0.707f;
                    volumeR[Surround71Properties.GetIndexOf("C")] = 0.5f;
                    break;

                case SurroundOutputPreset.Stereo_0_0_0_50:
                    volumeL[Surround71Properties.GetIndexOf("L")] = 1.0f;
                    volumeL[Surround71Properties.GetIndexOf("LS")] = 1.0f;
                    volumeL[Surround71Properties.GetIndexOf("LB")] = 1.0f;
                    volumeL[Surround71Properties.GetIndexOf("C")] = 0.707f;
                    volumeR[Surround71Properties.GetIndexOf("R")] = 1.0f;
                    volumeR[Surround71Properties.GetIndexOf("RS")] = 1.0f;
                    volumeR[Surround71Properties.GetIndexOf("RB")] = 1.0f;
                    volumeR[Surround71Properties.GetIndexOf("C")] = 0.707f;
                    break;
            }
        }

        private void comboBoxPresets_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Off while EditSpeakerLevels restores state or the constructor builds the dialog.
            if (!this.propagatePresets)
                return;

            // Other source types only list None, which has no volumes to apply.
            if (!this.IsMonoOrStereo())
                return;

            ComboBox comboBox = (ComboBox)sender;

            // The combo items are SurroundOutputPreset values, so the selection casts straight
            // back.
            var preset = (SurroundOutputPreset)comboBox.SelectedItem;

            // Row 0 is the left or only channel; stereo also writes row 1.
            if (this.sourceType == SoundSourceType.Mono)
            {
                this.GetVolumesFromMonoPreset(preset, out float[] volumeL);

                // Manipulator propagation is off while its volumes are set, and the matrix is then
                // updated directly with the same arrays.
                this.speakerManipulator.SetPropagateValue(false);
                this.speakerManipulator.setVolumes(0, volumeL);
                this.speakerManipulator.SetPropagateValue(true);

                this.speakerMatrix.UpdateVolumesRow(0, volumeL);
            }
            else
            {
                this.GetVolumesFromStereoPreset(preset, out float[] volumeL, out float[] volumeR);

                this.speakerManipulator.SetPropagateValue(false);
                this.speakerManipulator.setVolumes(0, volumeL);
                this.speakerManipulator.setVolumes(1, volumeR);
                this.speakerManipulator.SetPropagateValue(true);

                this.speakerMatrix.UpdateVolumesRow(0, volumeL);
                this.speakerMatrix.UpdateVolumesRow(1, volumeR);
            }

            // The dot is moved to match the preset, and the subwoofer is set to 1.0 to match the
            // 1.0 written into the volume arrays.
            this.speakerManipulator.SetDotPositionFromPreset(preset);
            this.speakerManipulator.SetSubwoofer(1.0f);
        }

        private void CreatePresetsFromSourceType()
        {
            // Cleared first so switching source type never leaves presets of the other type.
            this.comboBoxPresets.Items.Clear();

            switch (this.sourceType)
            {
                case SoundSourceType.Mono:
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.ToneTest);
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.IR);
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.Mono_C25);
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.Mono_C25_3W);
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.Mono_3_7_11_50);
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.Mono_0_0_0_50);
                    break;
                case SoundSourceType.Stereo:
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.Stereo_C25);
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.Stereo_C25_3W);
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.Stereo_3_7_11_50);
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.Stereo_0_0_0_50);
                    break;
                // Unknown, Other and Surround71 only get None, matching the None selection
                // SourceTypeChanged makes for them.
                default:
                    this.comboBoxPresets.Items.Add(SurroundOutputPreset.None);
                    break;
            }
        }

        // This function is called once the source type of the resource is known
        // It updates the presets label, enables / disables the radiobuttons, and selects
        // the preset edit mode if editing new mono or stereo sources

        private void SourceTypeChanged()
        {
            this.speakerManipulator.SetSoundSourceType(this.sourceType);
            this.speakerMatrix.SetSourceType(this.sourceType);

            this.labelPresets.Text = string.Format("Presets for [{0}]", this.sourceType);

            // Both options are available only to mono or stereo sources.
            this.radioButtonManipulator.Enabled = this.IsMonoOrStereo();
            this.radioButtonPreset.Enabled = this.IsMonoOrStereo();

            if (this.IsMonoOrStereo())
            {
                // For a new entity, checking Preset here and selecting a default preset below
                // fires the handlers, so the levels are written from ToneTest (mono) or Stereo_C25
                // (stereo).
                if (this.isCompletelyNew)
                {
                    this.radioButtonPreset.Checked = true;
                    this.speakerManipulator.Enabled = false;
                }
            }
            else
            {
                // Every other source type is forced into Matrix mode, whatever mode was saved.
                this.radioButtonSpeakerMatrix.Checked = true;
                this.speakerManipulator.Enabled = false;
            }

            if (this.IsMonoOrStereo())
            {
                if (this.isCompletelyNew)
                {
                    this.comboBoxPresets.SelectedItem = this.sourceType == SoundSourceType.Mono ? SurroundOutputPreset.ToneTest : SurroundOutputPreset.Stereo_C25;
                }
                else
                {
                    // The saved preset positions the dot, with ToneTest used when nothing is
                    // selected.
                    SurroundOutputPreset selectedPreset = SurroundOutputPreset.ToneTest;

                    if (this.comboBoxPresets.SelectedItem != null)
                        selectedPreset = (SurroundOutputPreset)this.comboBoxPresets.SelectedItem;

                    this.speakerManipulator.SetDotPositionFromPreset(selectedPreset);
                }
            }
            else
            {
                this.comboBoxPresets.SelectedItem = SurroundOutputPreset.None;
            }
        }
    }
}
