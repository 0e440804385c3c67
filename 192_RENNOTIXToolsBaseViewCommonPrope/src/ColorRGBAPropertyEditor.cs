/*
 * A text editor and swatch painter for ColorRGBA properties, plus a factory that creates it and
 * opens a color picker dialog. Text is "r, g, b, a" with every channel from 0 to 255, and the
 * value is drawn as a filled rectangle in the grid. OnValueChanged raises ValueRedrawNeeded, so
 * the swatch is repainted after Target is set and after outside value changes. Clicking the swatch
 * opens the factory's external editor, which writes each picked color live and restores the
 * starting color if the dialog is not confirmed.
 */
using System;
using System.Drawing;
using RENNOTIX.Tools.G2Utility;
using Drawing = System.Drawing;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    internal sealed class ColorRGBAPropertyEditor : TextualPropertyEditor, RENNOTIX.ToolsBase.Model.PropertyGrid.ISupportsPropertyDraw
    {
        #region IPropertyViewer overloaded implementation

        /// <summary>
        /// A single non-null value fills the bounds with its color. Null or multiple values draw a
        /// black anti-aliased triangle across the lower-right half, with -1 keeping its corners
        /// inside the bounds.
        /// </summary>
        public void DrawValue(Drawing.Graphics g, Drawing.Rectangle bounds)
        {
            if (this.Target.SingleValue && this.Target.Get() != null)
            {
                using (Drawing.SolidBrush brush = new SolidBrush(Drawing.Color.Black))
                {
                    ColorRGBA color = (ColorRGBA)this.Target.Get();
                    brush.Color = color.ToColor();
                    g.FillRectangle(brush, bounds);
                }
            }
            else
            {
                using (Drawing.SolidBrush brush = new SolidBrush(Drawing.Color.Black))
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
        /// Takes either one number or four comma-separated numbers, each from 0 to 255. A single
        /// number is copied into red, green, blue and alpha, so "255" gives opaque white and "0"
        /// fully transparent black. Three parts, a value over 255 or non-numeric text throw
        /// FormatException.
        /// </summary>
        protected override object ConvertStringToValue(string text)
        {
            string[] split = text.Split(',');
            if (split.Length != 1 && split.Length != 4)
                throw new FormatException();

            int r;
            int g;
            int b;
            int a;

            if (!int.TryParse(split[0], out r) || r < 0 || r > 255)
                throw new FormatException();
            if (split.Length == 1) // grayscale
            {
                g = b = a = r;
            }
            else
            {
                if (!int.TryParse(split[1], out g) || g < 0 || g > 255)
                    throw new FormatException();
                if (!int.TryParse(split[2], out b) || b < 0 || b > 255)
                    throw new FormatException();
                if (!int.TryParse(split[3], out a) || a < 0 || a > 255)
                    throw new FormatException();
            }

            // Color.FromArgb takes alpha first, while the text lists it last.
            return new ColorRGBA(System.Drawing.Color.FromArgb(a, r, g, b));
        }

        /// <summary>
        /// Channels are scaled by 255, clamped to 0..255 and truncated, so 0.5 shows as 127 and 1.2
        /// as 255. Null shows "[null]", also while editing.
        /// </summary>
        protected override string ConvertValueToString(object value, bool editing)
        {
            if (value == null)
                return "[null]";
            ColorRGBA color = (ColorRGBA)value;
            return string.Format("{0}, {1}, {2}, {3}",
                (int)Math.Max(0, Math.Min(255, color.r * 255)),
                (int)Math.Max(0, Math.Min(255, color.g * 255)),
                (int)Math.Max(0, Math.Min(255, color.b * 255)),
                (int)Math.Max(0, Math.Min(255, color.a * 255)));
        }

        protected override void OnValueChanged()
        {
            if (ValueRedrawNeeded != null)
                ValueRedrawNeeded();
        }

        #endregion
    }

    public sealed class ColorRGBAPropertyEditorFactory : RENNOTIX.ToolsBase.Model.PropertyGrid.IPropertyEditorFactory
    {
        #region IPropertyEditorFactory Members

        public System.Collections.Generic.IEnumerable<Type> SupportedTypes
        {
            get
            {
                return new Type[] { typeof(RENNOTIX.Tools.G2Utility.ColorRGBA) };
            }
        }

        public string Name
        {
            get
            {
                return "ColorRGBA";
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
        /// Expects the target to hold a ColorRGBA. The original color is kept so it can be written
        /// back if ShowDialog does not return OK. Each ColorChanged while the modal dialog is open
        /// writes the new color at once, and the handler is detached afterwards.
        /// </summary>
        public void InvokeExternalPropertyEditor(RENNOTIX.ToolsBase.Model.PropertyGrid.IPropertyWrapper target)
        {
            Color color = ((ColorRGBA)target.Get()).ToColor();
            ToolsBase.View.ColorPickerDialog.ColorPickerDialogForm colorPickerForm =
                new ToolsBase.View.ColorPickerDialog.ColorPickerDialogForm(color );
            colorPickerForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            colorPickerForm.DisplayName = Model.PropertyGrid.PropertyWrapperUtil.GetDisplayName(target);
            EventHandler<ToolsBase.View.ColorPickerDialog.ColorPickerDialogForm.ColorEventArgs> cpf_colorChanged
                = (sender, e) => target.Set(new RENNOTIX.Tools.G2Utility.ColorRGBA(e.Color));
            colorPickerForm.ColorChanged += cpf_colorChanged;
            Tools.Services.IPanelService panelService =
                Model.PluginServices.ServiceManager.Instance.GetServiceInstance<Tools.Services.IPanelService>();
            if (colorPickerForm.ShowDialog(panelService.MainForm) != System.Windows.Forms.DialogResult.OK)
            {
                target.Set(new RENNOTIX.Tools.G2Utility.ColorRGBA(color));
            }
            colorPickerForm.ColorChanged -= cpf_colorChanged;
        }

        public void InvokeExternalPropertyViewer(RENNOTIX.ToolsBase.Model.PropertyGrid.IPropertyWrapper target)
        {
            throw new InvalidOperationException("This factory does not support external property viewer.");
        }

        public RENNOTIX.ToolsBase.Model.PropertyGrid.IPropertyEditorControl CreateInlinePropertyEditor()
        {
            return new ColorRGBAPropertyEditor();
        }

        public RENNOTIX.ToolsBase.Model.PropertyGrid.IFlyOutPropertyEditorControl CreateFlyOutPropertyEditor()
        {
            throw new InvalidOperationException("This factory does not support fly-out property editors.");
        }

        #endregion
    }
}
