/*
 * Aggregates status polling across every target manager name that TargetManager lists, whether or
 * not that manager loaded. The constructor builds one SingleTargetManagerStatusChecker per name,
 * passing fixed check intervals and a per-type maximum poll time, and subscribes to that checker's
 * change events. Those events are raised again as this class's TargetsChanged and ErrorsChanged.
 * Callers read results through CachedTargetGroups and Errors and switch polling with Enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Tools.G2Utility;
using TargetModel = RENNOTIX.ToolsBase.Model.ConsoleAutomation;

namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  public sealed class TargetManagerStatusChecker : DisposableSingleton<TargetManagerStatusChecker>
  {
    private const int TARGET_MANAGER_CHECK_INTERVAL = 10000;
    private const int PER_TARGET_CHECK_INTERVAL = 1000;

    /// <summary>
    /// The constructor looks this up by each manager's target type; a type without an entry makes
    /// the indexer throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<TargetType, int> maxExpectedPollTimes = new Dictionary<TargetType, int>
    {
      { TargetType.XboxOne, 6000 },
      { TargetType.PS4, 6000 },
    };

    private readonly List<SingleTargetManagerStatusChecker> checkers = new List<SingleTargetManagerStatusChecker>();

    public TargetManagerStatusChecker()
    {
      foreach (var targetManagerName in DisposableSingleton<TargetManager>.Instance.TargetManagers)
      {
        var checker = new SingleTargetManagerStatusChecker(
          targetManagerName, TARGET_MANAGER_CHECK_INTERVAL, PER_TARGET_CHECK_INTERVAL,
          maxExpectedPollTimes[DisposableSingleton<TargetManager>
            .Instance.GetTargetManagerTargetType(targetManagerName)]);

        checker.TargetsChanged += checker_TargetsChanged;
        checker.ErrorsChanged += checker_ErrorsChanged;

        this.checkers.Add(checker);
      }
    }

    public bool Enabled
    {
      // Reports only the first checker's state, relying on the setter to keep every checker in
      // step; with no checkers, First throws.
      get { return this.checkers.First().Enabled; }
      set
      {
        foreach (var eachChecker in this.checkers)
        {
          eachChecker.Enabled = value;
        }
      }
    }

    public event Action TargetsChanged = null;

    public IEnumerable<CachedTargetGroup> CachedTargetGroups
    {
      get
      {
        // Lazy: each enumeration calls GetCachedTargets again, so two passes can see different
        // results.
        foreach (var each in this.checkers)
        {
          bool completeResult;
          var targets = each.GetCachedTargets(out completeResult);

          yield return new CachedTargetGroup(targets, each.TargetType, completeResult);
        }
      }
    }

    public event Action ErrorsChanged = null;

    public IEnumerable<ErrorMessage> Errors
    {
      get
      {
        // Built eagerly into a new list on every read.
        var allErrors = new List<ErrorMessage>();

        foreach (var checker in checkers)
        {
          allErrors.AddRange(checker.Errors);
        }

        return allErrors;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        foreach (var checker in this.checkers)
        {
          // Unsubscribing before disposal stops a disposing checker from forwarding further events
          // to subscribers.
          checker.TargetsChanged -= this.checker_TargetsChanged;
          checker.ErrorsChanged -= this.checker_ErrorsChanged;

          checker.Dispose();
        }

        this.checkers.Clear();
      }
    }

    private void checker_TargetsChanged()
    {
      // Copying the delegate first means a handler removed after the null check cannot lead to a
      // null invocation.
      var targetsChanged = TargetsChanged;

      if (targetsChanged != null)
      {
        targetsChanged();
      }
    }

    private void checker_ErrorsChanged()
    {
      var errorsChanged = ErrorsChanged;

      if (errorsChanged != null)
      {
        errorsChanged();
      }
    }
  }
}
