/*
 * Lays out the RGB and HSB read-outs as stacked ColorSpaceComponent rows and turns any row's edit
 * or selection into one event from the whole column, without saying which row. Each subclass
 * builds its three rows with their ranges, keeps typed references to them and exposes them
 * together as an RGB or HSB structure. DisplayRadioButtons and ReadOnly are stored on the column
 * and pushed to every row.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Tools.ColorSelector
{
   /// <summary>
   /// A column of colour components (rows); raises ComponentValueChanged when one of them is
   /// edited and SelectedComponentChanged when its radio button is picked.
   /// </summary>
   internal abstract class ColorSpace : UserControl
   {
      private readonly ColorSpaceComponent[] m_components;
      private bool m_displayRadioButtons = true;
      private bool m_readOnly;

      internal event ColorSpaceEventHandler ComponentValueChanged;
      internal event ColorSpaceEventHandler SelectedComponentChanged;

      protected ColorSpace(params ColorSpaceComponent[] components)
      {
         this.m_components = components;
         for (int i = 0; i < components.Length; i++)
         {
            // Rows are 26 pixels apart, starting 4 down, so each 22-pixel row is followed by a
            // 4-pixel gap and the rows sit at y = 4, 30, 56.
            components[i].Location = new Point(0, 4 + i * 26);
            // Subscribers get the column as sender and EventArgs.Empty, so they must read the
            // values back from the column themselves.
            components[i].ValueChanged += (s, e) => { if (this.ComponentValueChanged != null) this.ComponentValueChanged(this, EventArgs.Empty); };
            components[i].ComponentSelected += (s, e) => { if (this.SelectedComponentChanged != null) this.SelectedComponentChanged(this, EventArgs.Empty); };
            this.Controls.Add(components[i]);
         }
      }

      internal abstract ColorSpaces Type { get; }

      /// <summary>
      /// DefaultValue matches the field's initial true, so the designer writes the property only
      /// when it differs; setting it overrides each row's own setting.
      /// </summary>
      [DefaultValue(true)]
      public bool DisplayRadioButtons
      {
         get { return this.m_displayRadioButtons; }
         set
         {
            this.m_displayRadioButtons = value;
            foreach (ColorSpaceComponent c in this.m_components)
               c.DisplayRadioButton = value;
         }
      }

      [DefaultValue(false)]
      public bool ReadOnly
      {
         get { return this.m_readOnly; }
         set
         {
            this.m_readOnly = value;
            foreach (ColorSpaceComponent c in this.m_components)
               c.ReadOnly = value;
         }
      }
   }

   /// <summary>
   /// Red, green and blue read-outs (0..255).
   /// </summary>
   internal sealed class RgbColorSpace : ColorSpace
   {
      private readonly ColorSpaceComponent m_red;
      private readonly ColorSpaceComponent m_green;
      private readonly ColorSpaceComponent m_blue;

      internal RgbColorSpace()
         : this(new ColorSpaceComponent("R:", ComponentUnit.Value, 0, 255),
                new ColorSpaceComponent("G:", ComponentUnit.Value, 0, 255),
                new ColorSpaceComponent("B:", ComponentUnit.Value, 0, 255))
      {
      }

      /// <summary>
      /// Receives rows that are already built so the same objects can go both to the base, which
      /// lays them out and wires their events, and to the typed fields.
      /// </summary>
      private RgbColorSpace(ColorSpaceComponent red, ColorSpaceComponent green, ColorSpaceComponent blue)
         : base(red, green, blue)
      {
         this.m_red = red;
         this.m_green = green;
         this.m_blue = blue;
      }

      internal override ColorSpaces Type
      {
         get { return ColorSpaces.RedGreenBlue; }
      }

      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      internal RGB Structure
      {
         get { return new RGB(this.m_red.Value, this.m_green.Value, this.m_blue.Value); }
         // Each channel is clamped to 0..255 by its row and can raise ComponentValueChanged on its
         // own. One assignment can therefore fire the event up to three times, and handlers may
         // see a partly updated colour in between.
         set
         {
            this.m_red.Value = value.Red;
            this.m_green.Value = value.Green;
            this.m_blue.Value = value.Blue;
         }
      }

      /// <summary>
      /// The colour as six hexadecimal digits, e.g. "FF8000".
      /// </summary>
      internal string ConvertToHex()
      {
         // Built from the rows' clamped values, so every channel fits in two hex digits.
         return ColorConverter.RgbToHex(this.Structure);
      }
   }

   /// <summary>
   /// Hue (degrees), saturation and brightness (percent) read-outs.
   /// </summary>
   internal sealed class HsbColorSpace : ColorSpace
   {
      private readonly ColorSpaceComponent m_hue;
      private readonly ColorSpaceComponent m_saturation;
      private readonly ColorSpaceComponent m_brightness;

      /// <summary>
      /// Hue stops at 359 because 360 degrees is the same hue as 0; ColorToHsb likewise wraps its
      /// result to 0..359.
      /// </summary>
      internal HsbColorSpace()
         : this(new ColorSpaceComponent("H:", ComponentUnit.Degree, 0, 359),
                new ColorSpaceComponent("S:", ComponentUnit.Percentage, 0, 100),
                new ColorSpaceComponent("B:", ComponentUnit.Percentage, 0, 100))
      {
      }

      private HsbColorSpace(ColorSpaceComponent hue, ColorSpaceComponent saturation, ColorSpaceComponent brightness)
         : base(hue, saturation, brightness)
      {
         this.m_hue = hue;
         this.m_saturation = saturation;
         this.m_brightness = brightness;
      }

      internal override ColorSpaces Type
      {
         get { return ColorSpaces.HueSaturationBrightness; }
      }

      [Browsable(false)]
      [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
      internal HSB Structure
      {
         get { return new HSB(this.m_hue.Value, this.m_saturation.Value, this.m_brightness.Value); }
         // As with RGB, each component can fire the change event separately; a hue of 360 or more
         // is clamped to 359 here, not wrapped to 0.
         set
         {
            this.m_hue.Value = value.Hue;
            this.m_saturation.Value = value.Saturation;
            this.m_brightness.Value = value.Brightness;
         }
      }
   }
}
