/*
 * Disposable progress feedback holding a text, a total step count and the current step.
 */
using System;

namespace RENNOTIX.ToolsBase.Controls
{
    public interface ILongOperationFeedback : IDisposable
    {
        string Text { get; set; }
        int StepCount { get; set; }
        int Step { get; set; }
    }
}
