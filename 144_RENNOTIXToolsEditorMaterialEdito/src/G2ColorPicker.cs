using System.Drawing;
using RENNOTIX.ToolsBase.View.ColorPickerDialog;

namespace RENNOTIX.Tools.Editor.MaterialEditor
{
    /// <summary>
    /// Colour picker offered by the node property grid for "color" connectors.
    /// </summary>
    public class G2ColorPicker : ColorPickerDialogForm
    {
        public G2ColorPicker()
            : base(Color.White)
        {
        }
    }

    /// <summary>
    /// Colour picker for "colorrgba" connectors.
    /// </summary>
    public class G2ColorPickerRGBA : G2ColorPicker
    {
    }
}
