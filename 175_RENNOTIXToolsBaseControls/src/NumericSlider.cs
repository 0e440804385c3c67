/*
 * A composite control that pairs a Slider with a TextBox and keeps the two in step in both
 * directions. Moving the slider reformats the text and raises ValueChanged. Typed text is parsed
 * and, when it falls in range, moved into the slider; otherwise the text is drawn in the error
 * colour. The ScopeFlag guards against feedback: code that writes one child sets the flag, so the
 * other child's change handler ignores the echo. An undefined state shows placeholder text and
 * parks the slider at its minimum.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Globalization;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Controls
{
	public class NumericSlider : UserControl
	{
		/// <summary>
		/// When true, the text box shows undefinedText instead of a number; any real slider move or
		/// typed edit clears it.
		/// </summary>
		private bool undefined = false;
		private Color errorForeColor = Color.Red;
		/// <summary>
		/// Holds the normal text colour while the error colour is showing; Empty means no error
		/// colour is applied.
		/// </summary>
		private Color saveForeColor = Color.Empty;
		private string undefinedText = "Undefined";
		private int decimalPlaces = 2;
		/// <summary>
		/// When false, slider changes made while the slider reports Tracking are ignored here.
		/// </summary>
		private bool trackChanges = true;

		/// <summary>
		/// Set around programmatic writes to either child, so their change handlers skip the
		/// resulting events.
		/// </summary>
		private readonly ScopeFlag updating;
		private string formatString = "F2";
		/// <summary>
		/// Set by typing and cleared by UpdateText, so Leave only re-validates text the user has
		/// edited.
		/// </summary>
		private bool dirty = false;
		private IContainer components;
		private TextBox textBox;
		private Slider slider;

		public NumericSlider()
		{
			InitializeComponent();
			// Must exist before UpdateText, which sets it around its own text write.
			this.updating = new ScopeFlag();
			this.UpdateLayout();
			this.UpdateText();
			// The handlers are attached after InitializeComponent, so the designer's initial
			// slider value raises nothing.
			this.slider.ValueChanged += new EventHandler(slider_ValueChanged);
			this.textBox.TextChanged += new EventHandler(textBox_TextChanged);
			this.textBox.Validating += new CancelEventHandler(textBox_Validating);
			this.textBox.Leave += new EventHandler(textBox_Leave);
			this.slider.TrackChanges = true;
		}

		#region Properties ======================================================

		[DefaultValue(typeof(BorderStyle), "Fixed3D")]
		public BorderStyle BorderStyle
		{
			get { return this.textBox.BorderStyle; }
			set { this.textBox.BorderStyle = value; }
		}

		[DefaultValue(50)]
		public int TextBoxWidth
		{
			get { return this.textBox.Width; }
			set { this.textBox.Width = value; }
		}

		[DefaultValue(typeof(SystemColors), "Window")]
		public override Color BackColor
		{
			get { return this.textBox.BackColor; }
			set
			{ 
				this.textBox.BackColor = value; 
				this.slider.BackColor = value;
				base.BackColor = value;
				Invalidate();
			}
		}

		[DefaultValue(typeof(SystemColors), "WindowText")]
		public override Color ForeColor
		{
			get { return this.textBox.ForeColor; }
			set
			{ 
				this.textBox.ForeColor = value;
				this.slider.ForeColor = value;
				// Dropping the saved colour stops a later successful parse or UpdateText from
				// restoring the old colour over this new one.
				this.saveForeColor = Color.Empty;
			}
		}

		[DefaultValue(typeof(Color), "Red")]
		public Color ErrorForeColor
		{
			get { return this.errorForeColor; }
			set { this.errorForeColor = value; }
		}

		[DefaultValue(typeof(SystemColors), "Control")]
		public Color ThumbColor
		{
			get { return this.slider.ThumbColor; }
			set { this.slider.ThumbColor = value; }
		}

		[DefaultValue(typeof(SystemColors), "ControlDarkDark")]
		public Color ThumbFrameColor
		{
			get { return this.slider.ThumbFrameColor; }
			set { this.slider.ThumbFrameColor = value; }
		}

		[DefaultValue(typeof(Color), "LightSkyBlue")]
		public Color ThumbHotColor
		{
			get { return this.slider.ThumbHotColor; }
			set { this.slider.ThumbHotColor = value; }
		}

		[DefaultValue(typeof(SystemColors), "ControlDark")]
		public Color TrackColor
		{
			get { return this.slider.TrackColor; }
			set { this.slider.TrackColor = value; }
		}

		[DefaultValue(9)]
		public int ThumbWidth
		{
			get { return this.slider.ThumbWidth; }
			set { this.slider.ThumbWidth = value; }
		}

		[DefaultValue(4)]
		public int TrackHeight
		{
			get { return this.slider.TrackHeight; }
			set { this.slider.TrackHeight = value; }
		}

		[DefaultValue(4)]
		public int TickHeight
		{
			get { return this.slider.TickHeight; }
			set { this.slider.TickHeight = value; }
		}

		[DefaultValue(2)]
		public int TickVSpacing
		{
			get { return this.slider.TickVSpacing; }
			set { this.slider.TickVSpacing = value; }
		}

		[DefaultValue(typeof(SystemColors), "ControlDarkDark")]
		public Color TickColor
		{
			get { return this.slider.TickColor; }
			set { this.slider.TickColor = value; }
		}

		[DefaultValue(5)]
		public int TickCount
		{
			get { return this.slider.TickCount; }
			set { this.slider.TickCount = value; }
		}

		[DefaultValue(false)]
		public bool ReadOnly
		{
			get { return this.textBox.ReadOnly; }
			set
			{ 
				this.textBox.ReadOnly = value;
				this.slider.ReadOnly = value;
			}
		}

		[DefaultValue(false)]
		public bool Undefined
		{
			get { return this.undefined; }
			set
			{
				if (this.undefined != value)
				{
					this.undefined = value;
					if (this.undefined)
					{
						// The slider is reset under the flag, so slider_ValueChanged does not
						// clear undefined again; UpdateText then shows the placeholder.
						using (this.updating.Set())
						{
							this.slider.Value = this.slider.MinimumValue;
						}
					}
					this.UpdateText();
					this.RaiseValueChanged();
				}
			}
		}

		[DefaultValue("Undefined")]
		public string UndefinedText
		{
			get { return this.undefinedText; }
			set
			{
				if (this.undefinedText != value)
				{ 
					this.undefinedText = value;
					// The text only needs rewriting while the placeholder is visible.
					if (this.undefined)
						this.UpdateText();
				}
			}
		}

		[DefaultValue(0)]
		public float Value
		{
			get { return this.slider.Value; }
			set { this.slider.Value = value; }
		}

		[DefaultValue(0)]
		public float MinimumValue
		{
			get { return this.slider.MinimumValue; }
			set { this.slider.MinimumValue = value; }
		}

		[DefaultValue(0)]
		public float MaximumValue
		{
			get { return this.slider.MaximumValue; }
			set { this.slider.MaximumValue = value; }
		}

		[DefaultValue(2)]
		public int DecimalPlaces
		{
			get { return this.decimalPlaces;  }
			set
			{ 
				// The value is clamped to 0..20, so 25 becomes 20 and -1 becomes 0; for 3 the
				// format is "F3" and the tooltip is "{0:F3}", where the doubled braces escape
				// literal braces.
				this.decimalPlaces = Math.Max(0, Math.Min(20, value));
				this.formatString = string.Format("F{0}", this.decimalPlaces);
				this.slider.TooltipFormat = string.Format("{{0:F{0}}}", this.decimalPlaces);
				this.UpdateText();
			}
		}

		[DefaultValue(true)]
		public bool TrackChanges
		{
			get { return this.trackChanges; }
			set { this.trackChanges = value; }
		}

		[DefaultValue(typeof(ValueTooltipMode), "None")]
		public ValueTooltipMode TooltipMode
		{
			get { return this.slider.TooltipMode; }
			set { this.slider.TooltipMode = value; }
		}

		/// <summary>
		/// This is not raised directly by typing, because TextChanged writes the slider while the
		/// flag is set.
		/// </summary>
		public event EventHandler ValueChanged;

		public event EventHandler ValueChangesBegin
		{
			add { this.slider.ValueChangesBegin += value; }
			remove { this.slider.ValueChangesBegin -= value; }
		}

		public event EventHandler ValueChangesFinished
		{
			add { this.slider.ValueChangesFinished += value; }
			remove { this.slider.ValueChangesFinished -= value; }
		}

		#endregion ==========================================================

		protected override void OnGotFocus(EventArgs e)
		{
			// Focus is passed to the text box unless one of the children already holds it.
			if (!this.textBox.Focused && !this.slider.Focused)
				this.textBox.Focus();
			base.OnGotFocus(e);
		}

		protected override void OnEnter(EventArgs e)
		{
			if (!this.textBox.Focused && !this.slider.Focused)
				this.textBox.Focus();
			base.OnEnter(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			this.UpdateLayout();
			base.OnSizeChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			this.UpdateLayout();
			base.OnFontChanged(e);
		}

		#region Event Handling ==================================================

		private void RaiseValueChanged()
		{
			if (this.ValueChanged != null)
				this.ValueChanged(this, EventArgs.Empty);
		}

		private void slider_ValueChanged(object sender, EventArgs e)
		{
			if (this.updating == false)
			{ 
				// With trackChanges off, intermediate values during a drag are skipped.
				if (this.trackChanges || !this.slider.Tracking)
				{ 
					this.undefined = false;
					this.UpdateText();
					this.RaiseValueChanged();
				}
			}
		}

		private void textBox_TextChanged(object sender, EventArgs e)
		{
			if (this.updating == false)
			{ 
				// The text is not reformatted while the user types, so partial input such as "1."
				// stays as typed.
				this.dirty = true;
				this.undefined = false;
				float v;
				// With a 0..100 range, "42.5" restores the colour and moves the slider, while
				// "150" parses but fails the range check and turns red.
				if (this.TryParseText(out v))
				{
					if (!this.saveForeColor.IsEmpty)
					{ 
						this.textBox.ForeColor = this.saveForeColor;
						this.saveForeColor = Color.Empty;
					}
					using (this.updating.Set())
					{
						this.slider.Value = v;
					}
				}
				else
				{ 
					// The colour is saved only once, so a second failed parse does not save the
					// error colour as the normal one.
					if (this.saveForeColor.IsEmpty)
						this.saveForeColor = this.textBox.ForeColor;
					this.textBox.ForeColor = this.errorForeColor;
				}
			}
		}

		private void textBox_Validating(object sender, CancelEventArgs e)
		{
			this.ValidateTextBox();
		}

		private void textBox_Leave(object sender, EventArgs e)
		{
			if (this.dirty)
				this.ValidateTextBox();
		}

		#endregion ==========================================================

		#region Implementation Details ==========================================

		/// <summary>
		/// Valid text is committed through Value. Either way UpdateText rewrites the box from the
		/// slider's value, so invalid input reverts to the last good value.
		/// </summary>
		private void ValidateTextBox()
		{
			float v;
			if (this.TryParseText(out v))
				this.Value = v;
			this.UpdateText();
		}

		private bool TryParseText(out float newValue)
		{
			// Only a leading sign and a decimal point are allowed, with no whitespace, thousands
			// separators or exponent. The null provider means the current culture, and values
			// outside Minimum..Maximum count as failures.
			return 
				float.TryParse(this.textBox.Text, 
					NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, 
					null, out newValue) &&
				newValue >= this.slider.MinimumValue &&
				newValue <= this.slider.MaximumValue;
		}

		private void UpdateText()
		{
			// The flag keeps this write from reaching textBox_TextChanged, which would otherwise
			// mark the text dirty and parse it again.
			using (this.updating.Set())
			{ 
				this.textBox.Text = this.undefined ? this.undefinedText : this.Value.ToString(this.formatString);

				if (!this.saveForeColor.IsEmpty)
				{ 
					this.textBox.ForeColor = this.saveForeColor;
					this.saveForeColor = Color.Empty;
				}
				// Refresh repaints at once, so the restored colour and text show without waiting
				// for the next paint.
				this.textBox.Refresh();
				this.dirty = false;
			}
		}

		private void UpdateLayout()
		{
			Rectangle r;

			r = this.ClientRectangle;
			// The text box is right-aligned and vertically centred. With a 287x20 client and a
			// 50x20 box it lands at X=237, Y=0, and Y goes negative if the control is shorter than
			// the box.
			r.X = r.Right - this.textBox.Width;
			r.Width = this.textBox.Width;
			r.Y += (r.Height - this.textBox.Height) / 2;
			r.Height = this.textBox.Height;
			this.textBox.Bounds = r;

			r.X = 0;
			r.Y = 0;
			// The slider fills the strip left of the text box, which is 237x20 in the example
			// above.
			r.Width = this.ClientSize.Width - r.Width;
			r.Height = this.ClientSize.Height;
			this.slider.Bounds = r;
		}

		#endregion ==========================================================

		/// <summary>
		/// The base Dispose releases the child controls added to Controls.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// These designer values set a 0..100 range and a value of 25, which the constructor's
		/// UpdateText then shows as "25.00".
		/// </summary>
		private void InitializeComponent()
		{
			this.textBox = new System.Windows.Forms.TextBox();
			this.slider = new RENNOTIX.ToolsBase.Controls.Slider();
			this.SuspendLayout();
			// 
			// textBox
			// 
			this.textBox.Location = new System.Drawing.Point(234, 0);
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size(50, 20);
			this.textBox.TabIndex = 0;
			// 
			// slider
			// 
			this.slider.BackColor = System.Drawing.SystemColors.Control;
			this.slider.Location = new System.Drawing.Point(18, 0);
			this.slider.MaximumValue = 100F;
			this.slider.MinimumSize = new System.Drawing.Size(14, 19);
			this.slider.MinimumValue = 0F;
			this.slider.Name = "slider";
			this.slider.Size = new System.Drawing.Size(138, 20);
			this.slider.TabIndex = 1;
			this.slider.ThumbColor = System.Drawing.SystemColors.Control;
			this.slider.ThumbFrameColor = System.Drawing.SystemColors.ControlDarkDark;
			this.slider.TickColor = System.Drawing.SystemColors.ControlDarkDark;
			this.slider.TrackColor = System.Drawing.SystemColors.ControlDark;
			this.slider.Value = 25F;
			// 
			// NumericSlider
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.slider);
			this.Controls.Add(this.textBox);
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Name = "NumericSlider";
			this.Size = new System.Drawing.Size(287, 20);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
	}
}
