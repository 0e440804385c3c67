/*
 * Declares a rotation-or-translation component choice and a change callback that receives the
 * sending editor control.
 */
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    public enum MatrixComponent
    {
        Rotation,
        Translation,
    }

    public delegate void MatrixValueChanged(Matrix43EditorControl sender);

}
