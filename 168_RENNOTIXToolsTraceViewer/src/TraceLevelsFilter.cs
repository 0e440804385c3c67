/*
 * Passes a message when the switch for its trace level is on; the four switches are independent,
 * so any mix of error, warning, information and print levels can be shown.
 */
namespace RENNOTIX.Tools.TraceViewer
{
    using Trace;

    public sealed class TraceLevelsFilter : IMessageFilter
    {
        private bool errors;

        private bool warnings;

        private bool messages;

        private bool prints;

        public bool Errors
        {
            get { return this.errors; }
            set { this.errors = value; }
        }

        public bool Warnings
        {
            get { return this.warnings; }
            set { this.warnings = value; }
        }

        public bool Messages
        {
            get { return this.messages; }
            set { this.messages = value; }
        }

        public bool Prints
        {
            get { return this.prints; }
            set { this.prints = value; }
        }

        public bool Include(TraceMessage message)
        {
            // All switches start off, so a new filter rejects every message until one is set, and
            // levels other than these four are never included.
            if (this.errors && message.Level == TraceMessage.TraceLevel.Error)
            {
                return true;
            }

            if (this.warnings && message.Level == TraceMessage.TraceLevel.Warning)
            {
                return true;
            }

            if (this.messages &&
                message.Level == TraceMessage.TraceLevel.Information)
            {
                return true;
            }

            if (this.prints && message.Level == TraceMessage.TraceLevel.Print)
            {
                return true;
            }

            return false;
        }
    }
}
