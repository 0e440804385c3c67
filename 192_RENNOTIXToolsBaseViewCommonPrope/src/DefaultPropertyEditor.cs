/*
 * A text-box editor that keeps every default of TextualPropertyEditor unchanged.
 */
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.View.CommonPropertyEditors
{
    internal sealed class DefaultPropertyEditor : TextualPropertyEditor
    {
    }
}
