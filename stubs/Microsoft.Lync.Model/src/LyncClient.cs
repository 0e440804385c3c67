// Stands in for the Lync 2013 client SDK (Microsoft.Lync.Model, not served). The SDK talks to a
// running Lync client; none runs here, so GetClient throws ClientNotFoundException, as the SDK does
// on a machine without a signed-in client. The other types carry only the members callers use.
using System;
using System.Collections.Generic;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Group;

namespace Microsoft.Lync.Model
{
    public class LyncClientException : Exception
    {
        public LyncClientException(string message) : base(message) { }
    }

    public class ClientNotFoundException : LyncClientException
    {
        public ClientNotFoundException(string message) : base(message) { }
    }

    public sealed class LyncClient
    {
        private LyncClient() { }

        public static LyncClient GetClient()
        {
            throw new ClientNotFoundException("No Lync client is running on this machine.");
        }

        /// <summary>
        /// Never set, so it stays null here. GetClient throws before a caller could read it,
        /// whereas the SDK fills it on the client it returns.
        /// </summary>
        public ConversationManager ConversationManager { get; private set; }

        public ContactManager ContactManager { get; private set; }
    }

    public enum SearchProviders { Default = 0 }

    [Flags]
    public enum SearchFields { }

    public enum SearchOptions { Default = 0 }

    public enum ModalityTypes { InstantMessage = 1 }

    public class Contact { }

    public class ContactCollection : List<Contact> { }

    public class SearchResults
    {
        public IList<Group.Group> Groups { get; } = new List<Group.Group>();
        public IList<Contact> Contacts { get; } = new List<Contact>();
    }

    public class ContactManager
    {
        public IAsyncResult BeginSearch(string searchString, SearchProviders providers, SearchFields fields, SearchOptions options, uint maxResults, AsyncCallback callback, object state)
        {
            throw new ClientNotFoundException("No Lync client is running on this machine.");
        }

        public SearchResults EndSearch(IAsyncResult asyncResult)
        {
            throw new ClientNotFoundException("No Lync client is running on this machine.");
        }
    }
}

namespace Microsoft.Lync.Model.Group
{
    public class Group { }

    public class DistributionGroup : Group
    {
        public IAsyncResult BeginGetAllMembers(AsyncCallback callback, object state)
        {
            throw new ClientNotFoundException("No Lync client is running on this machine.");
        }

        public ContactCollection EndGetAllMembers(IAsyncResult asyncResult)
        {
            throw new ClientNotFoundException("No Lync client is running on this machine.");
        }
    }
}

namespace Microsoft.Lync.Model.Conversation
{
    public enum ModalityAction { SendInstantMessage = 1 }

    public enum InstantMessageContentType { PlainText = 0, Html = 1 }

    public class Participant
    {
        public bool IsSelf { get; set; }
    }

    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        public Participant Participant { get; set; }
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        public Conversation Conversation { get; set; }
    }

    public class Modality { }

    public class InstantMessageModality : Modality
    {
        /// <summary>
        /// Always false here; the SDK reports whether the instant-message modality can send at that
        /// moment.
        /// </summary>
        public bool CanInvoke(ModalityAction action)
        {
            return false;
        }

        public IAsyncResult BeginSendMessage(IDictionary<InstantMessageContentType, string> formattedMessage, AsyncCallback callback, object state)
        {
            throw new ClientNotFoundException("No Lync client is running on this machine.");
        }

        public void EndSendMessage(IAsyncResult asyncResult)
        {
            throw new ClientNotFoundException("No Lync client is running on this machine.");
        }
    }

    public class Conversation
    {
        /// <summary>
        /// Never raised in this stub; the SDK raises it when someone joins the conversation.
        /// </summary>
        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;

        public IList<Participant> Participants { get; } = new List<Participant>();

        public IDictionary<ModalityTypes, Modality> Modalities { get; } = new Dictionary<ModalityTypes, Modality>();

        public Participant AddParticipant(Contact contact)
        {
            throw new ClientNotFoundException("No Lync client is running on this machine.");
        }
    }

    public class ConversationManager
    {
        /// <summary>
        /// Never raised in this stub; the SDK raises it when a conversation starts in the client.
        /// </summary>
        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;

        public Conversation AddConversation()
        {
            throw new ClientNotFoundException("No Lync client is running on this machine.");
        }
    }
}
