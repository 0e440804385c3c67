/*
 * Runs TraceSink as a tray application with no main window: the constructor builds a notify icon
 * and its context menu, then starts a LogManager that lives as long as the context.
 * Double-clicking the icon or choosing the bold menu entry starts traceviewer.exe from the build
 * folder. The Exit entry ends the context's message loop. Dispose stops the LogManager before it
 * disposes the icon and the component container.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using static RENNOTIX.Tools.Base.Win32;
using RENNOTIX.Tools.G2Utility;

namespace TraceSink {
	/// <summary>
	/// Application Context class that represents the lifetime of the TraceSink application.
	/// <para>Exiting this application context will terminate the entire TraceSink process.</para>
	/// </summary>
	/// <remarks>
	/// Lifetime of this class defines lifetime of most TraceSink subsystems. TraceSink becomes available (starts listening
	/// for Trace messages) when this context starts executing. It becomes unavailable once the context is ended.
	/// </remarks>
	public class TraceSinkApplicationContext : ApplicationContext {
		#region Attributes

		/// <summary>
		/// Created only after InitializeContext succeeds; Dispose calls Stop on it without a null
		/// check, so it is assumed to be set once construction has finished.
		/// </summary>
		private LogManager logManager;

		#endregion

		#region Embedded controls

		/// <summary>
		/// Owns the notify icon and the context menu strip, which are passed to it on creation, and
		/// is disposed last in Dispose.
		/// </summary>
		private System.ComponentModel.Container components;
		private NotifyIcon notifyIcon;
		private ContextMenuStrip trayContextMenuStrip;
		private ToolStripMenuItem exitToolStripMenuItem;
		private ToolStripMenuItem launchTraceViewerToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;

		#endregion

		#region Methods

		public TraceSinkApplicationContext() {
			InitializeContext();

			// The tray icon is already visible by the time the LogManager starts.
			logManager = new LogManager();
			logManager.Start();
		}

		private void InitializeContext() {
			components = new System.ComponentModel.Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(Resources));
			notifyIcon = new NotifyIcon(components);
			trayContextMenuStrip = new ContextMenuStrip(components);
			launchTraceViewerToolStripMenuItem = new ToolStripMenuItem();
			toolStripSeparator1 = new ToolStripSeparator();
			exitToolStripMenuItem = new ToolStripMenuItem();
			// Paired with ResumeLayout(false) at the end of this method, so the menu items are
			// added and sized without a layout pass after each change.
			trayContextMenuStrip.SuspendLayout();
			// 
			// notifyIcon
			// 
			this.notifyIcon.ContextMenuStrip = this.trayContextMenuStrip;
			this.notifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("TraceSinkIcon")));
			this.notifyIcon.Text = "TraceSink";
			this.notifyIcon.Visible = true;
			// Double-click and the first menu item share one handler, so both start the viewer in
			// the same way.
			this.notifyIcon.DoubleClick += OnLaunchTraceViewer;
			// 
			// trayContextMenuStrip
			// 
			this.trayContextMenuStrip.Items.AddRange(new ToolStripItem[] {
			this.launchTraceViewerToolStripMenuItem,
			this.toolStripSeparator1,
			this.exitToolStripMenuItem});
			this.trayContextMenuStrip.Name = "trayContextMenuStrip";
			this.trayContextMenuStrip.ShowImageMargin = false;
			this.trayContextMenuStrip.Size = new System.Drawing.Size(174, 54);
			// 
			// launchTraceViewerToolStripMenuItem
			// 
			this.launchTraceViewerToolStripMenuItem.Name = "launchTraceViewerToolStripMenuItem";
			this.launchTraceViewerToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
			this.launchTraceViewerToolStripMenuItem.Text = "Launch TraceViewer";
			// Bold text marks this entry as the action that double-clicking the icon performs.
			this.launchTraceViewerToolStripMenuItem.Font = new System.Drawing.Font(launchTraceViewerToolStripMenuItem.Font.FontFamily, launchTraceViewerToolStripMenuItem.Font.Size, System.Drawing.FontStyle.Bold);
			this.launchTraceViewerToolStripMenuItem.Click += OnLaunchTraceViewer;
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(170, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(173, 22);
			this.exitToolStripMenuItem.Text = "Exit";
			this.exitToolStripMenuItem.Click += OnExitToolStripMenuItemClicked;
			trayContextMenuStrip.ResumeLayout(false);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// Stopped first, while the tray icon still exists.
				logManager.Stop();
				// Mono's NotifyIcon(IContainer) does not add itself to the container; left to its
				// finalizer, it fails the process's exit.
				notifyIcon.Dispose();
				if (components != null) components.Dispose();
			}
		}

		private void OnLaunchTraceViewer(object sender, EventArgs e) {
			try {
				// A missing executable or a Win32 launch failure shows a message box instead of
				// ending the process; other exception types are not caught here.
				new ProcessSpawner(Path.Combine(BuildPath.Path, "traceviewer.exe")).Spawn();
			} catch (FileNotFoundException) {
				MessageBox.Show("Could not launch TraceViewer. TraceViewer.exe not found", "TraceSink", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			} catch (Win32Exception ex) {
				MessageBox.Show("Could not launch TraceViewer. " + ex.Message + ".", "TraceSink", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		private void OnExitToolStripMenuItemClicked(object sender, EventArgs e) {
			// Ends the message loop that runs this context; per the class summary, this ends the
			// whole TraceSink process.
			ExitThread();
		}

		#endregion
	}
}
