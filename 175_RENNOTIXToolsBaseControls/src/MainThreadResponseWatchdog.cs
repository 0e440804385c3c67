/*
 * Watches whether the thread reached through the watchdog's async operation keeps answering, from
 * a separate STA thread that runs its own message loop and tray icon.
 * MainThreadResponseWatchdog.Start launches that thread, which builds a MainThreadMonitor and
 * calls its Run. There a timer posts a ping on each interval, and the ping's callback bumps a
 * shared counter. When a tick finds the counter unchanged, the tray icon switches to the busy icon
 * and, if enabled, a balloon built by FormatBalloonTip is shown. Stop, also reached through
 * Dispose, ends that loop and joins the thread, and CrossThreadSimpleCondition carries the balloon
 * on/off setting between the two threads.
 */
using System;
using System.Threading;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.G2Utility;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.ComponentModel;
using System.Globalization;

namespace RENNOTIX.ToolsBase.Controls
{
   /// <summary>
   /// Is constructed, run and disposed on the watchdog thread, so the tray icon, menu and tick
   /// state are touched only from that thread's message loop; only the ping counter and the stop
   /// flag and context are shared.
   /// </summary>
   internal sealed class MainThreadMonitor : DisposableUtil.ManagedStrictDisposable
   {
      private SynchronizationContext monitorThreadSynchronizationContext = null;
      /// <summary>
      /// Incremented by the posted ping callback and read by the timer tick, so both sides go
      /// through Interlocked.
      /// </summary>
      private long pingIndex = 0;
      /// <summary>
      /// Counter value seen at the previous tick; equality with the current value means no ping was
      /// answered in between.
      /// </summary>
      private long lastPingIndex = 0;
      /// <summary>
      /// Raised once at the start of each busy period, so the first stall reports 1, the second 2,
      /// and so on.
      /// </summary>
      private int busyPeriodIndex = 0;
      private bool firstPingSent = false;
      private readonly object monitorThreadSynchronizationContextMutex = new object();
      private readonly MainThreadResponseWatchdog owner;
      /// <summary>
      /// Result of the previous tick; while it is true no new ping is posted, which keeps at most
      /// one ping outstanding.
      /// </summary>
      private bool wasUnresponsive = false;
      private DateTime lastResponseTime;
      private BallonTipDescription lastBallonTipDescription;
      private NotifyIcon trayIcon;
      private ContextMenuStrip contextMenu;
      private ToolStripMenuItem showBalloonTipMenuItem;
      private bool stopRequested = false;

      public MainThreadMonitor(MainThreadResponseWatchdog owner)
      {
         this.owner = owner;

         // The check mark starts from the shared balloon state, and toggling it writes back
         // through ShowBalloonTipState.
         showBalloonTipMenuItem = new ToolStripMenuItem("Show balloon")
         {
            CheckOnClick = true,
            Checked = owner.ShowBalloonTipState
         };
         showBalloonTipMenuItem.CheckedChanged += contextMenuItem_CheckedChanged;

         contextMenu = new ContextMenuStrip();
         contextMenu.Items.Add(showBalloonTipMenuItem);
         // The state can also change through the public condition, so the check mark is refreshed
         // each time the menu opens.
         contextMenu.Opening += contextMenu_Opening;

         // The icon stays hidden until Run makes it visible on the running loop.
         trayIcon = new NotifyIcon()
         {
            ContextMenuStrip = contextMenu,
            Text = owner.Title
         };

         lastBallonTipDescription = null;
      }

      public void Stop()
      {
         // The lock keeps Run from clearing the context between the null check and the Post.
         // Before Run has published a context, the request is remembered and Run returns at once.
         lock (monitorThreadSynchronizationContextMutex)
         {
            stopRequested = true;
            if (monitorThreadSynchronizationContext != null)
               monitorThreadSynchronizationContext.Post(dummy => Application.ExitThread(), null);
         }
      }

