/*
 * Shows a log window of nested progress phases while at least one ShowIfHidden scope is open.
 * ShowScope keeps a static count of open scopes. The first scope creates the single window
 * instance and sets IsVisible, and disposing the last scope disposes the window and clears
 * IsVisible. The window subscribes to the Progress events when it is constructed and ignores any
 * event raised on a thread other than its creating thread. Each started operation adds an indented
 * line, and counter updates overwrite the last line. LoadFinished unsubscribes the window and
 * hides it, but it stays allocated until the last scope closes.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;

using ManagedStrictDisposable = RENNOTIX.Tools.G2Utility.DisposableUtil.ManagedStrictDisposable;
using PhaseEventHandler = RENNOTIX.Base.Model.Progress.LogPhaseEventHandler;

namespace RENNOTIX.Base.Model.Progress
{
	public class ProgressLogWindow : Form
	{
		private sealed class ShowScope : ManagedStrictDisposable
		{
			public ShowScope(IWin32Window owner)
			{
				// Nested scopes only raise the count: only the first creates the window, so the
				// owner passed to later scopes is not used.
				visibleCount++;
				if (visibleCount == 1)
				{
					instance = new ProgressLogWindow(owner);
					isVisible.Value = true;
				}
			}


			protected override void DisposeManagedResources()
			{
				if (!IsDisposed)
				{
					visibleCount--;
					if (visibleCount == 0)
					{
						DisposableUtil.DisposeAndNull(ref instance);
						isVisible.Value = false;
					}
				}
			}
		}

		public static IDisposable ShowIfHidden(IWin32Window owner)
		{
			return new ShowScope(owner);
		}

		private static readonly ObservableProperty<bool> isVisible = new ObservableProperty<bool>();
		public static ReadOnlyObservableProperty<bool> IsVisible { get { return isVisible; } }

		private static ProgressLogWindow instance;
		private static int visibleCount;

		#region Windows Forms Designer Code

		private System.ComponentModel.IContainer components;

		private TextProgressView progressView;

		#pragma warning disable 1591
		/// <summary>
		/// Unsubscribing here covers a window disposed before LoadFinished arrived; removing a
		/// handler that LoadFinished already removed has no effect. This also ends the wait cursor
		/// started in the constructor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposableUtil.DisposeAndNull(ref waitCursorScope);
				Progress.LoadStarted -= ProgressContext_LoadStarted;
				Progress.CounterChanged -= ProgressContext_CounterChanged;
				Progress.OperationStarted -= ProgressContext_OperationStarted;
				Progress.OperationFinished -= ProgressContext_OperationFinished;
				Progress.LoadFinished -= ProgressContext_LoadFinished;
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			progressView = new TextProgressView();
			SuspendLayout();
			// 
			// progressView
			// 
			progressView.BackColor = Color.Black;
			progressView.Dock = DockStyle.Fill;
			progressView.Font = new Font("Arial", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
			progressView.ForeColor = Color.LightSkyBlue;
			progressView.Location = new Point(0, 0);
			progressView.Name = "progressView";
			progressView.Size = new Size(663, 364);
			progressView.TabIndex = 0;
			// 
			// ProgressLogWindow
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.None;
			ClientSize = new Size(663, 364);
			ControlBox = false;
			Controls.Add(progressView);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ProgressLogWindow";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ResumeLayout(false);
		}

		#pragma warning restore 1591

		#endregion

		private readonly int mainThreadID;

		private ProgressLogWindow(IWin32Window owner)
		{
			InitializeComponent();

			Progress.LoadStarted += ProgressContext_LoadStarted;
			Progress.CounterChanged += ProgressContext_CounterChanged;
			Progress.OperationStarted += ProgressContext_OperationStarted;
			Progress.OperationFinished += ProgressContext_OperationFinished;
			Progress.LoadFinished += ProgressContext_LoadFinished;

			// Progress raises events on whichever thread runs the phase, but WinForms controls
			// belong to the thread that created them. Only events raised on this thread are
			// allowed to update the controls.
			mainThreadID = Thread.CurrentThread.ManagedThreadId;

			Show(owner);
			Activate();
			Refresh();

			// The wait cursor lasts for the window's lifetime and is released in Dispose.
			waitCursorScope = WaitCursor.Show();
		}

		private System.IDisposable waitCursorScope;

		/// <summary>
		/// Nesting depth of open operations. OperationStarted increments it, OperationFinished
		/// decrements it, and LoadStarted resets it to 0.
		/// </summary>
		private int level;

		private void ProgressContext_LoadStarted()
		{
			if (!IsMainThread())
				return;

			level = 0;
		}

		private enum WriteMode
		{
			NEWLINE,
			OVERWRITE_LAST,
			APPEND_TO_LAST,
		}

		private void LogLine(string text, WriteMode mode)
		{
			switch (mode)
			{
				case WriteMode.OVERWRITE_LAST: progressView.OverwriteLast(text); break;
				case WriteMode.APPEND_TO_LAST: progressView.AppendToLast(text); break;
				default: progressView.AddLine(text); break;
			}
			progressView.Refresh();
		}

		private static string IndentText(string text, int level)
		{
			// Adds four spaces per level. A zero or negative level, such as level - 1 at depth 0,
			// leaves the text unchanged.
			if (level > 0)
				text = text.Insert(0, new string(' ', 4*level));
			return text;
		}

		private void ProgressContext_OperationStarted(Operation operation)
		{
			if (!IsMainThread())
				return;

			LogLine(IndentText(operation.Name + "...", level), WriteMode.NEWLINE);
			level++;
		}

		private void ProgressContext_OperationFinished(Operation operation)
		{
			if (!IsMainThread())
				return;

			level--;
			// Operations with steps already show their counter on the last line. Only step-less
			// ones get "... Done." appended to the last line, padded with the indentation for the
			// reduced level.
			if (!operation.HasSteps)
				LogLine(IndentText("... Done.", level), WriteMode.APPEND_TO_LAST);
		}

		private void ProgressContext_CounterChanged(string counter, int done, int total)
		{
			if (!IsMainThread())
				return;

			string text = String.Format("{0} ({1}/{2})", counter, done, total);
			// level - 1 is the depth of the innermost open operation, so the counter replaces the
			// last line at that operation's indent. For example, with one open operation level is
			// 1, which gives no indent: "Load (3/10)".
			LogLine(IndentText(text, level - 1), WriteMode.OVERWRITE_LAST);
		}

		private void ProgressContext_LoadFinished()
		{
			if (!IsMainThread())
				return;

			// After one load the window stops listening. A later load logs nothing here until a
			// fresh first scope creates a new window.
			Progress.LoadStarted -= ProgressContext_LoadStarted;
			Progress.CounterChanged -= ProgressContext_CounterChanged;
			Progress.OperationStarted -= ProgressContext_OperationStarted;
			Progress.OperationFinished -= ProgressContext_OperationFinished;
			Progress.LoadFinished -= ProgressContext_LoadFinished;

			Hide();
		}

		private bool IsMainThread()
		{
			return Thread.CurrentThread.ManagedThreadId == mainThreadID;
		}
	}
}
