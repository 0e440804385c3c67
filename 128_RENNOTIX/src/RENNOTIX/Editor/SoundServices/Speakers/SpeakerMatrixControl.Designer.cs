using System;

namespace RENNOTIX.Editor.SoundServices.Speakers {
	public class SpeakerMatrixControl : System.Windows.Forms.UserControl {
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if ( disposing && (components != null) ) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer generated code

		private void InitializeComponent() {
			this.SuspendLayout();
			// 
			// SpeakerMatrixControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.DoubleBuffered = true;
			this.Name = "SpeakerMatrixControl";
			this.Size = new System.Drawing.Size(0, 0);
			this.ResumeLayout(false);

		}
		#endregion

		private const int rowWidth = 50;
		private const int rowHeight = 20;

		private bool isSpeakerMatrixCreated;
		private bool propagateToEngine;

		private System.Collections.Generic.IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> savedEntities;
		private string savedPropertyName;

		private RENNOTIX.Tools.G2Utility.SpeakerLevels savedInitSpeakerLevels;
		private RENNOTIX.Tools.G2Utility.SpeakerLevels speakerLevels;

		private SoundSourceType sourceType;

		private System.Drawing.Font plainFont;
		private System.Drawing.Font boldFont;

		private System.Windows.Forms.NumericUpDown[,] numericControls;

		public SpeakerMatrixControl(RENNOTIX.Tools.G2Utility.SpeakerLevels speakers, int leftMargin) {
			this.InitializeComponent();

			this.speakerLevels = speakers;
			this.sourceType = SoundSourceType.Unknown;
			this.savedInitSpeakerLevels = new RENNOTIX.Tools.G2Utility.SpeakerLevels();

			System.Windows.Forms.Label lbl;

			lbl = new System.Windows.Forms.Label();
			lbl.Location = new System.Drawing.Point(leftMargin, 0);
			lbl.Size = new System.Drawing.Size(400, rowHeight);
			lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

			lbl.Text = "Speakers";
			lbl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.Controls.Add(lbl);

			for ( int i = 0; i < 8; i++ ) {
				lbl = new System.Windows.Forms.Label();
				lbl.Text = Surround71Properties.GetNameAt(i);
				lbl.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
				lbl.Location = new System.Drawing.Point(leftMargin + i * rowWidth - rowHeight, 1 * rowHeight);
				lbl.Size = new System.Drawing.Size(leftMargin, rowHeight);

				this.Controls.Add(lbl);
			}

			for ( int i = 0; i < 8; i++ ) {
				lbl = new System.Windows.Forms.Label();
				lbl.Text = String.Format("Channel {0}", i);
				lbl.Location = new System.Drawing.Point(0, 40 + i * rowHeight);
				lbl.Size = new System.Drawing.Size(leftMargin, rowHeight);

				this.Controls.Add(lbl);
			}

			this.propagateToEngine = false;
			numericControls = new System.Windows.Forms.NumericUpDown[8, 8];
			for ( int i = 0; i < 8; i++ ) {
				for ( int j = 0; j < 8; j++ ) {
					this.numericControls[i, j] = new System.Windows.Forms.NumericUpDown();
					System.Windows.Forms.NumericUpDown nudc = this.numericControls[i, j];
					nudc.Value = 0;
					nudc.Maximum = 1;
					nudc.Minimum = 0;
					nudc.Increment = (decimal)0.05;
					nudc.DecimalPlaces = 2;

					nudc.Location = new System.Drawing.Point(leftMargin + i * rowWidth, (j + 2) * rowHeight);
					nudc.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;

					nudc.Size = new System.Drawing.Size(rowWidth, rowHeight);

					nudc.Tag = RENNOTIX.Tools.G2Utility.SpeakerLevels.GetFlatIndex(i, j);


					nudc.ValueChanged += new System.EventHandler(this.numericUpDown1_ValueChanged);

					this.Controls.Add(nudc);
				}
			}

			this.plainFont = new System.Drawing.Font(numericControls[0, 0].Font, System.Drawing.FontStyle.Regular);
			this.boldFont = new System.Drawing.Font(numericControls[0, 0].Font, System.Drawing.FontStyle.Bold);

			this.propagateToEngine = true;
			this.isSpeakerMatrixCreated = false;
		}

