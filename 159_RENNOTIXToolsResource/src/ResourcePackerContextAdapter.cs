using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Resource
{
    /// <summary>
    /// Adapts an error message sink to meet the packer context interface.
    /// </summary>
    public sealed class ResourcePackerContextAdapter: IResourcePackerContext
    {
        readonly IThreadSafeErrorContext threadSafeInnerContext;
        readonly IErrorContext innerContext;
        readonly object lockObject = new object();

        public ResourcePackerContextAdapter(IErrorContext innerContext)
        {
            this.innerContext = innerContext;
            // An inner context that is already thread safe is called directly, skipping the lock.
            this.threadSafeInnerContext = innerContext as IThreadSafeErrorContext;
        }

        /// <summary>
        /// Reports a message.
        /// </summary>
        /// <param name="sMessage">Message to be displayed.</param>
        public void ReportMessage(string sMessage)
        {
            if (this.threadSafeInnerContext != null)
            {
                this.threadSafeInnerContext.ReportMessage(sMessage);
                return;
            }
            
            // Messages and errors share one lock, so calls to a plain inner context never overlap.
            lock (this.lockObject)
            {
                this.innerContext.ReportMessage(sMessage);
            }
        }

        /// <summary>
        /// Reports an error.
        /// </summary>
        /// <param name="sMessage">Message to be displayed.</param>
        public void ReportError(string sMessage)
        {
            if (this.threadSafeInnerContext != null)
            {
                this.threadSafeInnerContext.ReportError(sMessage);
                return;
            }
            
            lock (this.lockObject)
            {
                this.innerContext.ReportError(sMessage);
            }
        }

        public void ReportMessage(string message, IErrorMessageOrigin origin)
        {
            ReportMessage(message);
        }

        /// <summary>
        /// A thread safe inner context has no warnings; they go to it as messages.
        /// </summary>
        public void ReportWarning(string message)
        {
            if (this.threadSafeInnerContext != null)
            {
                this.threadSafeInnerContext.ReportMessage(message);
                return;
            }

            lock (this.lockObject)
            {
                this.innerContext.ReportWarning(message);
            }
        }

        public void ReportWarning(string message, IErrorMessageOrigin origin)
        {
            ReportWarning(message);
        }

        public void ReportError(string message, IErrorMessageOrigin origin)
        {
            ReportError(message);
        }
    }
}
