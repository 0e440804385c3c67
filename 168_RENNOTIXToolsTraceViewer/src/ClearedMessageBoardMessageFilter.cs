/*
 * Hides trace messages that came before a clear command on their message board, and every message
 * of a process stamped at or before that process's end time. Two tables hold the state: the latest
 * clear time per board-and-process key, and the latest end time per process. Reset rebuilds them
 * from a message list, Update extends them message by message, and Include only reads them. Clear
 * times are compared by time stamp and then by message ID, so messages with the same stamp still
 * have an order. Both tables only move forward, because a clear or end that is already covered is
 * ignored.
 */
namespace RENNOTIX.Tools.TraceViewer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Trace;
    using G2Utility;

    // Removes all messages that are:
    // - older than the last clear command seen on their message board,
    // - involved in a process whose sign-off message was seen.
    public sealed class ClearedMessageBoardMessageFilter : IMessageFilter
    {
        /// <summary>
        /// Clear time per board within one process; entries at or before that process's end time
        /// are removed, since the end already hides those messages.
        /// </summary>
        private readonly Dictionary<MessageBoardKey, MessageTime>
            messageBoardClearTimes = new Dictionary<MessageBoardKey, MessageTime>();

        /// <summary>
        /// End time per process; a message of that process is hidden if its time stamp is equal or
        /// earlier.
        /// </summary>
        private readonly Dictionary<ProcessKey, DateTime>
            processEndTimes = new Dictionary<ProcessKey, DateTime>();

        public void Reset(IEnumerable<TraceMessage> messages)
        {
            this.messageBoardClearTimes.Clear();
            this.processEndTimes.Clear();
            foreach (var message in messages)
            {
                this.Update(message);
            }
        }

        public void ForceProcessEndTime(ProcessKey process, DateTime endTime)
        {
            MarkProcessEnd(process, endTime);
        }

        /// <summary>
        /// Returns true if any message was a clear command or a sign-off, even when neither table
        /// changed.
        /// </summary>
        public bool Update(IEnumerable<TraceMessage> messages)
        {
            var updateOccurred = false;
            foreach (var message in messages)
            {
                if (Update(message))
                {
                    updateOccurred = true;
                }
            }

            return updateOccurred;
        }

        public bool Update(TraceMessage message)
        {
            // A clear command is checked before a sign-off, so a message that is both only clears
            // its board.
            if (message.IsClearCommand)
            {
                MarkBoardCleared(message);
                return true;
            }

            if (message.IsSignOffMessage)
            {
                MarkProcessEnd(message);
                return true;
            }

            return false;
        }

        public bool Include(TraceMessage message)
        {
            // Example: a board cleared by message ID 5 at 10:00:00 hides a message at 10:00:00
            // with ID 3; one with ID 7 or a later time stamp is shown.
            var messageBoard = new MessageBoardKey(message);
            var time = new MessageTime(message);
            return !IsClearedAt(messageBoard, time);
        }

        private bool IsEndedAt(ProcessKey process, DateTime time)
        {
            DateTime endTime;
            // Inclusive, so a message stamped exactly at the end time is hidden too.
            return this.processEndTimes.TryGetValue(process, out endTime) &&
                   time <= endTime;
        }

        private void MarkProcessEnd(TraceMessage message)
        {
            var process = new ProcessKey(message);
            MarkProcessEnd(process, message.TimeStamp);
        }

        private void MarkProcessEnd(ProcessKey process, DateTime endTime)
        {
            // Skips if the process already ends at or after this time, so the recorded end only
            // grows. Otherwise board clears up to the new end are removed, because the end alone
            // now hides all older messages of the process.
            if (!IsEndedAt(process, endTime))
            {
                CollectionUtil.RemoveWhere(this.messageBoardClearTimes,
                    id =>
                        id.Key.processKey == process &&
                        id.Value.timeStamp <= endTime);
                this.processEndTimes[process] = endTime;
            }
        }

        private bool IsClearedAt(MessageBoardKey messageBoard, MessageTime time)
        {
            // A process end is checked first and compares time stamps only, ignoring message IDs.
            if (IsEndedAt(messageBoard.processKey, time.timeStamp))
            {
                return true;
            }

            MessageTime clearTime;
            // Strictly earlier, so the clear command itself is not hidden by its own clear time.
            if (this.messageBoardClearTimes.TryGetValue(messageBoard, out clearTime) &&
                time < clearTime)
            {
                return true;
            }

            return false;
        }

        private void MarkBoardCleared(TraceMessage message)
        {
            var board = new MessageBoardKey(message);
            var time = new MessageTime(message);
            MarkBoardCleared(board, time);
        }

        private void MarkBoardCleared(MessageBoardKey messageBoard, MessageTime clearTime)
        {
            // A clear that is already hidden, by a later clear of the same board or by the process
            // end, is dropped, so the stored clear time only moves later.
            if (!IsClearedAt(messageBoard, clearTime))
            {
                this.messageBoardClearTimes[messageBoard] = clearTime;
            }
        }

        [DebuggerDisplay("{timeStamp}/{messageID}")]
        private struct MessageTime
        {
            public readonly int messageID;

            public readonly DateTime timeStamp;

            public MessageTime(TraceMessage message)
            {
                this.messageID = message.ID;
                this.timeStamp = message.TimeStamp;
            }

            /// <summary>
            /// Orders by time stamp, then by message ID on equal stamps; equal stamp and ID give
            /// false for both &lt; and &gt;, so &lt;= and &gt;= are both true.
            /// </summary>
            public static bool operator <(MessageTime a, MessageTime b)
            {
                if (a.timeStamp < b.timeStamp)
                {
                    return true;
                }

                if (a.timeStamp == b.timeStamp && a.messageID < b.messageID)
                {
                    return true;
                }

                return false;
            }

            public static bool operator >(MessageTime a, MessageTime b)
            {
                if (a.timeStamp > b.timeStamp)
                {
                    return true;
                }

                if (a.timeStamp == b.timeStamp && a.messageID > b.messageID)
                {
                    return true;
                }

                return false;
            }

            public static bool operator <=(MessageTime a, MessageTime b)
            {
                return !(a > b);
            }

            public static bool operator >=(MessageTime a, MessageTime b)
            {
                return !(a < b);
            }
        }

        [DebuggerDisplay("{boardID}@{processKey}")]
        private struct MessageBoardKey
        {
            public readonly uint boardID;

            public readonly ProcessKey processKey;

            public MessageBoardKey(TraceMessage message)
            {
                this.boardID = message.BoardID;
                this.processKey = new ProcessKey(message);
            }

            /// <summary>
            /// Combines both fields so keys that are equal under Equals hash alike, as the
            /// dictionary requires.
            /// </summary>
            public override int GetHashCode()
            {
                var hasher = new Hasher();
                hasher.Append(this.boardID);
                hasher.Append(this.processKey.GetHashCode());
                return hasher.Value;
            }

            public override bool Equals(object other)
            {
                return other is MessageBoardKey &&
                       this.boardID == ((MessageBoardKey)other).boardID &&
                       this.processKey.Equals(((MessageBoardKey)other).processKey);
            }

            public static bool operator ==(MessageBoardKey a, MessageBoardKey b)
            {
                return a.Equals(b);
            }

            public static bool operator !=(MessageBoardKey a, MessageBoardKey b)
            {
                return !a.Equals(b);
            }
        }
    }
}
