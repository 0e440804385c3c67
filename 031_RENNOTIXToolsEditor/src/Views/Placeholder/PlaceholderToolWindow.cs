/*
 * A tool window showing a header label and a read-only multiline error box, for a view that failed
 * to load; callers fill both through ErrorHeader and ErrorText.
 */
using System.Windows.Forms;
using Xceed.DockingWindows;

namespace RENNOTIX.Tools.Editor.Views.Placeholder
{
    public class PlaceholderToolWindow : ToolWindow
    {
        private System.ComponentModel.IContainer components;
        private Label headerLabel;
        private TextBox errorTextBox;

        public PlaceholderToolWindow()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.headerLabel = new System.Windows.Forms.Label();
            this.errorTextBox = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // headerLabel
            // 
            this.headerLabel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.headerLabel.Location = new System.Drawing.Point( 3, 0 );
            this.headerLabel.Name = "headerLabel";
            this.headerLabel.Size = new System.Drawing.Size( 349, 23 );
            this.headerLabel.TabIndex = 0;
            this.headerLabel.Text = "Unable to load <key>:";
            // 
            // errorTextBox
            // 
            this.errorTextBox.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom )
            | System.Windows.Forms.AnchorStyles.Left )
            | System.Windows.Forms.AnchorStyles.Right ) ) );
            this.errorTextBox.Location = new System.Drawing.Point( 3, 26 );
            this.errorTextBox.Multiline = true;
            this.errorTextBox.Name = "errorTextBox";
            this.errorTextBox.ReadOnly = true;
            this.errorTextBox.Size = new System.Drawing.Size( 349, 186 );
            this.errorTextBox.TabIndex = 1;
            // 
            // PlaceholderToolWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add( this.errorTextBox );
            this.Controls.Add( this.headerLabel );
            this.Name = "PlaceholderToolWindow";
            this.Size = new System.Drawing.Size( 355, 215 );
            this.ResumeLayout( false );
            this.PerformLayout();

        }

        /// <summary>
        /// Reads and writes the header label's text directly, replacing the designer default.
        /// </summary>
        public string ErrorHeader
        {
            get
            {
                return this.headerLabel.Text;
            }
            set
            {
                this.headerLabel.Text = value;
            }
        }
        /// <summary>
        /// The text box is read-only for the user, but code can set its contents here.
        /// </summary>
        public string ErrorText
        {
            get
            {
                return this.errorTextBox.Text;
            }
            set
            {
                this.errorTextBox.Text = value;
            }
        }
    }
}
