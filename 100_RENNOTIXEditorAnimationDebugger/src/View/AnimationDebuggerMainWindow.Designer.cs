namespace RENNOTIX.Editor.AnimationDebugger.View
{
    partial class AnimationDebuggerMainWindow
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AnimationDebuggerMainWindow));
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripStatusLabelCurrentStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.toolStripButtonPlayPause = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButtonShowResourceNames = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonShowTimeFraction = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonShowEvents = new System.Windows.Forms.ToolStripButton();
            this.toolStripButtonShowZeroWeightSessions = new System.Windows.Forms.ToolStripButton();
            this.splitContainer = new System.Windows.Forms.SplitContainer();
            this.stateHierarchyView = new RENNOTIX.Editor.AnimationDebugger.View.StateHierarchyView();
            this.graphView = new RENNOTIX.Editor.AnimationDebugger.View.GraphView();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.timeLineView = new RENNOTIX.Editor.AnimationDebugger.View.TimeLineView();
            this.statusStrip.SuspendLayout();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).BeginInit();
            this.splitContainer.Panel1.SuspendLayout();
            this.splitContainer.Panel2.SuspendLayout();
            this.splitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.toolStripStatusLabelCurrentStatus});
            this.statusStrip.Location = new System.Drawing.Point(0, 455);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(755, 22);
            this.statusStrip.TabIndex = 0;
            this.statusStrip.Text = "statusStrip";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(42, 17);
            this.toolStripStatusLabel1.Text = "Status:";
            // 
            // toolStripStatusLabelCurrentStatus
            // 
            this.toolStripStatusLabelCurrentStatus.Name = "toolStripStatusLabelCurrentStatus";
            this.toolStripStatusLabelCurrentStatus.Size = new System.Drawing.Size(39, 17);
            this.toolStripStatusLabelCurrentStatus.Text = "Ready";
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripButtonPlayPause,
            this.toolStripButtonStop,
            this.toolStripSeparator1,
            this.toolStripButtonShowResourceNames,
            this.toolStripButtonShowTimeFraction,
            this.toolStripButtonShowEvents,
            this.toolStripButtonShowZeroWeightSessions});
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(755, 25);
            this.toolStrip.TabIndex = 6;
            this.toolStrip.Text = "toolStrip1";
            // 
            // toolStripButtonPlayPause
            // 
            this.toolStripButtonPlayPause.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonPlayPause.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonPlayPause.Image")));
            this.toolStripButtonPlayPause.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonPlayPause.Name = "toolStripButtonPlayPause";
            this.toolStripButtonPlayPause.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonPlayPause.Text = "Start recording";
            this.toolStripButtonPlayPause.Click += new System.EventHandler(this.toolStripButtonPlay_Click);
            // 
            // toolStripButtonStop
            // 
            this.toolStripButtonStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.toolStripButtonStop.Enabled = false;
            this.toolStripButtonStop.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonStop.Image")));
            this.toolStripButtonStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonStop.Name = "toolStripButtonStop";
            this.toolStripButtonStop.Size = new System.Drawing.Size(23, 22);
            this.toolStripButtonStop.Text = "Stop recording";
            this.toolStripButtonStop.Click += new System.EventHandler(this.toolStripButtonStop_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripButtonShowResourceNames
            // 
            this.toolStripButtonShowResourceNames.CheckOnClick = true;
            this.toolStripButtonShowResourceNames.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonShowResourceNames.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowResourceNames.Image")));
            this.toolStripButtonShowResourceNames.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonShowResourceNames.Name = "toolStripButtonShowResourceNames";
            this.toolStripButtonShowResourceNames.Size = new System.Drawing.Size(112, 22);
            this.toolStripButtonShowResourceNames.Text = "Show Node Names";
            this.toolStripButtonShowResourceNames.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // toolStripButtonShowTimeFraction
            // 
            this.toolStripButtonShowTimeFraction.CheckOnClick = true;
            this.toolStripButtonShowTimeFraction.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonShowTimeFraction.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowTimeFraction.Image")));
            this.toolStripButtonShowTimeFraction.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonShowTimeFraction.Name = "toolStripButtonShowTimeFraction";
            this.toolStripButtonShowTimeFraction.Size = new System.Drawing.Size(104, 22);
            this.toolStripButtonShowTimeFraction.Text = "Time Fraction Off";
            this.toolStripButtonShowTimeFraction.Click += new System.EventHandler(this.toolStripButtonTimeFraction_Click);
            // 
            // toolStripButtonShowEvents
            // 
            this.toolStripButtonShowEvents.CheckOnClick = true;
            this.toolStripButtonShowEvents.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonShowEvents.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowEvents.Image")));
            this.toolStripButtonShowEvents.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonShowEvents.Name = "toolStripButtonShowEvents";
            this.toolStripButtonShowEvents.Size = new System.Drawing.Size(97, 22);
            this.toolStripButtonShowEvents.Text = "Show Events Off";
            this.toolStripButtonShowEvents.Click += new System.EventHandler(this.toolStripButtonShowEvents_Click);
            // 
            // toolStripButtonShowZeroWeightSessions
            // 
            this.toolStripButtonShowZeroWeightSessions.Checked = true;
            this.toolStripButtonShowZeroWeightSessions.CheckOnClick = true;
            this.toolStripButtonShowZeroWeightSessions.CheckState = System.Windows.Forms.CheckState.Checked;
            this.toolStripButtonShowZeroWeightSessions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripButtonShowZeroWeightSessions.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButtonShowZeroWeightSessions.Image")));
            this.toolStripButtonShowZeroWeightSessions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripButtonShowZeroWeightSessions.Name = "toolStripButtonShowZeroWeightSessions";
            this.toolStripButtonShowZeroWeightSessions.Size = new System.Drawing.Size(142, 22);
            this.toolStripButtonShowZeroWeightSessions.Text = "Zero Weight Sessions On";
            this.toolStripButtonShowZeroWeightSessions.Click += new System.EventHandler(this.toolStripButtonShowZeroWeightSessions_Click);
            // 
            // splitContainer
            // 
            this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer.Location = new System.Drawing.Point(0, 0);
            this.splitContainer.Name = "splitContainer";
            // 
            // splitContainer.Panel1
            // 
            this.splitContainer.Panel1.Controls.Add(this.stateHierarchyView);
            // 
            // splitContainer.Panel2
            // 
            this.splitContainer.Panel2.Controls.Add(this.graphView);
            this.splitContainer.Size = new System.Drawing.Size(755, 258);
            this.splitContainer.SplitterDistance = 251;
            this.splitContainer.TabIndex = 8;
            // 
            // stateHierarchyView
            // 
            this.stateHierarchyView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.stateHierarchyView.Location = new System.Drawing.Point(0, 0);
            this.stateHierarchyView.Name = "stateHierarchyView";
            this.stateHierarchyView.Padding = new System.Windows.Forms.Padding(0, 0, 0, 1);
            this.stateHierarchyView.Size = new System.Drawing.Size(251, 258);
            this.stateHierarchyView.TabIndex = 0;
            // 
            // graphView
            // 
            this.graphView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.graphView.HighlightActiveNodes = false;
            this.graphView.Location = new System.Drawing.Point(0, 0);
            this.graphView.Name = "graphView";
            this.graphView.Size = new System.Drawing.Size(500, 258);
            this.graphView.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 25);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.timeLineView);
            this.splitContainer1.Size = new System.Drawing.Size(755, 430);
            this.splitContainer1.SplitterDistance = 258;
            this.splitContainer1.TabIndex = 9;
            // 
            // timeLineView
            // 
            this.timeLineView.BackColor = System.Drawing.SystemColors.ControlLight;
            this.timeLineView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.timeLineView.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.timeLineView.Location = new System.Drawing.Point(0, 0);
            this.timeLineView.Name = "timeLineView";
            this.timeLineView.PlayRangeLeft = ((uint)(0u));
            this.timeLineView.PlayRangeRight = ((uint)(0u));
            this.timeLineView.ShowEvents = false;
            this.timeLineView.ShowResourceNames = false;
            this.timeLineView.ShowTimeFraction = false;
            this.timeLineView.ShowZeroWeightSessions = true;
            this.timeLineView.Size = new System.Drawing.Size(755, 168);
            this.timeLineView.TabIndex = 7;
            this.timeLineView.TimeLineEvent += new RENNOTIX.Editor.AnimationDebugger.View.TimeLineViewEventHandler(this.OnTimeLineEvent);
            // 
            // AnimationDebuggerMainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(755, 477);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.statusStrip);
            this.Name = "AnimationDebuggerMainWindow";
            this.Text = "Animation Debugger";
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.splitContainer.Panel1.ResumeLayout(false);
            this.splitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer)).EndInit();
            this.splitContainer.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelCurrentStatus;
        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton toolStripButtonPlayPause;
        private System.Windows.Forms.ToolStripButton toolStripButtonStop;
        private TimeLineView timeLineView;
        private System.Windows.Forms.SplitContainer splitContainer;
        private StateHierarchyView stateHierarchyView;
        private GraphView graphView;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowResourceNames;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowTimeFraction;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowZeroWeightSessions;
        private System.Windows.Forms.ToolStripButton toolStripButtonShowEvents;
    }
}
