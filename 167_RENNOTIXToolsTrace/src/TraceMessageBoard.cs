/*
 * Gives each message board a process-wide numeric ID and routes posts and clears for that ID to
 * TraceSink. The extension methods in TraceMessageBoardUtil mark a board as used before every
 * post, so disposing the board clears it only when something was posted to it. Disposal sets the
 * ID to uint.MaxValue, which equals TraceMessage.NO_BOARD_ID, and that value also serves as the
 * already-disposed marker.
 */
using System.Threading;
using JetBrains.Annotations;

namespace RENNOTIX.Tools.Trace
{
    public static class TraceMessageBoardUtil
    {
        /// <summary>
        /// The level-specific overloads only pick a TraceLevel and forward to Post, so all sending
        /// goes through the two Post methods.
        /// </summary>
        public static void PostError([NotNull] this TraceMessageBoard messageBoard, string channel, string message)
        {
            Post(messageBoard, TraceMessage.TraceLevel.Error, channel, message);
        }

        [StringFormatMethod("format")]
        public static void PostError([NotNull] this TraceMessageBoard messageBoard, string channel, string format, params object[] args)
        {
            Post(messageBoard, TraceMessage.TraceLevel.Error, channel, format, args);
        }

        public static void PostWarning([NotNull] this TraceMessageBoard messageBoard, string channel, string message)
        {
            Post(messageBoard, TraceMessage.TraceLevel.Warning, channel, message);
        }

        [StringFormatMethod("format")]
        public static void PostWarning([NotNull] this TraceMessageBoard messageBoard, string channel, string format, params object[] args)
        {
            Post(messageBoard, TraceMessage.TraceLevel.Warning, channel, format, args);
        }

        public static void PostInfo([NotNull] this TraceMessageBoard messageBoard, string channel, string message)
        {
            Post(messageBoard, TraceMessage.TraceLevel.Information, channel, message);
        }

        [StringFormatMethod("format")]
        public static void PostInfo([NotNull] this TraceMessageBoard messageBoard, string channel, string format, params object[] args)
        {
            Post(messageBoard, TraceMessage.TraceLevel.Information, channel, format, args);
        }

        public static void PostPrint([NotNull] this TraceMessageBoard messageBoard, string channel, string message)
        {
            Post(messageBoard, TraceMessage.TraceLevel.Print, channel, message);
        }

        [StringFormatMethod("format")]
        public static void PostPrint([NotNull] this TraceMessageBoard messageBoard, string channel, string format, params object[] args)
        {
            Post(messageBoard, TraceMessage.TraceLevel.Print, channel, format, args);
        }

        public static void Post([NotNull] this TraceMessageBoard messageBoard, TraceMessage.TraceLevel level, string channel, string message)
        {
            // Marking the board before sending means Dispose will send a clear for it; Clear
            // itself does not mark the board.
            messageBoard.SetUsed();
            TraceSink.SendMessage(messageBoard.ID, level, channel, message);
        }

        [StringFormatMethod("format")]
        public static void Post([NotNull] this TraceMessageBoard messageBoard, TraceMessage.TraceLevel level, string channel, string format, params object[] args)
        {
            messageBoard.SetUsed();
            TraceSink.SendMessage(messageBoard.ID, level, channel, format, args);
        }

        public static void Clear([NotNull] this TraceMessageBoard messageBoard)
        {
            TraceSink.ClearMessageBoard(messageBoard.ID);
        }
    }

    public sealed class TraceMessageBoard : System.IDisposable
    {
        /// <summary>
        /// Shared by all boards; Interlocked.Increment returns the new value, so the first board
        /// gets ID 2, and IDs stay clear of PERMANENT_BOARD_ID (0) until the counter wraps.
        /// </summary>
        private static int idSeed = 1;
        /// <summary>
        /// Written by SetUsed and read by Dispose; volatile makes a write from a posting thread
        /// visible to the thread that disposes the board.
        /// </summary>
        private volatile bool used;
        private uint id;

        /// <summary>
        /// Allocates a new message board.
        /// </summary>
        public TraceMessageBoard()
        {
            this.id = (uint)Interlocked.Increment(ref idSeed);
        }

        /// <summary>
        /// Gets the message board ID for messages associated with this board.
        /// </summary>
        public uint ID
        {
            get { return id; }
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        ~TraceMessageBoard()
        {
            this.Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            // Only explicit disposal clears the board; the finalizer passes false, so a board that
            // is only collected is never cleared. The uint.MaxValue check makes a second Dispose
            // do nothing.
            if (disposing && id != uint.MaxValue)
            {
                if (used) TraceMessageBoardUtil.Clear(this);

                // From here on ID returns NO_BOARD_ID, so later posts through this board carry the
                // no-board marker and IsPinnedMessage is false for them.
                id = uint.MaxValue;
            }
        }

        internal void SetUsed()
        {
            this.used = true;
        }
    }
}
