/*
 * Shows a test window holding a vector spinner and a numeric spinner, each styled with system
 * colours and four decimal places.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Tests.Editor.ControlTests
{
  public class TestVectorSpinnersForm : Form
  {
    private IContainer components;
    private VectorSpinners VS1;
    private NumericSpinner numericSpinner1;

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      numericSpinner1 = new NumericSpinner();
      VS1 = new VectorSpinners();
      SuspendLayout();

      
      numericSpinner1.AutoSize = false;
      numericSpinner1.BackColor = SystemColors.Window;
      numericSpinner1.BigChange = 10;
      numericSpinner1.BorderStyle = BorderStyle.None;
      numericSpinner1.ButtonBackColor = SystemColors.Control;
      numericSpinner1.ButtonForeColor = SystemColors.ControlText;
      numericSpinner1.ButtonWidth = 13;
      numericSpinner1.DecimalPlaces = 4;
      numericSpinner1.ForeColor = SystemColors.WindowText;
      numericSpinner1.Location = new Point(212, 122);
      numericSpinner1.MaxValue = 100m;
      numericSpinner1.MinValue = 0m;
      numericSpinner1.Name = "numericSpinner1";
      numericSpinner1.Size = new Size(162, 17);
      numericSpinner1.SmallChange = 1;
      numericSpinner1.TabIndex = 7;
      numericSpinner1.Value = 1234.568m;
  
      
      VS1 = new VectorSpinners();
      VS1.AutoHeight = false;
      VS1.BackColor = SystemColors.Window;
      VS1.BigChange = 10;
      VS1.BorderStyle = BorderStyle.None;
      VS1.ButtonBackColor = SystemColors.Control;
      VS1.ButtonForeColor = SystemColors.ControlText;
      VS1.DecimalPlaces = 4;
      VS1.Font = new Font("Tahoma", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
      VS1.ForeColor = SystemColors.WindowText;
      VS1.Location = new Point(12, 55);
      VS1.Name = "VS1";
      VS1.Size = new Size(420, 23);
      VS1.SmallChange = 1;
      VS1.TabIndex = 6;
 

      // TestVectorSpinnersForm
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(587, 264);
      Controls.Add(numericSpinner1);
      Controls.Add(VS1);
      Name = "TestVectorSpinnersForm";
      Text = "TestVectorSpinnersForm";
      ResumeLayout(false);
    }

    public TestVectorSpinnersForm()
    {
      // Builds and adds both spinners; the form is empty without this call.
      InitializeComponent();
    }
  }
}
