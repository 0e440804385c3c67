/*
 * Dockable window that hosts one SoundPhysicsImpactMatrixControl at a fixed 783 by 1056 size
 * inside a smaller 660 by 278 auto-scrolling area, so the grid scrolls rather than shrinks, and
 * hands the edited entity straight to that control.
 */
using System.ComponentModel;
using System.Windows.Forms;

using RENNOTIX.Tools.Editor.Model;

using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Editor.SoundServices
{
	public class SoundPhysicsImpactMatrixEditor : DockWindow
	{
		#region Variables
		private IContainer components = null;
		private SoundMatrixEditor.SoundPhysicsImpactMatrixControl soundPhysicsImpactMatrixControl;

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
            this.soundPhysicsImpactMatrixControl = new SoundMatrixEditor.SoundPhysicsImpactMatrixControl();
            this.SuspendLayout();
            // 
            // soundPhysicsImpactMatrixControl
            // 
            this.soundPhysicsImpactMatrixControl.AllowDrop = true;
            this.soundPhysicsImpactMatrixControl.Location = new System.Drawing.Point(3, 3);
            this.soundPhysicsImpactMatrixControl.MaximumSize = new System.Drawing.Size(783, 1056);
            this.soundPhysicsImpactMatrixControl.MinimumSize = new System.Drawing.Size(783, 1056);
            this.soundPhysicsImpactMatrixControl.Name = "soundPhysicsImpactMatrixControl";
            this.soundPhysicsImpactMatrixControl.Size = new System.Drawing.Size(783, 1056);
            this.soundPhysicsImpactMatrixControl.TabIndex = 0;
            // 
            // SoundPhysicsImpactMatrixEditor
            // 
            this.AutoScroll = true;
            this.Controls.Add(this.soundPhysicsImpactMatrixControl);
            this.Name = "SoundPhysicsImpactMatrixEditor";
            this.Size = new System.Drawing.Size(660, 278);
            this.Text = "Physics impact matrix editor";
            this.ResumeLayout(false);

		}

		public SoundPhysicsImpactMatrixEditor()
		{
			InitializeComponent();
		}

		public void SetEntity(Entity entity)
		{
			soundPhysicsImpactMatrixControl.SetEntity(entity);
		}
		#endregion
	}
}