      public void Run()
      {
         // The context is published before the loop starts so that Stop can post
         // Application.ExitThread into it; the finally block clears it so that a later Stop posts
         // nothing to a finished loop.
         using (WindowsFormsSynchronizationContext sc = new WindowsFormsSynchronizationContext())
         {
            lock (monitorThreadSynchronizationContextMutex)
            {
               if (stopRequested)
                  return;
               monitorThreadSynchronizationContext = sc;
            }

            try
            {
               using (System.Windows.Forms.Timer pollTimer = new System.Windows.Forms.Timer())
               {
                  // The interval is read only here, so changing MaxResponseMilliseconds later does
                  // not retime a running timer, although the balloon timeout reads the current
                  // value.
                  pollTimer.Interval = owner.MaxResponseMilliseconds;
                  pollTimer.Tick += pollTimer_Tick;
                  pollTimer.Enabled = true;
                  trayIcon.Visible = true;
                  trayIcon.Icon = owner.Icon;
                  lastResponseTime = DateTime.Now;
                  // Baseline for the first comparison, so pings counted before Run do not read as
                  // answers.
                  lastPingIndex = Interlocked.Read(ref pingIndex);
                  Application.Run();
               }
            }
            finally
            {
               lock (monitorThreadSynchronizationContextMutex)
                  monitorThreadSynchronizationContext = null;
            }
         }
      }

      /// <summary>
      /// Trace: the first tick posts a ping. On each later tick, a moved counter means responsive
      /// and another ping is posted. An unmoved counter means busy, and no new ping is posted until
      /// the outstanding one runs. With the default 4000 ms, a stall is noticed between about 4 and
      /// 8 seconds after it starts.
      /// </summary>
      private void pollTimer_Tick(object sender, EventArgs e)
      {
         if (firstPingSent)
         {
            long tmpPingIndex = Interlocked.Read(ref pingIndex);
            bool isBusy = (lastPingIndex == tmpPingIndex);
            BallonTipDescription ballonTipDescription = null;

            if (isBusy)
            {
               // The icon swap and the period count happen only on the transition into busy, not
               // on every busy tick.
               if (!wasUnresponsive)
               {
                  trayIcon.Icon = owner.BusyIcon;
                  ++busyPeriodIndex;
               }

               // Each busy tick builds a new description object, so SetBalloonTip shows the
               // balloon again with the updated duration.
               if (owner.ShowBalloonTip.State)
                  ballonTipDescription = owner.FormatBalloonTip(DateTime.Now - lastResponseTime, busyPeriodIndex);
            }
            else
            {
               // Busy durations are measured from the last tick that saw an answer.
               lastResponseTime = DateTime.Now;
               if (wasUnresponsive)
                  trayIcon.Icon = owner.Icon;
            }

            // A null description, whether responsive, disabled or cancelled, only records that no
            // balloon is current; a balloon already shown is not hidden.
            SetBalloonTip(ballonTipDescription);
            wasUnresponsive = isBusy;
            lastPingIndex = tmpPingIndex;
         }

         if (!wasUnresponsive)
         {
            owner.Post(a => MainThreadWork());
            firstPingSent = true;
         }
      }

      /// <summary>
      /// Runs wherever the async operation dispatches; the increment is the answer the next tick
      /// looks for. It also applies a pending menu change to the public condition on that same
      /// thread.
      /// </summary>
      private void MainThreadWork()
      {
         Interlocked.Increment(ref pingIndex);
         owner.UpdateShowBalloonTipCondition();
      }

      protected override void DisposeManagedResources()
      {
         DisposableUtil.DisposeAndNull(ref trayIcon);
         DisposableUtil.DisposeAndNull(ref contextMenu);
         DisposableUtil.DisposeAndNull(ref showBalloonTipMenuItem);
      }

      private void SetBalloonTip(BallonTipDescription newBallonTipDescription)
      {
         // Compared by reference, so every new description is shown even if its text matches the
         // last one; null Title and Text become empty strings, and the timeout is the current
         // MaxResponseMilliseconds.
         if (!ReferenceEquals(lastBallonTipDescription, newBallonTipDescription))
         {
            if (newBallonTipDescription != null)
            {
               trayIcon.ShowBalloonTip(
                  owner.MaxResponseMilliseconds, 
                  newBallonTipDescription.Title ?? string.Empty,
                  StringUtil.NormalizeLineEndings(newBallonTipDescription.Text ?? string.Empty), 
                  newBallonTipDescription.Icon
               );
            }

            lastBallonTipDescription = newBallonTipDescription;
         }
      }

