using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL
{
    /// <summary>
    /// The Sweet main window: docking panel, menus, tool bar and status bar around the loaded project.
    /// </summary>
    public partial class MainForm : Form
    {
        public static MainForm mainForm;
    }
}
