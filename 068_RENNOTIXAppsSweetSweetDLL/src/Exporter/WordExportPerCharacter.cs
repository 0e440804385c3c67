/*
 * Offers each name in the script's character collection as a choice and starts the Word export
 * focused on the first selected character, which is also the only character it reports.
 */
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Exporter
{
    public class WordExportPerCharacter : WordExportSelector
    {
        public WordExportPerCharacter(MainForm form)
            : base(form)
        {
            Text = "Export to Word per Character";
        }
        protected override void DoInit()
        {
            foreach (var character in ScriptModel.CharacterCollection)
                choiceListView.Items.Add(character, character, -1);
        }
        protected override void DoInitExportWindow(ExportWindow exportWindow, System.Collections.Generic.List<ConversationModel> conversations)
        {
            exportWindow.InitWordExport(null, choiceListView.SelectedItems[0].Text, conversations);
        }

        protected override System.Collections.Generic.IEnumerable<string> GetCharacters(string actorOrCharacterName)
        {
            // This iterator yields exactly one item, so the chosen name is the whole list of
            // characters.
            yield return actorOrCharacterName;
        }
    }
}
