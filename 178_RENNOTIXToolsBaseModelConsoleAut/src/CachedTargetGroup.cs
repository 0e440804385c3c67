/*
 * Immutable value pairing a sequence of targets with their platform type and a flag for whether
 * that result was complete. TargetManagerStatusChecker builds one per status checker from its
 * cached targets and keeps the sequence reference as given.
 */
using System.Collections.Generic;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  public struct CachedTargetGroup
  {
    private readonly TargetType targetType;
    private readonly bool completeResult;
    private readonly IEnumerable<ITarget> targets;

    public CachedTargetGroup(
      IEnumerable<ITarget> targets, TargetType targetType, bool completeResult)
    {
      this.completeResult = completeResult;
      this.targetType = targetType;
      this.targets = targets;
    }

    public bool CompleteResult
    {
      get { return completeResult; }
    }

    public TargetType TargetType
    {
      get { return targetType; }
    }

    public IEnumerable<ITarget> Targets
    {
      get { return targets; }
    }
  }
}
