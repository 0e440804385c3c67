/*
 * Collects reports from any number of threads in three concurrent queues, one per kind, keeping
 * each message with its origin; the plain overloads store a null origin. ReportAllErrorInto later
 * replays errors, then warnings, into another context, each kind in the order it was reported.
 * Plain messages are stored but never replayed. The queues are not emptied, so a second replay
 * reports everything again.
 */
using System.Collections.Concurrent;

namespace RENNOTIX.Tools.G2Utility
{
    public class ThreadSafeErrorContext : IErrorContext
    {
        private readonly ConcurrentQueue<MessageData> _errors = new ConcurrentQueue<MessageData>();
        private readonly ConcurrentQueue<MessageData> _warnings = new ConcurrentQueue<MessageData>();
        private readonly ConcurrentQueue<MessageData> _messages = new ConcurrentQueue<MessageData>();


        #region Methods

        public void ReportMessage(string message)
        {
            ReportMessage(message, null);
        }


        public void ReportMessage(string message, IErrorMessageOrigin origin)
        {
            _messages.Enqueue(new MessageData {Origin = origin, Message = message});
        }


        public void ReportWarning(string message)
        {
            ReportWarning(message, null);
        }


        public void ReportWarning(string message, IErrorMessageOrigin origin)
        {
            _warnings.Enqueue(new MessageData {Origin = origin, Message = message});
        }


        public void ReportError(string message)
        {
            ReportError(message, null);
        }


        public void ReportError(string message, IErrorMessageOrigin origin)
        {
            _errors.Enqueue(new MessageData {Origin = origin, Message = message});
        }


        public void ReportAllErrorInto(IErrorContext errorContext)
        {
            // Enumerating a ConcurrentQueue walks a snapshot, so reports added during the replay
            // are not included.
            foreach (var item in _errors)
                errorContext.ReportError(item.Message, item.Origin);

            foreach (var item in _warnings)
                errorContext.ReportWarning(item.Message, item.Origin);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Pairs a message with its optional origin so both can be replayed together.
        /// </summary>
        private class MessageData
        {
            public IErrorMessageOrigin Origin;
            public string Message;
        }

        #endregion
    }
}
