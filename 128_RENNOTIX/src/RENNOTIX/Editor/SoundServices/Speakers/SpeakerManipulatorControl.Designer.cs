using System;

namespace RENNOTIX.Editor.SoundServices.Speakers {
	public class SpeakerManipulatorControl : System.Windows.Forms.UserControl {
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
			this.labelLFE = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.trackBar1 = new System.Windows.Forms.TrackBar();
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
			this.SuspendLayout();
			// 
			// labelLFE
			// 
			this.labelLFE.AutoSize = true;
			this.labelLFE.Location = new System.Drawing.Point(206, 152);
			this.labelLFE.Name = "labelLFE";
			this.labelLFE.Size = new System.Drawing.Size(22, 13);
			this.labelLFE.TabIndex = 5;
			this.labelLFE.Text = "0.0";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(202, 29);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(26, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "LFE";
			// 
			// trackBar1
			// 
			this.trackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.trackBar1.Location = new System.Drawing.Point(202, 45);
			this.trackBar1.Maximum = 100;
			this.trackBar1.Name = "trackBar1";
			this.trackBar1.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trackBar1.Size = new System.Drawing.Size(45, 107);
			this.trackBar1.TabIndex = 3;
			this.trackBar1.TickStyle = System.Windows.Forms.TickStyle.None;
			this.trackBar1.Value = 100;
			this.trackBar1.Scroll += new System.EventHandler(this.trackBar1_Scroll);
			// 
			// SpeakerManipulatorControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.labelLFE);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.trackBar1);
			this.DoubleBuffered = true;
			this.Name = "SpeakerManipulatorControl";
			this.Size = new System.Drawing.Size(250, 200);
			((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		private System.Windows.Forms.Label labelLFE;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TrackBar trackBar1;
		#endregion

		public event UpdateVolumesRowHandler OnVolumesRowUpdated;

		private bool isLeftCircleSelected = true;

		public SpeakerManipulatorControl() {
			this.InitializeComponent();

			this.propagateManipulatorToMatrix = false;

			this.sourceType = SoundSourceType.Stereo;

			this.speakerProps = new Surround71Properties();
			this.volumesL = new float[8];
			this.volumesR = new float[8];

			this.font = new System.Drawing.Font("Arial", 8);

			speakerImage = new System.Drawing.Bitmap(Properties.Resources.speaker_small);

			SpeakerManipulatorControl_Resize(this, null);


			this.Resize += new EventHandler(SpeakerManipulatorControl_Resize);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.SpeakerManipulatorControl_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.SpeakerManipulatorControl_MouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.SpeakerManipulatorControl_MouseUp);

			this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;


			this.RecomputeVolumes(true);
			this.propagateManipulatorToMatrix = true;

			LFEindex = Surround71Properties.GetIndexOf("LFE");

			validAreaRect = new System.Drawing.Rectangle(0, 0, 2 * areaRadius, 2 * areaRadius);
		}

		internal void setVolumes(int row, float[] volumes) {
			if ( row == 0 ) {
				volumesL = volumes;
			} else if ( row == 1 ) {
				volumesR = volumes;
			}
		}

		internal void SetDotPositionDirect(System.Drawing.PointF posF, bool dotControlsVolumes) {
			if ( this.sourceType == SoundSourceType.Mono ) {
				rectCircleL.Location = GetProperPositionFromUnitCircle(posF);
			} else if ( this.sourceType == SoundSourceType.Stereo ) {
				System.Drawing.PointF mirrored = new System.Drawing.PointF(-posF.X, posF.Y);

				rectCircleL.Location = GetProperPositionFromUnitCircle(posF);
				rectCircleR.Location = GetProperPositionFromUnitCircle(mirrored);
			}

			if ( dotControlsVolumes ) {
				this.RecomputeVolumes(true);
			}
		}

		internal void SetSubwoofer(float val) {
			this.trackBar1.Value = (int)(100 * val);
			this.labelLFE.Text = String.Format("{0:f2}", val);
			this.volumesL[this.LFEindex] = val;
			if ( this.IsStereo() ) {
				this.volumesR[this.LFEindex] = val;
			}
		}

		internal System.Drawing.PointF GetDotPosition() {
			return GetUnitCircleFromProperPosition(this.rectCircleL.Location);
		}

		internal void SetDotPositionFromPreset(RENNOTIX.Tools.G2Utility.SurroundOutputPreset preset) {
			System.Drawing.PointF pos = new System.Drawing.PointF(0, 0);
			if ( this.sourceType == SoundSourceType.Mono ) {
				switch ( preset ) {
					case RENNOTIX.Tools.G2Utility.SurroundOutputPreset.Centre:
						pos = new System.Drawing.PointF(0, 1);
						break;

					case RENNOTIX.Tools.G2Utility.SurroundOutputPreset.Surround51:
						pos = new System.Drawing.PointF(0, 0.5f);
						break;

					case RENNOTIX.Tools.G2Utility.SurroundOutputPreset.Surround71:
						pos = new System.Drawing.PointF(0, 0.75f);
						break;

					case RENNOTIX.Tools.G2Utility.SurroundOutputPreset.SurroundBroad51:
						pos = new System.Drawing.PointF(0, 0.75f);
						break;

					case RENNOTIX.Tools.G2Utility.SurroundOutputPreset.SurroundBroad71:
						pos = new System.Drawing.PointF(0, 0.2f);
						break;

					case RENNOTIX.Tools.G2Utility.SurroundOutputPreset.Headphone:
						pos = new System.Drawing.PointF(0, 0);
						break;

					default:
						break;
				}
			} else if ( this.sourceType == SoundSourceType.Stereo ) {
				switch ( preset ) {
					case RENNOTIX.Tools.G2Utility.SurroundOutputPreset.Surround51:
					case RENNOTIX.Tools.G2Utility.SurroundOutputPreset.Surround71:
						pos = speakerProps.GetPos(0);
						break;

					case RENNOTIX.Tools.G2Utility.SurroundOutputPreset.SurroundBroad71:
					case RENNOTIX.Tools.G2Utility.SurroundOutputPreset.Headphone:
						pos = new System.Drawing.PointF(-0.5f, 0);
						break;

					default:
						break;
				}


			}

			this.SetDotPositionDirect(pos, false);

			this.Invalidate();
		}

		internal void SetPropagateValue(bool b) {
			this.propagateManipulatorToMatrix = b;
		}

		bool IsMonoOrStereo() {
			return (sourceType == SoundSourceType.Mono) || (sourceType == SoundSourceType.Stereo);
		}

		bool IsStereo() {
			return (sourceType == SoundSourceType.Stereo);
		}

		private void trackBar1_Scroll(object sender, EventArgs e) {
			System.Windows.Forms.TrackBar trackBar = (System.Windows.Forms.TrackBar)sender;
			this.labelLFE.Text = String.Format("{0:f2}", ( (System.Windows.Forms.TrackBar)sender).Value / 100.0f);

			volumesL[this.LFEindex] = trackBar.Value / 100.0f;
			if ( this.propagateManipulatorToMatrix ) {
				if ( OnVolumesRowUpdated != null ) {
					OnVolumesRowUpdated(0, volumesL);
				}
			}

			if ( IsStereo() ) {
				volumesR[this.LFEindex] = trackBar.Value / 100.0f;
				if ( this.propagateManipulatorToMatrix ) {
					if ( OnVolumesRowUpdated != null ) {
						OnVolumesRowUpdated(1, volumesR);
					}
				}
			}
		}

		private void SpeakerManipulatorControl_Resize(object sender, EventArgs e) {
			this.areaRadius = this.Size.Height * 7 / 16;
			this.areaCenter = new System.Drawing.Point(leftOffset + areaRadius, areaRadius);

			this.rectCircleL = new System.Drawing.Rectangle(
				GetProperPositionFromUnitCircle(new System.Drawing.PointF(0, 0)),
				new System.Drawing.Size(speakerSize, speakerSize));
			this.rectCircleR = new System.Drawing.Rectangle(GetProperPositionFromUnitCircle(new System.Drawing.PointF(0, 0)),
				new System.Drawing.Size(speakerSize, speakerSize));
		}


		internal void SetSoundSourceType(SoundSourceType type) {
			this.sourceType = type;
			if ( type != SoundSourceType.Stereo ) {
				this.isLeftCircleSelected = true;
			}
			this.RecomputeVolumes(false);
			this.Invalidate();
		}

		private void RecomputeVolumes(bool sendValuesFurther) {
			if ( !this.IsMonoOrStereo() ) {
				return;
			}

			System.Drawing.PointF posL = GetUnitCircleFromProperPosition(rectCircleL.Location);

			this.speakerProps.RecomputeVolumes(posL, ref this.volumesL);
			if ( sendValuesFurther ) {
				if ( OnVolumesRowUpdated != null ) {
					OnVolumesRowUpdated(0, volumesL);
				}
			}

			if ( this.IsStereo() ) {
				System.Drawing.PointF posR = GetUnitCircleFromProperPosition(rectCircleR.Location);
				this.speakerProps.RecomputeVolumes(posR, ref this.volumesR);
				if ( sendValuesFurther ) {
					if ( OnVolumesRowUpdated != null ) {
						OnVolumesRowUpdated(1, volumesR);
					}
				}
			}
		}

		private bool isDragging;
		private System.Drawing.Rectangle rectCircleL;
		private System.Drawing.Rectangle rectCircleR;

		private void SpeakerManipulatorControl_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e) {
			if ( this.isDragging ) {

				isDragging = false;

				if ( !this.validAreaRect.Contains(rectCircleL.Location) ) {
					rectCircleL.Location = rememberOldCircleL;
					rectCircleR.Location = rememberOldCircleR;
				}

				this.SetDotPositionDirect(GetUnitCircleFromProperPosition(rectCircleL.Location), true);

				this.Invalidate();
			}
		}

		private void SpeakerManipulatorControl_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e) {
			if ( this.isDragging ) {
				if ( this.isLeftCircleSelected ) {
					rectCircleL.Location = e.Location - this.ptOffset;
					rectCircleR.Location = new System.Drawing.Point((2 * areaCenter.X - rectCircleL.Location.X),
						rectCircleL.Location.Y);
				} else {
					rectCircleR.Location = e.Location - this.ptOffset;
					rectCircleL.Location = new System.Drawing.Point((2 * areaCenter.X - rectCircleR.Location.X),
						rectCircleR.Location.Y);
				}
				this.RecomputeVolumes(false);
				this.Invalidate();
			}
		}

