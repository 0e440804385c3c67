/*
 * Keeps a live record of nested Operation objects. Each managed thread gets its own
 * ConcurrentStack, keyed by its thread id. Operations of Origin.ENGINE all share one stack under
 * the reserved key ENGINE_STACK_ID. Push and Pop keep a per-origin counter array in step with the
 * stacks and log begin and end when enabled. Pop also hands each finished operation to an
 * OperationArchive, which History reads. Initialize must run before the query methods and Push or
 * Pop, which require IsInitialized.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Linq;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;


namespace RENNOTIX.Tools.G2Utility
{
    public static class CurrentOperations
    {
      #region Constants

        private const string TRACE_CHANNEL = "Operations";

        /// <summary>
        /// Key of the shared engine stack. CurrentStack and EngineStack both require the calling
        /// thread's id to differ from this value, so no thread stack ever sits under the engine
        /// key.
        /// </summary>
        private const int ENGINE_STACK_ID     = -1;
        /// <summary>
        /// Passed to Pop only to select the calling thread's own stack. Any value other than
        /// ENGINE_STACK_ID has the same effect, and this value is never used as a dictionary key.
        /// </summary>
        private const int NON_ENGINE_STACK_ID =  0;

      #endregion


      #region Fields

        /// <summary>
        /// Null until Initialize, which is what IsInitialized tests. Stacks are added lazily on a
        /// thread's first push and are never removed.
        /// </summary>
        private static ConcurrentDictionary<int, ConcurrentStack<Operation>> operations = null;
        /// <summary>
        /// One slot per Origin value, indexed by casting the Origin to int, so the enum values must
        /// run from 0 upward without gaps. Slots are changed only through Interlocked.
        /// </summary>
        private static int[] operationCounts = null;
        /// <summary>
        /// The id of the thread that called Initialize; OnMainThread treats that thread as the main
        /// one.
        /// </summary>
        private static int mainThreadId = -1;

        private static OperationArchive history;

      #endregion 


      /// <summary>
      /// A second call returns early. Call it from the thread that should count as main, because
      /// that thread's id is captured here.
      /// </summary>
      public static void Initialize()
      {
        if (IsInitialized)
          return;

        operations = new ConcurrentDictionary<int, ConcurrentStack<Operation>>();
        operationCounts = new int[Enum.GetValues(typeof(Origin)).Length];
        mainThreadId = Thread.CurrentThread.ManagedThreadId;

        history = new OperationArchive();
      }

      public static bool IsInitialized
      {
        get { return (operations != null); }
      }

      public static bool IsLoggingEnabled
      {
        get;
        set;
      }
      
      public static bool IsTracingStrayOperationsEnabled
      {
        get;
        set;
      }

      public static bool HasUserOperations
      {
        get 
        {
          G2Debug.Require(IsInitialized);

          // A total above zero means at least one user-origin operation is currently open on some
          // stack, the engine stack included.
          return UserOrigins.USER_ORIGINS.Sum(origin => CountOperations(origin)) > 0;
        }
      }

      public static int CountOperations(Origin createdBy)
      {
        G2Debug.Require(IsInitialized);

        // Push increments and Pop decrements this count, so it reflects operations still open, not
        // the total ever started.
        return operationCounts[(int) createdBy];
      }

      public static IEnumerable<Operation> OnMainThread()
      {
        G2Debug.Require(IsInitialized);

        return OnThread(mainThreadId);
      }

      public static IEnumerable<Operation> OnThread(int threadId)
      {
        G2Debug.Require(IsInitialized);

        ConcurrentStack<Operation> result = null;
        // A thread that has never pushed has no stack; an empty sequence is returned instead of
        // creating one.
        if (!operations.TryGetValue(threadId, out result))
          return Enumerable.Empty<Operation>();

        // ToArray copies the stack in pop order, so the first element is the innermost, most
        // recently pushed operation.
        return result.ToArray();
      }

      public static IEnumerable<Operation> StartedBy(Origin origin)
      {
        G2Debug.Require(IsInitialized);

        TraceSink.TraceInfo(TRACE_CHANNEL, "Fetching operations with origin '{0}'. If queried frequently, this should be special-cased and optimized.", origin);

        // SelectMany is lazy, so each stack is copied only when the result is enumerated.
        // Enumerating again reads the current state of the stacks again.
        return operations.Values.SelectMany(stack => GetOperationsOfOrigin(stack, origin));
      }

      public static IEnumerable<Operation> StartedByUser()
      {
        G2Debug.Require(IsInitialized);

        return operations.Values.SelectMany(GetUserOperations);
      }

      public static Tuple<Operation, DateTime>[] History()
      {
        G2Debug.Require(IsInitialized);

        return history.Operations();
      }


      #region Private


      private static IEnumerable<Operation> GetUserOperations(ConcurrentStack<Operation> stack)
      {
        return GetOperationsOfOrigin(stack, UserOrigins.USER_ORIGINS);
      }

      private static IEnumerable<Operation> GetOperationsOfOrigin(ConcurrentStack<Operation> stack, Origin origin)
      {
        return stack.ToArray().Where(op => op.Origin == origin);
      }

      private static IEnumerable<Operation> GetOperationsOfOrigin(ConcurrentStack<Operation> stack, IEnumerable<Origin> origins)
      {
        // Contains is evaluated against origins once for every operation in the snapshot.
        return stack.ToArray().Where(op => origins.Contains(op.Origin));
      }

      private static void IncrementCounter(Operation operation)
      {
        G2Debug.AssertNotNull(operation);

        int index = (int) operation.Origin;

        // Interlocked keeps the count exact when several threads push or pop operations of the
        // same origin at once.
        Interlocked.Increment(ref operationCounts[index]);
      }

      private static void DecrementCounter(Operation operation)
      {
        G2Debug.AssertNotNull(operation);

        int index = (int) operation.Origin;

        Interlocked.Decrement(ref operationCounts[index]);
      }

      private enum EventType { BEGIN, END };
      private static void Log(EventType type, Operation operation)
      {
        G2Debug.AssertNotNull(operation);

        // Either the global switch or the operation's own flag is enough to turn logging on.
        if ((!IsLoggingEnabled) && (!operation.IsLoggingForceEnabled))
          return;

        string emptyString = string.Empty;

        Thread thread = Thread.CurrentThread;
        bool   isEnd  = (type == EventType.END);

        // For example, a thread named Worker ending user operation Save after 12.5 ms traces
        // "Thread 'Worker' Ending User Operation 'Save' 12.50ms" in a culture that uses '.'
        // decimals. An unnamed thread shows its numeric id instead.
        TraceSink.TraceInfo(TRACE_CHANNEL, "Thread '{0}' {1} {2}Operation '{3}' {4}{5}", 
                            thread.Name ?? thread.ManagedThreadId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                            isEnd ? "Ending" : "Starting",
                            operation.IsUserOperation ? "User " : emptyString,
                            operation.Name, 
                            isEnd ? operation.Elapsed.TotalMilliseconds.ToString("N") : emptyString,
                            isEnd ? "ms" : emptyString);
      }
      
      /// <summary>
      /// Traces only for a non-user, non-remote operation pushed while no user-origin operation is
      /// open anywhere. Push calls this after incrementing the counter.
      /// </summary>
      private static void TraceStrayOperationIfNecessary(Operation operation)
      {
        G2Debug.AssertNotNull(operation);

        // bail if we shouldn't be checking
        if (!IsTracingStrayOperationsEnabled)
          return;

        // bail if this was started by a user
        if (operation.IsUserOperation)
          return;

        // bail if this is triggered remotely
        if (operation.Origin == Origin.REMOTE)
          return;

        // the previous conditions mean that we should have seen some user operation by now.
        if (HasUserOperations)
          return;

        // this operation isn't triggered by user, and it isn't remote, and we didn't see any user operations before this
        TraceSink.TraceInfo(TRACE_CHANNEL, "No User Operations leading up to '{0}'. Was this operation triggered remotely?. If yes, mark it as a remote operation. If not, mark it or any of its ancestors as a user operation", operation.Name);
      }
      
      /// <summary>
      /// Returns the calling thread's stack, creating it on first use. Under contention GetOrAdd
      /// may run the factory more than once, but only one stack is stored per key.
      /// </summary>
      private static ConcurrentStack<Operation> CurrentStack
      {
        get 
        {
          int threadId = Thread.CurrentThread.ManagedThreadId;

          // engine threads should be using EngineStack (static)
          G2Debug.Require(threadId != ENGINE_STACK_ID);

          return operations.GetOrAdd(threadId, key => new ConcurrentStack<Operation>());
        }
      }

      /// <summary>
      /// Returns the same shared stack whichever thread asks; the check only keeps thread stacks
      /// off the engine key.
      /// </summary>
      private static ConcurrentStack<Operation> EngineStack
      {
        get 
        {
          int threadId = Thread.CurrentThread.ManagedThreadId;

          G2Debug.Require(threadId != ENGINE_STACK_ID);

          return operations.GetOrAdd(ENGINE_STACK_ID, key => new ConcurrentStack<Operation>());
        }
      }


      #endregion


      #region Message Passing


      #region Engine


      [Obsolete("Only exposes functionality to RENNOTIX.ToolsBase.Model.Engine.ActiveEngineController and should not be called from elsewhere.")]
      public static void PushEngineOperation(string operationName)
      {
        G2Debug.AssertHasValue(operationName);

        // The operation is not returned here. PopEngineOperation later takes the top of the shared
        // engine stack, so begin and end need not happen on the same thread.
        Operation.Start(Origin.ENGINE, operationName, 0);
      }


      #endregion


      #endregion


      #region Should be internal


      [Obsolete("Only exposes functionality to RENNOTIX.Tools.G2Utility.Operation and should not be called.")]
      internal static Operation Push(Operation operation)
      {
        G2Debug.Require(IsInitialized);
        G2Debug.AssertNotNull(operation);

        // Every non-engine operation goes on the calling thread's stack, so its matching Pop must
        // run on that same thread.
        ConcurrentStack<Operation> stack = (operation.Origin == Origin.ENGINE ? EngineStack : CurrentStack);

        stack.Push(operation);

        // The counter is raised before the stray check, so HasUserOperations already counts this
        // operation.
        IncrementCounter(operation);
        Log(EventType.BEGIN, operation);
        TraceStrayOperationIfNecessary(operation);

        return operation;
      }

      [Obsolete("Only exposes functionality to RENNOTIX.Tools.G2Utility.Operation and should not be called.")]
      internal static Operation Pop()
      {
        return Pop(NON_ENGINE_STACK_ID);
      }

      [Obsolete("Only exposes functionality to RENNOTIX.ToolsBase.Model.Engine.ActiveEngineController and should not be called from elsewhere.")]
      public static void PopEngineOperation()
      {
        // Pop returns null on an empty engine stack, which the assertion that follows catches.
        Operation result = Pop(ENGINE_STACK_ID);
        G2Debug.AssertNotNull(result);
        G2Debug.Ensure(result.Origin == Origin.ENGINE);
        // Stops the popped operation's finalizer from running.
        GC.SuppressFinalize(result);
      }

      private static Operation Pop(int stackId)
      {
        G2Debug.Require(IsInitialized);

        Operation operation;

        // Only ENGINE_STACK_ID selects the engine stack; any other id means the calling thread's
        // stack.
        ConcurrentStack<Operation> stack = (stackId == ENGINE_STACK_ID ? EngineStack : CurrentStack);
        
        // On an empty stack TryPop leaves operation null, and the method returns before touching
        // the counters or the history.
        stack.TryPop(out operation);

        if (operation == null)
          return null;

        DecrementCounter(operation);
        Log(EventType.END, operation);

        // Archiving comes after the counter and log updates, so History lists operations in the
        // order they ended.
        history.ArchiveIfNecessary(operation);

        return operation;
      }


      #endregion
    }
}
