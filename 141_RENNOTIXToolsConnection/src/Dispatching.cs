/*
 * Declares the dispatcher contract for posting actions, plus the delegate type used to handle
 * remote calls.
 */
using System;

namespace RENNOTIX.Tools.Connection
{
    public interface IDispatcher
    {
        void BeginInvoke(Action action);
        bool InvokeRequired { get; }
    }

    public delegate void RemoteCallHandler(RemoteCallManager.RemoteCall call);
}
