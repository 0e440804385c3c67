/*
 * Contracts for a console target and for the per-platform manager that lists targets. An ITarget
 * reports TTY output, state changes and crashes through events, and keeps cached info until
 * RefreshTargetInfo is called. It exposes running and claiming, with a VoidResult check for
 * running, resetting and claiming. An ITargetManager must be disposable; it refreshes and lists
 * its targets and reports its platform type, versions and optional user options.
 */
using System;
using System.Collections.Generic;

using RENNOTIX.Tools.Base;
using RENNOTIX.Base.Model.Errors;

namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
  public interface ICrashInfo
  {
    string Message { get; }
    IEnumerable<UInt64> BackTrace { get; }
  }

  public delegate void TTYOutputHandler(string line);
  public delegate void TargetStateChangedHandler(TargetState newState);
  public delegate void TargetCrashedHandler(ICrashInfo crashInfo);

  public interface ITarget
  {
    event TTYOutputHandler TTYOutput;
    event TargetStateChangedHandler TargetStateChanged;
    event TargetCrashedHandler TargetCrashed;

    string ID { get; }

    TargetInfo CachedTargetInfo { get; }

    Result<bool, IEnumerable<ErrorMessage>> RefreshTargetInfo();

    Result<IProcess> RunUnsafe(string path, string cmdline);

    IDisposable ClaimUnsafe(ClaimMode mode);

    VoidResult IsRunable { get; }
    VoidResult IsResetable { get; }
    VoidResult IsClaimable { get; }
  }

  public interface ITargetManager: IDisposable
  {
    Result<bool, IEnumerable<ErrorMessage>> RefreshTargets();

    IEnumerable<ITarget> Targets { get; }
    TargetType Type { get; }
    string APIVersion { get; }
    string TargetManagerVersion { get; }
    Object UserOptions { get; }
  }
}