		System.Drawing.Point rememberOldCircleL;
		System.Drawing.Point rememberOldCircleR;

		private void SpeakerManipulatorControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e) {
			if ( !this.IsMonoOrStereo() ) {
				return;
			}

			if ( rectCircleL.Contains(e.Location) ) {
				this.rememberOldCircleL = new System.Drawing.Point(this.rectCircleL.Location.X, this.rectCircleL.Location.Y);
				this.rememberOldCircleR = new System.Drawing.Point(this.rectCircleR.Location.X, this.rectCircleR.Location.Y);

				this.isLeftCircleSelected = true;
				this.isDragging = true;
				this.ptOffset = new System.Drawing.Size(e.Location.X - rectCircleL.Location.X, e.Location.Y - rectCircleL.Y);

				trackBar1.Value = (int)(100 * this.volumesL[LFEindex]);
			} else if ( IsStereo() && rectCircleR.Contains(e.Location) ) {
				this.rememberOldCircleL = new System.Drawing.Point(this.rectCircleL.Location.X, this.rectCircleL.Location.Y);
				this.rememberOldCircleR = new System.Drawing.Point(this.rectCircleR.Location.X, this.rectCircleR.Location.Y);

				this.isLeftCircleSelected = false;
				this.isDragging = true;
				this.ptOffset = new System.Drawing.Size(e.Location.X - rectCircleR.Location.X, e.Location.Y - rectCircleR.Location.Y);

				trackBar1.Value = (int)(100 * this.volumesR[this.LFEindex]);
			}

			this.Invalidate();
		}

		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
			for ( int i = 0; i < 8; i++ ) {
				if ( !Surround71Properties.IsSubwoofer(i) ) {
					System.Drawing.PointF posF = this.speakerProps.GetPos(i);
					System.Drawing.Point pos = this.GetProperPositionFromUnitCircle(posF);

					if ( this.Enabled ) {
						e.Graphics.DrawImage(speakerImage, pos);
					} else {
						System.Windows.Forms.ControlPaint.DrawImageDisabled(e.Graphics, speakerImage, pos.X, pos.Y, this.BackColor);
					}

					if ( this.IsMonoOrStereo() ) {
						System.Drawing.Point displayPosL = pos + new System.Drawing.Size(0, speakerSize);
						string str = String.Format("{0:f2}", this.volumesL[i]);
						e.Graphics.DrawString(str, this.font, this.Enabled ? System.Drawing.Brushes.Blue : System.Drawing.Brushes.Gray, displayPosL);

						if ( this.IsStereo() ) {
							System.Drawing.Point displayPosR = displayPosL;
							displayPosR.Y += circleRadius;

							str = String.Format("{0:f2}", this.volumesR[i]);
							e.Graphics.DrawString(str, this.font, this.Enabled ? System.Drawing.Brushes.Red : System.Drawing.Brushes.Gray, displayPosR);
						}
					}
				}
			}

