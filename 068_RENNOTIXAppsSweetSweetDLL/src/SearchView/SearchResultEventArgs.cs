/*
 * Carries one search hit, a conversation and a dialog item position in it. ConversationSearcher
 * raises it through SearchResultEvent.
 */
namespace RENNOTIX.Apps.Sweet.SweetDLL.SearchView
{
    using System;
    using RENNOTIX.Apps.Sweet.SweetDLL.Core;

    public class SearchResultEventArgs : EventArgs
    {
        private ConversationModel conversation;
        private int dialogItemIndex;

        public ConversationModel Conversation
        {
            get
            {
                return this.conversation;
            }
        }

        public int DialogItemIndex
        {
            get
            {
                return this.dialogItemIndex;
            }
        }

        /// <summary>
        /// Stores both values as given; index counts from zero within the conversation's dialog
        /// items.
        /// </summary>
        public SearchResultEventArgs(ConversationModel model, int index)
        {
            this.conversation = model;
            this.dialogItemIndex = index;
        }
    }
}
