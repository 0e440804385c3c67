/*
 * Edits either the time and value of one curve key, or only the shared value of several keys, in a
 * small fixed tool window. SetValues must be called before the form is shown, because it stores
 * the curve and key array that validation and the OK handler both read. Every edit of either box
 * re-runs ValidateNumbers, which enables or disables OK. OK or Enter clamps the parsed numbers to
 * the curve's limits, writes them into the keys, raises KeyValueSet and closes the form.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.CurveModel;

namespace RENNOTIX.Editor.View.SequenceEditor.Forms
{
    public class SetKeyValueForm : Form
    {
        private System.ComponentModel.IContainer components;
        private Label keyValue;
        private Label label1;
        private Button OK_button;
        private TextBox timeBox;
        private TextBox valueBox;

        public event KeyValueSetDelegate KeyValueSet;
        private Curve curve;
        private CurveKey[] keys;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
			this.keyValue = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.OK_button = new System.Windows.Forms.Button();
			this.timeBox = new System.Windows.Forms.TextBox();
			this.valueBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// keyValue
			// 
			this.keyValue.AutoSize = true;
			this.keyValue.Location = new System.Drawing.Point(13, 7);
			this.keyValue.Name = "keyValue";
			this.keyValue.Size = new System.Drawing.Size(34, 13);
			this.keyValue.TabIndex = 2;
			this.keyValue.Text = "Value";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(17, 31);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(30, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Time";
			// 
			// OK_button
			// 
			this.OK_button.Location = new System.Drawing.Point(92, 54);
			this.OK_button.Name = "OK_button";
			this.OK_button.Size = new System.Drawing.Size(75, 23);
			this.OK_button.TabIndex = 5;
			this.OK_button.Text = "OK";
			this.OK_button.UseVisualStyleBackColor = true;
			// 
			// timeBox
			// 
			this.timeBox.Location = new System.Drawing.Point(55, 31);
			this.timeBox.Name = "timeBox";
			this.timeBox.Size = new System.Drawing.Size(112, 20);
			this.timeBox.TabIndex = 6;
			// 
			// valueBox
			// 
			this.valueBox.Location = new System.Drawing.Point(55, 7);
			this.valueBox.MaxLength = 2000;
			this.valueBox.Name = "valueBox";
			this.valueBox.Size = new System.Drawing.Size(112, 20);
			this.valueBox.TabIndex = 7;
			this.valueBox.WordWrap = false;
			// 
			// SetKeyValueForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(172, 83);
			this.Controls.Add(this.valueBox);
			this.Controls.Add(this.timeBox);
			this.Controls.Add(this.OK_button);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.keyValue);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "SetKeyValueForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Set Key Value";
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        public SetKeyValueForm()
        {
            InitializeComponent();
            // Text changes re-validate on every keystroke, so OK can only be clicked while the
            // boxes parse, and KeyUp lets Enter act as OK.
            OK_button.Click += delegate(object sender, EventArgs args)
                                            {
                                                OK_Clicked();
                                            };
            timeBox.TextChanged += delegate(object sender, EventArgs args)
                                            {
                                                ValidateNumbers();
                                            };
            valueBox.TextChanged += delegate(object sender, EventArgs args)
                                            {
                                                ValidateNumbers();
                                            };
            timeBox.KeyUp += new KeyEventHandler(TextBoxKeyUp);
            valueBox.KeyUp += new KeyEventHandler(TextBoxKeyUp);
        }

        public void SetValues(Curve curve, CurveKey[] keys)
        {
            // Both fields are stored before the boxes are filled because setting Text raises
            // TextChanged, and its handler ValidateNumbers reads keys.
            this.curve = curve;
            this.keys = keys;
            // With several keys the time box is disabled and its text left as is, since only one
            // shared value is applied; an empty array changes nothing.
            if (keys.Length == 1)
            {
                timeBox.Text = keys[0].Time.ToString(CultureInfo.InvariantCulture);
                valueBox.Text = keys[0].Value.ToString(CultureInfo.InvariantCulture);
            }
            else if (keys.Length > 1)
                timeBox.Enabled = false;
        }

        private void TextBoxKeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return && OK_button.Enabled)
                OK_Clicked();
        }

        private void OK_Clicked()
        {
            double time;
            // If nothing is subscribed to KeyValueSet, no key is written, but the form still
            // closes.
            if (KeyValueSet != null)
            {
                if (keys.Length == 1)
                {
                    double value;
                    if (double.TryParse(timeBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out time) && double.TryParse(valueBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
                    {
                        // Value and time are clamped separately to the curve's limits; for
                        // example, a typed time of 12 on a curve ending at 10 is stored as 10.
                        keys[0].Value = Clamp(value, curve.MinValue, curve.MaxValue);
                        keys[0].Time = Clamp(time, curve.StartTime, curve.EndTime);
                        KeyValueSet();
                    }
                }
                else if (keys.Length > 1)
                {
                    double value;
                    if (double.TryParse(valueBox.Text, out value))
                    {
                        value = Clamp(value, curve.MinValue, curve.MaxValue);
                        // Every key gets the same clamped value, and their times are not touched.
                        Array.ForEach(keys, (CurveKey k) =>
                            {
                                k.Value = value;
                            });
                        KeyValueSet();
                    }
                }
            }
            this.Close();
        }

        private double Clamp(double value, double? minValue, double? maxValue)
        {
            // A missing limit falls back to -1e8 or 1e8, so with no MaxValue a typed 5e8 becomes
            // 1e8.
            return Clamp(value, minValue.HasValue ? (double)minValue : -1e8, maxValue.HasValue ? (double)maxValue : 1e8);
        }

        public static double Clamp(double val, double min, double max)
        {
            // CompareTo orders NaN below every number, so a parsed NaN returns min.
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        private void ValidateNumbers()
        {
            double temp;
            if (keys.Length == 1)
                OK_button.Enabled = double.TryParse(timeBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp) && double.TryParse(valueBox.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp);
            else if (keys.Length > 1)
                OK_button.Enabled = double.TryParse(valueBox.Text, out temp);
        }

        public delegate void KeyValueSetDelegate();

        private static int WM_SYSCOMMAND = 0x112;
        private static int SC_MAXIMIZE = 0xF030;

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_SYSCOMMAND)
            {
                // The low four bits of the system command word are masked off before comparing,
                // because Windows uses them internally. A maximize request is then dropped instead
                // of passed on, which keeps the window at its fixed size.
                if ((m.WParam.ToInt32() & 0xFFF0) == SC_MAXIMIZE)
                    return;
            }

            base.WndProc(ref m);
        }
    }
}
