/*
 * Delegate for a callback that receives data dropped onto an element at an absolute position.
 */
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
    public delegate void ElementDropDelegate(IElement element, PointD absolutePosition, IDataObject data);
}
