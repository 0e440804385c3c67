namespace RENNOTIX.Tools.ColorSelector
{
   partial class ScreenPanel
   {
      #region Component Designer generated code

      /// <summary> 
      /// Required method for Designer support - do not modify 
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this.screenImagePanel = new RENNOTIX.Tools.ColorSelector.ScreenImagePanel();
         this.magnifierControl = new MagnifierControl.MagnifierControl();
         this.rgbColorSpace = new RENNOTIX.Tools.ColorSelector.RgbColorSpace();
         this.hsbColorSpace = new RENNOTIX.Tools.ColorSelector.HsbColorSpace();
         this.picZoomedImage = new System.Windows.Forms.PictureBox();
         this.lblSelectedColor = new System.Windows.Forms.Label();
         this.hexTextBox = new RENNOTIX.Tools.ColorSelector.HexTextBox();
         this.hexLabel = new System.Windows.Forms.Label();
         this.SuspendLayout();
         // 
         // screenImagePanel
         // 
         this.screenImagePanel.BackColor = System.Drawing.Color.Gray;
         this.screenImagePanel.Location = new System.Drawing.Point(12, 12);
         this.screenImagePanel.Name = "screenImagePanel";
         this.screenImagePanel.Size = new System.Drawing.Size(301, 261);
         this.screenImagePanel.TabIndex = 0;
         // 
         // magnifierControl
         // 
         this.magnifierControl.Location = new System.Drawing.Point(320, 4);
         this.magnifierControl.Name = "magnifierControl";
         this.magnifierControl.Size = new System.Drawing.Size(64, 196);
         this.magnifierControl.TabIndex = 1;
         // 
         // rgbColorSpace
         // 
         this.rgbColorSpace.DisplayRadioButtons = false;
         this.rgbColorSpace.Location = new System.Drawing.Point(373, 157);
         this.rgbColorSpace.Name = "rgbColorSpace";
         this.rgbColorSpace.ReadOnly = true;
         this.rgbColorSpace.Size = new System.Drawing.Size(96, 96);
         this.rgbColorSpace.TabIndex = 0;
         // 
         // hsbColorSpace
         // 
         this.hsbColorSpace.DisplayRadioButtons = false;
         this.hsbColorSpace.Location = new System.Drawing.Point(445, 157);
         this.hsbColorSpace.Name = "hsbColorSpace";
         this.hsbColorSpace.ReadOnly = true;
         this.hsbColorSpace.Size = new System.Drawing.Size(104, 96);
         this.hsbColorSpace.TabIndex = 6;
         // 
         // picZoomedImage
         // 
         this.picZoomedImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.picZoomedImage.Location = new System.Drawing.Point(394, 17);
         this.picZoomedImage.Name = "picZoomedImage";
         this.picZoomedImage.Size = new System.Drawing.Size(159, 133);
         this.picZoomedImage.TabIndex = 2;
         this.picZoomedImage.TabStop = false;
         this.picZoomedImage.MouseUp += new System.Windows.Forms.MouseEventHandler(this.picZoomedImage_MouseUp);
         this.picZoomedImage.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picZoomedImage_MouseMove);
         this.picZoomedImage.MouseDown += new System.Windows.Forms.MouseEventHandler(this.picZoomedImage_MouseDown);
         // 
         // lblSelectedColor
         // 
         this.lblSelectedColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.lblSelectedColor.Location = new System.Drawing.Point(341, 181);
         this.lblSelectedColor.Name = "lblSelectedColor";
         this.lblSelectedColor.Size = new System.Drawing.Size(48, 48);
         this.lblSelectedColor.TabIndex = 0;
         // 
         // hexTextBox
         // 
         this.hexTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
         this.hexTextBox.Location = new System.Drawing.Point(464, 245);
         this.hexTextBox.MaxLength = 6;
         this.hexTextBox.Name = "hexTextBox";
         this.hexTextBox.ReadOnly = true;
         this.hexTextBox.Size = new System.Drawing.Size(55, 20);
         this.hexTextBox.TabIndex = 51;
         this.hexTextBox.Text = "";
         // 
         // hexLabel
         // 
         this.hexLabel.Location = new System.Drawing.Point(432, 249);
         this.hexLabel.Name = "hexLabel";
         this.hexLabel.Size = new System.Drawing.Size(31, 20);
         this.hexLabel.TabIndex = 50;
         this.hexLabel.Text = "HEX:";
         this.hexLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // ScreenPanel
         // 
         this.Controls.Add(this.hexTextBox);
         this.Controls.Add(this.hexLabel);
         this.Controls.Add(this.lblSelectedColor);
         this.Controls.Add(this.rgbColorSpace);
         this.Controls.Add(this.picZoomedImage);
         this.Controls.Add(this.magnifierControl);
         this.Controls.Add(this.screenImagePanel);
         this.Controls.Add(this.hsbColorSpace);
         this.Name = "ScreenPanel";
         this.Size = new System.Drawing.Size(570, 286);
         this.ResumeLayout(false);
      }

      #endregion
   }
}
