using System;
using System.ComponentModel;

using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Editor.AnimationDebugger.View
{
    partial class TimeLineView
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.eventMarkerControl = new RENNOTIX.ToolsBase.Controls.MarkerControl();
            this.requestMarkerControl = new RENNOTIX.ToolsBase.Controls.MarkerControl();
            this.timeLineControl = new RENNOTIX.ToolsBase.Controls.TimeLineControl();
            this.animTracksControl = new RENNOTIX.ToolsBase.Controls.AnimTracksControl();
            this.SuspendLayout();
            // 
            // eventMarkerControl
            // 
            this.eventMarkerControl.BackColor = System.Drawing.SystemColors.ControlLight;
            this.eventMarkerControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.eventMarkerControl.Location = new System.Drawing.Point(0, 40);
            this.eventMarkerControl.MarkerColor = System.Drawing.Color.LimeGreen;
            this.eventMarkerControl.Name = "eventMarkerControl";
            this.eventMarkerControl.RulerColor = System.Drawing.Color.DarkOliveGreen;
            this.eventMarkerControl.Size = new System.Drawing.Size(495, 14);
            this.eventMarkerControl.TabIndex = 3;
            this.eventMarkerControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseDown);
            this.eventMarkerControl.MouseEnter += new System.EventHandler(this.timeLineControl_MouseEnter);
            this.eventMarkerControl.MouseLeave += new System.EventHandler(this.timeLineControl_MouseLeave);
            this.eventMarkerControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseMove);
            this.eventMarkerControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseUp);
            // 
            // requestMarkerControl
            // 
            this.requestMarkerControl.BackColor = System.Drawing.SystemColors.ControlLight;
            this.requestMarkerControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.requestMarkerControl.Location = new System.Drawing.Point(0, 26);
            this.requestMarkerControl.MarkerColor = System.Drawing.Color.MediumOrchid;
            this.requestMarkerControl.Name = "requestMarkerControl";
            this.requestMarkerControl.RulerColor = System.Drawing.Color.DarkOliveGreen;
            this.requestMarkerControl.Size = new System.Drawing.Size(495, 14);
            this.requestMarkerControl.TabIndex = 2;
            this.requestMarkerControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseDown);
            this.requestMarkerControl.MouseEnter += new System.EventHandler(this.timeLineControl_MouseEnter);
            this.requestMarkerControl.MouseLeave += new System.EventHandler(this.timeLineControl_MouseLeave);
            this.requestMarkerControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseMove);
            this.requestMarkerControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseUp);
            // 
            // timeLineControl
            // 
            this.timeLineControl.BackColor = System.Drawing.Color.WhiteSmoke;
            this.timeLineControl.CursorColor = System.Drawing.Color.DarkOrange;
            this.timeLineControl.CursorPosition = 1.5D;
            this.timeLineControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.timeLineControl.ForeColor = System.Drawing.Color.Black;
            this.timeLineControl.Location = new System.Drawing.Point(0, 0);
            this.timeLineControl.Name = "timeLineControl";
            this.timeLineControl.PlayRangeColor = System.Drawing.Color.FromArgb(((int)(((byte)(172)))), ((int)(((byte)(219)))), ((int)(((byte)(76)))));
            this.timeLineControl.PlayRangeEdgeColor = System.Drawing.Color.DarkOliveGreen;
            this.timeLineControl.PlayRangeRight = 2D;
            this.timeLineControl.RulerColor = System.Drawing.Color.DarkOliveGreen;
            this.timeLineControl.Size = new System.Drawing.Size(495, 26);
            this.timeLineControl.TabIndex = 1;
            this.timeLineControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseDown);
            this.timeLineControl.MouseEnter += new System.EventHandler(this.timeLineControl_MouseEnter);
            this.timeLineControl.MouseLeave += new System.EventHandler(this.timeLineControl_MouseLeave);
            this.timeLineControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseMove);
            this.timeLineControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseUp);
            // 
            // animTracksControl
            // 
            this.animTracksControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.animTracksControl.CursorPosition = 0D;
            this.animTracksControl.Location = new System.Drawing.Point(0, 54);
            this.animTracksControl.Name = "animTracksControl";
            this.animTracksControl.ShowCursor = false;
            this.animTracksControl.Size = new System.Drawing.Size(495, 146);
            this.animTracksControl.TabIndex = 4;
            this.animTracksControl.MouseDown += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseDown);
            this.animTracksControl.MouseEnter += new System.EventHandler(this.timeLineControl_MouseEnter);
            this.animTracksControl.MouseLeave += new System.EventHandler(this.timeLineControl_MouseLeave);
            this.animTracksControl.MouseMove += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseMove);
            this.animTracksControl.MouseUp += new System.Windows.Forms.MouseEventHandler(this.timeLineControl_MouseUp);
            // 
            // TimeLineView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.animTracksControl);
            this.Controls.Add(this.eventMarkerControl);
            this.Controls.Add(this.requestMarkerControl);
            this.Controls.Add(this.timeLineControl);
            this.DoubleBuffered = true;
            this.Name = "TimeLineView";
            this.Size = new System.Drawing.Size(495, 200);
            this.ResumeLayout(false);

        }

        #endregion

        private RENNOTIX.ToolsBase.Controls.TimeLineControl timeLineControl;
        private RENNOTIX.ToolsBase.Controls.MarkerControl requestMarkerControl;
        private RENNOTIX.ToolsBase.Controls.MarkerControl eventMarkerControl;
        private RENNOTIX.ToolsBase.Controls.AnimTracksControl animTracksControl;

        [Category("Markers")]
        [DefaultValue(typeof(bool), "false")]
        [Description("The cursor position in seconds.")]
        public bool ShowCursor
        {
            get { return timeLineControl.ShowCursor; }
            set
            {
                timeLineControl.ShowCursor = value;
                animTracksControl.ShowCursor = value;
            }
        }

        [Category("Markers")]
        [DefaultValue(typeof(bool), "false")]
        [Description("Follow cursor.")]
        public bool FollowCursor
        {
            get { return timeLineControl.FollowCursor; }
            set { timeLineControl.FollowCursor = value; }
        }

        [Category("Markers")]
        [DefaultValue(typeof(double), "0")]
        [Description("The cursor position in seconds.")]
        public double CursorPosition
        {
            get { return timeLineControl.CursorPosition; }
            set
            {
                timeLineControl.CursorPosition = value;
                animTracksControl.CursorPosition = value;
                requestMarkerControl.TimelineOffset = timeLineControl.TimelineOffset;
                eventMarkerControl.TimelineOffset = timeLineControl.TimelineOffset;
                animTracksControl.TimelineOffset = timeLineControl.TimelineOffset;
            }
        }

        [Category("Markers")]
        [DefaultValue(typeof(double), "0")]
        [Description("The left edge of the play range in seconds.")]
        public UInt32 PlayRangeLeft
        {
            get { return (UInt32)(timeLineControl.PlayRangeLeft * 1000); }
            set
            {
                timeLineControl.PlayRangeLeft = value / 1000.0;
                ClipEventsAndRequestToRecordingWindow();
                animTracksControl.ClipToPlayRange(value);
            }
        }

        [Category("Markers")]
        [DefaultValue(typeof(double), "0")]
        [Description("The right edge of the play range in seconds.")]
        public UInt32 PlayRangeRight
        {
            get { return (UInt32)(timeLineControl.PlayRangeRight * 1000); }
            set { timeLineControl.PlayRangeRight = value / 1000.0; }
        }

        public Boolean ShowResourceNames
        {
            get { return animTracksControl.ShowResourceNames; }
            set { animTracksControl.ShowResourceNames = value; }
        }

        public Boolean ShowTimeFraction
        {
            get { return animTracksControl.ShowTimeFraction; }
            set { animTracksControl.ShowTimeFraction = value; }
        }

        public Boolean ShowEvents
        {
            get { return animTracksControl.ShowEvents; }
            set { animTracksControl.ShowEvents = value; }
        }

        public Boolean ShowZeroWeightSessions
        {
            get { return animTracksControl.ShowZeroWeightSessions; }
            set { animTracksControl.ShowZeroWeightSessions = value; }
        }

        private Boolean _inPlayMode;
        public Boolean InPlayMode
        {
            get { return _inPlayMode; }
            internal set
            {
                _inPlayMode = value;
                Enabled = value;

                if (!_inPlayMode)
                {
                    timeLineControl.ClearMarkers();
                }
            }
        }
    }
}
