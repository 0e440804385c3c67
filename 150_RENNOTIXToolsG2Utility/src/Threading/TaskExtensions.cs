using System;
using System.Threading.Tasks;

namespace RENNOTIX.Tools.G2Utility.Threading
{
    /// <summary>
    /// Extension methods for Tasks
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Attaches a continuation that suppresses exceptions on a faulted task.
        /// </summary>
        /// <param name="task">The task whose exceptions are suppressed.</param>
        public static Task HandleUnobservedExceptionsSilently(this Task task)
        {
            // OnlyOnFaulted makes t.Exception non-null here. Handle(e => true) marks every inner
            // exception observed. The returned task is cancelled when the source does not fault.
            return task.ContinueWith(t =>
            {
                t.Exception.Flatten().Handle(e => true);
            },
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
