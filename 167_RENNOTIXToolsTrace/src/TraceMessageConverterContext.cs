/*
 * Carries a TraceContextMessage into TraceMessageConverter so packets can leave out the process
 * ID, process name, platform and host and take them from that message instead. Its
 * ITypeDescriptorContext and IServiceProvider members return null, false or nothing, since the
 * converter reads only ContextMessage.
 */
using System;
using System.ComponentModel;

namespace RENNOTIX.Tools.Trace
{
    public sealed class TraceMessageConverterContext :
        ITypeDescriptorContext, IServiceProvider
    {
        private readonly TraceContextMessage contextMessage;

        public TraceMessageConverterContext(TraceContextMessage contextMessage)
        {
            this.contextMessage = contextMessage;
        }

        public TraceContextMessage ContextMessage
        {
            get { return contextMessage; }
        }

        public IContainer Container
        {
            get { return null; }
        }

        public object Instance
        {
            get { return null; }
        }

        public void OnComponentChanged()
        {
        }

        public bool OnComponentChanging()
        {
            return false;
        }

        public PropertyDescriptor PropertyDescriptor
        {
            get { return null; }
        }

        public object GetService(Type serviceType)
        {
            return null;
        }
    }
}
