/*
 * Passes messages by pinned state: Pinned keeps only pinned messages, Transient keeps only the
 * others, and any other persistence value rejects every message.
 */
namespace RENNOTIX.Tools.TraceViewer
{
    using Trace;

    public sealed class PersistenceFilter : IMessageFilter
    {
        private readonly MessagePersistence persistence;

        public PersistenceFilter(MessagePersistence persistence)
        {
            this.persistence = persistence;
        }

        public bool Include(TraceMessage message)
        {
            switch (this.persistence)
            {
                case MessagePersistence.Pinned:
                    return message.IsPinnedMessage;
                case MessagePersistence.Transient:
                    return !message.IsPinnedMessage;
                default:
                    return false;
            }
        }
    }
}
