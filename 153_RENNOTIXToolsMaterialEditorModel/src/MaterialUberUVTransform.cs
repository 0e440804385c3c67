/*
 * Generates XML text for one numbered UV transform slot of a material: attribute declarations with
 * default values, a nested editor GUI bound to those attributes, and a bare list of the attribute
 * names. Every generated name is Name plus a fixed suffix, so the three outputs refer to the same
 * attributes only if Name is unchanged between the calls and each suffix is spelled identically in
 * all three methods. The emitted text depends only on Name and DisplayName; TransformFlags,
 * Activated, UVSet and EnumName are carried on the object but do not affect it. Each method
 * appends to the builder it is given and never clears it, so the caller decides ordering and where
 * each block lands.
 */
using System;
using System.Text;

namespace RENNOTIX.Tools.MaterialEditorModel
{
    public class MaterialUberUVTransform
    {
        /// <summary>
        /// Each option owns a single bit (values 1 to 128), so options combine with |; for example
        /// TRANSFORM_OFFSET | TRANSFORM_SCROLL is 1 + 4 = 5. The bit order differs from the order
        /// of the Enabled properties below, so match options by name, not by position.
        /// </summary>
        [Flags]
        public enum TransformOptions
        {
            TRANSFORM_OFFSET = 1 << 0,
            TRANSFORM_ROTATION = 1 << 1,
            TRANSFORM_SCROLL = 1 << 2,
            TRANSFORM_FLIPBOOK = 1 << 3,
            TRANSFORM_SCALE = 1 << 4,
            TRANSFORM_ROTATION_SINE_VARIATION = 1 << 5,
            TRANSFORM_SCALE_SINE_VARIATION = 1 << 6,
            TRANSFORM_PARALLAX = 1 << 7,
        };

        /// <summary>
        /// Derives the three labels from the index: index 0 gives Name "UVTransform0", EnumName
        /// "T0" and DisplayName "UV Transform 1", because only the display label is one-based.
        /// </summary>
        public MaterialUberUVTransform(uint index)
        {
            Index = index;
            Name = "UVTransform" + index.ToString();
            EnumName = "T" + index.ToString();
            DisplayName = "UV Transform " + (index + 1).ToString();
            // TransformFlags starts with no options set and UVSet at 0, so every Enabled property
            // below reads false until flags are assigned.
            Activated = false;
        }

        /// <summary>
        /// The constructor is the only place the labels are derived from Index, so setting Index
        /// later leaves Name, EnumName and DisplayName unchanged.
        /// </summary>
        public uint Index { get; set; }
        public TransformOptions TransformFlags { get; set; }
        public bool Activated { get; set; }
        /// <summary>
        /// Name is the prefix of every generated attribute name; changing it after one Append call
        /// and before another makes their outputs refer to different attributes.
        /// </summary>
        public String Name { get; set; }
        public String DisplayName { get; set; }
        public String EnumName { get; set; }

        public uint UVSet { get; set; }

        /// <summary>
        /// Each Enabled property tests one bit with HasFlag; with TransformFlags = 5, OffsetEnabled
        /// and ScrollEnabled are true and the rest false. They read TransformFlags on every call
        /// and hold no state of their own.
        /// </summary>
        public bool OffsetEnabled { get { return TransformFlags.HasFlag(TransformOptions.TRANSFORM_OFFSET); } }
        public bool RotationEnabled { get { return TransformFlags.HasFlag(TransformOptions.TRANSFORM_ROTATION); } }
        public bool RotationSineVariationEnabled { get { return TransformFlags.HasFlag(TransformOptions.TRANSFORM_ROTATION_SINE_VARIATION); } }
        public bool ScrollEnabled { get { return TransformFlags.HasFlag(TransformOptions.TRANSFORM_SCROLL); } }
        public bool ScaleEnabled { get { return TransformFlags.HasFlag(TransformOptions.TRANSFORM_SCALE); } }
        public bool ScaleSineVariationEnabled { get { return TransformFlags.HasFlag(TransformOptions.TRANSFORM_SCALE_SINE_VARIATION); } }
        public bool FlipBookEnabled { get { return TransformFlags.HasFlag(TransformOptions.TRANSFORM_FLIPBOOK); } }
        public bool ParallaxEnabled { get { return TransformFlags.HasFlag(TransformOptions.TRANSFORM_PARALLAX); } }

