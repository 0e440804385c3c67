/*
 * Runs a docked Windows Forms panel that edits vertex-painting settings and sends them to the
 * active engine as named remote calls. Each control's event handler stores the new value in a
 * field, refreshes any preview, and calls the engine only when IEngineService reports an active
 * engine. After a scene synchronization, the whole field state is pushed again, so an engine that
 * joins late still gets the panel's settings. While connected, the engine can send a colour back
 * through a registered remote function, which lands in the paint colour controls. Settings are
 * read and written through IUserSettings under a caller-supplied key prefix, and UpdateAllValues
 * copies the fields back into the controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

using RENNOTIX.Tools;
using G2Utility = RENNOTIX.Tools.G2Utility;
using Connection = RENNOTIX.Tools.Connection;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace RENNOTIX.Editor.VertexPaintingServices
{
	/// <summary>
	/// Most settings exist twice, in a field and in its control. Usually the control's change event
	/// copies the value into the field and on to the engine, so setting a control's value from code
	/// also sends it.
	/// </summary>
	public class VertexPaintingView : RENNOTIX.ToolsBase.Docking.DockWindow
	{
		/// <summary>
		/// Holds the tooltip, which is created with this container, and is disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		
		private System.Windows.Forms.ColorDialog colorDialog;
		private System.Windows.Forms.Button colorPickerButton;
		private System.Windows.Forms.ComboBox blendModeComboBox;
		private System.Windows.Forms.Label blendModeLabel;
		
		private System.Windows.Forms.Button fillColorButton;
		private System.Windows.Forms.Button copyColorButton;
		private System.Windows.Forms.Button pasteColorButton;
		private System.Windows.Forms.Button discardColorButton;
		private System.Windows.Forms.PictureBox paintPicture;
		private System.Windows.Forms.PictureBox erasePicture;
		private System.Windows.Forms.CheckBox flowCheckbox;
		private System.Windows.Forms.CheckBox backfaceCullingCheckbox;
		private System.Windows.Forms.NumericUpDown eraseRed_UpDown;
		private System.Windows.Forms.NumericUpDown eraseGreen_UpDown;
		private System.Windows.Forms.NumericUpDown eraseBlue_UpDown;
		private System.Windows.Forms.NumericUpDown eraseAlpha_UpDown;
		private System.Windows.Forms.NumericUpDown paintAlpha_UpDown;
		private System.Windows.Forms.NumericUpDown paintBlue_UpDown;
		private System.Windows.Forms.NumericUpDown paintGreen_UpDown;
		private System.Windows.Forms.NumericUpDown paintRed_UpDown;
		private System.Windows.Forms.Label filterLabel;
		
		private System.Windows.Forms.Button radiusButton;
		private System.Windows.Forms.TextBox radiusText;
		private System.Windows.Forms.TextBox strengthBox;
		private System.Windows.Forms.Button strengthButton;
		private System.Windows.Forms.TextBox falloffBox;
		private System.Windows.Forms.Button falloffButton;
		private System.Windows.Forms.TextBox flowBox;
		private System.Windows.Forms.Button flowButton;
		private System.Windows.Forms.PictureBox EraseRGBColorPicture;
		private System.Windows.Forms.PictureBox EraseAlphaColorPicture;
		private System.Windows.Forms.PictureBox PaintAlphaColorPicture;
		private System.Windows.Forms.PictureBox PaintRGBColorPicture;
		
		private System.Windows.Forms.CheckBox filter_R_Button;
		private System.Windows.Forms.CheckBox filter_G_Button;
		private System.Windows.Forms.CheckBox filter_B_Button;
		private System.Windows.Forms.CheckBox filter_A_Button;
		private System.Windows.Forms.CheckBox filterPrimButton;
		private System.Windows.Forms.CheckBox filterSubMeshButton;
		private System.Windows.Forms.Label radiusLabel;
		private System.Windows.Forms.Label percentageLabel2;
		private System.Windows.Forms.Label percentageLabel1;
		private System.Windows.Forms.Label percentageLabel3;
		private ToolTip tooltip;

		/// <summary>
		/// Saved in the settings and re-sent after every scene synchronization, like the other
		/// boolean flags here.
		/// </summary>
		private bool m_bBackfaceCullingEnabled;
		/// <summary>
		/// Tracks whether the panel's client area is visible. It is re-sent after scene
		/// synchronization, so an engine that connects while the panel is open still enables
		/// editing.
		/// </summary>
		private bool m_bEditingEnabled;
		private bool m_bFilterPrimEnabled;
		private bool m_bFilterSubMeshEnabled;
		/// <summary>
		/// The R, G, B and A channel filters start switched on, so the default filter mask is
		/// 1+2+4+8 = 15.
		/// </summary>
		private bool m_bFilterAlphaEnabled = true;
		private bool m_bFilterBlueEnabled = true;
		private bool m_bFilterGreenEnabled = true;
		private bool m_bFilterRedEnabled = true;
		private bool m_bFlowEnabled = true;
		/// <summary>
		/// Drag state shared by all eight colour spinners. It is set on mouse down and cleared on
		/// mouse up, and only one spinner can be dragged at a time.
		/// </summary>
		private bool m_bNumericUpDownMouseState;

		/// <summary>
		/// Colour channels are kept as 0..255 integers. The spinners show them as 0..1 fractions,
		/// so they are multiplied or divided by 255 at each boundary.
		/// </summary>
		private uint m_nEraseAlpha;
		private uint m_nEraseBlue;
		private uint m_nEraseGreen;
		private uint m_nEraseRed;
		/// <summary>
		/// The four brush values are ClampeDecimal instances created in the constructor. Each keeps
		/// a value and a fraction that the slider buttons draw.
		/// </summary>
		private ClampeDecimal m_nFalloff;
		/// <summary>
		/// The defaults seed the brush values and are restored when a slider button is
		/// right-clicked.
		/// </summary>
		private decimal m_nFalloffDefault = 1;
		private ClampeDecimal m_nFlowStrength;
		private decimal m_nFlowStrengthDefault = 100;
		/// <summary>
		/// Last mouse Y seen while dragging a spinner. Each move event computes a delta from it and
		/// then overwrites it.
		/// </summary>
		private int m_nNumericUpDownMouseY;
		private uint m_nPaintAlpha = 255;
		private uint m_nPaintBlue = 255;
		private uint m_nPaintGreen = 255;
		/// <summary>
		/// Index into the blend mode combo box items Add, Subtract, Replace and Multiply, so 0
		/// means Add and 3 means Multiply.
		/// </summary>
		private uint m_nPaintMode;
		private uint m_nPaintRed = 255;
		private ClampeDecimal m_nRadius;
		private decimal m_nRadiusDefault = 2;
		private ClampeDecimal m_nStrength;
		private decimal m_nStrengthDefault = 100;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)){
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.Label label2;
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VertexPaintingView));
			System.Windows.Forms.Label brushControlLabel;
			System.Windows.Forms.Label paintHeader;
			System.Windows.Forms.Label label6;
			this.colorDialog = new System.Windows.Forms.ColorDialog();
			this.colorPickerButton = new System.Windows.Forms.Button();
			this.blendModeComboBox = new System.Windows.Forms.ComboBox();
			this.blendModeLabel = new System.Windows.Forms.Label();
			this.fillColorButton = new System.Windows.Forms.Button();
			this.copyColorButton = new System.Windows.Forms.Button();
			this.pasteColorButton = new System.Windows.Forms.Button();
			this.discardColorButton = new System.Windows.Forms.Button();
			this.paintPicture = new System.Windows.Forms.PictureBox();
			this.erasePicture = new System.Windows.Forms.PictureBox();
			this.flowCheckbox = new System.Windows.Forms.CheckBox();
			this.backfaceCullingCheckbox = new System.Windows.Forms.CheckBox();
			this.eraseRed_UpDown = new System.Windows.Forms.NumericUpDown();
			this.eraseGreen_UpDown = new System.Windows.Forms.NumericUpDown();
			this.eraseBlue_UpDown = new System.Windows.Forms.NumericUpDown();
			this.eraseAlpha_UpDown = new System.Windows.Forms.NumericUpDown();
			this.paintAlpha_UpDown = new System.Windows.Forms.NumericUpDown();
			this.paintBlue_UpDown = new System.Windows.Forms.NumericUpDown();
			this.paintGreen_UpDown = new System.Windows.Forms.NumericUpDown();
			this.paintRed_UpDown = new System.Windows.Forms.NumericUpDown();
			this.filterLabel = new System.Windows.Forms.Label();
			this.radiusButton = new System.Windows.Forms.Button();
			this.radiusText = new System.Windows.Forms.TextBox();
			this.strengthBox = new System.Windows.Forms.TextBox();
			this.strengthButton = new System.Windows.Forms.Button();
			this.falloffBox = new System.Windows.Forms.TextBox();
			this.falloffButton = new System.Windows.Forms.Button();
			this.flowBox = new System.Windows.Forms.TextBox();
			this.flowButton = new System.Windows.Forms.Button();
			this.EraseRGBColorPicture = new System.Windows.Forms.PictureBox();
			this.EraseAlphaColorPicture = new System.Windows.Forms.PictureBox();
			this.PaintAlphaColorPicture = new System.Windows.Forms.PictureBox();
			this.PaintRGBColorPicture = new System.Windows.Forms.PictureBox();
			this.filter_R_Button = new System.Windows.Forms.CheckBox();
			this.filter_G_Button = new System.Windows.Forms.CheckBox();
			this.filter_B_Button = new System.Windows.Forms.CheckBox();
			this.filter_A_Button = new System.Windows.Forms.CheckBox();
			this.filterPrimButton = new System.Windows.Forms.CheckBox();
			this.filterSubMeshButton = new System.Windows.Forms.CheckBox();
			this.radiusLabel = new System.Windows.Forms.Label();
			this.percentageLabel2 = new System.Windows.Forms.Label();
			this.percentageLabel1 = new System.Windows.Forms.Label();
			this.percentageLabel3 = new System.Windows.Forms.Label();
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			label2 = new System.Windows.Forms.Label();
			brushControlLabel = new System.Windows.Forms.Label();
			paintHeader = new System.Windows.Forms.Label();
			label6 = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.paintPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.erasePicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eraseRed_UpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eraseGreen_UpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eraseBlue_UpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.eraseAlpha_UpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.paintAlpha_UpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.paintBlue_UpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.paintGreen_UpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.paintRed_UpDown)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.EraseRGBColorPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.EraseAlphaColorPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.PaintAlphaColorPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.PaintRGBColorPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// label2
			// 
			label2.CausesValidation = false;
			label2.Enabled = false;
			label2.Image = ((System.Drawing.Image)(resources.GetObject("label2.Image")));
			label2.Location = new System.Drawing.Point(-12, 163);
			label2.Name = "label2";
			label2.Size = new System.Drawing.Size(331, 28);
			label2.TabIndex = 4;
			label2.Text = "Erase";
			label2.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// brushControlLabel
			// 
			brushControlLabel.CausesValidation = false;
			brushControlLabel.Enabled = false;
			brushControlLabel.Image = ((System.Drawing.Image)(resources.GetObject("brushControlLabel.Image")));
			brushControlLabel.Location = new System.Drawing.Point(-15, 256);
			brushControlLabel.Name = "brushControlLabel";
			brushControlLabel.Size = new System.Drawing.Size(331, 33);
			brushControlLabel.TabIndex = 5;
			brushControlLabel.Text = "Brush Controls";
			brushControlLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// paintHeader
			// 
			paintHeader.CausesValidation = false;
			paintHeader.Enabled = false;
			paintHeader.Image = ((System.Drawing.Image)(resources.GetObject("paintHeader.Image")));
			paintHeader.Location = new System.Drawing.Point(-15, 46);
			paintHeader.Name = "paintHeader";
			paintHeader.Size = new System.Drawing.Size(331, 28);
			paintHeader.TabIndex = 5;
			paintHeader.Text = "Paint";
			paintHeader.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// label6
			// 
			label6.CausesValidation = false;
			label6.Enabled = false;
			label6.Image = ((System.Drawing.Image)(resources.GetObject("label6.Image")));
			label6.Location = new System.Drawing.Point(-15, 522);
			label6.Name = "label6";
			label6.Size = new System.Drawing.Size(331, 18);
			label6.TabIndex = 41;
			label6.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// colorDialog
			// 
			this.colorDialog.AnyColor = true;
			this.colorDialog.FullOpen = true;
			this.colorDialog.ShowHelp = true;
			// 
			// colorPickerButton
			// 
			this.colorPickerButton.Image = ((System.Drawing.Image)(resources.GetObject("colorPickerButton.Image")));
			this.colorPickerButton.Location = new System.Drawing.Point(15, 3);
			this.colorPickerButton.Name = "colorPickerButton";
			this.colorPickerButton.Size = new System.Drawing.Size(40, 40);
			this.colorPickerButton.TabIndex = 2;
			this.colorPickerButton.TabStop = false;
			this.tooltip.SetToolTip(this.colorPickerButton, "Color picker");
			this.colorPickerButton.UseVisualStyleBackColor = true;
			this.colorPickerButton.Click += new System.EventHandler(this.commandButton_Click);
			// 
			// blendModeComboBox
			// 
			this.blendModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.blendModeComboBox.FormattingEnabled = true;
			this.blendModeComboBox.Items.AddRange(new object[] {
            "Add",
            "Subtract",
            "Replace",
            "Multiply"});
			this.blendModeComboBox.Location = new System.Drawing.Point(169, 77);
			this.blendModeComboBox.MaxDropDownItems = 4;
			this.blendModeComboBox.Name = "blendModeComboBox";
			this.blendModeComboBox.Size = new System.Drawing.Size(125, 21);
			this.blendModeComboBox.TabIndex = 0;
			this.blendModeComboBox.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			// 
			// blendModeLabel
			// 
			this.blendModeLabel.AutoSize = true;
			this.blendModeLabel.Location = new System.Drawing.Point(15, 80);
			this.blendModeLabel.Name = "blendModeLabel";
			this.blendModeLabel.Size = new System.Drawing.Size(91, 13);
			this.blendModeLabel.TabIndex = 7;
			this.blendModeLabel.Text = "Paint Blend Mode";
			// 
			// fillColorButton
			// 
			this.fillColorButton.Image = ((System.Drawing.Image)(resources.GetObject("fillColorButton.Image")));
			this.fillColorButton.Location = new System.Drawing.Point(72, 3);
			this.fillColorButton.Name = "fillColorButton";
			this.fillColorButton.Size = new System.Drawing.Size(40, 40);
			this.fillColorButton.TabIndex = 8;
			this.fillColorButton.TabStop = false;
			this.tooltip.SetToolTip(this.fillColorButton, "Fill color");
			this.fillColorButton.UseVisualStyleBackColor = true;
			this.fillColorButton.Click += new System.EventHandler(this.commandButton_Click);
			// 
			// copyColorButton
			// 
			this.copyColorButton.Image = ((System.Drawing.Image)(resources.GetObject("copyColorButton.Image")));
			this.copyColorButton.Location = new System.Drawing.Point(131, 3);
			this.copyColorButton.Name = "copyColorButton";
			this.copyColorButton.Size = new System.Drawing.Size(40, 40);
			this.copyColorButton.TabIndex = 9;
			this.copyColorButton.TabStop = false;
			this.tooltip.SetToolTip(this.copyColorButton, "Copy color");
			this.copyColorButton.UseVisualStyleBackColor = true;
			this.copyColorButton.Click += new System.EventHandler(this.commandButton_Click);
			// 
			// pasteColorButton
			// 
			this.pasteColorButton.Image = ((System.Drawing.Image)(resources.GetObject("pasteColorButton.Image")));
			this.pasteColorButton.Location = new System.Drawing.Point(191, 3);
			this.pasteColorButton.Name = "pasteColorButton";
			this.pasteColorButton.Size = new System.Drawing.Size(40, 40);
			this.pasteColorButton.TabIndex = 10;
			this.pasteColorButton.TabStop = false;
			this.tooltip.SetToolTip(this.pasteColorButton, "Paste color");
			this.pasteColorButton.UseVisualStyleBackColor = true;
			this.pasteColorButton.Click += new System.EventHandler(this.commandButton_Click);
			// 
			// discardColorButton
			// 
			this.discardColorButton.AccessibleDescription = "Discard all vertex paint data for selected mesh";
			this.discardColorButton.AccessibleName = "Discard";
			this.discardColorButton.AccessibleRole = System.Windows.Forms.AccessibleRole.ToolTip;
			this.discardColorButton.Image = ((System.Drawing.Image)(resources.GetObject("discardColorButton.Image")));
			this.discardColorButton.Location = new System.Drawing.Point(251, 3);
			this.discardColorButton.Name = "discardColorButton";
			this.discardColorButton.Size = new System.Drawing.Size(40, 40);
			this.discardColorButton.TabIndex = 11;
			this.discardColorButton.TabStop = false;
			this.tooltip.SetToolTip(this.discardColorButton, "Discard color");
			this.discardColorButton.UseVisualStyleBackColor = true;
			this.discardColorButton.Click += new System.EventHandler(this.commandButton_Click);
			// 
			// paintPicture
			// 
			this.paintPicture.BackColor = System.Drawing.SystemColors.Control;
			this.paintPicture.Image = ((System.Drawing.Image)(resources.GetObject("paintPicture.Image")));
			this.paintPicture.Location = new System.Drawing.Point(15, 110);
			this.paintPicture.Name = "paintPicture";
			this.paintPicture.Size = new System.Drawing.Size(62, 50);
			this.paintPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.paintPicture.TabIndex = 12;
			this.paintPicture.TabStop = false;
			// 
			// erasePicture
			// 
			this.erasePicture.Image = ((System.Drawing.Image)(resources.GetObject("erasePicture.Image")));
			this.erasePicture.Location = new System.Drawing.Point(15, 194);
			this.erasePicture.Name = "erasePicture";
			this.erasePicture.Size = new System.Drawing.Size(62, 50);
			this.erasePicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.erasePicture.TabIndex = 13;
			this.erasePicture.TabStop = false;
			// 
			// flowCheckbox
			// 
			this.flowCheckbox.AutoSize = true;
			this.flowCheckbox.Location = new System.Drawing.Point(3, 433);
			this.flowCheckbox.Name = "flowCheckbox";
			this.flowCheckbox.Size = new System.Drawing.Size(84, 17);
			this.flowCheckbox.TabIndex = 16;
			this.flowCheckbox.TabStop = false;
			this.flowCheckbox.Text = "Enable Flow";
			this.flowCheckbox.UseVisualStyleBackColor = true;
			this.flowCheckbox.CheckedChanged += new System.EventHandler(this.flowEnabled_CheckedChanged);
			// 
			// backfaceCullingCheckbox
			// 
			this.backfaceCullingCheckbox.AutoSize = true;
			this.backfaceCullingCheckbox.Location = new System.Drawing.Point(3, 502);
			this.backfaceCullingCheckbox.Name = "backfaceCullingCheckbox";
			this.backfaceCullingCheckbox.Size = new System.Drawing.Size(106, 17);
			this.backfaceCullingCheckbox.TabIndex = 17;
			this.backfaceCullingCheckbox.TabStop = false;
			this.backfaceCullingCheckbox.Text = "Backface Culling";
			this.backfaceCullingCheckbox.UseVisualStyleBackColor = true;
			this.backfaceCullingCheckbox.CheckedChanged += new System.EventHandler(this.backfaceCulling_CheckedChanged);
			// 
			// eraseRed_UpDown
			// 
			this.eraseRed_UpDown.BackColor = System.Drawing.Color.Firebrick;
			this.eraseRed_UpDown.DecimalPlaces = 3;
			this.eraseRed_UpDown.ForeColor = System.Drawing.SystemColors.Window;
			this.eraseRed_UpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.eraseRed_UpDown.Location = new System.Drawing.Point(96, 224);
			this.eraseRed_UpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.eraseRed_UpDown.Name = "eraseRed_UpDown";
			this.eraseRed_UpDown.Size = new System.Drawing.Size(48, 20);
			this.eraseRed_UpDown.TabIndex = 5;
			this.eraseRed_UpDown.ValueChanged += new System.EventHandler(this.eraseRedUpDown_ValueChanged);
			this.eraseRed_UpDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseDown);
			this.eraseRed_UpDown.MouseMove += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseValueChanged);
			this.eraseRed_UpDown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseUp);
			// 
			// eraseGreen_UpDown
			// 
			this.eraseGreen_UpDown.BackColor = System.Drawing.Color.ForestGreen;
			this.eraseGreen_UpDown.DecimalPlaces = 3;
			this.eraseGreen_UpDown.ForeColor = System.Drawing.SystemColors.Window;
			this.eraseGreen_UpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.eraseGreen_UpDown.Location = new System.Drawing.Point(147, 224);
			this.eraseGreen_UpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.eraseGreen_UpDown.Name = "eraseGreen_UpDown";
			this.eraseGreen_UpDown.Size = new System.Drawing.Size(48, 20);
			this.eraseGreen_UpDown.TabIndex = 6;
			this.eraseGreen_UpDown.ValueChanged += new System.EventHandler(this.eraseGreenUpDown_ValueChanged);
			this.eraseGreen_UpDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseDown);
			this.eraseGreen_UpDown.MouseMove += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseValueChanged);
			this.eraseGreen_UpDown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseUp);
			// 
			// eraseBlue_UpDown
			// 
			this.eraseBlue_UpDown.BackColor = System.Drawing.Color.RoyalBlue;
			this.eraseBlue_UpDown.DecimalPlaces = 3;
			this.eraseBlue_UpDown.ForeColor = System.Drawing.SystemColors.Window;
			this.eraseBlue_UpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.eraseBlue_UpDown.Location = new System.Drawing.Point(198, 224);
			this.eraseBlue_UpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.eraseBlue_UpDown.Name = "eraseBlue_UpDown";
			this.eraseBlue_UpDown.Size = new System.Drawing.Size(48, 20);
			this.eraseBlue_UpDown.TabIndex = 7;
			this.eraseBlue_UpDown.ValueChanged += new System.EventHandler(this.eraseBlueUpDown_ValueChanged);
			this.eraseBlue_UpDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseDown);
			this.eraseBlue_UpDown.MouseMove += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseValueChanged);
			this.eraseBlue_UpDown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseUp);
			// 
			// eraseAlpha_UpDown
			// 
			this.eraseAlpha_UpDown.BackColor = System.Drawing.Color.DarkGray;
			this.eraseAlpha_UpDown.DecimalPlaces = 3;
			this.eraseAlpha_UpDown.ForeColor = System.Drawing.SystemColors.Window;
			this.eraseAlpha_UpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.eraseAlpha_UpDown.Location = new System.Drawing.Point(249, 224);
			this.eraseAlpha_UpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.eraseAlpha_UpDown.Name = "eraseAlpha_UpDown";
			this.eraseAlpha_UpDown.Size = new System.Drawing.Size(48, 20);
			this.eraseAlpha_UpDown.TabIndex = 8;
			this.eraseAlpha_UpDown.ValueChanged += new System.EventHandler(this.eraseAlphaUpDown_ValueChanged);
			this.eraseAlpha_UpDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseDown);
			this.eraseAlpha_UpDown.MouseMove += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseValueChanged);
			this.eraseAlpha_UpDown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseUp);
			// 
			// paintAlpha_UpDown
			// 
			this.paintAlpha_UpDown.BackColor = System.Drawing.Color.DarkGray;
			this.paintAlpha_UpDown.DecimalPlaces = 3;
			this.paintAlpha_UpDown.ForeColor = System.Drawing.SystemColors.Window;
			this.paintAlpha_UpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.paintAlpha_UpDown.Location = new System.Drawing.Point(249, 140);
			this.paintAlpha_UpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.paintAlpha_UpDown.Name = "paintAlpha_UpDown";
			this.paintAlpha_UpDown.Size = new System.Drawing.Size(48, 20);
			this.paintAlpha_UpDown.TabIndex = 4;
			this.paintAlpha_UpDown.ValueChanged += new System.EventHandler(this.paintAlphaUpDown_ValueChanged);
			this.paintAlpha_UpDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseDown);
			this.paintAlpha_UpDown.MouseMove += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseValueChanged);
			this.paintAlpha_UpDown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseUp);
			// 
			// paintBlue_UpDown
			// 
			this.paintBlue_UpDown.BackColor = System.Drawing.Color.RoyalBlue;
			this.paintBlue_UpDown.DecimalPlaces = 3;
			this.paintBlue_UpDown.ForeColor = System.Drawing.SystemColors.Window;
			this.paintBlue_UpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.paintBlue_UpDown.Location = new System.Drawing.Point(198, 140);
			this.paintBlue_UpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.paintBlue_UpDown.Name = "paintBlue_UpDown";
			this.paintBlue_UpDown.Size = new System.Drawing.Size(48, 20);
			this.paintBlue_UpDown.TabIndex = 3;
			this.paintBlue_UpDown.ValueChanged += new System.EventHandler(this.paintBlueUpDown_ValueChanged);
			this.paintBlue_UpDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseDown);
			this.paintBlue_UpDown.MouseMove += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseValueChanged);
			this.paintBlue_UpDown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseUp);
			// 
			// paintGreen_UpDown
			// 
			this.paintGreen_UpDown.BackColor = System.Drawing.Color.ForestGreen;
			this.paintGreen_UpDown.DecimalPlaces = 3;
			this.paintGreen_UpDown.ForeColor = System.Drawing.SystemColors.Window;
			this.paintGreen_UpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.paintGreen_UpDown.Location = new System.Drawing.Point(147, 140);
			this.paintGreen_UpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.paintGreen_UpDown.Name = "paintGreen_UpDown";
			this.paintGreen_UpDown.Size = new System.Drawing.Size(48, 20);
			this.paintGreen_UpDown.TabIndex = 2;
			this.paintGreen_UpDown.ValueChanged += new System.EventHandler(this.paintGreenUpDown_ValueChanged);
			this.paintGreen_UpDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseDown);
			this.paintGreen_UpDown.MouseMove += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseValueChanged);
			this.paintGreen_UpDown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseUp);
			// 
			// paintRed_UpDown
			// 
			this.paintRed_UpDown.BackColor = System.Drawing.Color.Firebrick;
			this.paintRed_UpDown.DecimalPlaces = 3;
			this.paintRed_UpDown.ForeColor = System.Drawing.SystemColors.Window;
			this.paintRed_UpDown.Increment = new decimal(new int[] {
            1,
            0,
            0,
            196608});
			this.paintRed_UpDown.Location = new System.Drawing.Point(96, 140);
			this.paintRed_UpDown.Maximum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.paintRed_UpDown.Name = "paintRed_UpDown";
			this.paintRed_UpDown.Size = new System.Drawing.Size(48, 20);
			this.paintRed_UpDown.TabIndex = 1;
			this.paintRed_UpDown.ValueChanged += new System.EventHandler(this.paintRedUpDown_ValueChanged);
			this.paintRed_UpDown.MouseDown += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseDown);
			this.paintRed_UpDown.MouseMove += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseValueChanged);
			this.paintRed_UpDown.MouseUp += new System.Windows.Forms.MouseEventHandler(this.numericUpDown_MouseUp);
			// 
			// filterLabel
			// 
			this.filterLabel.AutoSize = true;
			this.filterLabel.Location = new System.Drawing.Point(15, 289);
			this.filterLabel.Name = "filterLabel";
			this.filterLabel.Size = new System.Drawing.Size(29, 13);
			this.filterLabel.TabIndex = 27;
			this.filterLabel.Text = "Filter";
			// 
			// radiusButton
			// 
			this.radiusButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
			this.radiusButton.Location = new System.Drawing.Point(3, 317);
			this.radiusButton.Name = "radiusButton";
			this.radiusButton.Size = new System.Drawing.Size(222, 31);
			this.radiusButton.TabIndex = 33;
			this.radiusButton.TabStop = false;
			this.radiusButton.Text = "Radius";
			this.radiusButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.radiusButton.UseVisualStyleBackColor = true;
			this.radiusButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonSlider_Click);
			this.radiusButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.buttonSlider_Click);
			// 
			// radiusText
			// 
			this.radiusText.Location = new System.Drawing.Point(231, 323);
			this.radiusText.Name = "radiusText";
			this.radiusText.Size = new System.Drawing.Size(49, 20);
			this.radiusText.TabIndex = 9;
			this.radiusText.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_TextChanged);
			// 
			// strengthBox
			// 
			this.strengthBox.Location = new System.Drawing.Point(231, 360);
			this.strengthBox.Name = "strengthBox";
			this.strengthBox.Size = new System.Drawing.Size(49, 20);
			this.strengthBox.TabIndex = 10;
			this.strengthBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_TextChanged);
			// 
			// strengthButton
			// 
			this.strengthButton.Location = new System.Drawing.Point(3, 354);
			this.strengthButton.Name = "strengthButton";
			this.strengthButton.Size = new System.Drawing.Size(222, 31);
			this.strengthButton.TabIndex = 35;
			this.strengthButton.TabStop = false;
			this.strengthButton.Text = "Strength";
			this.strengthButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.strengthButton.UseVisualStyleBackColor = true;
			this.strengthButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonSlider_Click);
			this.strengthButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.buttonSlider_Click);
			// 
			// falloffBox
			// 
			this.falloffBox.Location = new System.Drawing.Point(231, 397);
			this.falloffBox.Name = "falloffBox";
			this.falloffBox.Size = new System.Drawing.Size(49, 20);
			this.falloffBox.TabIndex = 11;
			this.falloffBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_TextChanged);
			// 
			// falloffButton
			// 
			this.falloffButton.Location = new System.Drawing.Point(3, 391);
			this.falloffButton.Name = "falloffButton";
			this.falloffButton.Size = new System.Drawing.Size(222, 31);
			this.falloffButton.TabIndex = 37;
			this.falloffButton.TabStop = false;
			this.falloffButton.Text = "Falloff";
			this.falloffButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.falloffButton.UseVisualStyleBackColor = true;
			this.falloffButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonSlider_Click);
			this.falloffButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.buttonSlider_Click);
			// 
			// flowBox
			// 
			this.flowBox.Location = new System.Drawing.Point(231, 462);
			this.flowBox.Name = "flowBox";
			this.flowBox.Size = new System.Drawing.Size(49, 20);
			this.flowBox.TabIndex = 12;
			this.flowBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_TextChanged);
			// 
			// flowButton
			// 
			this.flowButton.Location = new System.Drawing.Point(3, 456);
			this.flowButton.Name = "flowButton";
			this.flowButton.Size = new System.Drawing.Size(222, 31);
			this.flowButton.TabIndex = 39;
			this.flowButton.TabStop = false;
			this.flowButton.Text = "Flow";
			this.flowButton.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.flowButton.UseVisualStyleBackColor = true;
			this.flowButton.MouseDown += new System.Windows.Forms.MouseEventHandler(this.buttonSlider_Click);
			this.flowButton.MouseMove += new System.Windows.Forms.MouseEventHandler(this.buttonSlider_Click);
			// 
			// EraseRGBColorPicture
			// 
			this.EraseRGBColorPicture.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.EraseRGBColorPicture.Location = new System.Drawing.Point(96, 194);
			this.EraseRGBColorPicture.Name = "EraseRGBColorPicture";
			this.EraseRGBColorPicture.Size = new System.Drawing.Size(147, 24);
			this.EraseRGBColorPicture.TabIndex = 42;
			this.EraseRGBColorPicture.TabStop = false;
			this.EraseRGBColorPicture.Click += new System.EventHandler(this.eraseColorPicker_Click);
			// 
			// EraseAlphaColorPicture
			// 
			this.EraseAlphaColorPicture.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.EraseAlphaColorPicture.Location = new System.Drawing.Point(249, 194);
			this.EraseAlphaColorPicture.Name = "EraseAlphaColorPicture";
			this.EraseAlphaColorPicture.Size = new System.Drawing.Size(45, 24);
			this.EraseAlphaColorPicture.TabIndex = 43;
			this.EraseAlphaColorPicture.TabStop = false;
			this.EraseAlphaColorPicture.Click += new System.EventHandler(this.eraseAlphaPicker_Click);
			// 
			// PaintAlphaColorPicture
			// 
			this.PaintAlphaColorPicture.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.PaintAlphaColorPicture.Location = new System.Drawing.Point(249, 110);
			this.PaintAlphaColorPicture.Name = "PaintAlphaColorPicture";
			this.PaintAlphaColorPicture.Size = new System.Drawing.Size(45, 24);
			this.PaintAlphaColorPicture.TabIndex = 45;
			this.PaintAlphaColorPicture.TabStop = false;
			this.PaintAlphaColorPicture.Click += new System.EventHandler(this.paintAlphaPicker_Click);
			// 
			// PaintRGBColorPicture
			// 
			this.PaintRGBColorPicture.BackColor = System.Drawing.SystemColors.ControlLight;
			this.PaintRGBColorPicture.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.PaintRGBColorPicture.Location = new System.Drawing.Point(96, 110);
			this.PaintRGBColorPicture.Name = "PaintRGBColorPicture";
			this.PaintRGBColorPicture.Size = new System.Drawing.Size(147, 24);
			this.PaintRGBColorPicture.TabIndex = 44;
			this.PaintRGBColorPicture.TabStop = false;
			this.PaintRGBColorPicture.Click += new System.EventHandler(this.paintColorPicker_Click);
			// 
			// filter_R_Button
			// 
			this.filter_R_Button.Appearance = System.Windows.Forms.Appearance.Button;
			this.filter_R_Button.Location = new System.Drawing.Point(55, 279);
			this.filter_R_Button.Name = "filter_R_Button";
			this.filter_R_Button.Size = new System.Drawing.Size(32, 32);
			this.filter_R_Button.TabIndex = 52;
			this.filter_R_Button.Text = "R";
			this.filter_R_Button.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.filter_R_Button.UseVisualStyleBackColor = true;
			this.filter_R_Button.CheckedChanged += new System.EventHandler(this.filterButton_Click);
			// 
			// filter_G_Button
			// 
			this.filter_G_Button.Appearance = System.Windows.Forms.Appearance.Button;
			this.filter_G_Button.Location = new System.Drawing.Point(93, 279);
			this.filter_G_Button.Name = "filter_G_Button";
			this.filter_G_Button.Size = new System.Drawing.Size(32, 32);
			this.filter_G_Button.TabIndex = 53;
			this.filter_G_Button.Text = "G";
			this.filter_G_Button.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.filter_G_Button.UseVisualStyleBackColor = true;
			this.filter_G_Button.CheckedChanged += new System.EventHandler(this.filterButton_Click);
			// 
			// filter_B_Button
			// 
			this.filter_B_Button.Appearance = System.Windows.Forms.Appearance.Button;
			this.filter_B_Button.Location = new System.Drawing.Point(131, 279);
			this.filter_B_Button.Name = "filter_B_Button";
			this.filter_B_Button.Size = new System.Drawing.Size(32, 32);
			this.filter_B_Button.TabIndex = 54;
			this.filter_B_Button.Text = "B";
			this.filter_B_Button.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.filter_B_Button.UseVisualStyleBackColor = true;
			this.filter_B_Button.CheckedChanged += new System.EventHandler(this.filterButton_Click);
			// 
			// filter_A_Button
			// 
			this.filter_A_Button.Appearance = System.Windows.Forms.Appearance.Button;
			this.filter_A_Button.Location = new System.Drawing.Point(169, 279);
			this.filter_A_Button.Name = "filter_A_Button";
			this.filter_A_Button.Size = new System.Drawing.Size(32, 32);
			this.filter_A_Button.TabIndex = 55;
			this.filter_A_Button.Text = "A";
			this.filter_A_Button.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.filter_A_Button.UseVisualStyleBackColor = true;
			this.filter_A_Button.CheckedChanged += new System.EventHandler(this.filterButton_Click);
			// 
			// filterPrimButton
			// 
			this.filterPrimButton.Appearance = System.Windows.Forms.Appearance.Button;
			this.filterPrimButton.Image = ((System.Drawing.Image)(resources.GetObject("filterPrimButton.Image")));
			this.filterPrimButton.Location = new System.Drawing.Point(213, 279);
			this.filterPrimButton.Name = "filterPrimButton";
			this.filterPrimButton.Size = new System.Drawing.Size(32, 32);
			this.filterPrimButton.TabIndex = 56;
			this.filterPrimButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.tooltip.SetToolTip(this.filterPrimButton, "Filter primitives");
			this.filterPrimButton.UseVisualStyleBackColor = true;
			this.filterPrimButton.CheckedChanged += new System.EventHandler(this.filterButton_Click);
			// 
			// filterSubMeshButton
			// 
			this.filterSubMeshButton.Appearance = System.Windows.Forms.Appearance.Button;
			this.filterSubMeshButton.Image = ((System.Drawing.Image)(resources.GetObject("filterSubMeshButton.Image")));
			this.filterSubMeshButton.Location = new System.Drawing.Point(251, 279);
			this.filterSubMeshButton.Name = "filterSubMeshButton";
			this.filterSubMeshButton.Size = new System.Drawing.Size(32, 32);
			this.filterSubMeshButton.TabIndex = 57;
			this.filterSubMeshButton.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.tooltip.SetToolTip(this.filterSubMeshButton, "Filter submeshes");
			this.filterSubMeshButton.UseVisualStyleBackColor = true;
			this.filterSubMeshButton.CheckedChanged += new System.EventHandler(this.filterButton_Click);
			// 
			// radiusLabel
			// 
			this.radiusLabel.AutoSize = true;
			this.radiusLabel.Location = new System.Drawing.Point(286, 326);
			this.radiusLabel.Name = "radiusLabel";
			this.radiusLabel.Size = new System.Drawing.Size(15, 13);
			this.radiusLabel.TabIndex = 58;
			this.radiusLabel.Text = "m";
			// 
			// percentageLabel2
			// 
			this.percentageLabel2.AutoSize = true;
			this.percentageLabel2.Location = new System.Drawing.Point(286, 400);
			this.percentageLabel2.Name = "percentageLabel2";
			this.percentageLabel2.Size = new System.Drawing.Size(15, 13);
			this.percentageLabel2.TabIndex = 59;
			this.percentageLabel2.Text = "%";
			// 
			// percentageLabel1
			// 
			this.percentageLabel1.AutoSize = true;
			this.percentageLabel1.Location = new System.Drawing.Point(286, 363);
			this.percentageLabel1.Name = "percentageLabel1";
			this.percentageLabel1.Size = new System.Drawing.Size(15, 13);
			this.percentageLabel1.TabIndex = 60;
			this.percentageLabel1.Text = "%";
			// 
			// percentageLabel3
			// 
			this.percentageLabel3.AutoSize = true;
			this.percentageLabel3.Location = new System.Drawing.Point(286, 465);
			this.percentageLabel3.Name = "percentageLabel3";
			this.percentageLabel3.Size = new System.Drawing.Size(15, 13);
			this.percentageLabel3.TabIndex = 61;
			this.percentageLabel3.Text = "%";
			// 
			// VertexPaintingView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.percentageLabel3);
			this.Controls.Add(this.percentageLabel1);
			this.Controls.Add(this.percentageLabel2);
			this.Controls.Add(this.radiusLabel);
			this.Controls.Add(this.filterSubMeshButton);
			this.Controls.Add(this.filterPrimButton);
			this.Controls.Add(this.filter_A_Button);
			this.Controls.Add(this.filter_B_Button);
			this.Controls.Add(this.filter_G_Button);
			this.Controls.Add(this.filter_R_Button);
			this.Controls.Add(this.PaintAlphaColorPicture);
			this.Controls.Add(this.PaintRGBColorPicture);
			this.Controls.Add(this.EraseAlphaColorPicture);
			this.Controls.Add(this.EraseRGBColorPicture);
			this.Controls.Add(label6);
			this.Controls.Add(this.flowBox);
			this.Controls.Add(this.flowButton);
			this.Controls.Add(this.falloffBox);
			this.Controls.Add(this.falloffButton);
			this.Controls.Add(this.strengthBox);
			this.Controls.Add(this.strengthButton);
			this.Controls.Add(this.radiusText);
			this.Controls.Add(this.radiusButton);
			this.Controls.Add(paintHeader);
			this.Controls.Add(this.filterLabel);
			this.Controls.Add(this.paintAlpha_UpDown);
			this.Controls.Add(this.paintBlue_UpDown);
			this.Controls.Add(this.paintGreen_UpDown);
			this.Controls.Add(this.paintRed_UpDown);
			this.Controls.Add(this.eraseAlpha_UpDown);
			this.Controls.Add(this.eraseBlue_UpDown);
			this.Controls.Add(this.eraseGreen_UpDown);
			this.Controls.Add(this.eraseRed_UpDown);
			this.Controls.Add(this.backfaceCullingCheckbox);
			this.Controls.Add(this.flowCheckbox);
			this.Controls.Add(this.erasePicture);
			this.Controls.Add(this.paintPicture);
			this.Controls.Add(this.discardColorButton);
			this.Controls.Add(this.pasteColorButton);
			this.Controls.Add(this.copyColorButton);
			this.Controls.Add(this.fillColorButton);
			this.Controls.Add(this.blendModeLabel);
			this.Controls.Add(this.blendModeComboBox);
			this.Controls.Add(brushControlLabel);
			this.Controls.Add(label2);
			this.Controls.Add(this.colorPickerButton);
			this.Name = "VertexPaintingView";
			this.Size = new System.Drawing.Size(303, 544);
			this.Text = "Vertex Painting";
			((System.ComponentModel.ISupportInitialize)(this.paintPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.erasePicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eraseRed_UpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eraseGreen_UpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eraseBlue_UpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.eraseAlpha_UpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.paintAlpha_UpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.paintBlue_UpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.paintGreen_UpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.paintRed_UpDown)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.EraseRGBColorPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.EraseAlphaColorPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.PaintAlphaColorPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.PaintRGBColorPicture)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		public VertexPaintingView()
			{
			// Controls must exist before UpdateAllValues writes to them. The ClampeDecimal fields
			// must also be built before it, because UpdateTextBoxText reads them.
			InitializeComponent();

			// Radius is limited to 0.01..10, and strength, falloff and flow to 0..100. Each starts
			// at its default, such as radius 2 and falloff 1.
			m_nRadius = new ClampeDecimal(m_nRadiusDefault, 0.01m, 10);			
			m_nStrength = new ClampeDecimal(m_nStrengthDefault, 0, 100);
			m_nFalloff = new ClampeDecimal(m_nFalloffDefault, 0, 100);			
			m_nFlowStrength = new ClampeDecimal(m_nFlowStrengthDefault, 0, 100);

			// Setting control values here fires their change handlers, which copy values back into
			// the fields and refresh the swatches. A spinner whose value is unchanged, such as an
			// erase channel staying at 0, raises no event.
			UpdateAllValues();

			// The handlers are subscribed after the initial UpdateAllValues, so the first full
			// push to an engine comes from the next scene synchronization.
			ServiceManager.Instance.GetServiceInstance<IEngineService>().SceneSynchronizedComplete +=
				new SceneSynchronizedCompleteHandler(
					SceneSynchronizationHandler
				);
			ServiceManager.Instance.GetServiceInstance<IEngineService>().ActiveEngineConnectionStateChanged +=
				new ConnectionStateChangedHandler(
					ActiveEngineConnectionStateHandler
				);
        }

		/// <summary>
		/// Removes the remote colour callback so the remote call manager stops calling into this
		/// view. Apart from this, only the disconnect branch of ActiveEngineConnectionStateHandler
		/// removes it.
		/// </summary>
		public void Shutdown()
			{
			G2Utility.Singleton<Connection.RemoteCallManager>.Instance.UnregisterFunction("VertexPainting_TransmitVertexColor", "");
			}

		public override void OnToolWindowClientAreaVisibleChanged(bool newValue)
			{
			IEngineService service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			// Stored even with no engine, so SceneSynchronizationHandler can send the visibility
			// state later.
			m_bEditingEnabled = newValue;

			// Sends only when an engine is connected.
			if (service.ActiveEngine != null) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_EnableEditing", m_bEditingEnabled);
				}
			}

		/// <summary>
		/// Sends every setting to the engine that just synchronized, using the same call names the
		/// individual handlers use. The result is that the engine mirrors the panel no matter what
		/// it received before.
		/// </summary>
		void SceneSynchronizationHandler(RENNOTIX.ToolsBase.Model.EngineInterface.IEngineController engine)
			{
			engine.Connection.CallNoReturn("VertexPainting_EnableEditing", m_bEditingEnabled);
			engine.Connection.CallNoReturn("VertexPainting_Update_PaintMode", m_nPaintMode);

			// Packs the filters into bits: R=1, G=2, B=4, A=8, primitives=16, submeshes=32. For
			// example, RGB plus primitives gives 1+2+4+16 = 23. filterButton_Click builds the same
			// mask, and the two must stay in step.
			uint filter =
				(uint)(
				(m_bFilterRedEnabled ? 1 : 0) +
				(m_bFilterGreenEnabled ? 2 : 0) +
				(m_bFilterBlueEnabled ? 4 : 0) +
				(m_bFilterAlphaEnabled ? 8 : 0) +
				(m_bFilterPrimEnabled ? 16 : 0) +
				(m_bFilterSubMeshEnabled ? 32 : 0)
				);

			engine.Connection.CallNoReturn("VertexPainting_Update_PaintFilter", filter);

			engine.Connection.CallNoReturn("VertexPainting_Update_PaintColor",
				m_nPaintRed,
				m_nPaintGreen,
				m_nPaintBlue,
				m_nPaintAlpha
			);

			engine.Connection.CallNoReturn("VertexPainting_Update_EraseColor",
				m_nEraseRed,
				m_nEraseGreen,
				m_nEraseBlue,
				m_nEraseAlpha
			);

			// The brush values are sent as floats, while the panel keeps them as decimals.
			engine.Connection.CallNoReturn("VertexPainting_Update_Radius", (float)m_nRadius.ClampedValue);
			engine.Connection.CallNoReturn("VertexPainting_Update_Strength", (float)m_nStrength.ClampedValue);
			engine.Connection.CallNoReturn("VertexPainting_Update_Falloff", (float)m_nFalloff.ClampedValue);
			engine.Connection.CallNoReturn("VertexPainting_Update_FlowStrength", (float)m_nFlowStrength.ClampedValue);

			engine.Connection.CallNoReturn("VertexPainting_Update_FlowEnabled", m_bFlowEnabled);
			engine.Connection.CallNoReturn("VertexPainting_Update_BackfaceCullingEnabled", m_bBackfaceCullingEnabled);
			}

		/// <summary>
		/// Registers the engine's colour callback only while an engine is connected and removes it
		/// on disconnect.
		/// </summary>
		void ActiveEngineConnectionStateHandler(RENNOTIX.ToolsBase.Model.EngineInterface.IEngineController engine, bool isConnected)
			{
			if (isConnected) {
				// Removes any earlier registration first, so a repeated connect event registers
				// one fresh handler instead of adding one on top of an existing entry.
				G2Utility.Singleton<Connection.RemoteCallManager>.Instance.UnregisterFunction("VertexPainting_TransmitVertexColor", "");
				G2Utility.Singleton<Connection.RemoteCallManager>.Instance.RegisterFunction(
					"VertexPainting_TransmitVertexColor",
					new G2Utility.GenericDelegates.VoidFunc<uint, uint, uint, uint>(HandleTransmitVertexColor)
					);
				}
			else {
				G2Utility.Singleton<Connection.RemoteCallManager>.Instance.UnregisterFunction("VertexPainting_TransmitVertexColor", "");
				}
			}

		/// <summary>
		/// Called by the engine with 0..255 channels. Values above 255 would give a spinner value
		/// above its Maximum of 1, which NumericUpDown rejects. Each spinner update fires its
		/// ValueChanged handler, which rebuilds the field from the fraction and sends the paint
		/// colour back to the engine.
		/// </summary>
		private void HandleTransmitVertexColor(uint red, uint green, uint blue, uint alpha)
			{
			m_nPaintRed = red;
			m_nPaintGreen = green;
			m_nPaintBlue = blue;
			m_nPaintAlpha = alpha;

			paintRed_UpDown.Value = (decimal)(m_nPaintRed / 255.0);
			paintGreen_UpDown.Value = (decimal)(m_nPaintGreen / 255.0);
			paintBlue_UpDown.Value = (decimal)(m_nPaintBlue / 255.0);
			paintAlpha_UpDown.Value = (decimal)(m_nPaintAlpha / 255.0);
			}

		/// <summary>
		/// Each of the five toolbar buttons maps to one argument-less engine command, chosen by
		/// comparing the sender. With no active engine the click does nothing, and nothing is
		/// queued for later.
		/// </summary>
		void commandButton_Click(object sender, EventArgs e)
			{
			var service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			if (service.ActiveEngine == null) {
				return;
				}

			if (sender.Equals(colorPickerButton)) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Command_PickVertexColor");
				}

			else if (sender.Equals(fillColorButton)) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Command_FillVertexColor");
				}

			else if (sender.Equals(copyColorButton)) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Command_CopyVertexColor");
				}

			else if (sender.Equals(pasteColorButton)) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Command_PasteVertexColor");
				}

			else if (sender.Equals(discardColorButton)) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Command_DiscardVertexColor");
				}
			}

		private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
			{
			// The selected index is used as the paint mode directly, so the order of the combo box
			// items defines the values the engine receives.
			m_nPaintMode = (uint)blendModeComboBox.SelectedIndex;

			var service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			if (service.ActiveEngine != null) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Update_PaintMode", m_nPaintMode);
				}
			}

		private void paintColorPicker_Click(object sender, System.EventArgs e)
			{
			// Seeds the dialog with the current paint colour. Only R, G and B are read back,
			// because alpha has its own picker.
			colorDialog.Color = System.Drawing.Color.FromArgb((int)m_nPaintAlpha, (int)m_nPaintRed, (int)m_nPaintGreen, (int)m_nPaintBlue);
			DialogResult result = colorDialog.ShowDialog();
			if (result == DialogResult.OK) {
				m_nPaintRed = colorDialog.Color.R;
				m_nPaintGreen = colorDialog.Color.G;
				m_nPaintBlue = colorDialog.Color.B;
				// Setting the spinners fires their ValueChanged handlers, which send the colour to
				// the engine and repaint the swatches. Nothing here calls the engine directly.
				paintRed_UpDown.Value = (decimal)(m_nPaintRed / 255.0);
				paintGreen_UpDown.Value = (decimal)(m_nPaintGreen / 255.0);
				paintBlue_UpDown.Value = (decimal)(m_nPaintBlue / 255.0);
				}
			}

		private void paintAlphaPicker_Click(object sender, System.EventArgs e)
			{
			// Shows alpha as a grey whose channels all equal it, and reads back only the red
			// channel. If the user picks a non-grey colour, its red component becomes the alpha.
			colorDialog.Color = System.Drawing.Color.FromArgb((int)m_nPaintAlpha, (int)m_nPaintAlpha, (int)m_nPaintAlpha, (int)m_nPaintAlpha);
			DialogResult result = colorDialog.ShowDialog();
			if (result == DialogResult.OK) {
				m_nPaintAlpha = colorDialog.Color.R;
				paintAlpha_UpDown.Value = (decimal)(m_nPaintAlpha / 255.0);
				}
			}

		private void eraseColorPicker_Click(object sender, System.EventArgs e)
			{
			colorDialog.Color = System.Drawing.Color.FromArgb((int)m_nEraseAlpha, (int)m_nEraseRed, (int)m_nEraseGreen, (int)m_nEraseBlue);
			DialogResult result = colorDialog.ShowDialog();
			if (result == DialogResult.OK) {
				m_nEraseRed = colorDialog.Color.R;
				m_nEraseGreen = colorDialog.Color.G;
				m_nEraseBlue = colorDialog.Color.B;
				eraseRed_UpDown.Value = (decimal)(m_nEraseRed / 255.0);
				eraseGreen_UpDown.Value = (decimal)(m_nEraseGreen / 255.0);
				eraseBlue_UpDown.Value = (decimal)(m_nEraseBlue / 255.0);
				}
			}

		private void eraseAlphaPicker_Click(object sender, System.EventArgs e)
			{
			colorDialog.Color = System.Drawing.Color.FromArgb((int)m_nEraseAlpha, (int)m_nEraseAlpha, (int)m_nEraseAlpha, (int)m_nEraseAlpha);
			DialogResult result = colorDialog.ShowDialog();
			if (result == DialogResult.OK) {
				// The same grey-swatch convention as the paint alpha: the chosen colour's red
				// channel becomes the erase alpha.
				m_nEraseAlpha = colorDialog.Color.R;
				eraseAlpha_UpDown.Value = (decimal)(m_nEraseAlpha / 255.0);
				}
			}


		/// <summary>
		/// Copies the toggled button's state into its field and then sends the whole mask, not just
		/// the changed bit.
		/// </summary>
		private void filterButton_Click(object sender, EventArgs e)
			{
			if (sender.Equals(filter_R_Button)) {
				m_bFilterRedEnabled = filter_R_Button.Checked;
				}
			else if (sender.Equals(filter_G_Button)) {
				m_bFilterGreenEnabled = filter_G_Button.Checked;
				}
			else if (sender.Equals(filter_B_Button)) {
				m_bFilterBlueEnabled = filter_B_Button.Checked;
				}
			else if (sender.Equals(filter_A_Button)) {
				m_bFilterAlphaEnabled = filter_A_Button.Checked;
				}
			else if (sender.Equals(filterPrimButton)) {
				m_bFilterPrimEnabled = filterPrimButton.Checked;
				// The primitive and submesh filters exclude each other. Checking one clears the
				// other's field and button, which re-enters this handler for that button and sends
				// the mask once from the nested call too.
				if (m_bFilterPrimEnabled) { m_bFilterSubMeshEnabled = false; }
				filterSubMeshButton.Checked = m_bFilterSubMeshEnabled;
				}
			else if (sender.Equals(filterSubMeshButton)) {
				m_bFilterSubMeshEnabled = filterSubMeshButton.Checked;
				if (m_bFilterSubMeshEnabled) { m_bFilterPrimEnabled = false; }
				filterPrimButton.Checked = m_bFilterPrimEnabled;
				}

			uint filter =
				(uint)(
				(m_bFilterRedEnabled ? 1 : 0) +
				(m_bFilterGreenEnabled ? 2 : 0) +
				(m_bFilterBlueEnabled ? 4 : 0) +
				(m_bFilterAlphaEnabled ? 8 : 0) +
				(m_bFilterPrimEnabled ? 16 : 0) +
				(m_bFilterSubMeshEnabled ? 32 : 0)
				);

			var service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			if (service.ActiveEngine != null) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Update_PaintFilter", filter);
				}
			}

		private void numericUpDown_MouseUp(object sender, MouseEventArgs e)
			{
			m_bNumericUpDownMouseState = false;
			}

		private void numericUpDown_MouseDown(object sender, MouseEventArgs e)
			{
			m_bNumericUpDownMouseState = true;
			m_nNumericUpDownMouseY = e.Y;
			}

		private void numericUpDown_MouseValueChanged(object sender, MouseEventArgs e)
			{
			// The drag continues while either the mouse-down flag is set or the left button is
			// held; it stops only when both are false.
			if (!m_bNumericUpDownMouseState && e.Button != MouseButtons.Left) { return; }

			// Moving the mouse up gives a positive offset, which raises the value. For example, a
			// 20-pixel upward move adds 20 increments to the current value.
			int yOffset = m_nNumericUpDownMouseY - e.Y;
			m_nNumericUpDownMouseY = e.Y;

			NumericUpDown numericUpDown = (NumericUpDown)sender;
			// The new value goes through ClampeDecimal with limits 0 and 1 before being assigned,
			// so it stays within the spinner's 0..1 range. The assignment then fires that
			// spinner's ValueChanged handler.
			ClampeDecimal value = new ClampeDecimal(numericUpDown.Value + numericUpDown.Increment * yOffset, 0, 1);
			numericUpDown.Value = value.ClampedValue;
			}

		private void paintRedUpDown_ValueChanged(object sender, EventArgs e)
			{
			// The uint cast truncates, so 0.5 becomes 127 rather than 128, and 0.999 becomes 254.
			// Only 1.000 gives 255.
			m_nPaintRed = (uint)((double)paintRed_UpDown.Value * 255.0);
			UpdatePaintColor();
			}

		private void paintGreenUpDown_ValueChanged(object sender, EventArgs e)
			{
			m_nPaintGreen = (uint)((double)paintGreen_UpDown.Value * 255.0);
			UpdatePaintColor();
			}

		private void paintBlueUpDown_ValueChanged(object sender, EventArgs e)
			{
			m_nPaintBlue = (uint)((double)paintBlue_UpDown.Value * 255.0);
			UpdatePaintColor();
			}

		private void paintAlphaUpDown_ValueChanged(object sender, EventArgs e)
			{
			m_nPaintAlpha = (uint)((double)paintAlpha_UpDown.Value * 255.0);
			UpdatePaintColor();
			}

		private void eraseRedUpDown_ValueChanged(object sender, EventArgs e)
			{
			m_nEraseRed = (uint)((double)eraseRed_UpDown.Value * 255.0);
			UpdateEraseColor();
			}

		private void eraseGreenUpDown_ValueChanged(object sender, EventArgs e)
			{
			m_nEraseGreen = (uint)((double)eraseGreen_UpDown.Value * 255.0);
			UpdateEraseColor();
			}

		private void eraseBlueUpDown_ValueChanged(object sender, EventArgs e)
			{
			m_nEraseBlue = (uint)((double)eraseBlue_UpDown.Value * 255.0);
			UpdateEraseColor();
			}

		private void eraseAlphaUpDown_ValueChanged(object sender, EventArgs e)
			{
			m_nEraseAlpha = (uint)((double)eraseAlpha_UpDown.Value * 255.0);
			UpdateEraseColor();
			}

		/// <summary>
		/// Sends all four paint channels together even when only one has changed, then repaints the
		/// swatches whether or not an engine is present.
		/// </summary>
		private void UpdatePaintColor()
			{
			var service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			if (service.ActiveEngine != null) {
						service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Update_PaintColor",
							m_nPaintRed,
							m_nPaintGreen,
							m_nPaintBlue,
							m_nPaintAlpha
							);
				}

			// The three-argument FromArgb gives an opaque RGB swatch. The alpha swatch shows alpha
			// as a grey level, for example 128 as mid grey.
			PaintRGBColorPicture.BackColor = System.Drawing.Color.FromArgb((int)m_nPaintRed, (int)m_nPaintGreen, (int)m_nPaintBlue);
			PaintAlphaColorPicture.BackColor = System.Drawing.Color.FromArgb((int)m_nPaintAlpha, (int)m_nPaintAlpha, (int)m_nPaintAlpha);
			}

		/// <summary>
		/// Same pattern as UpdatePaintColor, using the erase colour and its call name.
		/// </summary>
		private void UpdateEraseColor()
			{
			var service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			if (service.ActiveEngine != null) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Update_EraseColor",
					m_nEraseRed,
					m_nEraseGreen,
					m_nEraseBlue,
					m_nEraseAlpha
					);
				}

			EraseRGBColorPicture.BackColor = System.Drawing.Color.FromArgb((int)m_nEraseRed, (int)m_nEraseGreen, (int)m_nEraseBlue);
			EraseAlphaColorPicture.BackColor = System.Drawing.Color.FromArgb((int)m_nEraseAlpha, (int)m_nEraseAlpha, (int)m_nEraseAlpha);
			}

		void textBox_TextChanged(object sender, KeyEventArgs e)
			{
			// Only the Return key commits the text. Other keys only edit the box.
			if (e.KeyCode != Keys.Return && e.KeyCode != Keys.Return)
				return;

			TextBox textBox = (TextBox)sender;
			Decimal newTextValue;
			// Parses with the current culture. If parsing fails, nothing is stored, but
			// UpdateTextBoxText below still rewrites the box, which puts the current value back
			// over the bad input.
			bool success = Decimal.TryParse(textBox.Text, out newTextValue);

			if (success) {

				if (sender.Equals(radiusText)) {
					// The ClampeDecimal keeps the value within the radius limits. For example,
					// typing 3.456 stores 3.456, and the box is rewritten as "3.46".
					m_nRadius.ClampedValue = newTextValue;
					}

				else if (sender.Equals(strengthBox)) {
					m_nStrength.ClampedValue = newTextValue;
					}

				else if (sender.Equals(falloffBox)) {
					m_nFalloff.ClampedValue = newTextValue;
					}
				else if (sender.Equals(flowBox)) {
					m_nFlowStrength.ClampedValue = newTextValue;
					}
				}

			UpdateTextBoxText(sender);
			}

		/// <summary>
		/// Acts as a horizontal slider: it is wired to both MouseDown and MouseMove, so holding a
		/// button and dragging updates the value continuously.
		/// </summary>
		void buttonSlider_Click(object sender, MouseEventArgs e)
			{
			// Moves with no left or right button held are ignored, so hovering changes nothing.
			if (!(e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)) {
				return;
				}

			Button button = (Button)sender;

			Size buttonSize = button.ClientSize;

			// Maps the cursor X to a fraction of the client width. With a width of 201, X=100
			// gives 0.5, and X=0 gives 0.
			float buttonFraction = (float)e.X / (buttonSize.Width - 1);

			if (sender.Equals(radiusButton)) {
				// A right click restores the default value instead of following the cursor.
				if (e.Button == MouseButtons.Right) {
					m_nRadius.ClampedValue = m_nRadiusDefault;
					}
				else {
					m_nRadius.Fraction = (decimal)(float)buttonFraction;
					}
				// UpdateTextBoxText shows the new value, redraws the slider and sends the value to
				// the engine.
				UpdateTextBoxText(radiusText);
				}

			else if (sender.Equals(strengthButton)) {
				if (e.Button == MouseButtons.Right) {
					m_nStrength.ClampedValue = m_nStrengthDefault;
					}
				else {
					m_nStrength.Fraction = (decimal)(float)buttonFraction;
					}
				UpdateTextBoxText(strengthBox);
				}

			else if (sender.Equals(falloffButton)) {
				if (e.Button == MouseButtons.Right) {
					m_nFalloff.ClampedValue = m_nFalloffDefault;
					}
				else {
					m_nFalloff.Fraction = (decimal)(float)buttonFraction;
					}
				UpdateTextBoxText(falloffBox);
				}

			else if (sender.Equals(flowButton)) {
				if (e.Button == MouseButtons.Right) {
					m_nFlowStrength.ClampedValue = m_nFlowStrengthDefault;
					}
				else {
					m_nFlowStrength.Fraction = (decimal)(float)buttonFraction;
					}
				UpdateTextBoxText(flowBox);
				}

			// Redraws the clicked button from its value's current fraction, after the update
			// above.
			UpdateSlider(sender);
			}

		/// <summary>
		/// The sender picks which brush value is formatted into its box, drawn on its slider and
		/// sent to the engine. A sender that is not one of the four boxes does nothing.
		/// </summary>
		private void UpdateTextBoxText(object sender)
			{
			var service = ServiceManager.Instance.GetServiceInstance<IEngineService>();

			if (sender.Equals(radiusText)) {
				// "0.00" rounds only the displayed text; the stored decimal keeps all its digits.
				radiusText.Text = m_nRadius.ClampedValue.ToString("0.00");
				UpdateSlider(radiusButton);
				if (service.ActiveEngine != null) {
					service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Update_Radius", (float)m_nRadius.ClampedValue);
					}
				}

			else if (sender.Equals(strengthBox)) {
				strengthBox.Text = m_nStrength.ClampedValue.ToString("0.00");
				UpdateSlider(strengthButton);
				if (service.ActiveEngine != null) {
					service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Update_Strength", (float)m_nStrength.ClampedValue);
					}
				}

			else if (sender.Equals(falloffBox)) {
				falloffBox.Text = m_nFalloff.ClampedValue.ToString("0.00");
				UpdateSlider(falloffButton);
				if (service.ActiveEngine != null) {
					service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Update_Falloff", (float)m_nFalloff.ClampedValue);
					}
				}
			else if (sender.Equals(flowBox)) {
				flowBox.Text = m_nFlowStrength.ClampedValue.ToString("0.00");
				UpdateSlider(flowButton);
				if (service.ActiveEngine != null) {
					service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Update_FlowStrength", (float)m_nFlowStrength.ClampedValue);
					}
				}
			}

		private void UpdateSlider(object sender)
			{
			// Casts the sender to Button, so callers must pass one of the slider buttons. Any
			// other button is drawn with a fraction of 0.
			Button button = (Button)sender;

			decimal fraction = 0;

			if (sender.Equals(radiusButton)) {
				fraction = m_nRadius.Fraction;
				}

			else if (sender.Equals(strengthButton)) {
				fraction = m_nStrength.Fraction;
				}

			else if (sender.Equals(falloffButton)) {
				fraction = m_nFalloff.Fraction;
				}

			else if (sender.Equals(flowButton)) {
				fraction = m_nFlowStrength.Fraction;
				}

			// A new bitmap is created and assigned on every redraw, including each mouse move
			// while dragging.
			button.Image = DrawSliderBitmap(button.ClientSize, fraction);
			}

		private void flowEnabled_CheckedChanged(object sender, EventArgs e)
			{
			m_bFlowEnabled = flowCheckbox.Checked;

			var service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			if (service.ActiveEngine != null) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Update_FlowEnabled", m_bFlowEnabled);
				}
			}

		private void backfaceCulling_CheckedChanged(object sender, EventArgs e)
			{
			m_bBackfaceCullingEnabled = backfaceCullingCheckbox.Checked;

			var service = ServiceManager.Instance.GetServiceInstance<IEngineService>();
			if (service.ActiveEngine != null) {
				service.ActiveEngine.Connection.CallNoReturn("VertexPainting_Update_BackfaceCullingEnabled", m_bBackfaceCullingEnabled);
				}
			}

		/// <summary>
		/// Draws the filled part as a translucent white bar and the rest as translucent grey. For
		/// example, a width of 222 and a fraction of 0.5 give a 111-pixel fill and a 111-pixel
		/// background.
		/// </summary>
		private Bitmap DrawSliderBitmap(Size bitmapSize, decimal fraction)
			{
			Bitmap bitmap = new Bitmap(bitmapSize.Width, bitmapSize.Height, PixelFormat.Format32bppArgb);

			using (Graphics graphics = Graphics.FromImage(bitmap)) {

				// The fill width is truncated to whole pixels, and the background starts exactly
				// where the fill ends, so the two rectangles cover the full width with no gap.
				Rectangle fillRectangle = new Rectangle(0, 0, (int)(bitmapSize.Width * fraction), bitmapSize.Height);
				Rectangle backgroundRectangle = new Rectangle(fillRectangle.Width, 0, bitmapSize.Width - fillRectangle.Width, bitmapSize.Height);

				using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(80, 255, 255, 255))) {
					graphics.FillRectangle(solidBrush, fillRectangle);
					}

				using (SolidBrush solidBrush = new SolidBrush(Color.FromArgb(80, 180, 180, 180))) {
					graphics.FillRectangle(solidBrush, backgroundRectangle);
					}
				}

			return bitmap;
			}

		/// <summary>
		/// Each key is optional, and a missing key keeps the field's current value. The key strings
		/// must match SaveSettings exactly, including "filteredenabled", which holds the red
		/// filter.
		/// </summary>
		public void LoadSettings(string prefix, IUserSettings settings)
			{
			uint outUint;
			if (settings.TryGetSetting(prefix + "paintmode", out outUint)) {
				m_nPaintMode = outUint;
				}
			if (settings.TryGetSetting(prefix + "paintalpha", out outUint)) {
				m_nPaintAlpha = outUint;
				}
			if (settings.TryGetSetting(prefix + "paintred", out outUint)) {
				m_nPaintRed = outUint;
				}
			if (settings.TryGetSetting(prefix + "paintgreen", out outUint)) {
				m_nPaintGreen = outUint;
				}
			if (settings.TryGetSetting(prefix + "paintblue", out outUint)) {
				m_nPaintBlue = outUint;
				}

			if (settings.TryGetSetting(prefix + "erasealpha", out outUint)) {
				m_nEraseAlpha = outUint;
				}
			if (settings.TryGetSetting(prefix + "erasered", out outUint)) {
				m_nEraseRed = outUint;
				}
			if (settings.TryGetSetting(prefix + "erasegreen", out outUint)) {
				m_nEraseGreen = outUint;
				}
			if (settings.TryGetSetting(prefix + "eraseblue", out outUint)) {
				m_nEraseBlue = outUint;
				}

			bool outBool;
			if (settings.TryGetSetting<bool>(prefix + "filteralphaenabled", out outBool)) {
				m_bFilterAlphaEnabled = outBool;
				}
			if (settings.TryGetSetting<bool>(prefix + "filteredenabled", out outBool)) {
				m_bFilterRedEnabled = outBool;
				}
			if (settings.TryGetSetting<bool>(prefix + "filtergreenenabled", out outBool)) {
				m_bFilterGreenEnabled = outBool;
				}
			if (settings.TryGetSetting<bool>(prefix + "filterblueenabled", out outBool)) {
				m_bFilterBlueEnabled = outBool;
				}
			if (settings.TryGetSetting<bool>(prefix + "filterprimenabled", out outBool)) {
				m_bFilterPrimEnabled = outBool;
				}
			if (settings.TryGetSetting<bool>(prefix + "filtersubmeshenabled", out outBool)) {
				m_bFilterSubMeshEnabled = outBool;
				}

			if (settings.TryGetSetting<bool>(prefix + "flowenabled", out outBool)) {
				m_bFlowEnabled = outBool;
				}
			if (settings.TryGetSetting<bool>(prefix + "backfacecullingenabled", out outBool)) {
				m_bBackfaceCullingEnabled = outBool;
				}

			decimal outDecimal;

			if (settings.TryGetSetting<decimal>(prefix + "radius", out outDecimal)) {
				// Loaded brush values are assigned through ClampedValue, so stored values outside
				// a brush's limits are passed through ClampeDecimal on the way in.
				m_nRadius.ClampedValue = outDecimal;
				}
			if (settings.TryGetSetting<decimal>(prefix + "strength", out outDecimal)) {
				m_nStrength.ClampedValue = outDecimal;
				}
			if (settings.TryGetSetting<decimal>(prefix + "falloff", out outDecimal)) {
				m_nFalloff.ClampedValue = outDecimal;
				}
			if (settings.TryGetSetting<decimal>(prefix + "flowstrength", out outDecimal)) {
				m_nFlowStrength.ClampedValue = outDecimal;
				}

			// Copies the loaded fields into the controls. Their change handlers then send each
			// value to the active engine, if there is one.
			UpdateAllValues();
			}

		/// <summary>
		/// Writes every field under the same prefixed keys that LoadSettings reads. Brush values
		/// are saved as their clamped decimals.
		/// </summary>
		public void SaveSettings(string prefix, IUserSettings settings)
			{
			settings.SetUserSetting(prefix + "paintmode", m_nPaintMode);
			settings.SetUserSetting(prefix + "paintalpha", m_nPaintAlpha);
			settings.SetUserSetting(prefix + "paintred", m_nPaintRed);
			settings.SetUserSetting(prefix + "paintgreen", m_nPaintGreen);
			settings.SetUserSetting(prefix + "paintblue", m_nPaintBlue);

			settings.SetUserSetting(prefix + "erasealpha", m_nEraseAlpha);
			settings.SetUserSetting(prefix + "erasered", m_nEraseRed);
			settings.SetUserSetting(prefix + "erasegreen", m_nEraseGreen);
			settings.SetUserSetting(prefix + "eraseblue", m_nEraseBlue);

			settings.SetUserSetting(prefix + "filteralphaenabled", m_bFilterAlphaEnabled);
			settings.SetUserSetting(prefix + "filteredenabled", m_bFilterRedEnabled);
			settings.SetUserSetting(prefix + "filtergreenenabled", m_bFilterGreenEnabled);
			settings.SetUserSetting(prefix + "filterblueenabled", m_bFilterBlueEnabled);
			settings.SetUserSetting(prefix + "filterprimenabled", m_bFilterPrimEnabled);
			settings.SetUserSetting(prefix + "filtersubmeshenabled", m_bFilterSubMeshEnabled);

			settings.SetUserSetting(prefix + "radius", m_nRadius.ClampedValue);
			settings.SetUserSetting(prefix + "strength", m_nStrength.ClampedValue);
			settings.SetUserSetting(prefix + "falloff", m_nFalloff.ClampedValue);

			settings.SetUserSetting(prefix + "flowenabled", m_bFlowEnabled);
			settings.SetUserSetting(prefix + "flowstrength", m_nFlowStrength.ClampedValue);

			settings.SetUserSetting(prefix + "backfacecullingenabled", m_bBackfaceCullingEnabled);
			}


		private void UpdateAllValues()
			{
			// m_nPaintMode must be below the combo box's item count of four. Otherwise setting
			// SelectedIndex throws ArgumentOutOfRangeException.
			blendModeComboBox.SelectedIndex = (int)m_nPaintMode;

			filter_R_Button.Checked = m_bFilterRedEnabled;
			filter_G_Button.Checked = m_bFilterGreenEnabled;
			filter_B_Button.Checked = m_bFilterBlueEnabled;
			filter_A_Button.Checked = m_bFilterAlphaEnabled;
			// Checking the primitive filter runs filterButton_Click, which clears the submesh
			// filter. If loaded settings turned both on, primitives win and the next line writes
			// the already-cleared submesh state.
			filterPrimButton.Checked = m_bFilterPrimEnabled;
			filterSubMeshButton.Checked = m_bFilterSubMeshEnabled;

			flowCheckbox.Checked = m_bFlowEnabled;
			backfaceCullingCheckbox.Checked = m_bBackfaceCullingEnabled;

			// Each spinner whose value changes fires its ValueChanged handler, which rebuilds the
			// channel from the fraction. For example, 128 becomes 0.50196..., which truncates back
			// to 128.
			paintRed_UpDown.Value = (decimal)(m_nPaintRed / 255.0);
			paintGreen_UpDown.Value = (decimal)(m_nPaintGreen / 255.0);
			paintBlue_UpDown.Value = (decimal)(m_nPaintBlue / 255.0);
			paintAlpha_UpDown.Value = (decimal)(m_nPaintAlpha / 255.0);

			eraseRed_UpDown.Value = (decimal)(m_nEraseRed / 255.0);
			eraseGreen_UpDown.Value = (decimal)(m_nEraseGreen / 255.0);
			eraseBlue_UpDown.Value = (decimal)(m_nEraseBlue / 255.0);
			eraseAlpha_UpDown.Value = (decimal)(m_nEraseAlpha / 255.0);

			// Refreshes the four brush boxes and sliders, and sends each brush value to the
			// engine.
			UpdateTextBoxText(radiusText);
			UpdateTextBoxText(strengthBox);
			UpdateTextBoxText(falloffBox);
			UpdateTextBoxText(flowBox);
			}

		}
	}