      private void contextMenuItem_CheckedChanged(object sender, EventArgs e)
      {
         owner.ShowBalloonTipState = showBalloonTipMenuItem.Checked;
      }

      private void contextMenu_Opening(object sender, CancelEventArgs e)
      {
         showBalloonTipMenuItem.Checked = owner.ShowBalloonTipState;
      }
   }

   /// <summary>
   /// Carries the default title, text and warning icon, which a QueryBalloonTip handler may
   /// overwrite; setting Cancel suppresses the balloon for that tick.
   /// </summary>
   public sealed class QueryBalloonTipEventArgs : CancelEventArgs
   {
      private readonly TimeSpan responseTime;
      private readonly int busyPeriodIndex;

      public QueryBalloonTipEventArgs(
         TimeSpan responseTime, 
         string defaultBallonTipTitle, 
         string defaultBallonTipText, 
         ToolTipIcon defaultBallonTipIcon, 
         int busyPeriodIndex
      )
      {
         this.responseTime = responseTime;
         this.busyPeriodIndex = busyPeriodIndex;
         this.BallonTipTitle = defaultBallonTipTitle;
         this.BallonTipText = defaultBallonTipText;
         this.BallonTipIcon = defaultBallonTipIcon;
      }

      public TimeSpan ResponseTime
      {
         get { return responseTime; }
      }

      public int BusyPeriodIndex
      {
         get { return busyPeriodIndex; }
      }

      public string BallonTipTitle { get; set; }
      public string BallonTipText { get; set; }
      public ToolTipIcon BallonTipIcon { get; set; }
   }

   public sealed class MainThreadResponseWatchdog : DisposableUtil.ManagedStrictDisposable
   {
      /// <summary>
      /// Volatile because the caller's thread writes it and the watchdog thread reads it.
      /// </summary>
      private volatile int maxResponseMilliseconds;
      private readonly CrossThreadSimpleCondition showBalloonTip = new CrossThreadSimpleCondition();
      private readonly SafeAsyncOperation aop;
      private Thread watchdogThread;
      private readonly object runningMainThreadMonitorMutex = new object();
      private readonly string title;
      private readonly Icon icon;
      private readonly Icon busyIcon;
      private MainThreadMonitor runningMainThreadMonitor;
      private bool stopRequested = false;

      public MainThreadResponseWatchdog(string title, Icon icon, Icon busyIcon)
      {
         this.title = title;
         this.icon = icon;
         this.busyIcon = busyIcon;

         maxResponseMilliseconds = 4000;
         aop = SafeAsyncOperationManager.CreateOperation(null);
      }

      public event QueryBalloonTipHandler QueryBalloonTip;

      public SimpleCondition ShowBalloonTip
      {
         get { return showBalloonTip.Condition; }
      }

      public int MaxResponseMilliseconds
      {
         get { return maxResponseMilliseconds; }
         // Clamped to at least 500 ms, so setting 100 stores 500.
         set { maxResponseMilliseconds = Math.Max(500, value); }
      }

      /// <summary>
      /// A second call while the thread exists does nothing. The thread is STA because it hosts a
      /// WinForms message loop and a NotifyIcon, and its cultures are invariant.
      /// </summary>
      public void Start()
      {
         if (watchdogThread != null)
            return;

         // Cleared so that Start after a previous Stop runs again.
         lock (runningMainThreadMonitorMutex)
            stopRequested = false;

         watchdogThread = new Thread(MonitorMainThread)
         {
            Name = GetType().Name,
            CurrentCulture = CultureInfo.InvariantCulture,
            CurrentUICulture = CultureInfo.InvariantCulture
         };
         watchdogThread.SetApartmentState(ApartmentState.STA);
         watchdogThread.Start();
      }

