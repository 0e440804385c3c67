using System;
using System.Windows.Forms;

namespace RENNOTIX.ToolsBase.Docking
{
  /// <summary>
  /// Base class of the editor's dockable views. The docking host (a tool window, e.g. the editor's
  /// LazyToolWindow) creates it on demand and forwards its visibility changes and closing here.
  /// </summary>
  public class DockWindow : UserControl
  {
    /// <summary>
    /// Called when the hosting tool window enters or leaves the docking layout.
    /// </summary>
    public virtual void OnToolWindowVisibleChanged()
    {
    }

    /// <summary>
    /// Called when the content of the hosting tool window becomes visible or hidden.
    /// </summary>
    public virtual void OnToolWindowClientAreaVisibleChanged(bool newValue)
    {
    }

    /// <summary>
    /// Called when the hosting tool window is closed.
    /// </summary>
    public virtual void OnClosed(EventArgs e)
    {
    }
  }
}