			if ( this.IsMonoOrStereo() ) {

				if ( this.IsStereo() ) {
					e.Graphics.FillEllipse(this.Enabled ? System.Drawing.Brushes.Red : System.Drawing.Brushes.DarkRed, rectCircleR);
				}
				e.Graphics.FillEllipse(this.Enabled ? System.Drawing.Brushes.Blue : System.Drawing.Brushes.DarkBlue, rectCircleL);
			}

		}

		private const int circleRadius = 10;
		private const int speakerSize = 20;

		private const int leftOffset = 2;

		private System.Drawing.Point GetProperPositionFromUnitCircle(System.Drawing.PointF posF) {
			return new System.Drawing.Point((int)(areaCenter.X + areaRadius * posF.X),
											(int)(areaCenter.Y - areaRadius * posF.Y));
		}

		private System.Drawing.PointF GetUnitCircleFromProperPosition(System.Drawing.Point pos) {
			return new System.Drawing.PointF((float)(pos.X - areaCenter.X) / areaRadius,
											-(float)(pos.Y - areaCenter.Y) / areaRadius);
		}

		private bool propagateManipulatorToMatrix;

		private SoundSourceType sourceType;
		private int areaRadius;
		private System.Drawing.Point areaCenter;

		private System.Drawing.Font font;

		private int LFEindex;

		private System.Drawing.Size ptOffset;

		private System.Drawing.Rectangle validAreaRect;

		public delegate void UpdateVolumesRowHandler(int row, float[] volumes);

		private Surround71Properties speakerProps;
		System.Drawing.Image speakerImage;

		private float[] volumesL;
		private float[] volumesR;
	}
}
