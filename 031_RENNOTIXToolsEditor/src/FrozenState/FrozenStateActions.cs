/*
 * Lets the user pick entities of a document by name in a modal dialog and unfreezes the picked
 * entities when the dialog closes with OK.
 */
using System.Windows.Forms;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Editor.EntityCommands;

namespace RENNOTIX.Tools.Editor.FrozenState
{
    public static class FrozenStateActions
    {
        public static void UnfreezeByName(EntityDocument document)
        {
           // Without a document no dialog is shown.
           if (document == null)
                return;

            var dlg = new UnfreezeByNameDialog(document);
            var result=dlg.ShowDialog(MainForm.MainApplicationForm);
            if (result == DialogResult.OK)
            {
                CoreEntityCommands.SetEditorFrozenState(dlg.SelectedEntities, false);
            }
        }
    }
}
