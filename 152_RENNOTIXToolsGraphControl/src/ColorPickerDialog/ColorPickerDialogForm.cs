/*
 * Builds three 0–255 spinners, a swatch and OK/Cancel buttons in code. A spinner edit rebuilds the
 * colour through the Color setter, which writes the spinners back and raises ColorChanged. The
 * updating flag keeps that write-back from re-entering the spinner handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.View.ColorPickerDialog
{
	/// <summary>
	/// A colour dialog: red, green and blue values with a preview swatch. ColorChanged reports
	/// every change while the dialog is open, so callers can preview it; Color holds the result.
	/// </summary>
	public class ColorPickerDialogForm : Form
	{
		public sealed class ColorEventArgs : EventArgs
		{
			public ColorEventArgs(Color color)
			{
				Color = color;
			}

			public Color Color { get; private set; }
		}

		private readonly NumericUpDown[] channels = new NumericUpDown[3];
		private readonly Panel swatch = new Panel();
		private readonly Label nameLabel = new Label();
		private Color color;
		/// <summary>
		/// True only while ShowColor writes the spinners. Without it, setting channel 0 would fire
		/// Channel_ValueChanged with the old green and blue, raising ColorChanged for a
		/// half-updated colour.
		/// </summary>
		private bool updating;

		public event EventHandler<ColorEventArgs> ColorChanged;

		public ColorPickerDialogForm(Color startColor)
		{
			color = startColor;
			Text = "Color";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(240, 150);

			nameLabel.SetBounds(10, 8, 220, 16);
			Controls.Add(nameLabel);
			string[] names = { "Red", "Green", "Blue" };
			for (int i = 0; i < 3; i++)
			{
				Label label = new Label { Text = names[i] };
				label.SetBounds(10, 32 + i * 26, 50, 20);
				channels[i] = new NumericUpDown { Minimum = 0, Maximum = 255 };
				channels[i].SetBounds(60, 30 + i * 26, 70, 20);
				channels[i].ValueChanged += Channel_ValueChanged;
				Controls.Add(label);
				Controls.Add(channels[i]);
			}
			swatch.SetBounds(145, 30, 85, 72);
			swatch.BorderStyle = BorderStyle.FixedSingle;
			Controls.Add(swatch);

			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			ok.SetBounds(74, 115, 75, 25);
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			cancel.SetBounds(155, 115, 75, 25);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			// Shows startColor without raising ColorChanged, because ShowColor never raises it.
			ShowColor();
		}

		/// <summary>The name of what is being coloured, shown above the values.</summary>
		public string DisplayName
		{
			get { return nameLabel.Text; }
			set { nameLabel.Text = value; }
		}

		public Color Color
		{
			get { return color; }
			set
			{
				// An unchanged value leaves the spinners alone and raises no event.
				if (color == value)
					return;
				color = value;
				ShowColor();
				OnColorChanged();
			}
		}

		private void ShowColor()
		{
			updating = true;
			channels[0].Value = color.R;
			channels[1].Value = color.G;
			channels[2].Value = color.B;
			updating = false;
			// The preview is forced opaque. For example, ARGB (128, 10, 20, 30) is shown as (255,
			// 10, 20, 30), while the stored colour keeps alpha 128.
			swatch.BackColor = Color.FromArgb(255, color);
		}

		private void Channel_ValueChanged(object sender, EventArgs e)
		{
			if (updating)
				return;
			// The alpha of the start colour is kept.
			Color = Color.FromArgb(color.A, (int)channels[0].Value, (int)channels[1].Value, (int)channels[2].Value);
		}

		private void OnColorChanged()
		{
			if (ColorChanged != null)
				ColorChanged(this, new ColorEventArgs(color));
		}
	}
}