		internal void SetSourceType(SoundSourceType s) {
			this.sourceType = s;
		}

		internal void SetSavedEntities(System.Collections.Generic.IEnumerable<RENNOTIX.Tools.Editor.Model.Entity> entities) {
			this.savedEntities = entities;
		}

		internal void SetPropertyName(string propName) {
			this.savedPropertyName = propName;
		}

		internal void SetSpeakers(RENNOTIX.Tools.G2Utility.SpeakerLevels speakers) {
			this.speakerLevels = speakers;

			if ( this.propagateToEngine ) {
				this.UpdateSpeakers();
			}
		}

		internal void MemorizeMatrix() {
			for ( int i = 0; i < 8; i++ ) {
				for ( int j = 0; j < 8; j++ ) {
					float val = this.speakerLevels.GetValueFromCell(i, j);
					this.numericControls[i, j].Value = (decimal)val;
					this.savedInitSpeakerLevels.SetValueInCell(i, j, val);
				}
			}
		}
		internal void Restore() {
			for ( int i = 0; i < 8; i++ ) {
				for ( int j = 0; j < 8; j++ ) {
					float val = this.savedInitSpeakerLevels.GetValueFromCell(i, j);
					this.numericControls[i, j].Value = (decimal)val;

					this.speakerLevels.SetValueInCell(i, j, val);
				}
			}

			if ( this.propagateToEngine && isSpeakerMatrixCreated ) {
				this.UpdateSpeakers();
			}
		}

		public void numericUpDown1_ValueChanged(object sender, EventArgs e) {
			if ( sender is System.Windows.Forms.NumericUpDown ) {
				System.Windows.Forms.NumericUpDown nud = ( sender as System.Windows.Forms.NumericUpDown );
				int x, y;
				RENNOTIX.Tools.G2Utility.SpeakerLevels.GetXY((int)nud.Tag, out x, out y);

				this.speakerLevels.SetValueInCell(x, y, (float)nud.Value);

				if ( ( nud.Value > (decimal)0.05f ) && y < (int)( this.sourceType ) ) {
					nud.Font = boldFont;
				} else {
					nud.Font = plainFont;
				}
			}

			if ( this.propagateToEngine ) {
				this.UpdateSpeakers();
			}
		}

		internal void UpdateVolumesRow(int row, float[] volumes) {
			for ( int i = 0; i < 8; i++ ) {
				this.numericControls[i, row].Value = (decimal)volumes[i];
			}
			if ( this.propagateToEngine ) {
				this.UpdateSpeakers();
			}
		}

		internal void SetSubwoofer(SoundSourceType sourceType, decimal val) {
			int LFEindex = Surround71Properties.GetIndexOf("LFE");
			this.numericControls[LFEindex, 0].Value = val;
			if ( sourceType == SoundSourceType.Stereo ) {
				this.numericControls[LFEindex, 1].Value = val;
			}
		}

		internal float GetSubwoofer() {
			int LFEindex = Surround71Properties.GetIndexOf("LFE");
			return (float)(this.numericControls[LFEindex, 0].Value);
		}

		internal void SetPropagateValue(bool b) {
			this.propagateToEngine = b;
		}

		private void UpdateSpeakers() {
			this.isSpeakerMatrixCreated = true;

			RENNOTIX.Tools.CommandSystem.CommandManager.BeginCommand("Speaker Level Matrix changed");

			foreach ( RENNOTIX.Tools.Editor.Model.Entity ent in this.savedEntities ) {
				bool bh = true;
				RENNOTIX.Editor.EntityCommands.CoreEntityCommands.SetProperty(ent, "m_bMatrixModified", bh);
				RENNOTIX.Editor.EntityCommands.CoreEntityCommands.SetProperty(ent, this.savedPropertyName, this.speakerLevels);
			}

			RENNOTIX.Tools.CommandSystem.CommandManager.EndCommand();
		}
	}
}
