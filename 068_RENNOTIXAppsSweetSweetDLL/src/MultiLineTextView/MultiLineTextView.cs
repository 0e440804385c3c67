/*
 * A Windows Forms dialog that shows long, read-only, unwrapped text in a scrollable box, with an
 * optional label above it and buttons below. The constructor builds the controls first and then
 * sets the title, body and label. That order matters because the label setter lays out the text
 * box from the OK button's position. The static Show opens the dialog modally. OK closes it with
 * DialogResult.OK, and the second button, hidden unless a caller shows it through OtherButton,
 * closes it with No.
 */
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.MultiLineTextView
{
	/// <summary>
	/// A dialog that displays text contorted into lines.
	/// 
	/// This is to get around the lame 2048 character limit that .NET
	/// throws at you, and because I lost the magic spell sorcery
	/// to get the native Windows message box to let me see
	/// longer text.
	/// </summary>
	public class MultiLineTextView : Form
	{
		#region Constructor / Destructor

		public MultiLineTextView( string message, string title, string introLabelText=null )
		{
			InitializeComponent();
			this.Text = title;
			BodyText = message;
			IntroLabelText = introLabelText;
			// Hidden by default; callers can make it visible through OtherButton.
			this.otherButton.Visible = false;
		}

		public MultiLineTextView()
			: this( "MultiLineTextView", "No message.", null ) { }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( null != components ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion Constructor / Destructor

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.okButton = new Button();
			this.mainTextBox = new TextBox();
			this.otherButton = new Button();
			this.introText = new Label();
			this.SuspendLayout();
			// 
			// okButton
			// 
			this.okButton.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
			this.okButton.Location = new Point( 745, 410 );
			this.okButton.Name = "okButton";
			this.okButton.Size = new Size( 75, 23 );
			this.okButton.TabIndex = 0;
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			this.okButton.Click += new System.EventHandler( this.okButton_Click );
			// 
			// mainTextBox
			// 
			this.mainTextBox.Anchor = ( (AnchorStyles)( ( ( ( AnchorStyles.Top | AnchorStyles.Bottom )
									| AnchorStyles.Left )
									| AnchorStyles.Right ) ) );
			this.mainTextBox.BackColor = System.Drawing.Color.White;
			this.mainTextBox.BorderStyle = BorderStyle.FixedSingle;
			this.mainTextBox.Location = new Point( 12, 29 );
			this.mainTextBox.Multiline = true;
			this.mainTextBox.Name = "mainTextBox";
			this.mainTextBox.ReadOnly = true;
			this.mainTextBox.ScrollBars = ScrollBars.Both;
			this.mainTextBox.Size = new Size( 808, 375 );
			this.mainTextBox.TabIndex = 1;
			this.mainTextBox.WordWrap = false;
			// 
			// otherButton
			// 
			this.otherButton.Anchor = ( (AnchorStyles)( ( AnchorStyles.Bottom | AnchorStyles.Right ) ) );
			this.otherButton.Location = new Point( 664, 410 );
			this.otherButton.Name = "otherButton";
			this.otherButton.Size = new Size( 75, 23 );
			this.otherButton.TabIndex = 3;
			this.otherButton.Text = "otherButton";
			this.otherButton.UseVisualStyleBackColor = true;
			this.otherButton.Click += new System.EventHandler( this.otherButton_Click );
			// 
			// introText
			// 
			this.introText.AutoSize = true;
			this.introText.Location = new Point( 12, 13 );
			this.introText.Name = "introText";
			this.introText.Size = new Size( 74, 13 );
			this.introText.TabIndex = 4;
			this.introText.Text = "introTextLabel";
			// 
			// MultiLineTextView
			// 
			this.AcceptButton = this.okButton;
			this.AutoScaleDimensions = new SizeF( 6F, 13F );
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size( 832, 445 );
			this.Controls.Add( this.introText );
			this.Controls.Add( this.otherButton );
			this.Controls.Add( this.mainTextBox );
			this.Controls.Add( this.okButton );
			this.MinimizeBox = false;
			this.Name = "MultiLineTextView";
			this.ShowIcon = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "MultiLineTextView";
			this.TopMost = true;
			this.ResumeLayout( false );
			this.PerformLayout();

		}
		#endregion

		#region Public Properties

		public Button OkButton { get { return this.okButton; } }
		public Button OtherButton { get { return this.otherButton; } }

		public Font BodyFont
		{
			get { return this.mainTextBox.Font; }
			set { this.mainTextBox.Font = value; }
		}

		/// <summary>
		/// Get/set the displayed text contents
		/// </summary>
		public string BodyText
		{
			get { return this.mainTextBox.Text; }
			set
			{
				// Turns each lone \n (one not preceded by \r) into \r\n so the multiline TextBox
				// breaks lines, so "a\nb\r\nc" becomes "a\r\nb\r\nc"; a null value makes
				// Regex.Replace throw.
				string text = Regex.Replace( value, @"(?<!\r)\n", "\r\n" );

				this.mainTextBox.Text = text;
			}
		}

		/// <summary>
		/// Get/set the intro label text, which appears above the textbox.
		/// Send <i>null</i> to hide it completely.
		/// </summary>
		public string IntroLabelText
		{
			get { return this.introText.Text; }
			set
			{
				// The text box ends 6 pixels above the OK button, which is at 404 with the
				// designer layout, where the button top is 410.
				int labelBottom = this.OkButton.Top - 6;
				if( null == value )
				{
					this.introText.Visible = false;

					// With no label, the text box moves up to the label's spot, giving a height of
					// 404-13=391.
					int top = 13;
					this.mainTextBox.Top = top;
					this.mainTextBox.Height = labelBottom - top;
				}
				else
				{
					this.introText.AutoSize = true;
					// Bounds the auto-sized label so long intro text wraps instead of running past
					// the form or the buttons.
					this.introText.MaximumSize = new Size( Width - 48, labelBottom - 24 );
					this.introText.Text = value;
					this.introText.Visible = true;
					// The text box starts 3 pixels below the label, so a 13-pixel label gives a
					// top of 29, matching the designer layout.
					int top = 13 + this.introText.Size.Height + 3;
					this.mainTextBox.Top = top;
					this.mainTextBox.Height = labelBottom - top;
				}
			}
		}

		#endregion Public Properties

		#region Static Methods

		public static DialogResult Show( string message, string title, string introLabelText = null )
		{
			var mltv = new MultiLineTextView( message, title, introLabelText );
			// Returns the result set by the closing button, or Cancel if the window is closed
			// another way.
			return mltv.ShowDialog();
		}

		#endregion Static Methods

		void okButton_Click( object sender, System.EventArgs e )
		{
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		void otherButton_Click( object sender, System.EventArgs e )
		{
			this.DialogResult = DialogResult.No;
			this.Close();
		}

		#region Private Member Variables

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.TextBox mainTextBox;
		private System.Windows.Forms.Button otherButton;
		private System.Windows.Forms.Label introText;

		#endregion Private Member Variables
	}
}
