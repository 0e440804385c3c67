/*
 * Small Task helpers: one returns an already-completed task for a known value, and one unwraps a
 * finished Task<Result<T>> into a Result.
 */
using System;
using System.Threading.Tasks;
using RENNOTIX.Tools.Base;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;


namespace RENNOTIX.Tools.G2Utility.Threading
{
  public static class TaskUtil
  {
    public static Task<T> CreateCompletedTask<T>(T result)
    {
      TaskCompletionSource<T> completor = new TaskCompletionSource<T>();
      completor.SetResult(result);
      return completor.Task;
    }

    public static Result<T> Extract<T>(this Task<Result<T>> finishedTask)
    {
      G2Debug.Ensure(finishedTask.IsCompleted);

      // A faulted task's AggregateException text becomes a failure Result, instead of being
      // rethrown by reading Result.
      if (finishedTask.Exception != null) { return Result.Failure(finishedTask.Exception.ToString()); }

      return finishedTask.Result;
    }
  }
}
