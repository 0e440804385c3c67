namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
  partial class ArrayEditorControl
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose( bool disposing )
    {
      if( disposing && ( components != null ) )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( ArrayEditorControl ) );
      this.addButton = new TelmeVex.NxButton();
      this.label1 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // addButton
      // 
      this.addButton.CustomColors = new TelmeVex.NxButtonColors( new TelmeVex.NxColorPair( System.Drawing.SystemColors.Control, System.Drawing.Color.Black ), new TelmeVex.NxColorPair( System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 255 ) ) ) ), ( (int)( ( (byte)( 255 ) ) ) ) ), System.Drawing.Color.Black ), new TelmeVex.NxColorPair( System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 175 ) ) ) ), ( (int)( ( (byte)( 173 ) ) ) ), ( (int)( ( (byte)( 169 ) ) ) ) ), System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 80 ) ) ) ), ( (int)( ( (byte)( 0 ) ) ) ), ( (int)( ( (byte)( 0 ) ) ) ), ( (int)( ( (byte)( 0 ) ) ) ) ) ), new TelmeVex.NxColorPair( System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 176 ) ) ) ), ( (int)( ( (byte)( 165 ) ) ) ), ( (int)( ( (byte)( 146 ) ) ) ) ), System.Drawing.Color.Black ), new TelmeVex.NxColorPair( System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 216 ) ) ) ), ( (int)( ( (byte)( 211 ) ) ) ), ( (int)( ( (byte)( 202 ) ) ) ) ), System.Drawing.Color.Black ), new TelmeVex.NxColorPair( System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 164 ) ) ) ), ( (int)( ( (byte)( 161 ) ) ) ), ( (int)( ( (byte)( 155 ) ) ) ) ), System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 80 ) ) ) ), ( (int)( ( (byte)( 0 ) ) ) ), ( (int)( ( (byte)( 0 ) ) ) ), ( (int)( ( (byte)( 0 ) ) ) ) ) ) );
      this.addButton.Dock = System.Windows.Forms.DockStyle.Right;
      this.addButton.Image.Image = ( (System.Drawing.Image)( resources.GetObject( "addButton.Image.Image" ) ) );
      this.addButton.Location = new System.Drawing.Point( 132, 0 );
      this.addButton.Name = "addButton";
      this.addButton.Rounding = 0;
      this.addButton.Size = new System.Drawing.Size( 18, 18 );
      this.addButton.Style = TelmeVex.TelmeVextyle.Flat;
      this.addButton.TabIndex = 5;
      this.addButton.TabStop = false;
      this.addButton.Click += new System.EventHandler( this.addButton_Click );
      // 
      // label1
      // 
      this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.label1.Location = new System.Drawing.Point( 0, 0 );
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size( 132, 18 );
      this.label1.TabIndex = 6;
      this.label1.AutoSize = false;
      this.label1.Text = "0 items";
      // 
      // ArrayEditorControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.Controls.Add( this.label1 );
      this.Controls.Add( this.addButton );
      this.ForeColor = System.Drawing.SystemColors.WindowText;
      this.Name = "ArrayEditorControl";
      this.Size = new System.Drawing.Size( 150, 18 );
      this.ResumeLayout( false );

    }

    #endregion

    private TelmeVex.NxButton addButton;
    private System.Windows.Forms.Label label1;
  }
}
