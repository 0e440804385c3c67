/*
 * Runs an unhide-by-name action: it shows a modal dialog owned by the main form, and on OK clears
 * the editor hidden state of the dialog's SelectedEntitiesRecursive.
 */
using System.Windows.Forms;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.Editor.Workspace;

namespace RENNOTIX.Tools.Editor.HideState
{
    public static class HideStateActions
    {
        public static void UnhideByName(EntityDocument document)
        {
            // A null document, or any dialog result other than OK, changes nothing.
            if (document != null)
            {
                var unhideByNameDialog = new UnhideByNameDialog(document);
                var dr = unhideByNameDialog.ShowDialog(MainForm.MainApplicationForm);

                if (dr == DialogResult.OK)
                {
                    CoreEntityCommands.SetEditorHiddenState(unhideByNameDialog.SelectedEntitiesRecursive, false);
                }
            }
        }
    }
}
