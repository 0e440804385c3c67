/*
 * Delegate for a callback that receives the sender, a context menu strip and the object passed as
 * mouseover.
 */
using System.Windows.Forms;

namespace RENNOTIX.Tools.GraphControl
{
    public delegate void ContextMenuExtendDelegate(object sender, ContextMenuStrip menu, object mouseover);
}
