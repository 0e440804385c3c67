/*
 * NumericSpinner is a numeric entry box that pairs a TextBox with a SpinnerButton, keeping a
 * decimal value that can be clamped to a range and shown with a set number of decimal places.
 * Typed text is parsed as each key is pressed, and invalid text is shown in the error color. The
 * typed value is only committed, through ValidateTextBox and the Value setter, on Enter, on
 * leaving the box, on validation, on reading Value or on pressing the button. Button steps are
 * added to Value, and all writes to the text go through UpdateText, whose updatingText scope keeps
 * textBox_TextChanged from treating them as user edits.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Globalization;
using RENNOTIX.Tools.Base;

using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
    public class NumericSpinner : UserControl
    {
        /// <summary>
        /// Upper bound for DecimalPlaces and the precision FormatNumber formats to before trimming
        /// zeros.
        /// </summary>
        private const int MAX_DECIMAL_PLACES = 20;

        private decimal value;
        private decimal minValue;
        private decimal maxValue;

        private int decimalPlaces;
        /// <summary>
        /// True once the user has typed since the text was last written by UpdateText.
        /// ValidateTextBox only commits while it is set.
        /// </summary>
        private bool dirty;
        /// <summary>
        /// Set when typing ends the Undefined state, so the next Value assignment raises
        /// ValueChanged even if the typed number equals the stored one.
        /// </summary>
        private bool skipEqualityCheck;
        private readonly ScopeFlag updatingText;
        private int buttonWidth = 15;
        private bool autoSize;
        private int leftSpacing;
        private Color errorForeColor = Color.Red;
        /// <summary>
        /// Holds the normal text color while the error color is shown. Color.Empty means no error
        /// color is active.
        /// </summary>
        private Color saveForeColor = Color.Empty;
        private bool undefined;
        private bool forceDecimalPlaces;
        private string undefinedText = "Undefined";

        private IContainer components;
        private SpinnerButton button;
        private TextBox textBox;

        public NumericSpinner()
        {
            // InitializeComponent sets Gray and Black colors, which go through the overridden
            // BackColor and ForeColor setters. The lines below replace them with system colors,
            // and UpdateText then shows the initial value.
            SetStyle(ControlStyles.FixedHeight, true);
            autoSize = true;

            InitializeComponent();
            base.BackColor = SystemColors.Window;
            base.ForeColor = SystemColors.WindowText;
            textBox.BackColor = SystemColors.Window;
            textBox.ForeColor = SystemColors.WindowText;
            button.BackColor = SystemColors.Control;
            button.ForeColor = SystemColors.ControlText;
            updatingText = new ScopeFlag();
            UpdateText();
        }

        #region properties

        [DefaultValue(typeof(BorderStyle), "Fixed3D")]
        public BorderStyle BorderStyle
        {
            get
            {
                return textBox.BorderStyle;
            }
            set
            {
                textBox.BorderStyle = value;
            }
        }

        [DefaultValue(typeof(SystemColors), "Window")]
        public override Color BackColor
        {
            get
            {
                return textBox.BackColor;
            }
            set
            {
                textBox.BackColor = value;
                base.BackColor = value;
                Invalidate();
            }
        }

        [DefaultValue(typeof(SystemColors), "WindowText")]
        public override Color ForeColor
        {
            get
            {
                return textBox.ForeColor;
            }
            set
            {
                textBox.ForeColor = value;
                // Drops any saved color so that clearing an error later does not bring back the
                // old color over the new one.
                saveForeColor = Color.Empty;
            }
        }

        /// <summary>Indicates the color to display text when the value of the control is not valid.</summary>
        [DefaultValue(typeof(Color), "Red")]
        public Color ErrorForeColor
        {
            get
            {
                return errorForeColor;
            }
            set
            {
                errorForeColor = value;
            }
        }

        /// <summary>Determines whether the user can manually change the value in the control.</summary>
        [DefaultValue(false)]
        public bool ReadOnly
        {
            get
            {
                return textBox.ReadOnly;
            }
            set
            {
                textBox.ReadOnly = value;
                UpdateButtonEnabled();
            }
        }

        [DefaultValue(typeof(SystemColors), "Control")]
        public Color ButtonBackColor
        {
            get
            {
                return button.BackColor;
            }
            set
            {
                button.BackColor = value;
            }
        }

        [DefaultValue(typeof(SystemColors), "ControlText")]
        public Color ButtonForeColor
        {
            get
            {
                return button.ForeColor;
            }
            set
            {
                button.ForeColor = value;
            }
        }

        [DefaultValue(15)]
        public int ButtonWidth
        {
            get
            {
                return buttonWidth;
            }
            set
            {
                // A width of 0 makes OnSizeChanged use a square button as wide as the control is
                // high.
                buttonWidth = Math.Max(0, value);
                OnSizeChanged(EventArgs.Empty);
            }
        }

        [DefaultValue(true)]
        public override bool AutoSize
        {
            get
            {
                return autoSize;
            }
            set
            {
                autoSize = value;
                SetStyle(ControlStyles.FixedHeight, autoSize);
                // Rerun the layout so the height follows, or stops following, the text box height.
                textBox_SizeChanged(this, EventArgs.Empty);
            }
        }

        [DefaultValue(0)]
        public int LeftSpacing
        {
            get
            {
                return leftSpacing;
            }
            set
            {
                leftSpacing = Math.Max(0, value);
                OnSizeChanged(EventArgs.Empty);
            }
        }

        [DefaultValue(1)]
        public decimal SmallChange
        {
            get
            {
                return button.SmallChange;
            }
            set
            {
                button.SmallChange = value;
            }
        }

        [DefaultValue(10)]
        public decimal BigChange
        {
            get
            {
                return button.BigChange;
            }
            set
            {
                button.BigChange = value;
            }
        }

        [DefaultValue(3)]
        public int PixelsPerChange
        {
            get
            {
                return button.PixelsPerChange;
            }
            set
            {
                button.PixelsPerChange = value;
            }
        }

        [DefaultValue(false)]
        public bool Undefined
        {
            get
            {
                return undefined;
            }
            set
            {
                if (undefined != value)
                {
                    undefined = value;
                    UpdateButtonEnabled();
                    UpdateText();
                    // Raised on every change of this flag, even though the numeric value is
                    // untouched.
                    RaiseValueChanged();
                }
            }
        }

        [DefaultValue("Undefined")]
        public string UndefinedText
        {
            get
            {
                return undefinedText;
            }
            set
            {
                if (undefinedText != value)
                {
                    undefinedText = value;
                    if (undefined)
                    {
                        UpdateText();
                    }
                }
            }
        }

        [DefaultValue(0)]
        public decimal Value
        {
            get
            {
                // Commits any pending typed text first, so readers see what the user entered
                // rather than the last committed number.
                ValidateTextBox();
                return value;
            }
            set
            {
                if (IsConstrained)
                {
                    // With MinValue 0 and MaxValue 10, assigning 15 stores 10. With the default 0
                    // and 0 no clamping happens.
                    value = Math.Max(minValue, Math.Min(maxValue, value));
                }

                if (value != this.value || skipEqualityCheck)
                {
                    skipEqualityCheck = false;
                    this.value = value;
                    UpdateText();
                    if (!undefined)
                    {
                        // While undefined the value is stored and the text updated, but no
                        // ValueChanged is raised.
                        RaiseValueChanged();
                    }
                }
                else if (TextBoxNeedsUpdating())
                {
                    UpdateText();
                }
            }
        }

        [DefaultValue(0)]
        public decimal MinValue
        {
            get
            {
                return minValue;
            }
            set
            {
                minValue = value;
                UpdateValueToMinMax();
            }
        }

        [DefaultValue(0)]
        public decimal MaxValue
        {
            get
            {
                return maxValue;
            }
            set
            {
                maxValue = value;
                UpdateValueToMinMax();
            }
        }

        public bool IsConstrained
        {
            get
            {
                // Range checks apply only when MinValue is strictly below MaxValue. Equal bounds,
                // including the 0/0 default, mean unconstrained.
                return (MinValue < MaxValue);
            }
        }

        [DefaultValue(false)]
        public bool ForceDecimalPlaces
        {
            get
            {
                return forceDecimalPlaces;
            }
            set
            {
                forceDecimalPlaces = value;
                UpdateText();
            }
        }

        [DefaultValue(0)]
        public int DecimalPlaces
        {
            get
            {
                return decimalPlaces;
            }
            set
            {
                decimalPlaces = Math.Max(0, Math.Min(MAX_DECIMAL_PLACES, value));
                UpdateText();
            }
        }

        #endregion

        #region events

        public event EventHandler ValueChanged;
        public event EventHandler ValueChangesBegin;
        public event EventHandler ValueChangesFinished;

        #endregion

        #region methods

        public void EnterText()
        {
            ValidateTextBox();
        }

        public void ResetTextBox()
        {
            if (dirty)
            {
                UpdateText();
            }
        }

        #endregion

        #region event handlers

        protected override void OnSizeChanged(EventArgs e)
        {
            // With AutoSize the control height is pinned to the text box height, which follows its
            // font.
            if (autoSize && (Height != textBox.Height))
            {
                Height = textBox.Height;
            }

            button.Width = (buttonWidth == 0) ? Height : buttonWidth;
            // The text box fills the width left after LeftSpacing and the button, and is centered
            // vertically. For example, width 150, spacing 0 and button 15 give a 135-pixel text
            // box.
            Rectangle bounds = new Rectangle(leftSpacing, (ClientSize.Height - textBox.Height) / 2, ClientSize.Width - button.Width - leftSpacing, textBox.Height);
            textBox.Bounds = bounds;

            base.OnSizeChanged(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            textBox.Focus();
            base.OnGotFocus(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            textBox.Focus();
            base.OnEnter(e);
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            textBox.ContextMenuStrip = ContextMenuStrip;
            base.OnContextMenuStripChanged(e);
        }

        #endregion

        #region private methods

        private bool TextBoxNeedsUpdating()
        {
            return (textBox.Text != GetTextBoxText());
        }

        private string GetTextBoxText()
        {
            if (undefined)
            {
                return undefinedText;
            }
            else
            {
                return FormatNumber(value);
            }
        }

        private void UpdateText()
        {
            using (updatingText.Set())
            {
                textBox.Text = GetTextBoxText();
                // New text is always a formatted valid value or UndefinedText, so any error color
                // is cleared.
                if (!saveForeColor.IsEmpty)
                {
                    textBox.ForeColor = saveForeColor;
                    saveForeColor = Color.Empty;
                }
                textBox.Refresh();
                dirty = false;
            }
        }

        private string FormatNumber(decimal number)
        {
            // check for formatting number
            if (forceDecimalPlaces && (decimalPlaces >= 0))
            {
                return number.ToString("F" + decimalPlaces);
            }

            // strip off extra trailing 0's
            string result = number.ToString("F" + MAX_DECIMAL_PLACES);
            // The separator comes from the current culture, matching the culture ToString used.
            string separator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            int dotPos = result.IndexOf(separator, StringComparison.Ordinal);
            G2Debug.Assert((dotPos != -1), "G2Debug.Assert(dotPos != -1);");

            // Digits up to rightPos are kept as a minimum, and zeros beyond it are trimmed. With
            // 1.5 and 2 places, "1.5000…" has dotPos 1 and rightPos 4, and the result is "1.50".
            int rightPos = dotPos + separator.Length + decimalPlaces;
            int trimPos = rightPos - 1;

            // Scans from the right for the last non-zero digit past the minimum. For 1.25 with 0
            // places, '5' at index 3 is found and "1.25" is returned.
            for (int pos = result.Length - 1; pos >= rightPos; pos--)
            {
                if (result[pos] != '0')
                {
                    trimPos = pos;
                    break;
                }
            }
            // Nothing to keep after the separator, so it is dropped too. For 3 with 0 places,
            // trimPos falls from 1 to 0 and the result is "3".
            if (trimPos == dotPos + separator.Length - 1)
            {
                trimPos = dotPos - 1;
            }

            return result.Substring(0, trimPos + 1);
        }

        private void UpdateValueToMinMax()
        {
            // Runs after either bound changes and pulls the current value into the new range. It
            // sets the field directly, so no ValueChanged is raised.
            if (IsConstrained)
            {
                decimal newValue = Math.Max(minValue, Math.Min(maxValue, value));
                if (newValue != value)
                {
                    value = newValue;
                    UpdateText();
                }
            }
        }

        #endregion

        #region textBox event handlers

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            // Text written by UpdateText runs inside updatingText's scope and is skipped here.
            // Only user edits mark the control dirty.
            if (!updatingText)
            {
                dirty = true;
                if (undefined)
                {
                    // Typing into an undefined control makes it defined at once and re-enables the
                    // button.
                    undefined = false;
                    skipEqualityCheck = true;
                    UpdateButtonEnabled();
                }

                decimal decVal;
                if (ValidateText(out decVal))
                {
                    // clear error text color
                    if (!saveForeColor.IsEmpty)
                    {
                        textBox.ForeColor = saveForeColor;
                        saveForeColor = Color.Empty;
                    }
                }
                else
                {
                    // save normal text color
                    if (saveForeColor.IsEmpty)
                    {
                        // Saved only on the first invalid keystroke, so repeated errors do not
                        // overwrite the normal color with the error color.
                        saveForeColor = textBox.ForeColor;
                    }
                    textBox.ForeColor = errorForeColor;
                }
            }
        }

        private void textBox_Validating(object sender, CancelEventArgs e)
        {
            ValidateTextBox();
        }

        private void textBox_Leave(object sender, EventArgs e)
        {
            EnterText();
        }

        /// <summary>Updates the value if textBox contains a valid number, else resets text.</summary>
        private void ValidateTextBox()
        {
            if (dirty)
            {
                decimal decVal;
                if (ValidateText(out decVal))
                {
                    // Goes through the Value setter, so clamping, the skipEqualityCheck override
                    // and ValueChanged apply.
                    Value = decVal;
                }
                // Runs even when parsing failed, so invalid text is replaced by the last valid
                // value, and valid text is reformatted.
                UpdateText();
                dirty = false;
            }
        }

        private bool ValidateText(out decimal newValue)
        {
            // Parsing uses the current culture, allowing only a sign and a decimal point, so
            // thousands separators or spaces make the text invalid. A number outside an active
            // range also counts as invalid.
            return (decimal.TryParse(textBox.Text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, null, out newValue) &&
                (!IsConstrained || ((newValue >= minValue) && (newValue <= maxValue))));
        }

        #endregion

        #region button event handlers
        private void button_ChangesFinished(object sender, EventArgs e)
        {
            if (ValueChangesFinished != null)
            {
                ValueChangesFinished(this, EventArgs.Empty);
            }
        }

        private void button_ChangesStarted(object sender, EventArgs e)
        {
            if (ValueChangesBegin != null)
            {
                ValueChangesBegin(this, EventArgs.Empty);
            }
        }

        private void button_Changed(SpinnerButton sender, decimal change)
        {
            // Uses the getter, which commits pending text first, and then the setter, which
            // clamps. A step past MaxValue lands on MaxValue.
            Value += change;
        }

        private void button_MouseDown(object sender, MouseEventArgs e)
        {
            // Typed text is committed before the button starts stepping, so steps add to what the
            // user entered.
            ValidateTextBox();
            if (!textBox.Focused)
            {
                textBox.Focus();
            }
        }
        #endregion

        #region textBox support methods

        private void textBox_FontChanged(object sender, EventArgs e)
        {
            OnSizeChanged(EventArgs.Empty);
        }

        private void textBox_SizeChanged(object sender, EventArgs e)
        {
            OnSizeChanged(EventArgs.Empty);
        }

        #endregion

        #region support methods
        private void RaiseValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        private void UpdateButtonEnabled()
        {
            // The button is disabled while undefined or read-only. Typing is the only way out of
            // Undefined.
            button.Enabled = !(undefined || textBox.ReadOnly);
        }
        #endregion

        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Any key marks the text pending, and Return commits it at once instead of waiting for
            // focus to leave.
            this.dirty = true;
            if (e.KeyCode == Keys.Return)
            {
                ValidateTextBox();
            }
        }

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
            this.textBox = new TextBox();
            this.button = new SpinnerButton();
            this.SuspendLayout();
            // 
            // textBox
            // 
            this.textBox.Location = new Point(0, 0);
            this.textBox.MaxLength = 20;
            this.textBox.Name = "textBox";
            this.textBox.Size = new Size(129, 20);
            this.textBox.TabIndex = 1;
            this.textBox.FontChanged += new EventHandler(this.textBox_FontChanged);
            this.textBox.SizeChanged += new EventHandler(this.textBox_SizeChanged);
            this.textBox.TextChanged += new EventHandler(this.textBox_TextChanged);
            this.textBox.KeyDown += new KeyEventHandler(this.textBox_KeyDown);
            this.textBox.Leave += new EventHandler(this.textBox_Leave);
            this.textBox.Validating += new CancelEventHandler(this.textBox_Validating);
            // 
            // button
            // 
            this.button.BackColor = SystemColors.Control;
            this.button.BigChange = new decimal(new int[] { 10, 0, 0, 0 });
            this.button.Dock = DockStyle.Right;
            this.button.Location = new Point(129, 0);
            this.button.Name = "button";
            this.button.Size = new Size(21, 20);
            this.button.SmallChange = new decimal(new int[] { 1, 0, 0, 0 });
            this.button.Style = SpinnerButtonStyle.Gradient;
            this.button.TabIndex = 0;
            this.button.TabStop = false;
            this.button.Text = "spinnerButton1";
            this.button.Changed += new SpinningHandler(this.button_Changed);
            this.button.ChangesStarted += new EventHandler(this.button_ChangesStarted);
            this.button.ChangesFinished += new EventHandler(this.button_ChangesFinished);
            this.button.MouseDown += new MouseEventHandler(this.button_MouseDown);
            // 
            // NumericSpinner
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.Gray;
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.button);
            this.ForeColor = Color.Black;
            this.Name = "NumericSpinner";
            this.Size = new Size(150, 20);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

}
