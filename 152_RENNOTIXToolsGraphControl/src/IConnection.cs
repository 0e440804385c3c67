/*
 * The connection surface exposed to callers: a write-only color, read-only, arrowhead and
 * highlight state, a caller tag and both end elements.
 */
using System.Drawing;

namespace RENNOTIX.Tools.GraphControl
{
    public interface IConnection
    {
        Color Color { set; }

        bool IsReadOnly { get; set; }

        bool ShowArrowHead { get; set; }

        bool IsHighlighted { get; set; }

        int HighlightCount { get; set; }

        object Tag { get; set; }

        IElement FromElement { get; }

        IElement ToElement { get; }
    }
}
