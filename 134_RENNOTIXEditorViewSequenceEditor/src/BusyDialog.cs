/*
 * Code-behind for a fixed "Waiting for Engine" dialog whose Cancel button returns
 * DialogResult.Cancel.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace RENNOTIX.Editor.View.SequenceEditor
{
    public partial class BusyDialog : Form
    {
        public BusyDialog()
        {
            InitializeComponent();
        }
    }
}
