/*
 * Enables double-buffered, WM_PAINT-only painting so the list box flickers less when redrawn.
 */
using System.Windows.Forms;

namespace RENNOTIX.Editor.AnimationDebugger.Forms
{
  public class FlickerFreeListBox : ListBox
  {
    public FlickerFreeListBox()
    {
      SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }
  }
}
