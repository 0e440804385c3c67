/*
 * Tallies trace messages by severity level into four public counters, adding a signed delta per
 * message so counts can go up or down, and compares tallies by value. Messages whose level matches
 * none of the four checked levels change no counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Tools.TraceViewer
{
    public sealed class Counters
    {
        public int errors;
        public int warnings;
        public int messages;
        public int prints;

        /// <summary>
        /// Returns false for null or for any object that is not a Counters; otherwise equal only
        /// when all four tallies match.
        /// </summary>
        public override bool Equals(object obj)
        {
            Counters other = obj as Counters;

            if ((object)other == null)
            {
                return false;
            }

            return
                this.errors == other.errors &&
                this.warnings == other.warnings &&
                this.messages == other.messages &&
                this.prints == other.prints;
        }

        public override int GetHashCode()
        {
            // Different tallies can collide, e.g. 1,2,0,0 and 2,1,0,0 both hash to 3, but equal
            // tallies always hash alike.
            return this.errors ^ this.warnings ^ this.messages ^ this.prints;
        }

        public static bool operator ==(Counters a, Counters b)
        {
            // Casting to object avoids recursing into this operator; two nulls are equal, while
            // null against non-null is not.
            if ((object)a == null)
            {
                return (object)b == null;
            }

            return a.Equals(b);
        }

        public static bool operator !=(Counters a, Counters b)
        {
            return !(a == b);
        }

        public void Reset()
        {
            this.errors = this.warnings = this.messages = this.prints = 0;
        }

        /// <summary>
        /// Passing -1 for the same messages undoes an earlier count made with +1.
        /// </summary>
        public void Count(IEnumerable<TraceMessage> messages, int delta)
        {
            foreach (TraceMessage message in messages)
            {
                this.Count(message, delta);
            }
        }

        public void Count(TraceMessage message, int delta)
        {
            if (message.Level == TraceMessage.TraceLevel.Error)
            {
                this.errors += delta;
            }
            else if (message.Level == TraceMessage.TraceLevel.Warning)
            {
                this.warnings += delta;
            }
            else if (message.Level == TraceMessage.TraceLevel.Information)
            {
                this.messages += delta;
            }
            else if (message.Level == TraceMessage.TraceLevel.Print)
            {
                this.prints += delta;
            }
        }
    }
}
