/*
 * Reports the progress of a long loop at most once per interval. Callers pass Update the current
 * index and, optionally, a total. Update rate-limits by wall-clock time, estimates time remaining
 * from the average time per item so far, and hands everything to a print delegate. Disposal prints
 * one final report with zero remaining. The text overload of Start builds a delegate that formats
 * a standard message for an IErrorContext, by default a shared console context.
 */
using System;

using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.G2Utility
{
  public sealed class ProgressReporter : DisposableUtil.ManagedStrictDisposable
  {
    private const int DEFAULT_REPORT_INTERVAL = 2000;

    #region Construction

    public static ProgressReporter Start(string text, int reportInterval = DEFAULT_REPORT_INTERVAL, int? initialCount = null, IErrorContext context = null)
    {
      ProgressReporterDelegate print = (index, count, elapsed, remaining) => StandardUpdate(text, index, count, elapsed, remaining, context ?? defaultErrorContext);

      return new ProgressReporter(print, reportInterval, initialCount);
    }

    public static ProgressReporter Start(ProgressReporterDelegate print, int reportInterval = DEFAULT_REPORT_INTERVAL, int? initialCount = null)
    {
      return new ProgressReporter(print, reportInterval, initialCount);
    }

    #endregion


    public void Update(int index, int newCount)
    {
      count = newCount;

      Update(index);
    }

    public void Update(int index, int? newCount)
    {
      count = newCount;

      Update(index);
    }

    public void Update(int index)
    {
      mostRecentIndex = index;

      DateTime now = DateTime.Now;
      double elapsedMillis = (now - lastReportTime).TotalMilliseconds;

      // The check is strictly greater than the interval, and lastReportTime starts at startTime.
      // So nothing prints until one full interval has passed, and short jobs print only the final
      // disposal report.
      if (elapsedMillis > reportInterval)
      {
        lastReportTime = now;

        TimeSpan elapsedDelta = (now - startTime);

        TimeSpan? remaining = null;

        if (count.HasValue)
        {
          if (index >= count.Value)
          {
            remaining = TimeSpan.Zero;
          }
          else if (index > 0)
          {
            // For example, 20 s elapsed at index 40 of 100 gives 0.5 s per item, 60 items left and
            // 30 s remaining. At index 0 remaining stays null because there is no rate yet.
            double secondsPerOperationSoFar = elapsedDelta.TotalSeconds / index;

            double estimatedRemainingSeconds = (count.Value - index) * secondsPerOperationSoFar;

            remaining = TimeSpan.FromSeconds(estimatedRemainingSeconds);
          }
        }

        print(index, count, elapsedDelta, remaining);
      }
    }

    #region Disposal

    protected override void DisposeManagedResources()
    {
      TimeSpan remaining = TimeSpan.Zero;

      // When no count is known, the last index passed to Update is reported as the final index.
      print(count ?? mostRecentIndex, count, (DateTime.Now - startTime), remaining);
    }

    #endregion

    #region Private Fields

    private readonly DateTime startTime;
    private DateTime lastReportTime;
    private int mostRecentIndex;
    private int? count;

    private readonly ProgressReporterDelegate print;
    private readonly int reportInterval;

    #endregion

    private ProgressReporter(ProgressReporterDelegate print, int reportInterval, int? initialCount)
    {
      this.print = print;
      this.reportInterval = reportInterval;
      this.count = initialCount;

      startTime = DateTime.Now;
      lastReportTime = startTime;
    }

    private static void StandardUpdate(string text, int index, int? count, TimeSpan elapsed, TimeSpan? remaining, IErrorContext context)
    {
      if (!count.HasValue)
      {
        context.ReportMessage("{0}: {1} / ? (?% done)", text, index + 1);
      }
      else if(index >= count)
      {
        context.ReportMessage("{0}: {1} / {1} (100% done in {2})", text, count, elapsed);
      }
      else
      {
        // The item number shown is index + 1, but the percent is computed from index. So index 49
        // of 200 prints "50 / 200 (24.5% done ...)".
        context.ReportMessage("{0}: {1} / {2} ({3:F1}% done in {4}; ETA: {5})",
                              text, 
                              index + 1, count, 
                              (count == 0 ?  100.0 : (index * 100.0) / count),
                              elapsed,
                              (remaining.HasValue) ? remaining.ToString() : "N/A");
      }
    }

    private static readonly ConsoleErrorContext defaultErrorContext = new ConsoleErrorContext();
  }
}
