/*
 * Undoable edits to dialog items inside a conversation. A modify command stores copies of the item
 * before and after an edit plus the live item, and writes one of those copies back onto the live
 * item to redo or undo. The delete and paste commands record a position and a private copy of the
 * item, and call the conversation's delete and insert methods in opposite order, so they assume
 * the list around that position is unchanged when they run.
 */
using System.Diagnostics;
using System.Linq;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    [DebuggerDisplay("{ChangeDescription}")]
    public class ModifyDialogItemCommand : Command
    {
        /// <summary>
        /// dIBefore and dIAfter are private snapshots filled through CopyFrom, while dIReference is
        /// the live item that Execute and Undo overwrite.
        /// </summary>
        private DialogItemModel dIAfter;
        private DialogItemModel dIBefore;
        private DialogItemModel dIReference;

        /// <summary>
        /// Expects the live item to hold the edited state already: dialogItemAfter becomes the live
        /// reference and the constructor does not apply the change.
        /// </summary>
        public ModifyDialogItemCommand(DialogItemModel dialogItemBefore, DialogItemModel dialogItemAfter)
        {
            dIBefore = new DialogItemModel();
            dIAfter = new DialogItemModel();
            dIReference = dialogItemAfter;
            dIBefore.CopyFrom(dialogItemBefore);
            dIAfter.CopyFrom(dialogItemAfter);
        }

        private string ChangeDescription
        {
            get
            {
                // The union covers languages present on only one side; each language's change text
                // is appended with no separator between them.
                var languages = dIBefore.Translations.Select(di => di.Language).Union(dIAfter.Translations.Select(di => di.Language));
                return languages.Select(lang => GetChangeText(dIBefore.Translations[lang], dIAfter.Translations[lang])).Aggregate(string.Empty, (l, r) => l + r);
            }
        }

        public override string Name => "Text Edit";

        public override bool Merge(Command otherCommand)
        {
            var command = otherCommand as ModifyDialogItemCommand;
            return (command != null) && MergeWithOtherModifyDialogItemCommand(command);
        }

        /// <summary>
        /// Merges only edits to the same live item, and only when both commands changed the same
        /// field, checked in the order Action, CharacterName, Parenthetical, then the active
        /// language's translation. Only that one field's after value is copied over, so this
        /// command keeps its original before state. Example: an Action edit from "" to "a" followed
        /// by one from "a" to "ab" becomes a single command from "" to "ab", undone in one step.
        /// </summary>
        private bool MergeWithOtherModifyDialogItemCommand(ModifyDialogItemCommand otherDialogItemCommand)
        {
            if (otherDialogItemCommand.dIReference != dIReference)
            {
                return false;
            }

            if (dIBefore.Action != dIAfter.Action)
            {
                if (otherDialogItemCommand.dIBefore.Action != otherDialogItemCommand.dIAfter.Action)
                {
                    dIAfter.Action = otherDialogItemCommand.dIAfter.Action;
                    return true;
                }
            }
            else if (dIBefore.CharacterName != dIAfter.CharacterName)
            {
                if (otherDialogItemCommand.dIBefore.CharacterName != otherDialogItemCommand.dIAfter.CharacterName)
                {
                    dIAfter.CharacterName = otherDialogItemCommand.dIAfter.CharacterName;
                    return true;
                }
            }
            else if (dIBefore.Parenthetical != dIAfter.Parenthetical)
            {
                if (otherDialogItemCommand.dIBefore.Parenthetical != otherDialogItemCommand.dIAfter.Parenthetical)
                {
                    dIAfter.Parenthetical = otherDialogItemCommand.dIAfter.Parenthetical;
                    return true;
                }
            }
            else
            {
                // The translation branch compares only the active language, so edits in other
                // languages are never merged here.
                var activeLanguageCode = Settings.ActiveLanguageCode;
                if (dIBefore.ObtainTranslation(activeLanguageCode) != dIAfter.ObtainTranslation(activeLanguageCode))
                {
                    if (otherDialogItemCommand.dIBefore.ObtainTranslation(activeLanguageCode) != otherDialogItemCommand.dIAfter.ObtainTranslation(activeLanguageCode))
                    {
                        dIAfter.AssignTranslation(activeLanguageCode, otherDialogItemCommand.dIAfter.ObtainTranslation(activeLanguageCode), DialogItemModel.TranslationEditMode.FullChange);
                        return true;
                    }
                }
            }
            return false;
        }

        public override void Execute()
        {
            // Used for Redo; the constructor does not call it because the edit is applied when the
            // command is created.
            dIReference.CopyFrom(dIAfter);
        }

        public override void Undo()
        {
            dIReference.CopyFrom(dIBefore);
        }

        public override string ToString()
        {
            return ChangeDescription;
        }

        private static string GetChangeText(DialogItemTranslation before, DialogItemTranslation after)
        {
            // ReferenceEquals also covers both sides being null, which yields an empty text; one
            // null side gives, for example, "<null> => Hi".
            if (ReferenceEquals(before, after))
            {
                return string.Empty;
            }
            if (before == null)
            {
                return "<null> => " + after.Text;
            }

            return after == null ? before.Text + " => <null>" : before.Text + " => " + after.Text;
        }
    }

    /// <summary>
    /// Stores a copy of the removed item and its position so Undo can put the copy back where it
    /// was.
    /// </summary>
    public class DeleteDialogItemCommand : Command
    {
        private int index;
        private DialogItemModel deletedDI;
        private ConversationModel conversation;

        public override string Name => "Delete Item";

        public override bool Merge(Command otherCommand)
        {
            // Delete and paste commands are never merged, so each one is undone on its own.
            return false;
        }

        public DeleteDialogItemCommand(ConversationModel conv, DialogItemModel dialogItemBefore, int indexOfItem)
        {
            deletedDI = new DialogItemModel();
            index = indexOfItem;
            deletedDI.CopyFrom(dialogItemBefore);
            conversation = conv;
        }

        public override void Execute()
        {
            conversation.DeleteDialogItem(index);
        }

        public override void Undo()
        {
            // Reinserts the saved copy at the original index, which assumes later commands have
            // already been undone back to this point.
            conversation.InsertDialogItem(index, deletedDI);
        }

        public override string ToString()
        {
            return $"Deleting {deletedDI.UniqueHumanReadableId}";
        }
    }

    /// <summary>
    /// The paste counterpart of the delete command: Execute inserts the private copy at the index,
    /// and Undo removes whatever sits at that index.
    /// </summary>
    public class PasteDialogItemCommand : Command
    {
        private int index;
        private DialogItemModel pastedDI;
        private ConversationModel conversation;

        public override string Name => "Paste Item";

        public override bool Merge(Command otherCommand)
        {
            return false;
        }

        public PasteDialogItemCommand(ConversationModel conv, DialogItemModel dialogItemToPaste, int indexOfItem)
        {
            pastedDI = new DialogItemModel();
            index = indexOfItem;
            // The copy keeps the clipboard item separate from the inserted one, so later edits to
            // the source do not change what Redo inserts.
            pastedDI.CopyFrom(dialogItemToPaste);
            conversation = conv;
        }

        public override void Execute()
        {
            conversation.InsertDialogItem(index, pastedDI);
        }

        public override void Undo()
        {
            // Deletes by position, not by item, so it relies on the pasted item still being at
            // this index when Undo runs.
            conversation.DeleteDialogItem(index);
        }

        public override string ToString()
        {
            return $"Pasting {pastedDI.UniqueHumanReadableId}";
        }
    }
}
