/*
 * Runs actions on the thread that owns a SynchronizationContext, by default the context current
 * when the invoker is constructed. Blocking mode uses Send, which waits for the action to finish;
 * asynchronous mode uses Post, which queues the action and returns at once. The action travels as
 * the state object, and Call casts it back and invokes it.
 */
using System;
using System.Threading;

using RENNOTIX.Tools.Base;


namespace RENNOTIX.Tools.G2Utility.Threading
{
    public class CrossThreadInvoker
    {
      public enum InvocationMode
      {
        INVOKE_BLOCKING,
        INVOKE_ASYNCHRONOUSLY
      }

      public CrossThreadInvoker() :
        this(InvocationMode.INVOKE_BLOCKING, SynchronizationContext.Current)
      {
      }

      public CrossThreadInvoker(InvocationMode invocationMode) :
        this(invocationMode, SynchronizationContext.Current)
      {
      }

      public CrossThreadInvoker(SynchronizationContext targetThreadContext) :
        this(InvocationMode.INVOKE_BLOCKING, targetThreadContext)
      {}

      public CrossThreadInvoker(InvocationMode invocationMode, SynchronizationContext targetThreadContext)
      {
        // On a thread with no SynchronizationContext, such as a plain worker thread, Current is
        // null, and this assertion catches it.
        G2Debug.AssertNotNull(targetThreadContext, "CrossThreadInvoker must be instantiated on Thread with a SynchronizationContext to invoke on that thread.");

        synchronizationContext = targetThreadContext;
        this.invocationMode = invocationMode;
      }

      public void ExecuteOnThread(Action action)
      {
        G2Debug.AssertNotNull(action);

        if (invocationMode == InvocationMode.INVOKE_BLOCKING)
         synchronizationContext.Send(Call, action);
        else
         synchronizationContext.Post(Call, action);

      }

      private static void Call(object state)
      {
        ((Action) state)();
      }

      private readonly InvocationMode invocationMode;
      private readonly  SynchronizationContext synchronizationContext;
    }
}
