/*
 * Wraps command-manager calls in one named command: construction begins it, a commit call ends it,
 * and disposal cancels it unless it was committed.
 */
using System;
using RENNOTIX.Tools.Base;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using JetBrains.Annotations;

namespace RENNOTIX.Tools.CommandSystem {
  public sealed class CompositeCommandScope : ManagedStrictDisposable {
    /// <summary>
    /// Set by either commit method so that disposal does not cancel a command that has already
    /// ended.
    /// </summary>
    bool committed;

    [StringFormatMethod("format")]
    public CompositeCommandScope(String format, params Object[] args) : this(String.Format(format, args)) {}
    public CompositeCommandScope(String name) {
      CommandManager.BeginCommand(name);
    }
    public void Commit() {
      // A scope may be committed only once.
      G2Debug.Assert(!committed);
      CommandManager.EndCommand();
      committed = true;
    }
    public void CommitIfNonEmpty() {
      G2Debug.Assert(!committed);
      CommandManager.EndNonEmptyCommand();
      committed = true;
    }
    protected override void DisposeManagedResources() {
      if (!committed) CommandManager.CancelCommand();
    }
  }
}
