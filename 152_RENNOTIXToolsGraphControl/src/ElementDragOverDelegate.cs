/*
 * Delegate that returns the drag-drop effect for data dragged over an element at an absolute
 * position.
 */
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.GraphControl
{
    public delegate DragDropEffects ElementDragOverDelegate(IElement element, PointD absolutePosition, IDataObject data);
}
