/*
 * A colour selector row that keeps an integer within a fixed range and syncs it with a text box in
 * both directions. Setting Value clamps the number and writes the text, while m_updating
 * suppresses the TextChanged echo. Typing a number that parses clamps it and stores it. Either
 * path raises ValueChanged only when the stored value actually changes, and checking the radio
 * button raises ComponentSelected.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace RENNOTIX.Tools.ColorSelector
{
   /// <summary>
   /// One row of a colour space: an optional radio button with the component's name, its value
   /// in a text box and the unit sign (degree, percent or none).
   /// </summary>
   internal sealed class ColorSpaceComponent : UserControl
   {
      private readonly RadioButton m_radioButton = new RadioButton();
      private readonly Label m_nameLabel = new Label();
      private readonly TextBox m_valueTextBox = new TextBox();
      private readonly Label m_unitLabel = new Label();
      private readonly int m_minimum;
      private readonly int m_maximum;
      private int m_value;
      private bool m_updating;

      internal event ValueChangedEventHandler ValueChanged;
      internal event ColorSpaceComponentEventHandler ComponentSelected;

      internal ColorSpaceComponent(string name, ComponentUnit unit, int minimum, int maximum)
      {
         this.m_minimum = minimum;
         this.m_maximum = maximum;
         this.Size = new Size(96, 22);

         this.m_radioButton.Bounds = new Rectangle(0, 2, 16, 18);
         // Fires only when the button becomes checked, not when it is cleared.
         this.m_radioButton.CheckedChanged += (s, e) => { if (this.m_radioButton.Checked && this.ComponentSelected != null) this.ComponentSelected(this, EventArgs.Empty); };
         this.m_nameLabel.Bounds = new Rectangle(16, 2, 22, 18);
         this.m_nameLabel.Text = name;
         this.m_nameLabel.TextAlign = ContentAlignment.MiddleLeft;
         this.m_valueTextBox.Bounds = new Rectangle(38, 0, 36, 20);
         // Three digits cover the largest ranges used, 359 and 255; a minus sign counts against
         // the limit.
         this.m_valueTextBox.MaxLength = 3;
         this.m_valueTextBox.TextChanged += this.ValueTextBox_TextChanged;
         this.m_unitLabel.Bounds = new Rectangle(76, 2, 18, 18);
         this.m_unitLabel.Text = unit == ComponentUnit.Degree ? "\u00B0" : unit == ComponentUnit.Percentage ? "%" : "";
         this.Controls.AddRange(new Control[] { this.m_radioButton, this.m_nameLabel, this.m_valueTextBox, this.m_unitLabel });
         // Shows the minimum in the text box; m_value starts at 0, so with a minimum of 0 no
         // ValueChanged fires here.
         this.Value = minimum;
      }

      internal bool DisplayRadioButton
      {
         get { return this.m_radioButton.Visible; }
         set { this.m_radioButton.Visible = value; }
      }

      internal bool ReadOnly
      {
         get { return this.m_valueTextBox.ReadOnly; }
         set { this.m_valueTextBox.ReadOnly = value; }
      }

      internal bool Selected
      {
         get { return this.m_radioButton.Checked; }
         set { this.m_radioButton.Checked = value; }
      }

      /// <summary>
      /// The value, clamped to the component's range; shown in the text box.
      /// </summary>
      internal int Value
      {
         get { return this.m_value; }
         set
         {
            // For example, in a 0..359 row 400 becomes 359 and -5 becomes 0. The text is rewritten
            // even when the value is unchanged, which replaces any differing typed text.
            value = Math.Max(this.m_minimum, Math.Min(this.m_maximum, value));
            this.m_updating = true;
            this.m_valueTextBox.Text = value.ToString(CultureInfo.InvariantCulture);
            this.m_updating = false;
            if (value != this.m_value)
            {
               this.m_value = value;
               this.OnValueChanged();
            }
         }
      }

      private void ValueTextBox_TextChanged(object sender, EventArgs e)
      {
         int value;
         // Empty or non-numeric text, such as a field cleared to retype, leaves the stored value
         // as it was.
         if (this.m_updating || !int.TryParse(this.m_valueTextBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            return;
         // Typing 400 in a 0..359 row stores 359 but leaves "400" on screen until Value is set
         // again.
         value = Math.Max(this.m_minimum, Math.Min(this.m_maximum, value));
         if (value != this.m_value)
         {
            this.m_value = value;
            this.OnValueChanged();
         }
      }

      private void OnValueChanged()
      {
         if (this.ValueChanged != null)
            this.ValueChanged(this, new ValueChangedEventArgs(this.m_value));
      }
   }
}
