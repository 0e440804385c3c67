/*
 * Exposes read-only text color, back color and an optional font style for a node.
 */
using System.Drawing;
using Aga.Controls.Tree;

namespace RENNOTIX.Editor.TreeViewExt
{
    public interface IColorableNode
    {
        Color TextColor { get; }
        Color BackColor { get; }
        FontStyle? FontStyle { get; }
    }
}
