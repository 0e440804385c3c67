/*
 * Hosts a ConversationScriptWriterView in a dockable window that can float or sit in the document
 * area. The constructor builds the view from the main form and conversation model and fills the
 * window with it. Closing the window notifies the view.
 */
using System;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.WinFormsUI.Docking;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.ConversationScriptWriterView
{
	public class ConversationScriptWriterDockedView : DockContent
	{
        private System.ComponentModel.IContainer components;

		private ConversationScriptWriterView view;

#region Windows Form Designer generated code
		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
this.SuspendLayout();
// 
// ConversationScriptWriterDockedView
// 
this.BackColor = System.Drawing.SystemColors.AppWorkspace;
this.ClientSize = new System.Drawing.Size(820, 732);
this.DockAreas = ((WinFormsUI.Docking.DockAreas)((WinFormsUI.Docking.DockAreas.Float | WinFormsUI.Docking.DockAreas.Document)));
this.MinimumSize = new System.Drawing.Size(836, 120);
this.Name = "ConversationScriptWriterDockedView";
this.TabText = "ConversationName";
this.Text = "ConversationName";
this.ResumeLayout(false);
}
#endregion

        public ConversationScriptWriterView View
        {
            get { return view; }
        }

		public ConversationScriptWriterDockedView(MainForm myParentForm, ConversationModel model)
		{
			InitializeComponent();
            view = new ConversationScriptWriterView(myParentForm, model);
			view.Parent = this;
			view.Dock = DockStyle.Fill;
		}

        protected override void OnClosed(EventArgs e)
        {
            // The view is notified first, before the base close handling runs and raises the
            // Closed event.
            view.OnClosed();
            base.OnClosed(e);
        }
    }
}
