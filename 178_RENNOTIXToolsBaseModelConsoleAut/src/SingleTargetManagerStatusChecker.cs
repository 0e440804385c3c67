/*
 * Polls one named target manager on a background thread. Each pass refreshes the manager's target
 * list and then each target's info, collecting every reported error. TargetsChanged or
 * ErrorsChanged is posted through an async operation when something differs from the previous
 * pass. The thread starts in the constructor only if the manager is loaded. It waits on a quit
 * event and a pause event between targets and between passes, so Enabled suspends or resumes
 * polling and disposal stops and joins the thread. The error list is shared between the poller
 * thread and readers under errorsMutex.
 */
namespace RENNOTIX.ToolsBase.Model.ConsoleAutomation
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using RENNOTIX.Base.Model.Errors;
    using RENNOTIX.Tools.Base;
    using RENNOTIX.Tools.G2Utility;
    using RENNOTIX.Tools.Trace;

    // Polling mechanism used by TargetManager class.
    internal sealed class SingleTargetManagerStatusChecker : DisposableUtil.ManagedStrictDisposable
    {
        public event System.Action TargetsChanged;

        /// <summary>
        /// Starts true, so the poller blocks at its first wait until Enabled is set. The initial
        /// RefreshTargets call still runs before that wait.
        /// </summary>
        private volatile bool paused = true;
        /// <summary>
        /// Auto-reset, signalled on every change of Enabled. It wakes the poller so it can
        /// re-evaluate paused.
        /// </summary>
        private AutoResetEvent pausedEvent = new AutoResetEvent(false);

        private ManualResetEvent quitEvent = new ManualResetEvent(false);

        /// <summary>
        /// A per-target refresh taking at least this many milliseconds is traced as a warning.
        /// </summary>
        private readonly int maxExpectedPollTimeMs;
        private readonly int targetManagerCheckInterval;
        private readonly int perTargetCheckInterval;
        private readonly string targetManagerName;
        private readonly SafeAsyncOperation aop;
        /// <summary>
        /// Written by the poller thread. It is true only after a pass refreshed every target, and
        /// false when the manager could not be obtained.
        /// </summary>
        private bool targetsComplete;

        private Thread statusCheckerThread;

        public SingleTargetManagerStatusChecker(string targetManagerName, int targetManagerCheckInterval, int perTargetCheckInterval, int maxExpectedPollTimeMs)
        {
            this.targetManagerName = targetManagerName;
            this.maxExpectedPollTimeMs = maxExpectedPollTimeMs;
            this.targetManagerCheckInterval = targetManagerCheckInterval;
            this.perTargetCheckInterval = perTargetCheckInterval;
            this.aop = SafeAsyncOperationManager.CreateOperation(null);

            // When the manager is not loaded, its error is stored and no thread is started.
            // ErrorsChanged is not raised for it, and no later poll retries.
            Result<ITargetManager, IEnumerable<ErrorMessage>> targetManager = this.GetTargetManager();
            
            if (targetManager.HasFailed)
            {
                this.errors.AddRange(targetManager.Information);
                return;
            }

            this.statusCheckerThread = new Thread(this.CheckStatus) { Name = $"Checker for {targetManagerName}." };
            this.statusCheckerThread.Start();
        }

        public bool Enabled
        {
            get
            {
                return !this.paused;
            }
            set
            {
                if (this.Enabled != value)
                {
                    this.paused = !value;
                    // Setting the event lets a poller blocked in Wait notice the change at once
                    // rather than after its timeout.
                    this.pausedEvent.Set();
                }
            }
        }

        public TargetType TargetType
        {
            get
            {
                return TargetManager.Instance.GetTargetManagerTargetType(this.targetManagerName);
            }
        }

        /// <summary>
        /// Returns an empty sequence when the manager is no longer loaded. completeResult is the
        /// flag from the most recent pass.
        /// </summary>
        public IEnumerable<ITarget> GetCachedTargets(out bool completeResult)
        {
            completeResult = this.targetsComplete;
            Result<ITargetManager, IEnumerable<ErrorMessage>> targetManager = this.GetTargetManager();
            return targetManager.HasSucceeded ? targetManager.Payload.Targets : Enumerable.Empty<ITarget>();
        }

        public event System.Action ErrorsChanged;

        public IEnumerable<ErrorMessage> Errors
        {
            get
            {
                lock (this.errorsMutex)
                {
                    // A copy is returned under the lock so callers can enumerate while the poller
                    // replaces entries.
                    return this.errors.ToList();
                }
            }
        }

        /// <summary>
        /// Defined as fields before the constructor body runs, so the constructor's failure path
        /// can add to it.
        /// </summary>
        private readonly List<ErrorMessage> errors = new List<ErrorMessage>();
        private readonly object errorsMutex = new object();

        protected override void DisposeManagedResources()
        {
            // quitEvent is nulled below, so a second call does nothing.
            if (this.quitEvent != null)
            {
                // Unpauses and signals the pause event. quitEvent is then set, and because it is
                // index 0 in Wait, WaitAny reports it first and Wait returns false.
                this.Enabled = true;
                this.quitEvent.Set();

                if (this.statusCheckerThread != null)
                {
                    // Blocks until CheckStatus returns. If a target refresh is in progress,
                    // disposal waits for it to finish.
                    this.statusCheckerThread.Join();
                }

                this.statusCheckerThread = null;

                DisposableUtil.DisposeAndNull(ref this.quitEvent);
                DisposableUtil.DisposeAndNull(ref this.pausedEvent);
            }
        }

        private Result<ITargetManager, IEnumerable<ErrorMessage>> GetTargetManager()
        {
            Result<ITargetManager> targetManager = TargetManager.Instance.GetLoadedTargetManager(this.targetManagerName);

            if (targetManager.HasSucceeded)
            {
                return Result.Success<ITargetManager, IEnumerable<ErrorMessage>>(targetManager.Payload);
            }

            // Turns the manager lookup failure into a single error-severity message whose origin
            // is built from this manager's TargetType.
            return Result.Failure<IEnumerable<ErrorMessage>>(new[] { new ErrorMessage(targetManager.Information.ToString(), new TargetManagerOrigin(this.TargetType), Severity.Error) });
        }

        private void CheckStatus()
        {
            List<ErrorMessage> newErrors;
            bool haveTargetsChanged;
            Result<ITargetManager, IEnumerable<ErrorMessage>> targetManager;
            ITargetManager targetManagerImpl;

            // One iteration is one full pass. Any early return happens only when Wait reports
            // quit; that exit skips UpdateErrors and UpdateTargets.
            do
            {
                newErrors = new List<ErrorMessage>();
                haveTargetsChanged = false;

                targetManager = this.GetTargetManager();
                // On success Information may carry no errors, so it is only appended when present.
                if (targetManager.Information != null)
                {
                    newErrors.AddRange(targetManager.Information);
                }

                targetManagerImpl = null;
                bool resultIsComplete = false;

                if (targetManager.HasSucceeded)
                {
                    targetManagerImpl = targetManager.Payload;

                    // Check for newly added targets e.g. added by user.
                    var refreshTargetsResult = targetManagerImpl.RefreshTargets();
                    haveTargetsChanged = refreshTargetsResult.Payload;
                    newErrors.AddRange(refreshTargetsResult.Information);

                    // Refresh status of associates targets for this TargetManager.
                    var stopWatch = new Stopwatch();
                    foreach (ITarget target in targetManagerImpl.Targets)
                    {
                        // Waiting before each target paces the pass by perTargetCheckInterval per
                        // target and is where pause and quit take effect.
                        if (!this.Wait(this.perTargetCheckInterval))
                        {
                            return;
                        }

                        stopWatch.Restart();

                        var refreshTargetInfoResult = target.RefreshTargetInfo();
                        newErrors.AddRange(refreshTargetInfoResult.Information);

                        // A failed refresh counts as a change when it reported any error, so
                        // listeners hear about targets that start failing.
                        bool hasTargetChanged = refreshTargetInfoResult.HasSucceeded ? refreshTargetInfoResult.Payload : refreshTargetInfoResult.Information.Any();
                        haveTargetsChanged = haveTargetsChanged || hasTargetChanged;

                        long elapsedTime = stopWatch.ElapsedMilliseconds;

                        // Example: with maxExpectedPollTimeMs 500, a refresh measured at 500 ms or
                        // more is traced.
                        if (elapsedTime >= this.maxExpectedPollTimeMs)
                        {
                            TraceSink.TraceWarning("TargetManager", "Polling of {0} in {1} took longer than expected: {2} ms.", target.CachedTargetInfo.Name, TargetManager.Instance.GetTargetManagerDescription(this.targetManagerName), elapsedTime);
                        }
                    }

                    resultIsComplete = true;
                }

                this.UpdateErrors(newErrors);
                this.UpdateTargets(haveTargetsChanged, resultIsComplete);
            } while ((targetManagerImpl != null && targetManagerImpl.Targets.Any()) || this.Wait(this.targetManagerCheckInterval));
        }

        /// <summary>
        /// Returns false on quit. It returns true only when unpaused and the full interval has
        /// elapsed since the call began. While paused it keeps waiting even past the interval.
        /// </summary>
        private bool Wait(int interval)
        {
            var waitHandles = new WaitHandle[2];
            waitHandles[0] = this.quitEvent;
            waitHandles[1] = this.pausedEvent;

            var stopWatch = new Stopwatch();
            stopWatch.Start();
            int timeLeft = interval;

            while (true)
            {
                // Once the interval is used up, the wait becomes infinite, so a paused poller
                // sleeps until an event arrives. Example: interval 1000, enabled at 1500 ms: the
                // timeout at 1000 finds it paused, timeLeft becomes -500, the next WaitAny is
                // infinite, and the Enabled signal returns true.
                int timeout = timeLeft > 0 ? timeLeft : -1;
                int waitResult = WaitHandle.WaitAny(waitHandles, timeout);
                timeLeft = interval - (int)stopWatch.ElapsedMilliseconds;

                switch (waitResult)
                {
                    case 0:
                        return false;

                    case WaitHandle.WaitTimeout:
                        if (this.paused == false)
                        {
                            return true;
                        }
                        break;

                    case 1:
                        // A pause signal before the interval ends resumes waiting for the
                        // remainder. Example: interval 1000, enabled at 300 ms: timeLeft 700, then
                        // the timeout returns true.
                        if (this.paused == false && timeLeft <= 0)
                        {
                            return true;
                        }
                        break;
                }
            }
        }

        private void UpdateErrors(IEnumerable<ErrorMessage> newErrors)
        {
            bool isChanged;

            lock (this.errorsMutex)
            {
                // Errors are compared as ErrorMessageIgnoreTimeWrapper values. The diff between
                // the new set and the stored set yields Added and Removed.
                var newHandlers = new Set<ErrorMessageIgnoreTimeWrapper>();

                foreach (ErrorMessage error in newErrors)
                {
                    newHandlers.Add(new ErrorMessageIgnoreTimeWrapper(error));
                }

                var oldHandlers = new Set<ErrorMessageIgnoreTimeWrapper>(this.errors.Select(error => new ErrorMessageIgnoreTimeWrapper(error)));
                var keyChange = new DiffList<ErrorMessageIgnoreTimeWrapper>(newHandlers, oldHandlers);

                isChanged = !keyChange.IsEmpty;

                if (isChanged)
                {
                    // Entries present in both sets keep their stored instance; only removed ones
                    // go and added ones are appended.
                    this.errors.RemoveAll(error => keyChange.Removed.Contains(new ErrorMessageIgnoreTimeWrapper(error)));
                    this.errors.AddRange(keyChange.Added.Select(key => key.ErrorMessage));
                }
            }

            if (isChanged)
            {
                // Posted outside the lock so handlers can read Errors without deadlocking against
                // the poller.
                this.aop.Post((object dummy) => this.RaiseErrorsChanged(), null);
            }
        }

        private void UpdateTargets(bool haveTargetsChanged, bool completeResult)
        {
            // Set on every pass, so a failed manager lookup turns the flag back to false.
            this.targetsComplete = completeResult;

            if (haveTargetsChanged)
            {
                this.aop.Post((object dummy) => this.RaiseTargetsChanged(), null);
            }
        }

        private void RaiseErrorsChanged()
        {
            // Posted callbacks can run after disposal, so they are dropped then.
            if (this.IsDisposed)
            {
                return;
            }

            System.Action handler = this.ErrorsChanged;

            if (handler != null)
            {
                handler();
            }
        }

        private void RaiseTargetsChanged()
        {
            if (this.IsDisposed)
            {
                return;
            }

            System.Action handler = this.TargetsChanged;

            if (handler != null)
            {
                handler();
            }
        }
    }

}
