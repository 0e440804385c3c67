/*
 * Reads trace messages out of a Windows event log, parsing each entry's data as a trace packet and
 * turning unreadable entries into error placeholder messages. EventLogMessageCollection walks the
 * entries lazily in either direction. EventLogLoader runs that walk newest first on its own thread
 * and hands the results over in batches through a locked buffer. The thread pauses at 200 buffered
 * messages until GetLoadedMessages drains the buffer or Dispose asks it to quit. Once every entry
 * is read and drained, it sets the buffer to null, which GetLoadedMessages reports as a null
 * result.
 */
namespace RENNOTIX.Tools.TraceViewer
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;
    using System.Threading;
    using Base;
    using static G2Utility.DisposableUtil;
    using Trace;

    public sealed class EventLogLoader : StrictDisposable
    {
        /// <summary>
        /// The loader thread waits when the buffer reaches exactly this many messages.
        /// </summary>
        private const int BUFFER_MAX_COUNT = 200;

        /// <summary>
        /// Volatile so the loader thread sees the flag that Dispose sets on another thread.
        /// </summary>
        private volatile bool quit;

        private readonly string logName;

        private Thread loaderThread;

        private readonly object bufferMutex = new object();

        /// <summary>
        /// Set by GetLoadedMessages after draining and by Dispose on quit; a signal set while no
        /// thread waits stays set until the next WaitOne.
        /// </summary>
        private readonly AutoResetEvent bufferEmptyOrQuitEvent = new AutoResetEvent(false);

        /// <summary>
        /// Becomes null after the loader has read every entry and the last batch was taken, which
        /// marks the end of loading.
        /// </summary>
        private List<TraceMessage> buffer = new List<TraceMessage>();

        public EventLogLoader(string logName)
        {
            this.logName = logName;
        }

        public void Start()
        {
            // Only the first call starts a thread; later calls do nothing while the thread exists.
            if (this.loaderThread == null)
            {
                this.loaderThread = new Thread(this.LoadEventLog);
                this.loaderThread.Name = "Async. event log loader";
                this.loaderThread.Start();
            }
        }

        public IEnumerable<TraceMessage> GetLoadedMessages()
        {
            lock (this.bufferMutex)
            {
                if (this.buffer != null)
                {
                    // Reversed because the loader collects newest first: entries read as 4, 3, 2
                    // come back as 2, 3, 4. Successive batches still go from newer to older
                    // entries.
                    var newBuffer = new List<TraceMessage>(this.buffer.Count);
                    for (int i = this.buffer.Count - 1; i >= 0; --i)
                    {
                        newBuffer.Add(this.buffer[i]);
                    }

                    this.buffer.Clear();
                    this.bufferEmptyOrQuitEvent.Set();
                    return newBuffer;
                }
            }

            // Null means loading has finished and nothing is left; before Start, or while nothing
            // is buffered, an empty list is returned instead.
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.loaderThread != null)
                {
                    // Quit is set before the signal so that the woken thread sees it and leaves
                    // both loops; Join then waits for the thread to end.
                    this.quit = true;
                    this.bufferEmptyOrQuitEvent.Set();
                    this.loaderThread.Join();
                    this.loaderThread = null;
                }
            }
        }

        private void LoadEventLog()
        {
            var messages = new EventLogMessageCollection(this.logName);
            var enumerator = messages.ReverseMessages.GetEnumerator();
            // Quit is checked before each entry, so Dispose stops the walk between entries.
            while (!this.quit && enumerator.MoveNext())
            {
                var bufferFull = false;
                lock (this.bufferMutex)
                {
                    this.buffer.Add(enumerator.Current);
                    bufferFull = this.buffer.Count == BUFFER_MAX_COUNT;
                }

                if (bufferFull)
                {
                    // Blocks outside the lock until a batch is taken or quit is requested.
                    this.bufferEmptyOrQuitEvent.WaitOne();
                }
            }

            // After the last entry, waits until the remaining messages have been drained, so the
            // buffer becomes null only when nothing is left in it.
            while (!this.quit)
            {
                lock (this.bufferMutex)
                {
                    if (this.buffer.Count == 0)
                    {
                        break;
                    }
                }

                this.bufferEmptyOrQuitEvent.WaitOne();
            }

            lock (this.bufferMutex)
            {
                // Done under the lock, because GetLoadedMessages checks and reads the buffer under
                // the same lock.
                this.buffer = null;
            }
        }
    }

    public class EventLogMessageCollection
    {
        private readonly EventLog eventLog;

        public EventLogMessageCollection(string logName)
        {
            this.eventLog = new EventLog(logName);
        }

        public IEnumerable<TraceMessage> Messages
        {
            get
            {
                int entryCount = this.eventLog.Entries.Count;
                if (entryCount <= 0)
                {
                    return new TraceMessage[0];
                }

                return this.GetMessages(0, this.eventLog.Entries.Count - 1);
            }
        }

        public IEnumerable<TraceMessage> ReverseMessages
        {
            get
            {
                int entryCount = this.eventLog.Entries.Count;
                if (entryCount <= 0)
                {
                    return new TraceMessage[0];
                }

                // Newest entry first: indices run from count - 1 down to 0.
                return this.GetMessages(entryCount - 1, 0);
            }
        }

        private IEnumerable<TraceMessage> GetMessages(int firstEntryIndex, int lastEntryIndex)
        {
            int i = firstEntryIndex;
            // Lazy: each step re-reads the entry count, so if the log shrinks the walk stops at
            // the first index beyond its end.
            do
            {
                if (i >= this.eventLog.Entries.Count)
                {
                    break;
                }

                string errorMessage = null;
                EventLogEntry entry = null;

                try
                {
                    entry = this.eventLog.Entries[i];
                }
                catch (InvalidOperationException exc)
                {
                    // An entry that cannot be read becomes a placeholder carrying the exception
                    // text, whereas an ArgumentException ends the whole walk.
                    errorMessage = exc.ToString();
                }
                catch (ArgumentException)
                {
                    break;
                }

                // Entries with no data, and parses that return null without an error, yield
                // nothing at all.
                if (entry != null && entry.Data.Length != 0)
                {
                    // Decoded with the default encoding of the running system.
                    string body = Encoding.Default.GetString(entry.Data);
                    TraceMessage message = null;
                    try
                    {
                        message = Parser.ParseMessage(body);
                    }
                    catch (PacketSyntaxException exc)
                    {
                        errorMessage = "Broken packet:\r\n" +
                                       exc +
                                       "\r\nPacket contents:\r\n" +
                                       body +
                                       "<<<PACKET ENDS HERE";
                    }
                    catch (NotSupportedException exc)
                    {
                        errorMessage = "Unrecognized packet format:\r\n" +
                                       exc +
                                       "\r\nPacket contents:\r\n" +
                                       body +
                                       "<<<PACKET ENDS HERE";
                    }

                    if (message != null)
                    {
                        yield return message;
                        // Skips the placeholder check and goes to the loop condition for the next
                        // index.
                        continue;
                    }
                }

                if (errorMessage != null)
                {
                    yield return CreatePlaceholderMessage(i, firstEntryIndex, lastEntryIndex, errorMessage);
                }
            }
            while (MoveNext(ref i, firstEntryIndex, lastEntryIndex));
        }

        private static bool MoveNext(ref int index, int firstIndex, int lastIndex)
        {
            // Tells whether the current index was not yet the last, then steps toward the last.
            // Example: from 2 to 0 the calls return true at 2 and 1 and false at 0, so all three
            // entries are read. With equal bounds it returns false at once, so one entry is read.
            bool hasNext = index != lastIndex;
            if (firstIndex < lastIndex)
            {
                ++index;
            }
            else
            {
                --index;
            }

            return hasNext;
        }

        private static TraceMessage CreatePlaceholderMessage(
            int currentEntryIndex,
            int firstEntryIndex,
            int lastEntryIndex,
            string reason)
        {
            // Shows a 1-based position and total: reading index 4 of the range 9 down to 0 gives
            // 5/10.
            return CreatePlaceholderMessage(string.Format(
                "Missing entry: Unable to read entry {0}/{1} from the windows event log:\r\n{2}",
                currentEntryIndex + 1,
                Math.Max(firstEntryIndex, lastEntryIndex) + 1,
                reason));
        }

        private static TraceMessage CreatePlaceholderMessage(string body)
        {
            int pid = ProcessUtilities.GetCurrentProcessID();
            // Stamped with the current UTC time and the viewer's own process, platform and host,
            // at Error level and carrying this type's name.
            var m = new TraceMessage(
                DateTime.UtcNow,
                -1,
                uint.MaxValue,
                string.Empty,
                pid,
                ProcessUtilities.GetProcessName(pid),
                ProcessUtilities.GetPlatformName(),
                ProcessUtilities.GetHostName(),
                TraceSink.GetFunc(),
                0,
                TraceMessage.TraceLevel.Error,
                typeof(EventLogMessageCollection).Name,
                body);
            return m;
        }
    }
}
