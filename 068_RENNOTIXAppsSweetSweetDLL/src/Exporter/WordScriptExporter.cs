/*
 * Writes conversations through Office interop into a new Word document laid out like a screenplay,
 * and can stress the lines of one actor or one character. The constructor starts Word, saves and
 * turns off its as-you-type checks, and creates the document from SweetTemplate.dotx.
 * DoBeginExport sets the base formatting. BeginExportConversation and DoExportDialogItem type
 * everything at the shared Selection, so any format they switch on must be switched off again
 * before the next text. DoEndExport saves the file, restores the checks and shuts Word down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using Microsoft.Office.Interop.Word;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using Object = System.Object;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Exporter
{
    class WordScriptExporter : ScriptExporter
    {
        /// <summary>
        /// Sets how a line is drawn relative to the focus: Normal gets the default colour and a
        /// bold name, Greyed gets grey text, and Neutral (a line with no speaker) gets the default
        /// colour.
        /// </summary>
        enum DialogHighlightStyle
        {
            Normal, 
            Greyed,
            Neutral,
        };

        /// <summary>
        /// Each line's text is typed once per code, in this order, one paragraph each.
        /// </summary>
        private List<string> dialogLanguageCodes;

        Microsoft.Office.Interop.Word.Application wordApp;
        Microsoft.Office.Interop.Word.Document wordDoc;
        /// <summary>
        /// Kept as object because SaveAs takes its arguments by ref.
        /// </summary>
        object saveAsFile;

        /// <summary>
        /// Interop methods take ref object arguments, and Missing.Value leaves an optional one at
        /// Word's default.
        /// </summary>
        object oMissing = System.Reflection.Missing.Value;
        object oTrue = true;
        object oFalse = false;

        /// <summary>
        /// When null or empty, no line is shaded as recorded.
        /// </summary>
        string highlightRecordedLinesLanguageName;
        string focusedActorName;
        string focusedCharacterName;

        /// <summary>
        /// These hold Word's settings from before the constructor turned them off, and DoEndExport
        /// writes them back.
        /// </summary>
        bool grammarCheckState;
        bool spellCheckState;

        ScriptModel script;

        /// <summary>
        /// Used to put a page break before every conversation except the first, so the document
        /// does not open on a blank page.
        /// </summary>
        bool isFirstExportedConversation = true;
        
        public WordScriptExporter(
            ScriptModel script, 
            string exportFilePath,
            string actorName, 
            string characterName,
            string highlightRecordedLinesLanguageName,
            IEnumerable<string> dialogLanguageCodes)
            : base(exportFilePath)
        {
            this.dialogLanguageCodes = dialogLanguageCodes.ToList();
            this.script = script;
            this.saveAsFile = exportFilePath;
            // Starts a Word instance owned by this exporter, and DoEndExport quits it.
            wordApp = new Microsoft.Office.Interop.Word.ApplicationClass();
            grammarCheckState = wordApp.Options.CheckGrammarAsYouType;
            spellCheckState = wordApp.Options.CheckSpellingAsYouType;
            // The checks stay off for the whole export and are restored only in DoEndExport.
            wordApp.Options.CheckGrammarAsYouType = false;
            wordApp.Options.CheckSpellingAsYouType = false;

            // The template must sit in the same folder as the executing assembly.
            object template = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\SweetTemplate.dotx";
            wordDoc = wordApp.Documents.Add(ref template, ref oMissing, ref oMissing, ref oMissing);

            focusedActorName = actorName;
            this.highlightRecordedLinesLanguageName = highlightRecordedLinesLanguageName;

            // The character is kept only when no actor is given, so an actor focus wins: actor "A"
            // with character "X" focuses on A's characters.
            if (String.IsNullOrEmpty(focusedActorName))
            {
                focusedCharacterName = characterName;
            }
        }

        protected override bool DoBeginExport(IEnumerable<ConversationModel> conversations, out string errorMsg)
        {
            errorMsg = String.Empty;
            // Points typing at the main body rather than a header or footer.
            wordApp.ActiveWindow.ActivePane.View.SeekView = WdSeekView.wdSeekMainDocument;

            // Formatting set on the Selection carries over to all text typed after it.
            wordApp.Selection.Font.Name = "Courier New";
            wordApp.Selection.Font.Size = 12F;

            wordApp.Selection.ParagraphFormat.LineSpacingRule = WdLineSpacing.wdLineSpaceSingle;
            wordApp.Selection.ParagraphFormat.SpaceBefore = 0;
            wordApp.Selection.ParagraphFormat.SpaceAfter = 0;
            wordApp.Selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;

            return true;
        }

        /// <summary>
        /// Matches on exact name equality; FocusedCharacters uses it.
        /// </summary>
        bool AnnotationActorNameFilter(Actor actor) { return actor.Name == focusedActorName; }

        /// <summary>
        /// The characters of the focused actor (or the focused character); null when the export
        /// has no focus.
        /// </summary>
        HashSet<string> FocusedCharacters()
        {
            // Every actor with that name contributes characters; if none matches, the set is empty
            // (not null), so every speaking line comes out greyed.
            if (!String.IsNullOrEmpty(focusedActorName))
            {
                return new HashSet<string>(script.Actors.Where(AnnotationActorNameFilter).SelectMany(actor => actor.Characters));
            }
            return String.IsNullOrEmpty(focusedCharacterName) ? null : new HashSet<string>(new[] { focusedCharacterName });
        }

        /// <summary>
        /// Lines of the focused characters (every line when there is no focus) are written as
        /// usual, other characters' lines greyed, lines nobody speaks neither.
        /// </summary>
        DialogHighlightStyle GetHighlightStyle(DialogItemModel di)
        {
            // This is worked out again for every line.
            var focusedCharacters = FocusedCharacters();
            // With focus characters {"BOB"}, a line by "BOB" is Normal, a line by "ANN" is Greyed,
            // and a line with no character is Neutral.
            if (focusedCharacters == null || focusedCharacters.Contains(di.CharacterName))
            {
                return DialogHighlightStyle.Normal;
            }
            return String.IsNullOrEmpty(di.CharacterName) ? DialogHighlightStyle.Neutral : DialogHighlightStyle.Greyed;
        }

        /// <summary>
        /// Writes the line as a script: the action, the character centred (in bold on a line of
        /// the focus), the parenthetical in italics, then the line's text in each exported
        /// language, indented and shaded green when the line is recorded in the language chosen
        /// for marking. A line with nothing in it (as the script page adds at the end) is left out.
        /// </summary>
        protected override void DoExportDialogItem(DialogItemModel di)
        {
            if (!di.HasText())
            {
                return;
            }
            var style = GetHighlightStyle(di);
            // The grey is set once here and reset only after the text block, so the action, name,
            // parenthetical and translations all share it.
            wordApp.Selection.Font.Color = style == DialogHighlightStyle.Greyed ? WdColor.wdColorGray50 : WdColor.wdColorAutomatic;
            if (!String.IsNullOrEmpty(di.Action))
            {
                wordApp.Selection.TypeText(di.Action);
                wordApp.Selection.TypeParagraph();
            }
            if (!String.IsNullOrEmpty(di.CharacterName))
            {
                // Centring also covers the parenthetical and is undone before the translations.
                wordApp.Selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
                wordApp.Selection.Font.Bold = style == DialogHighlightStyle.Normal ? 1 : 0;
                wordApp.Selection.TypeText(di.CharacterName);
                wordApp.Selection.TypeParagraph();
                // Bold is cleared at once so the parenthetical and text are not bold.
                wordApp.Selection.Font.Bold = 0;
            }
            if (!String.IsNullOrEmpty(di.Parenthetical))
            {
                wordApp.Selection.Font.Italic = 1;
                wordApp.Selection.TypeText("(" + di.Parenthetical + ")");
                wordApp.Selection.TypeParagraph();
                wordApp.Selection.Font.Italic = 0;
            }
            wordApp.Selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
            if (di.HasTranslation())
            {
                // Shading is checked only when a marking language is set.
                bool recorded = !String.IsNullOrEmpty(highlightRecordedLinesLanguageName) && di.IsRecorded(highlightRecordedLinesLanguageName);
                wordApp.Selection.Font.Shading.BackgroundPatternColor = recorded ? WdColor.wdColorBrightGreen : WdColor.wdColorAutomatic;
                // 72 points is one inch of indent for the translations.
                wordApp.Selection.ParagraphFormat.LeftIndent = 72F;
                foreach (string languageCode in dialogLanguageCodes)
                {
                    // A missing translation still gets an empty paragraph, so each language keeps
                    // its row.
                    wordApp.Selection.TypeText(di.ObtainTranslation(languageCode) ?? String.Empty);
                    wordApp.Selection.TypeParagraph();
                }
                // Indent and shading are reset so the next item starts unindented and unshaded.
                wordApp.Selection.ParagraphFormat.LeftIndent = 0F;
                wordApp.Selection.Font.Shading.BackgroundPatternColor = WdColor.wdColorAutomatic;
            }
            wordApp.Selection.Font.Color = WdColor.wdColorAutomatic;
            // An empty paragraph separates consecutive items.
            wordApp.Selection.TypeParagraph();
        }

        /// <summary>
        /// Starts each conversation on a new page with its name as a bold, centred heading.
        /// </summary>
        protected override void BeginExportConversation(ConversationModel conversation)
        {
            if (!isFirstExportedConversation)
            {
                object pageBreak = WdBreakType.wdPageBreak;
                wordApp.Selection.InsertBreak(ref pageBreak);
            }
            isFirstExportedConversation = false;

            wordApp.Selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphCenter;
            wordApp.Selection.Font.Bold = 1;
            wordApp.Selection.TypeText(conversation.Name);
            wordApp.Selection.TypeParagraph();
            wordApp.Selection.Font.Bold = 0;
            wordApp.Selection.ParagraphFormat.Alignment = WdParagraphAlignment.wdAlignParagraphLeft;
            // An empty paragraph separates the heading from the first line.
            wordApp.Selection.TypeParagraph();
        }

        /// <summary>
        /// Saves the document to the export path, closes Word and puts the user's as-you-type
        /// checks back.
        /// </summary>
        protected override bool DoEndExport(out string errorMsg)
        {
            errorMsg = String.Empty;
            bool success = true;
            try
            {
                // Only the file name is given; the other fifteen arguments are left at Word's
                // defaults.
                wordDoc.SaveAs(ref saveAsFile, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing);
            }
            catch (IOException e)
            {
                // Only IO and access errors turn into a false result with a message; any other
                // exception still runs the finally block and then propagates.
                errorMsg = e.Message;
                success = false;
            }
            catch (UnauthorizedAccessException e)
            {
                errorMsg = e.Message;
                success = false;
            }
            finally
            {
                // The options are restored while Word is still running, whether or not the save
                // succeeded.
                wordApp.Options.CheckGrammarAsYouType = grammarCheckState;
                wordApp.Options.CheckSpellingAsYouType = spellCheckState;
                // oFalse closes the document and quits Word without saving again or prompting.
                wordDoc.Close(ref oFalse, ref oMissing, ref oMissing);
                wordApp.Quit(ref oFalse, ref oMissing, ref oMissing);
                Utilities.ClobberRuntimeCallableWrappers(wordDoc, wordApp);
            }
            // This is false only when one of the two caught errors occurred.
            return success;
        }
    }
}
