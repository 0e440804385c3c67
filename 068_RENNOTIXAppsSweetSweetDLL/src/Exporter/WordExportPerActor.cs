/*
 * Offers every actor of the loaded script as a choice, then starts the Word export focused on the
 * first selected actor and looks up the characters that actor plays.
 */
using System.Linq;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Exporter
{
    public class WordExportPerActor : WordExportSelector
    {
        public WordExportPerActor(MainForm form)
            : base(form)
        {
            Text = "Export to Word per Actor";
        }
        protected override void DoInit()
        {
            foreach (var a in LoadedScript.Actors)
                choiceListView.Items.Add(a.Name, a.Name, -1);
        }
        protected override void DoInitExportWindow(ExportWindow exportWindow, System.Collections.Generic.List<ConversationModel> conversations)
        {
            // Only the first selected item counts: its text fills the actor slot, and the
            // character slot stays null.
            exportWindow.InitWordExport(choiceListView.SelectedItems[0].Text, null, conversations);
        }

        protected override System.Collections.Generic.IEnumerable<string> GetCharacters(string actorName)
        {
            return LoadedScript.Actors.FirstOrDefault(actor => actor.Name == actorName).Characters;
        }
    }
}
