/*
 * Shows a modal dialog that loads a Curve's time range and its optional time unit, min value, max
 * value and value unit into numeric fields. On OK it writes them back through ChangeConstraints;
 * on Cancel it leaves the curve alone. Each optional field is paired with a checkbox, and an
 * unchecked box sends null for that constraint. Every keystroke in a field and every checkbox
 * toggle re-runs validation, which turns offending fields red and disables OK.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using RENNOTIX.Tools.G2Utility.CurveModel;

namespace RENNOTIX.Tools.CurveEditor
{
	public partial class CurveConstraintsDialog : Form
	{
		#region Constructor / Destructor

		public CurveConstraintsDialog()
		{
			InitializeComponent();
			// Validation reads each control's Text, so hooking TextChanged re-checks on every
			// keystroke, before the typed text is committed to Value.
			edTime1.TextChanged += editor_TextChanged;
			edTime2.TextChanged += editor_TextChanged;
			edTimeUnit.TextChanged += editor_TextChanged;
			edMinValue.TextChanged += editor_TextChanged;
			edMaxValue.TextChanged += editor_TextChanged;
			edValueUnit.TextChanged += editor_TextChanged;	
		}

		#endregion

		#region Public Methods

		public bool EditCurveConstraints(Curve curve)
		{
			// The Value setter throws if the number lies outside the control's Minimum..Maximum,
			// so a curve time above the designer maximum fails here.
			edTime1.Value = (decimal)curve.TimeRange.Min;
			edTime2.Value = (decimal)curve.TimeRange.Max;

			// A change of Checked fires CheckedChanged, which enables the field. BackColor is also
			// set here because no event fires when the box already has that state.
			cbTimeUnit.Checked = curve.TimeUnit != null;
			edTimeUnit.BackColor = cbTimeUnit.Checked ? SystemColors.Window : SystemColors.Control;
			if (curve.TimeUnit != null)
				edTimeUnit.Value = (decimal)curve.TimeUnit.Value;

			cbMinValue.Checked = curve.MinValue != null;
			edMinValue.BackColor = cbMinValue.Checked ? SystemColors.Window : SystemColors.Control;
			if (curve.MinValue != null)
				edMinValue.Value = (decimal)curve.MinValue.Value;

			cbMaxValue.Checked = curve.MaxValue != null;
			edMaxValue.BackColor = cbMaxValue.Checked ? SystemColors.Window : SystemColors.Control;
			if (curve.MaxValue != null)
				edMaxValue.Value = (decimal)curve.MaxValue.Value;

			cbValueUnit.Checked = curve.ValueUnit != null;
			edValueUnit.BackColor = cbValueUnit.Checked ? SystemColors.Window : SystemColors.Control;
			if (curve.ValueUnit != null)
				edValueUnit.Value = (decimal)curve.ValueUnit.Value;

			// Takes effect only because StartPosition is Manual, placing the dialog's corner at
			// the mouse pointer.
			Location = Cursor.Position;

			if (ShowDialog() == DialogResult.OK)
			{
				curve.ChangeConstraints((double)edTime1.Value,
					(double)edTime2.Value,
					cbTimeUnit.Checked ? (double)edTimeUnit.Value : (double?)null,
					cbMinValue.Checked ? (double)edMinValue.Value : (double?)null,
					cbMaxValue.Checked ? (double)edMaxValue.Value : (double?)null,
					cbValueUnit.Checked ? (double)edValueUnit.Value : (double?)null);
				
				return true;
			}
			return false;
		}

		#endregion	

		#region Private Methods

		private void ValidateDialog()
		{
			// Non-short-circuit & makes both groups recolor even when the first one fails.
			btnOK.Enabled = ValidateRangeSettings(edTime1, edTime2, edTimeUnit)
            & ValidateRangeSettings(edMinValue, edMaxValue, edValueUnit);
		}

		private void editor_TextChanged(object sender, EventArgs e)
		{
			ValidateDialog();
		}

		private bool ValidateRangeSettings(NumericUpDown edLowerRange, NumericUpDown edUpperRange, NumericUpDown edRangeUnit)
		{
			edLowerRange.ForeColor = SystemColors.WindowText;
			edUpperRange.ForeColor = SystemColors.WindowText;
			edRangeUnit.ForeColor = SystemColors.WindowText;

			// Unchecked min or max fields are disabled, so ordering and the value unit are checked
			// only when both bounds are set.
			if(!edLowerRange.Enabled || !edUpperRange.Enabled)
				return true;

			decimal upperRange;
			bool upperRangeOk;
			var upperRangeInRange = ParseNumericText(edUpperRange, out upperRangeOk, out upperRange);
			if (!upperRangeInRange || !upperRangeOk)
			{				
				edUpperRange.ForeColor = Color.Red;
				return false;
			}

			decimal lowerRange;
			bool lowerRangeOk;
			// Lower must sit at least 0.01 below upper: an upper of 1.00 allows a lower of up to
			// 0.99. Unparsable lower text returns here.
			upperRangeInRange = ParseNumericText(edLowerRange, out lowerRangeOk, out lowerRange, upperRange - .01m);
			if (!upperRangeInRange)
			{
				edLowerRange.ForeColor = Color.Red;
				return false;
			}

			// Lower parsed but is out of range, so both fields turn red because the conflict
			// involves both.
			if (!lowerRangeOk)
			{
				edLowerRange.ForeColor = Color.Red;
				edUpperRange.ForeColor = Color.Red;
			}

			bool rangeUnitOk = true;
			if (edRangeUnit.Enabled)
			{
				decimal rangeUnit;
				bool rangeUnitInRange;
				// The unit may be at most half the span, and no more than the control's own
				// Maximum. For a range of 0 to 1 it is capped at 0.50.
				upperRangeInRange = ParseNumericText(edRangeUnit, out rangeUnitInRange, out rangeUnit, (upperRange - lowerRange) * .5m);
				rangeUnitOk = upperRangeInRange ? rangeUnitInRange : false;
			}

			if (!rangeUnitOk)
			{
				edRangeUnit.ForeColor = Color.Red;
			}

			return lowerRangeOk ? rangeUnitOk : false;
		}

		/// <summary>
		/// Returns whether the text parsed. rangeOk reports whether the parsed value falls within
		/// Minimum to the smaller of Maximum and upperBound. It stays false when parsing fails.
		/// </summary>
		private bool ParseNumericText(NumericUpDown numeric, out bool rangeOk, out decimal parseResult, 
			decimal upperBound = Decimal.MaxValue)
		{
			rangeOk = false;

			if (!Decimal.TryParse(numeric.Text, out parseResult))
				return false;

			upperBound = Math.Min(numeric.Maximum, upperBound);
			rangeOk = parseResult >= numeric.Minimum && parseResult <= upperBound;

			return true;
		}

		private void cbTimeUnit_CheckedChanged(object sender, EventArgs e)
		{
			toggleInputField(edTimeUnit, cbTimeUnit.Checked);
		}

		private void cbMinValue_CheckedChanged(object sender, EventArgs e)
		{
			toggleInputField(edMinValue, cbMinValue.Checked);
		}

		private void cbMaxValue_CheckedChanged(object sender, EventArgs e)
		{
			toggleInputField(edMaxValue, cbMaxValue.Checked);
		}

		private void cbValueUnit_CheckedChanged(object sender, EventArgs e)
		{
			toggleInputField(edValueUnit, cbValueUnit.Checked);
		}

		private void toggleInputField(NumericUpDown input, bool enabled)
		{
			input.Enabled = enabled;
			input.BackColor = enabled ? SystemColors.Window : SystemColors.Control;
			// Revalidates because enabling or disabling a field changes which checks
			// ValidateRangeSettings runs.
			ValidateDialog();
			if (enabled)
				input.Focus();
		}

		#endregion
	}
}