      public void Stop()
      {
         if (watchdogThread == null)
            return;

         // MonitorMainThread publishes under the same lock, so either it sees the flag and returns
         // before running, or Stop finds the running monitor and asks it to exit; Join then waits
         // for the thread to end.
         lock (runningMainThreadMonitorMutex)
         {
            stopRequested = true;
            if (runningMainThreadMonitor != null)
               runningMainThreadMonitor.Stop();
         }

         watchdogThread.Join();
         watchdogThread = null;
      }

      internal bool ShowBalloonTipState
      {
         get { return showBalloonTip.State; }
         set { showBalloonTip.State = value; }
      }

      internal Icon BusyIcon
      {
         get { return busyIcon; }
      }

      internal Icon Icon
      {
         get { return icon; }
      }

      internal string Title
      {
         get { return title; }
      }

      internal void Post(SendOrPostCallback d)
      {
         aop.Post(d, null);
      }

      internal void UpdateShowBalloonTipCondition()
      {
         showBalloonTip.UpdateCondition();
      }

      /// <summary>
      /// Called from the timer tick, so QueryBalloonTip handlers run on the watchdog thread. For
      /// example, 12.6 seconds gives "Unresponsive for 13 seconds." and the title uses the
      /// executable's file name without extension.
      /// </summary>
      internal BallonTipDescription FormatBalloonTip(TimeSpan responseTime, int busyPeriodIndex)
      {
         string text = string.Format("Unresponsive for {0:F0} seconds.", responseTime.TotalSeconds);
         string title = string.Format("{0} not responding", Path.GetFileNameWithoutExtension(Application.ExecutablePath));

         var eventArgs = new QueryBalloonTipEventArgs(responseTime, title, text, ToolTipIcon.Warning, busyPeriodIndex);
         if (QueryBalloonTip != null)
            QueryBalloonTip(eventArgs);

         // A cancelled query yields null, which SetBalloonTip treats as no balloon.
         return eventArgs.Cancel ? null : new BallonTipDescription(eventArgs.BallonTipTitle, eventArgs.BallonTipText, eventArgs.BallonTipIcon);
      }

      protected override void DisposeManagedResources()
      {
         Stop();
      }

      private void MonitorMainThread()
      {
         // The using block disposes the tray icon and menu on this thread after Run returns, or
         // right away if a stop was already requested.
         using (MainThreadMonitor monitor = new MainThreadMonitor(this))
         {
            lock (runningMainThreadMonitorMutex)
            {
               if (stopRequested)
                  return;
               runningMainThreadMonitor = monitor;
            }

            try
            {
               monitor.Run();
            }
            finally
            {
               lock (runningMainThreadMonitorMutex)
                  runningMainThreadMonitor = null;
            }
         }
      }

      /// <summary>
      /// The menu thread sets State, which marks a pending change. UpdateCondition, called from the
      /// ping, copies that value into the public SimpleCondition. Example: unchecking the menu
      /// stores false with a pending flag, and the next answered ping sets the condition's Value to
      /// false.
      /// </summary>
      private sealed class CrossThreadSimpleCondition
      {
         private bool state = false;
         private bool stateChanged = false;
         private readonly object stateMutex = new object();
         private readonly SimpleCondition condition = new SimpleCondition(null);

         public CrossThreadSimpleCondition()
         {
            condition.Changed += condition_Changed;
         }

         public SimpleCondition Condition
         {
            get { return condition; }
         }

         public bool State
         {
            get
            {
               lock (stateMutex)
                  return state;
            }
            set
            {
               lock (stateMutex)
               {
                  state = value;
                  stateChanged = true;
               }
            }
         }

         public void UpdateCondition()
         {
            lock (stateMutex)
            {
               if (stateChanged)
               {
                  condition.Value = state;
                  stateChanged = false;
               }
            }
         }

         /// <summary>
         /// Mirrors a change made directly on the condition back into State and drops any pending
         /// menu change, so the condition's own change wins.
         /// </summary>
         private void condition_Changed(Condition sender)
         {
            lock (stateMutex)
            {
               state = sender.State;
               stateChanged = false;
            }
         }
      }
   }
}
