/*
 * A single row of checkboxes chooses which color channels of a group are exported: a master RGB
 * box, red, green, blue and alpha boxes, and a label that carries the control's Text. The master
 * and the three color boxes mirror each other through paired handlers. Each handler detaches the
 * other side's handler while it writes, so one click cannot bounce back and forth. Every actual
 * change to a single box is forwarded through the CheckedChanged event, carrying the box that
 * changed, while ChannelString and the four Checked properties expose the current selection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TextureMonger
{
    /// <summary>
    /// This control specifies how a channel should be exported.
    /// </summary>
    public class ChannelSelectControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private ColorCheckbox redCheckBox;
        private ColorCheckbox greenCheckBox;
        private ColorCheckbox blueCheckBox;
        private ColorCheckbox alphaCheckBox;
        private Label nameLabel;
        private CheckBox rgbCheckBox;
        private ToolTip channelToolTip;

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
            this.components = new System.ComponentModel.Container();
            this.redCheckBox = new ColorCheckbox();
            this.greenCheckBox = new ColorCheckbox();
            this.blueCheckBox = new ColorCheckbox();
            this.alphaCheckBox = new ColorCheckbox();
            this.nameLabel = new System.Windows.Forms.Label();
            this.rgbCheckBox = new System.Windows.Forms.CheckBox();
            this.channelToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // redCheckBox
            // 
            this.redCheckBox.AutoSize = true;
            this.redCheckBox.Location = new System.Drawing.Point(15, 3);
            this.redCheckBox.Name = "redCheckBox";
            this.redCheckBox.OutlineColor = System.Drawing.Color.Red;
            this.redCheckBox.Size = new System.Drawing.Size(15, 14);
            this.redCheckBox.TabIndex = 0;
            this.channelToolTip.SetToolTip(this.redCheckBox, "Use Red Channel");
            this.redCheckBox.UseVisualStyleBackColor = false;
            this.redCheckBox.CheckedChanged += new System.EventHandler(this.colorCheckBox_CheckedChanged);
            // 
            // greenCheckBox
            // 
            this.greenCheckBox.AutoSize = true;
            this.greenCheckBox.Location = new System.Drawing.Point(30, 3);
            this.greenCheckBox.Name = "greenCheckBox";
            this.greenCheckBox.OutlineColor = System.Drawing.Color.Lime;
            this.greenCheckBox.Size = new System.Drawing.Size(15, 14);
            this.greenCheckBox.TabIndex = 1;
            this.channelToolTip.SetToolTip(this.greenCheckBox, "Use Green Channel");
            this.greenCheckBox.UseVisualStyleBackColor = false;
            this.greenCheckBox.CheckedChanged += new System.EventHandler(this.colorCheckBox_CheckedChanged);
            // 
            // blueCheckBox
            // 
            this.blueCheckBox.AutoSize = true;
            this.blueCheckBox.Location = new System.Drawing.Point(45, 3);
            this.blueCheckBox.Name = "blueCheckBox";
            this.blueCheckBox.OutlineColor = System.Drawing.Color.Blue;
            this.blueCheckBox.Size = new System.Drawing.Size(15, 14);
            this.blueCheckBox.TabIndex = 2;
            this.channelToolTip.SetToolTip(this.blueCheckBox, "Use Blue Channel");
            this.blueCheckBox.UseVisualStyleBackColor = false;
            this.blueCheckBox.CheckedChanged += new System.EventHandler(this.colorCheckBox_CheckedChanged);
            // 
            // alphaCheckBox
            // 
            this.alphaCheckBox.AutoSize = true;
            this.alphaCheckBox.Location = new System.Drawing.Point(60, 3);
            this.alphaCheckBox.Name = "alphaCheckBox";
            this.alphaCheckBox.OutlineColor = System.Drawing.Color.Silver;
            this.alphaCheckBox.Size = new System.Drawing.Size(15, 14);
            this.alphaCheckBox.TabIndex = 3;
            this.channelToolTip.SetToolTip(this.alphaCheckBox, "Use as Alpha");
            this.alphaCheckBox.UseVisualStyleBackColor = false;
            this.alphaCheckBox.CheckedChanged += new System.EventHandler(this.alphaCheckBox_CheckedChanged);
            // 
            // nameLabel
            // 
            this.nameLabel.AutoSize = true;
            this.nameLabel.Location = new System.Drawing.Point(81, 3);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new System.Drawing.Size(67, 13);
            this.nameLabel.TabIndex = 4;
            this.nameLabel.Text = "Group Name";
            // 
            // rgbCheckBox
            // 
            this.rgbCheckBox.AutoSize = true;
            this.rgbCheckBox.Location = new System.Drawing.Point(0, 3);
            this.rgbCheckBox.Name = "rgbCheckBox";
            this.rgbCheckBox.Size = new System.Drawing.Size(15, 14);
            this.rgbCheckBox.TabIndex = 5;
            this.channelToolTip.SetToolTip(this.rgbCheckBox, "Use all RGB Channels");
            this.rgbCheckBox.UseVisualStyleBackColor = true;
            this.rgbCheckBox.CheckedChanged += new System.EventHandler(this.rgbCheckBox_CheckedChanged);
            // 
            // ChannelSelectControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.rgbCheckBox);
            this.Controls.Add(this.nameLabel);
            this.Controls.Add(this.alphaCheckBox);
            this.Controls.Add(this.blueCheckBox);
            this.Controls.Add(this.greenCheckBox);
            this.Controls.Add(this.redCheckBox);
            this.Name = "ChannelSelectControl";
            this.Size = new System.Drawing.Size(343, 20);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Occurs when any of the color channels has changed in value.
        /// </summary>
        public event EventHandler<CheckedChangedEventArgs> CheckedChanged;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public ChannelSelectControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the corresponding GroupNode for this ChannelSelectControl.
        /// </summary>
        public LayerTreeNode GroupNode { get; set; }

        /// <summary>
        /// Redirects Text to the label, so setting it renames the shown group instead of the
        /// control's own text.
        /// </summary>
        public override string Text
        {
            get { return nameLabel.Text; }
            set { nameLabel.Text = value; }
        }

        public bool RedChecked
        {
            set { redCheckBox.Checked = value;  }
            get { return redCheckBox.Checked; }
        }

        public bool GreenChecked
        {
            set { greenCheckBox.Checked = value; }
            get { return greenCheckBox.Checked; }
        }

        public bool BlueChecked
        {
            set { blueCheckBox.Checked = value; }
            get { return blueCheckBox.Checked; }
        }

        public bool AlphaChecked
        {
            set { alphaCheckBox.Checked = value; }
            get { return alphaCheckBox.Checked; }
        }

        /// <summary>
        /// Represents the colors that are used in this channel selection.
        /// </summary>
        public string ChannelString
        {
            // Letters are appended in fixed r, g, b, a order for checked boxes only; red and alpha
            // alone give ra, and nothing checked gives an empty string.
            get
            {
                string value = "";
                value += redCheckBox.Checked ? "r" : "";
                value += greenCheckBox.Checked ? "g" : "";
                value += blueCheckBox.Checked ? "b" : "";
                value += alphaCheckBox.Checked ? "a" : "";
                return value;
            }
        }

        /// <summary>
        /// Unchecks any checkbox that corresponds to the other checkbox.
        /// </summary>
        public void DisableOtherCheckbox(CheckBox checkbox)
        {
            // Matching is by the Name property, so passing the red box of another
            // ChannelSelectControl unchecks this control's red box, while passing one of this
            // control's own boxes changes nothing. The unchecking runs the usual handlers, so the
            // event is raised and the RGB box is updated.
            DisableDifferentInstance(redCheckBox, checkbox);
            DisableDifferentInstance(greenCheckBox, checkbox);
            DisableDifferentInstance(blueCheckBox, checkbox);
            DisableDifferentInstance(alphaCheckBox, checkbox);
        }

        private void DisableDifferentInstance(CheckBox target, CheckBox other)
        {
            if (target.Name == other.Name && target != other)
                target.Checked = false;
        }

        private void rgbCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The color handlers are detached so the three assignments below don't each run
            // colorCheckBox_CheckedChanged. Instead, a change is dispatched here once for each box
            // whose state really changed: with only red checked, ticking RGB raises the event for
            // green and blue but not for red.
            DisableSingleColorEvents();
            bool r = redCheckBox.Checked;
            bool g = greenCheckBox.Checked;
            bool b = blueCheckBox.Checked;
            redCheckBox.Checked = rgbCheckBox.Checked;
            greenCheckBox.Checked = rgbCheckBox.Checked;
            blueCheckBox.Checked = rgbCheckBox.Checked;
            if (r != redCheckBox.Checked)
            {
                DispatchCheckedChanged(redCheckBox);
            }
            if (g != greenCheckBox.Checked)
            {
                DispatchCheckedChanged(greenCheckBox);
            }
            if (b != blueCheckBox.Checked)
            {
                DispatchCheckedChanged(blueCheckBox);
            }
            EnableSingleColorEvents();
        }

        private void colorCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The RGB handler is detached while the master is updated, because running it would
            // force all three boxes to the master's value: unchecking green with all three on
            // would otherwise clear red and blue too.
            DisableRgbEvent();
            rgbCheckBox.Checked = AreAllColorsChecked();
            EnableRgbEvent();
            DispatchCheckedChanged(sender as CheckBox);
        }

        private void alphaCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Alpha has no tie to the RGB box, so it only forwards its change.
            DispatchCheckedChanged(alphaCheckBox);
        }

        private bool AreAllColorsChecked()
        {
            return redCheckBox.Checked && greenCheckBox.Checked && blueCheckBox.Checked;
        }

        private void DisableSingleColorEvents()
        {
            redCheckBox.CheckedChanged -= new EventHandler(colorCheckBox_CheckedChanged);
            greenCheckBox.CheckedChanged -= new EventHandler(colorCheckBox_CheckedChanged);
            blueCheckBox.CheckedChanged -= new EventHandler(colorCheckBox_CheckedChanged);
        }

        private void EnableSingleColorEvents()
        {
            redCheckBox.CheckedChanged += new EventHandler(colorCheckBox_CheckedChanged);
            greenCheckBox.CheckedChanged += new EventHandler(colorCheckBox_CheckedChanged);
            blueCheckBox.CheckedChanged += new EventHandler(colorCheckBox_CheckedChanged);
        }

        private void DisableRgbEvent()
        {
            rgbCheckBox.CheckedChanged -= new EventHandler(rgbCheckBox_CheckedChanged);
        }

        private void EnableRgbEvent()
        {
            rgbCheckBox.CheckedChanged += new EventHandler(rgbCheckBox_CheckedChanged);
        }

        /// <summary>
        /// Sends a notification if CheckedChanged is valid.
        /// </summary>
        private void DispatchCheckedChanged(CheckBox checkbox)
        {
            // Skipped when no handler is attached, as invoking the empty delegate field would
            // throw.
            if (CheckedChanged != null)
                CheckedChanged(this, new CheckedChangedEventArgs() { CheckBox = checkbox });
        }
    }
}
