/*
 * Label frame styles; NoFrame is an alias of None, and both are zero.
 */
using System;

namespace RENNOTIX.ToolsBase.Controls
{
    public enum LabelFrameStyle
    {
        None,
        Single,
        Bump,
        Inset,
        NoFrame = None,
    }
}
