namespace RENNOTIX.Editor.View.SequenceEditor
{
	partial class SequenceEditorView
	{
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SequenceEditorView));
			this.mToolStripContainer = new System.Windows.Forms.ToolStripContainer();
			this.sequenceEditor = new RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl();
			this.StatusPanel = new System.Windows.Forms.Panel();
			this.controlsPanel = new System.Windows.Forms.Panel();
			this.previewTimeSpinner = new RENNOTIX.ToolsBase.Controls.NumericSpinner();
			this.durationValueSpinner = new RENNOTIX.ToolsBase.Controls.NumericSpinner();
			this.startTimeSpinner = new RENNOTIX.ToolsBase.Controls.NumericSpinner();
			this.previewTimeSlider = new System.Windows.Forms.TrackBar();
			this.startTimeLabel = new System.Windows.Forms.Label();
			this.durationValueLabel = new System.Windows.Forms.Label();
			this.previewTimeLabel = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.selectionLabel = new System.Windows.Forms.Label();
			this.toolbar = new RENNOTIX.ToolsBase.Controls.ToolStripEx();
			this.mToolStripContainer.ContentPanel.SuspendLayout();
			this.mToolStripContainer.TopToolStripPanel.SuspendLayout();
			this.mToolStripContainer.SuspendLayout();
			this.StatusPanel.SuspendLayout();
			this.controlsPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.previewTimeSlider)).BeginInit();
			this.toolbar.SuspendLayout();
			this.SuspendLayout();
			// 
			// mToolStripContainer
			// 
			this.mToolStripContainer.BottomToolStripPanelVisible = false;
			// 
			// mToolStripContainer.ContentPanel
			// 
			this.mToolStripContainer.ContentPanel.AutoScroll = true;
			this.mToolStripContainer.ContentPanel.Controls.Add(this.sequenceEditor);
			this.mToolStripContainer.ContentPanel.Controls.Add(this.StatusPanel);
			this.mToolStripContainer.ContentPanel.Size = new System.Drawing.Size(942, 470);
			this.mToolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.mToolStripContainer.LeftToolStripPanelVisible = false;
			this.mToolStripContainer.Location = new System.Drawing.Point(0, 0);
			this.mToolStripContainer.Name = "mToolStripContainer";
			this.mToolStripContainer.RightToolStripPanelVisible = false;
			this.mToolStripContainer.Size = new System.Drawing.Size(942, 495);
			this.mToolStripContainer.TabIndex = 5;
			this.mToolStripContainer.Text = "toolStripContainer1";
			// 
			// mToolStripContainer.TopToolStripPanel
			// 
			this.mToolStripContainer.TopToolStripPanel.Controls.Add(this.toolbar);
			// 
			// sequenceEditor
			// 
			this.sequenceEditor.AllowDrop = true;
			this.sequenceEditor.AllowItemOverlaps = false;
			this.sequenceEditor.BackColor = System.Drawing.Color.Gray;
			this.sequenceEditor.CurrentTime = 4.6D;
			this.sequenceEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.sequenceEditor.Location = new System.Drawing.Point(0, 0);
			this.sequenceEditor.Name = "sequenceEditor";
			this.sequenceEditor.ReadOnly = false;
			this.sequenceEditor.Sequence = null;
			this.sequenceEditor.Size = new System.Drawing.Size(942, 442);
			this.sequenceEditor.SnapStepsPerSecond = 100;
			this.sequenceEditor.TabIndex = 4;
			this.sequenceEditor.Text = "sequenceEditor1";
			this.sequenceEditor.Selection.Changed += new RENNOTIX.Tools.SequenceEditorControl.Selection.SelectionChangedHandler(this.sequenceEditor_SelectionChanged);
			this.sequenceEditor.HandlesMoved += new TelmeVex.NotifyHandler<RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl>(this.sequenceEditor_HandlesMoved);
			this.sequenceEditor.TimeChanged += new RENNOTIX.Tools.SequenceEditorControl.TimeChangedHandler(this.sequenceEditor_ActualTimeChanged);
			// 
			// StatusPanel
			// 
			this.StatusPanel.Controls.Add(this.controlsPanel);
			this.StatusPanel.Controls.Add(this.selectionLabel);
			this.StatusPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.StatusPanel.Location = new System.Drawing.Point(0, 442);
			this.StatusPanel.Name = "StatusPanel";
			this.StatusPanel.Size = new System.Drawing.Size(942, 28);
			this.StatusPanel.TabIndex = 5;
			// 
			// controlsPanel
			// 
			this.controlsPanel.Controls.Add(this.previewTimeSpinner);
			this.controlsPanel.Controls.Add(this.durationValueSpinner);
			this.controlsPanel.Controls.Add(this.startTimeSpinner);
			this.controlsPanel.Controls.Add(this.previewTimeSlider);
			this.controlsPanel.Controls.Add(this.startTimeLabel);
			this.controlsPanel.Controls.Add(this.durationValueLabel);
			this.controlsPanel.Controls.Add(this.previewTimeLabel);
			this.controlsPanel.Controls.Add(this.label1);
			this.controlsPanel.Controls.Add(this.label2);
			this.controlsPanel.Dock = System.Windows.Forms.DockStyle.Right;
			this.controlsPanel.Location = new System.Drawing.Point(285, 0);
			this.controlsPanel.Name = "controlsPanel";
			this.controlsPanel.Size = new System.Drawing.Size(657, 28);
			this.controlsPanel.TabIndex = 9;
			// 
			// previewTimeSpinner
			// 
			this.previewTimeSpinner.BackColor = System.Drawing.SystemColors.Window;
			this.previewTimeSpinner.BigChange = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.previewTimeSpinner.ButtonBackColor = System.Drawing.SystemColors.Control;
			this.previewTimeSpinner.ButtonForeColor = System.Drawing.SystemColors.ControlText;
			this.previewTimeSpinner.DecimalPlaces = 2;
			this.previewTimeSpinner.ForceDecimalPlaces = true;
			this.previewTimeSpinner.ForeColor = System.Drawing.SystemColors.WindowText;
			this.previewTimeSpinner.Location = new System.Drawing.Point(469, 3);
			this.previewTimeSpinner.MaxValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.previewTimeSpinner.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.previewTimeSpinner.Name = "previewTimeSpinner";
			this.previewTimeSpinner.Size = new System.Drawing.Size(80, 20);
			this.previewTimeSpinner.SmallChange = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.previewTimeSpinner.TabIndex = 12;
			this.previewTimeSpinner.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.previewTimeSpinner.ValueChanged += new System.EventHandler(this.previewTimeNumericUpDown_ValueChanged);
			// 
			// durationValueSpinner
			// 
			this.durationValueSpinner.BackColor = System.Drawing.SystemColors.Window;
			this.durationValueSpinner.BigChange = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.durationValueSpinner.ButtonBackColor = System.Drawing.SystemColors.Control;
			this.durationValueSpinner.ButtonForeColor = System.Drawing.SystemColors.ControlText;
			this.durationValueSpinner.DecimalPlaces = 2;
			this.durationValueSpinner.ForceDecimalPlaces = true;
			this.durationValueSpinner.ForeColor = System.Drawing.SystemColors.WindowText;
			this.durationValueSpinner.Location = new System.Drawing.Point(259, 3);
			this.durationValueSpinner.MaxValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.durationValueSpinner.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.durationValueSpinner.Name = "durationValueSpinner";
			this.durationValueSpinner.Size = new System.Drawing.Size(120, 20);
			this.durationValueSpinner.SmallChange = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.durationValueSpinner.TabIndex = 11;
			this.durationValueSpinner.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.durationValueSpinner.ValueChanged += new System.EventHandler(this.durationValueNumericUpDown_ValueChanged);
			// 
			// startTimeSpinner
			// 
			this.startTimeSpinner.BackColor = System.Drawing.SystemColors.Window;
			this.startTimeSpinner.BigChange = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.startTimeSpinner.ButtonBackColor = System.Drawing.SystemColors.Control;
			this.startTimeSpinner.ButtonForeColor = System.Drawing.SystemColors.ControlText;
			this.startTimeSpinner.DecimalPlaces = 2;
			this.startTimeSpinner.ForceDecimalPlaces = true;
			this.startTimeSpinner.ForeColor = System.Drawing.SystemColors.WindowText;
			this.startTimeSpinner.Location = new System.Drawing.Point(77, 4);
			this.startTimeSpinner.MaxValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.startTimeSpinner.MinValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.startTimeSpinner.Name = "startTimeSpinner";
			this.startTimeSpinner.Size = new System.Drawing.Size(120, 20);
			this.startTimeSpinner.SmallChange = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.startTimeSpinner.TabIndex = 10;
			this.startTimeSpinner.Value = new decimal(new int[] {
            0,
            0,
            0,
            0});
			this.startTimeSpinner.ValueChanged += new System.EventHandler(this.startTimeNumericUpDown_ValueChanged);
			// 
			// previewTimeSlider
			// 
			this.previewTimeSlider.Location = new System.Drawing.Point(555, 0);
			this.previewTimeSlider.Maximum = 100;
			this.previewTimeSlider.Name = "previewTimeSlider";
			this.previewTimeSlider.Size = new System.Drawing.Size(101, 45);
			this.previewTimeSlider.TabIndex = 9;
			this.previewTimeSlider.TickStyle = System.Windows.Forms.TickStyle.None;
			this.previewTimeSlider.Scroll += new System.EventHandler(this.previewTimeSlider_Scroll);
			// 
			// startTimeLabel
			// 
			this.startTimeLabel.AutoSize = true;
			this.startTimeLabel.Location = new System.Drawing.Point(17, 7);
			this.startTimeLabel.Name = "startTimeLabel";
			this.startTimeLabel.Size = new System.Drawing.Size(54, 13);
			this.startTimeLabel.TabIndex = 2;
			this.startTimeLabel.Text = "Start time:";
			// 
			// durationValueLabel
			// 
			this.durationValueLabel.AutoSize = true;
			this.durationValueLabel.Location = new System.Drawing.Point(203, 7);
			this.durationValueLabel.Name = "durationValueLabel";
			this.durationValueLabel.Size = new System.Drawing.Size(50, 13);
			this.durationValueLabel.TabIndex = 4;
			this.durationValueLabel.Text = "Duration:";
			// 
			// previewTimeLabel
			// 
			this.previewTimeLabel.AutoSize = true;
			this.previewTimeLabel.Location = new System.Drawing.Point(393, 7);
			this.previewTimeLabel.Name = "previewTimeLabel";
			this.previewTimeLabel.Size = new System.Drawing.Size(70, 13);
			this.previewTimeLabel.TabIndex = 5;
			this.previewTimeLabel.Text = "Preview time:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label1.Location = new System.Drawing.Point(385, 4);
			this.label1.Name = "label1";
			this.label1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
			this.label1.Size = new System.Drawing.Size(2, 20);
			this.label1.TabIndex = 7;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.label2.Location = new System.Drawing.Point(9, 4);
			this.label2.Name = "label2";
			this.label2.Padding = new System.Windows.Forms.Padding(0, 0, 0, 5);
			this.label2.Size = new System.Drawing.Size(2, 20);
			this.label2.TabIndex = 8;
			// 
			// selectionLabel
			// 
			this.selectionLabel.AutoSize = true;
			this.selectionLabel.Location = new System.Drawing.Point(3, 7);
			this.selectionLabel.Name = "selectionLabel";
			this.selectionLabel.Size = new System.Drawing.Size(54, 13);
			this.selectionLabel.TabIndex = 0;
			this.selectionLabel.Text = "Selection:";
			// 
			// toolbar
			// 
			this.toolbar.ClickThrough = true;
			this.toolbar.Dock = System.Windows.Forms.DockStyle.None;
			this.toolbar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.toolbar.Location = new System.Drawing.Point(3, 0);
			this.toolbar.Name = "toolbar";
			this.toolbar.Size = new System.Drawing.Size(721, 25);
			this.toolbar.TabIndex = 1;
			// 
			// SequenceEditorView
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.Controls.Add(this.mToolStripContainer);
			this.Name = "SequenceEditorView";
			this.Size = new System.Drawing.Size(942, 495);
			this.mToolStripContainer.ContentPanel.ResumeLayout(false);
			this.mToolStripContainer.TopToolStripPanel.ResumeLayout(false);
			this.mToolStripContainer.TopToolStripPanel.PerformLayout();
			this.mToolStripContainer.ResumeLayout(false);
			this.mToolStripContainer.PerformLayout();
			this.StatusPanel.ResumeLayout(false);
			this.StatusPanel.PerformLayout();
			this.controlsPanel.ResumeLayout(false);
			this.controlsPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.previewTimeSlider)).EndInit();
			this.toolbar.ResumeLayout(false);
			this.toolbar.PerformLayout();
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.ToolStripContainer mToolStripContainer;
		private RENNOTIX.ToolsBase.Controls.ToolStripEx toolbar;
		private RENNOTIX.Tools.SequenceEditorControl.SequenceEditorControl sequenceEditor;
		private System.Windows.Forms.Panel StatusPanel;
		private System.Windows.Forms.Label selectionLabel;
		private System.Windows.Forms.Label durationValueLabel;
		private System.Windows.Forms.Label startTimeLabel;
		private System.Windows.Forms.Label previewTimeLabel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Panel controlsPanel;
		private System.Windows.Forms.TrackBar previewTimeSlider;
		private RENNOTIX.ToolsBase.Controls.NumericSpinner startTimeSpinner;
		private RENNOTIX.ToolsBase.Controls.NumericSpinner previewTimeSpinner;
		private RENNOTIX.ToolsBase.Controls.NumericSpinner durationValueSpinner;
	}
}