        /// <summary>
        /// Writes 31 attribute declarations at two-tab depth, grouped per transform stage as a bool
        /// switch followed by that stage's float parameters. Every bool starts at 0, so the
        /// transform and each stage start switched off; tiling, scale amount and both sine
        /// amplitudes and frequencies default to 1, offsets, speeds and angle to 0, and both pivots
        /// to 0.5, 0.5.
        /// </summary>
        public void AppendUberAttributes(MaterialUberClass uc, StringBuilder sbmcd)
        {
            // The master switch; AppendGUIRollups binds its outermost group to this attribute.
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "Enabled\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "TilingU\" _class=\"ZMaterialFloatAttribute\" Value=\"1\" Precision=\"2\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "TilingV\" _class=\"ZMaterialFloatAttribute\" Value=\"1\" Precision=\"2\"/>");

            // Offset and scroll each pair a switch with a U and a V value, matching the two-column
            // groups in the GUI.
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "OffsetEnabled\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "OffsetU\" _class=\"ZMaterialFloatAttribute\" Value=\"0\" Precision=\"2\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "OffsetV\" _class=\"ZMaterialFloatAttribute\" Value=\"0\" Precision=\"2\"/>");

            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "ScrollEnabled\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "ScrollSpeedU\" _class=\"ZMaterialFloatAttribute\" Value=\"0\" Precision=\"2\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "ScrollSpeedV\" _class=\"ZMaterialFloatAttribute\" Value=\"0\" Precision=\"2\"/>");

            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "RotationEnabled\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "PivotX\" _class=\"ZMaterialFloatAttribute\" Value=\"0.5\" Precision=\"2\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "PivotY\" _class=\"ZMaterialFloatAttribute\" Value=\"0.5\" Precision=\"2\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "Angle\" _class=\"ZMaterialFloatAttribute\" Value=\"0\" Precision=\"2\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "RotationSpeed\" _class=\"ZMaterialFloatAttribute\" Value=\"0\" Precision=\"2\"/>");

            // The rotation sine attributes are declared apart from the rotation switch, and the
            // GUI nests their group inside the rotation group.
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "RotationSineVariationEnabled\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "RotationSineAmplitude\" _class=\"ZMaterialFloatAttribute\" Value=\"1\" Precision=\"2\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "RotationSineFrequency\" _class=\"ZMaterialFloatAttribute\" Value=\"1\" Precision=\"2\"/>");

            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "ScaleEnabled\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "ScalePivotX\" _class=\"ZMaterialFloatAttribute\" Value=\"0.5\" Precision=\"2\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "ScalePivotY\" _class=\"ZMaterialFloatAttribute\" Value=\"0.5\" Precision=\"2\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "ScaleAmount\" _class=\"ZMaterialFloatAttribute\" Value=\"1\" Precision=\"2\"/>");

            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "ScaleSineVariationEnabled\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "ScaleSineAmplitude\" _class=\"ZMaterialFloatAttribute\" Value=\"1\" Precision=\"2\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "ScaleSineFrequency\" _class=\"ZMaterialFloatAttribute\" Value=\"1\" Precision=\"2\"/>");

            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "FlipBookEnabled\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");
            // Flipbook values use Precision 0 where the other floats use 2, with MinValue 1 for
            // both grid sizes and MinValue 0 for the starting frame and frames per second.
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "FlipBookSizeX\" _class=\"ZMaterialFloatAttribute\" Value=\"1\" Precision=\"0\" MinValue=\"1\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "FlipBookSizeY\" _class=\"ZMaterialFloatAttribute\" Value=\"1\" Precision=\"0\" MinValue=\"1\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "FlipBookFrame\" _class=\"ZMaterialFloatAttribute\" Value=\"0\" Precision=\"0\" MinValue=\"0\"/>");
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "FlipBookFPS\" _class=\"ZMaterialFloatAttribute\" Value=\"0\" Precision=\"0\" MinValue=\"0\"/>");

            // Unlike the other switches this bool is named Parallax without an Enabled suffix; the
            // GUI checkbox and the element list use the same spelling, so a rename must change all
            // three.
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "Parallax\" _class=\"ZMaterialBoolAttribute\" Value=\"0\"/>");

            // An enum attribute rather than a float: its value is one of the strings in
            // PossibleValues, defaulting to UVSet0. The radio buttons in AppendGUIRollups write
            // these same strings, so a new set needs an entry here and a button there.
            sbmcd.AppendLine("\t\t<Element Name=\"" + Name + "UVSet\" _class=\"ZMaterialEnumAttribute\" Value=\"UVSet0\">");
            sbmcd.AppendLine("\t\t\t<PossibleValues>");
            sbmcd.AppendLine("\t\t\t\t<Element Name=\"UVSet0\"/>");
            sbmcd.AppendLine("\t\t\t\t<Element Name=\"UVSet1\"/>");
            sbmcd.AppendLine("\t\t\t</PossibleValues>");
            sbmcd.AppendLine("\t\t</Element>");
        }
        /// <summary>
        /// Writes the editor layout at four-tab depth: one outer group titled with DisplayName and
        /// bound to the master Enabled switch, holding the tiling fields and one "Use ..." group
        /// per stage, each bound to that stage's bool. The sine-variation groups sit inside the
        /// rotation and scale groups. Every AttributeName here must match a name declared by
        /// AppendUberAttributes.
        /// </summary>
        public void AppendGUIRollups(MaterialUberClass uc, StringBuilder sbmcd)
        {
            sbmcd.AppendLine("\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"" + DisplayName + "\" RemoveIfUnused=\"1\" AttributeName=\"" + Name + "Enabled\">");
            sbmcd.AppendLine("\t\t\t\t\t<Elements>");
            // Tiling has no switch of its own, so its two fields sit directly under the outer
            // group, laid out in two columns.
            sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" HasFrame=\"0\" ColumnCount=\"2\" Title=\"Tiling\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "TilingU\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "TilingV\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
            sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"Use Offset\" RemoveIfUnused=\"1\" AttributeName=\"" + Name + "OffsetEnabled\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" HasFrame=\"0\" ColumnCount=\"2\" Title=\"Offset\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "OffsetU\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "OffsetV\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t</Element>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
            sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"Use Scrolling\" RemoveIfUnused=\"1\" AttributeName=\"" + Name + "ScrollEnabled\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" HasFrame=\"0\" ColumnCount=\"2\" Title=\"Scroll Speed\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "ScrollSpeedU\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "ScrollSpeedV\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t</Element>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
            sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"Use Rotation\" RemoveIfUnused=\"1\" AttributeName=\"" + Name + "RotationEnabled\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" HasFrame=\"0\" ColumnCount=\"2\" Title=\"Pivot\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "PivotX\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "PivotY\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t</Element>");
            // Inside the rotation group the fields run pivot, start angle, sine variation, then
            // rotation speed, unlike the declaration order where speed comes before the sine
            // attributes; on-screen order follows this sequence only.
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "Angle\" Title=\"Start Angle\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"Angle Sine Variation\" RemoveIfUnused=\"1\" AttributeName=\"" + Name + "RotationSineVariationEnabled\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" Title=\"Amplitude\" AttributeName=\"" + Name + "RotationSineAmplitude\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" Title=\"Frequency\" AttributeName=\"" + Name + "RotationSineFrequency\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t</Element>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "RotationSpeed\" Title=\"Rotation Speed\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
            sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"Use Scale\" RemoveIfUnused=\"1\" AttributeName=\"" + Name + "ScaleEnabled\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" HasFrame=\"0\" ColumnCount=\"2\" Title=\"Pivot\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "ScalePivotX\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "ScalePivotY\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t</Element>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "ScaleAmount\" Title=\"Scale amount\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"Scale Sine Variation\" RemoveIfUnused=\"1\" AttributeName=\"" + Name + "ScaleSineVariationEnabled\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" Title=\"Amplitude\" AttributeName=\"" + Name + "ScaleSineAmplitude\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" Title=\"Frequency\" AttributeName=\"" + Name + "ScaleSineFrequency\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t</Element>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
            // The flipbook group puts the grid size in a two-column group and gives the frame and
            // frames-per-second fields their own Title labels.
            sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"Use FlipBook\" RemoveIfUnused=\"1\" AttributeName=\"" + Name + "FlipBookEnabled\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" HasFrame=\"0\" ColumnCount=\"2\" Title=\"FlipBook Size\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "FlipBookSizeX\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "FlipBookSizeY\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t</Element>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "FlipBookFrame\" Title=\"Starting Frame\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiFloatEditGroup\" AttributeName=\"" + Name + "FlipBookFPS\" Title=\"Frame per second\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
            // A checkbox rather than a group, bound to the Parallax bool; its visibility condition
            // tests %ParallaxMapEnabled%, an attribute this class does not declare.
            sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"ZMaterialGuiCheckBox\" Title=\"Use Parallax Transformed Coordinates\" RemoveIfUnused=\"1\" AttributeName=\"" + Name + "Parallax\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t<VisibilityCondition><![CDATA[ %ParallaxMapEnabled% = 1 ]]></VisibilityCondition>");
            sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
            // Shown only when %VertexShaderTypeUVSetType% equals e2UVSet; both radio buttons bind
            // to the same UVSet attribute, each writing its own Value string.
            sbmcd.AppendLine("\t\t\t\t\t\t<Element _class=\"ZMaterialGuiGroup\" Title=\"UVSet\" RemoveIfUnused=\"1\" AttributeName=\"" + Name + "UVSet\">");
            sbmcd.AppendLine("\t\t\t\t\t\t\t<VisibilityCondition><![CDATA[ %VertexShaderTypeUVSetType% = e2UVSet ]]></VisibilityCondition>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t<Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiRadioButton\" AttributeName=\"" + Name + "UVSet\" Title=\"UVSet 0\" Value=\"UVSet0\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t\t<Element _class=\"ZMaterialGuiRadioButton\" AttributeName=\"" + Name + "UVSet\" Title=\"UVSet 1\" Value=\"UVSet1\"/>");
            sbmcd.AppendLine("\t\t\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t\t\t</Element>");
            // Closes the outer Elements and Element; each opening tag above is closed in reverse
            // order, so any addition must keep the nesting balanced.
            sbmcd.AppendLine("\t\t\t\t\t</Elements>");
            sbmcd.AppendLine("\t\t\t\t</Element>");
        }
        /// <summary>
        /// Lists the same 31 attribute names in the same order as AppendUberAttributes, as bare
        /// Name elements with no class or value, so an attribute added there must be added here
        /// too.
        /// </summary>
        public void AppendUberElements(MaterialUberClass uc, StringBuilder sbmc)
        {
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "Enabled\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "TilingU\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "TilingV\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "OffsetEnabled\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "OffsetU\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "OffsetV\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "ScrollEnabled\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "ScrollSpeedU\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "ScrollSpeedV\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "RotationEnabled\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "PivotX\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "PivotY\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "Angle\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "RotationSpeed\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "RotationSineVariationEnabled\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "RotationSineAmplitude\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "RotationSineFrequency\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "ScaleEnabled\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "ScalePivotX\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "ScalePivotY\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "ScaleAmount\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "ScaleSineVariationEnabled\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "ScaleSineAmplitude\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "ScaleSineFrequency\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "FlipBookEnabled\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "FlipBookSizeX\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "FlipBookSizeY\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "FlipBookFrame\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "FlipBookFPS\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "Parallax\"/>");
            sbmc.AppendLine("\t\t<Element Name=\"" + Name + "UVSet\"/>");
            // The trailing blank line separates this block from whatever the caller appends next.
            sbmc.AppendLine();
        }
    }
}
