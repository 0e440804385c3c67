/*
 * Records which conversations were created and which were deleted, then shows both lists together
 * in a multi-line text window. Callers add names to the two public lists directly; ShowIfNonEmpty
 * opens the window only if at least one list has an entry.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Sweet.SweetDLL.MultiLineTextView;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    public class ConversationCreateDeleteJournal
    {
        /// <summary>
        /// Public and mutable; names are kept in insertion order and duplicates are not removed.
        /// </summary>
        public List<string> CreatedConversations = new List<string>();
        public List<string> DeletedConversations = new List<string>();

        public string AllActions()
        {
            // With created [a, b] and deleted [c] the result is "Created: \na\nb\n\nDeleted: \nc";
            // an empty list leaves only its header line.
            var s1 = "Created: \n";
            s1 += string.Join("\n", CreatedConversations);
            var s2 = "Deleted: \n";
            s2 += string.Join("\n", DeletedConversations);
            return s1 + "\n\n" + s2;
        }

        public void ShowIfNonEmpty()
        {
            var text = "The following conversations were created and/or deleted:";
            ShowIfNonEmpty(text);
        }

        /// <summary>
        /// When both lists are empty no window opens; Show on its own opens it regardless.
        /// </summary>
        public void ShowIfNonEmpty(string introText)
        {
            if (CreatedConversations.Any() || DeletedConversations.Any())
            {
                Show(introText);
            }
        }

        public void Show(string introText, string caption = "Conversations created and/or deleted")
        {
            MultiLineTextView.MultiLineTextView.Show(AllActions(), caption, introText);
        }
    }
}
