/*
 * A text editor and swatch painter for ColorRGB properties, plus the factory that creates it and
 * opens a color picker dialog. The editor reads and writes "r, g, b" text with each channel from 0
 * to 255, and draws the value as a filled rectangle. It raises ValueRedrawNeeded from
 * OnValueChanged, which the base class calls after Target is set and on outside value changes, so
 * the swatch is repainted. Clicking the swatch asks for the factory's external editor, which
 * applies each picked color live and restores the starting color unless the dialog is confirmed.
 */
using System;
using System.Drawing;

using RENNOTIX.Tools.G2Utility;
using Drawing = System.Drawing;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    internal sealed class ColorPropertyEditor : TextualPropertyEditor, RENNOTIX.ToolsBase.Model.PropertyGrid.ISupportsPropertyDraw
    {
        #region IPropertyViewer overloaded implementation

        /// <summary>
        /// A single non-null value fills the bounds with its color; null or multiple values paint a
        /// black triangle over the lower-right half. The -1 keeps the corners inside the rectangle,
        /// since Right and Bottom lie just outside it.
        /// </summary>
        public void DrawValue(Drawing.Graphics g, Drawing.Rectangle bounds)
        {
            using (Drawing.SolidBrush brush = new SolidBrush(Drawing.Color.Black))
            {
                if (this.Target.SingleValue && this.Target.Get() != null)
                {
                    ColorRGB color = (ColorRGB)this.Target.Get();
                    brush.Color = color.ToColor();
                    g.FillRectangle(brush, bounds);
                }
                else
                {
                    // null or multi-value, Triangle in lower right (flags bad value / none)
                    Point[] triangle = {
                                        new Point(bounds.Left, bounds.Bottom-1),
                                        new Point(bounds.Right-1, bounds.Top),
                                        new Point(bounds.Right-1, bounds.Bottom-1)};
                    g.SmoothingMode = Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    g.FillPolygon(brush, triangle);
                }
            }
        }

        public event Action ValueRedrawNeeded;

        public Model.PropertyGrid.PropertyImageClickBehavior ImageClickBehavior
        {
            get
            {
                return Model.PropertyGrid.PropertyImageClickBehavior.InvokeExternalEditor;
            }
        }

        public void ImageClicked(Model.PropertyGrid.IPropertyEditorFactory factory)
        {
            throw new InvalidOperationException("Custom image click is not supported for colors");
        }

        #endregion

        #region Overloaded TextualPropertyEditor functions

        /// <summary>
        /// Accepts one number as grey or three comma-separated numbers, each from 0 to 255.
        /// int.TryParse allows the spaces the display format adds, so "10, 20, 30" parses, and
        /// "128" gives (128, 128, 128). "1,2", "256" or an empty string throw FormatException,
        /// which the base reports as invalid.
        /// </summary>
        protected override object ConvertStringToValue(string text)
        {
            string[] split = text.Split(',');
            if (split.Length != 1 && split.Length != 3)
                throw new FormatException();

            int r;
            int g;
            int b;

            if (!int.TryParse(split[0], out r) || r < 0 || r > 255)
                throw new FormatException();
            if (split.Length == 1) // grayscale
            {
                g = b = r;
            }
            else
            {
                if (!int.TryParse(split[1], out g) || g < 0 || g > 255)
                    throw new FormatException();
                if (!int.TryParse(split[2], out b) || b < 0 || b > 255)
                    throw new FormatException();
            }
            return new ColorRGB(Color.FromArgb(r, g, b));
        }

        /// <summary>
        /// Channels are scaled by 255, clamped to 0..255 and truncated, so a channel of 0.5 shows
        /// as 127 and 1.2 as 255. Null shows "[None]" even while editing.
        /// </summary>
        protected override string ConvertValueToString(object value, bool editing)
        {
            if (value == null)
                return "[None]";
            ColorRGB color = (ColorRGB)value;
            return string.Format("{0}, {1}, {2}",
                (int)Math.Max(0, Math.Min(255, color.r * 255)),
                (int)Math.Max(0, Math.Min(255, color.g * 255)),
                (int)Math.Max(0, Math.Min(255, color.b * 255)));
        }

        protected override void OnValueChanged()
        {
            if (ValueRedrawNeeded != null)
                ValueRedrawNeeded();
        }


        #endregion
    }

    public sealed class ColorPropertyEditorFactory : RENNOTIX.ToolsBase.Model.PropertyGrid.IPropertyEditorFactory
    {
        #region IPropertyEditorFactory Members

        public System.Collections.Generic.IEnumerable<Type> SupportedTypes
        {
            get
            {
                return new Type[] { typeof(RENNOTIX.Tools.G2Utility.ColorRGB) };
            }
        }

        public string Name
        {
            get
            {
                return "Color";
            }
        }

        public bool SupportsExternalPropertyEditor
        {
            get { return true; }
        }

        public bool SupportsExternalPropertyViewer
        {
            get { return false; }
        }

        public bool SupportsFlyOutPropertyEditor
        {
            get { return false; }
        }

        /// <summary>
        /// Expects the target to hold a ColorRGB. The starting color is kept and written back when
        /// ShowDialog returns anything but OK. Meanwhile each ColorChanged writes the new color at
        /// once, and the handler is removed after the modal dialog closes.
        /// </summary>
        public void InvokeExternalPropertyEditor(RENNOTIX.ToolsBase.Model.PropertyGrid.IPropertyWrapper target)
        {
            Color color = ((ColorRGB)target.Get()).ToColor();
            ToolsBase.View.ColorPickerDialog.ColorPickerDialogForm colorPickerForm =
                new ToolsBase.View.ColorPickerDialog.ColorPickerDialogForm(color );
            colorPickerForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            colorPickerForm.DisplayName = Model.PropertyGrid.PropertyWrapperUtil.GetDisplayName(target);
            EventHandler<ToolsBase.View.ColorPickerDialog.ColorPickerDialogForm.ColorEventArgs> cpf_colorChanged
                = (sender, e) => target.Set(new RENNOTIX.Tools.G2Utility.ColorRGB(e.Color));
            colorPickerForm.ColorChanged += cpf_colorChanged;
            Tools.Services.IPanelService panelService =
                Model.PluginServices.ServiceManager.Instance.GetServiceInstance<Tools.Services.IPanelService>();
            if (colorPickerForm.ShowDialog(panelService.MainForm) != System.Windows.Forms.DialogResult.OK)
            {
                target.Set(new RENNOTIX.Tools.G2Utility.ColorRGB(color));
            }
            colorPickerForm.ColorChanged -= cpf_colorChanged;
        }

        public void InvokeExternalPropertyViewer(RENNOTIX.ToolsBase.Model.PropertyGrid.IPropertyWrapper target)
        {
            throw new InvalidOperationException("This factory does not support external property viewer.");
        }

        public RENNOTIX.ToolsBase.Model.PropertyGrid.IPropertyEditorControl CreateInlinePropertyEditor()
        {
            return new ColorPropertyEditor();
        }

        public RENNOTIX.ToolsBase.Model.PropertyGrid.IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new InvalidOperationException("This factory does not support fly-out property editors.");
        }

        #endregion
    }
}
