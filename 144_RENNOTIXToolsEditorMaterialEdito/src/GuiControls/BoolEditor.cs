/*
 * A check box that edits a boolean material attribute described by a simple GUI element.
 * Initialize must run first: it stores both, sets the caption, sizes the control from its own
 * measurement and loads the current value. Each toggle writes back to the attribute and raises
 * ValueChanged, and font changes re-measure the control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using RENNOTIX.Tools.Base;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.MaterialEditorModel;

namespace RENNOTIX.Tools.Editor.MaterialEditor.GuiControls
{
	internal class BoolEditor : CheckBox, IMaterialInstanceElementEditor
	{
		private Size minSize;
		private MaterialBoolAttribute boolAttribute = null;
		private MaterialSimpleGuiElement element = null;

		public BoolEditor()
			: base()
		{
		}

		public MaterialGuiElement GuiElement
		{
			get { return this.element; }
		}

		public MaterialAttribute Attribute
		{
			get { return this.boolAttribute; }
		}

		public event MaterialInstanceElementEditorChangedHandler ValueChanged = null;

		public void Initialize(MaterialSimpleGuiElement element, MaterialAttribute attribute)
		{
			G2Debug.Assert(element != null && attribute != null && attribute is MaterialBoolAttribute);
			G2Debug.Assert(element.GuiElementClass == "ZMaterialGuiCheckBox" || element.GuiElementClass == "ZMaterialGuiEnumCheckBox");

			this.element = element;
			this.boolAttribute = (MaterialBoolAttribute)attribute;

			this.AutoSize = false;
			this.Text = this.element.Title ?? "";
			this.CalculateMinimumSize();
			ControlUtil.UpdateSizeToMinMax(this);

			// Set last, so the attribute and element are stored before OnCheckedChanged writes
			// back and raises ValueChanged.
			this.Checked = this.boolAttribute.Value;
		}

		public override Size MinimumSize
		{
			get { return this.minSize; }
			// Assigned values are ignored, so layout code cannot override the measured minimum.
			set { }
		}

		public override Size MaximumSize
		{
			// Width may stretch, but height stays pinned to the measured minimum.
			get { return new Size(4000, this.minSize.Height); }
			set { }
		}

		protected override void OnCheckedChanged(EventArgs e)
		{
			this.boolAttribute.Value = this.Checked;
			if (this.ValueChanged != null) { this.ValueChanged(this); }

			base.OnCheckedChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			this.CalculateMinimumSize();
			ControlUtil.UpdateSizeToMinMax(this);

			base.OnFontChanged(e);
		}

		private void CalculateMinimumSize()
		{
			using (Graphics g = this.CreateGraphics())
			{
				Size glyphSize = CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.CheckedNormal);
				// For example, a 13-pixel glyph and a 15-pixel font give height 19 and width 15,
				// and a title measuring 40 wide brings the width to 63.
				this.minSize.Height = Math.Max(glyphSize.Height, this.Font.Height) + 4;
				this.minSize.Width = glyphSize.Width + 2;

				if (!string.IsNullOrEmpty(this.element.Title))
				{
					Size textSize = Size.Ceiling(g.MeasureString(this.element.Title, this.Font));
					this.minSize.Width += textSize.Width + 8;
				}
			}
		}
	}
}
