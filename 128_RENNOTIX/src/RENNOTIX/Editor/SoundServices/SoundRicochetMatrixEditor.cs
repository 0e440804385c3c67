/*
 * Dockable window that hosts one SoundRicochetMatrixControl at a fixed 783 by 1056 size inside a
 * smaller 660 by 278 auto-scrolling area, so the grid scrolls rather than shrinks, and hands the
 * edited entity straight to that control.
 */
using System.ComponentModel;
using System.Windows.Forms;

using RENNOTIX.Tools.Editor.Model;

using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Editor.SoundServices
{
	public class SoundRicochetMatrixEditor : DockWindow
	{
		#region Variables
		private IContainer components = null;
		private SoundMatrixEditor.SoundRicochetMatrixControl soundRicochetMatrixControl;

		#endregion

		#region Methods
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            this.soundRicochetMatrixControl = new SoundMatrixEditor.SoundRicochetMatrixControl();
            this.SuspendLayout();
            // 
            // soundRicochetMatrixControl
            // 
            this.soundRicochetMatrixControl.AllowDrop = true;
            this.soundRicochetMatrixControl.Location = new System.Drawing.Point(3, 3);
            this.soundRicochetMatrixControl.MaximumSize = new System.Drawing.Size(783, 1056);
            this.soundRicochetMatrixControl.MinimumSize = new System.Drawing.Size(783, 1056);
            this.soundRicochetMatrixControl.Name = "soundRicochetMatrixControl";
            this.soundRicochetMatrixControl.Size = new System.Drawing.Size(783, 1056);
            this.soundRicochetMatrixControl.TabIndex = 0;
            // 
            // SoundRicochetMatrixEditor
            // 
            this.AutoScroll = true;
            this.Controls.Add(this.soundRicochetMatrixControl);
            this.Name = "SoundRicochetMatrixEditor";
            this.Size = new System.Drawing.Size(660, 278);
            this.Text = "Ricochet editor";
            this.ResumeLayout(false);

		}

		public SoundRicochetMatrixEditor()
		{
			InitializeComponent();
		}

		public void SetEntity(Entity entity)
		{
			soundRicochetMatrixControl.SetEntity(entity);
		}
		#endregion
	}
}
