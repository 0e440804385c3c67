/*
 * Shows the engine's event history as an expandable tree, fetched in pages of up to 100 events
 * starting at currentindex. While the window is visible, a background task polls once per second.
 * A connect clears and refetches, and a disconnect clears. Each reply is a JSON string marshalled
 * onto the UI thread, where every event is recursively turned into nodes. currentindex is then set
 * to the reply's count so the next fetch continues from there. The cts field, guarded by ctsLock,
 * keeps StartRefreshTask from launching another loop while one is marked running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Editor.Services;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Tools.Trace;
using RENNOTIX.ToolsBase.Model.EngineInterface;
using RENNOTIX.Tools.Services;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Aga.Controls.Tree;

namespace RENNOTIX.Editor.Addons.ContractDebugger
{
  public class ContractDebuggerView : DockWindow
  {
    #region Fields
    private const string TRACE_CHANNEL = "ContractDebugger";
    /// <summary>
    /// This is the pause between polls; with 1000 ms and 100 events per fetch, a backlog drains at
    /// up to about 100 events per second.
    /// </summary>
    private const int BACKGROUND_SLEEP_TIME_MS = 1000;
    private System.ComponentModel.IContainer components;
    private ToolStrip toolStrip1;
    private StatusStrip statusStrip1;
    private TreeViewAdv eventsTreeView;
    private ToolStripButton refreshToolStripButton;
    private Aga.Controls.Tree.NodeControls.NodeTextBox nodeTextBox1;
    private readonly IEngineService engineService;
    private readonly TreeModel model;
    private readonly AddEventHistoryDelegate addEventHistoryDelegate;
    /// <summary>
    /// Non-null while a polling loop is marked running; it is set by StartRefreshTask and cleared
    /// by CancelRefreshTask under ctsLock.
    /// </summary>
    private CancellationTokenSource cts;
    private readonly object ctsLock = new object();
    /// <summary>
    /// Index of the first event the next fetch asks for; Clear resets it to 0 and AddEventHistory
    /// replaces it with the reply's count.
    /// </summary>
    private int currentindex = 0;
    #endregion Fields

    #region Public methods

    /// <summary>
    /// ContractDebugger view constructor
    /// </summary>
    /// <param name="dom">dom service</param>
    /// <param name="engine">engine service</param>
    public ContractDebuggerView(IDOMService dom, IEngineService engine)
    {
      this.InitializeComponent();
      this.engineService = engine;
      // Both connection kinds route to one handler, so either connecting or disconnecting
      // refreshes or clears the tree.
      this.engineService.ActiveEngineConnectionStateChanged += this.ConnectionStateChanged;
      this.engineService.PassiveEngineConnectionStateChanged += this.ConnectionStateChanged;


      this.model = new TreeModel();
      this.eventsTreeView.Model = this.model;
      // The delegate is cached and passed to Invoke so each reply runs AddEventHistory on the UI
      // thread.
      this.addEventHistoryDelegate = this.AddEventHistory;
    }

		public override void OnToolWindowVisibleChanged()
		{
			base.OnToolWindowVisibleChanged();

			// Showing the window starts polling and hiding it cancels polling, so polling is tied
			// to visibility.
			if (this.Visible) 
			{
				StartRefreshTask();
				return;
			}

			this.CancelRefreshTask();
		}

    #endregion Public methods

    #region Protected methods
    /// <summary>
    /// Dispose method.
    /// </summary>
    /// <param name="disposing">True if disposing, false otherwise.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
      {
        this.components.Dispose();
      }

			if (this.cts != null) {
				this.cts.Cancel();
			}

      // Unsubscribing stops the engine service from calling ConnectionStateChanged on a disposed
      // view.
      this.engineService.ActiveEngineConnectionStateChanged -= this.ConnectionStateChanged;
      this.engineService.PassiveEngineConnectionStateChanged -= this.ConnectionStateChanged;

      base.Dispose(disposing);
    }
    #endregion Protected methods

    #region Private methods

    /// <summary>
    /// This sets up the view's controls. It's called in the constructor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ContractDebuggerView));
      this.toolStrip1 = new System.Windows.Forms.ToolStrip();
      this.statusStrip1 = new System.Windows.Forms.StatusStrip();
      this.refreshToolStripButton = new System.Windows.Forms.ToolStripButton();
      this.eventsTreeView = new Aga.Controls.Tree.TreeViewAdv();
      this.nodeTextBox1 = new Aga.Controls.Tree.NodeControls.NodeTextBox();
      this.toolStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // toolStrip1
      // 
      this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshToolStripButton});
      this.toolStrip1.Location = new System.Drawing.Point(0, 0);
      this.toolStrip1.Name = "toolStrip1";
      this.toolStrip1.Size = new System.Drawing.Size(628, 25);
      this.toolStrip1.TabIndex = 0;
      this.toolStrip1.Text = "toolStrip1";
      // 
      // statusStrip1
      // 
      this.statusStrip1.Location = new System.Drawing.Point(0, 350);
      this.statusStrip1.Name = "statusStrip1";
      this.statusStrip1.Size = new System.Drawing.Size(628, 22);
      this.statusStrip1.TabIndex = 1;
      this.statusStrip1.Text = "statusStrip1";
      // 
      // refreshToolStripButton
      // 
      this.refreshToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
      this.refreshToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("refreshToolStripButton.Image")));
      this.refreshToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
      this.refreshToolStripButton.Name = "refreshToolStripButton";
      this.refreshToolStripButton.Size = new System.Drawing.Size(50, 22);
      this.refreshToolStripButton.Text = "Refresh";
      this.refreshToolStripButton.Click += new System.EventHandler(this.refreshToolStripButton_Click);
      // 
      // eventsTreeView
      // 
      this.eventsTreeView.BackColor = System.Drawing.SystemColors.Window;
      this.eventsTreeView.DefaultToolTipProvider = null;
      this.eventsTreeView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.eventsTreeView.DragDropMarkColor = System.Drawing.Color.Black;
      this.eventsTreeView.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
      this.eventsTreeView.LineColor = System.Drawing.SystemColors.ControlDark;
      this.eventsTreeView.Location = new System.Drawing.Point(0, 25);
      this.eventsTreeView.Model = null;
      this.eventsTreeView.Name = "eventsTreeView";
      this.eventsTreeView.NodeControls.Add(this.nodeTextBox1);
      this.eventsTreeView.ScrollFirstColumnOnly = false;
      this.eventsTreeView.SelectedNode = null;
      this.eventsTreeView.Size = new System.Drawing.Size(628, 325);
      this.eventsTreeView.TabIndex = 2;
      // 
      // nodeTextBox1
      // 
      this.nodeTextBox1.DataPropertyName = "Text";
      this.nodeTextBox1.IncrementalSearchEnabled = true;
      this.nodeTextBox1.LeftMargin = 3;
      this.nodeTextBox1.ParentColumn = null;
      // 
      // ContractDebuggerView
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.eventsTreeView);
      this.Controls.Add(this.statusStrip1);
      this.Controls.Add(this.toolStrip1);
      this.Name = "ContractDebuggerView";
      this.Size = new System.Drawing.Size(628, 372);
      this.Text = "Contract Debugger";
      this.toolStrip1.ResumeLayout(false);
      this.toolStrip1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

		private void StartRefreshTask() {
			CancellationTokenSource source;
			lock (this.ctsLock) {
				// A loop is already marked running, so a repeated show does not start another.
				if (this.cts != null) {
					return;
				}

				this.cts = new CancellationTokenSource();
				// The loop keeps its own reference because CancelRefreshTask can null the field
				// while the loop is still running.
				source = this.cts;
			}

			Task.Run(() => {
				while (true) {
					// The loop itself disposes its own token source after cancellation; the field is
					// cleared on cancel, which lets a later StartRefreshTask begin a new loop.
					if (source.IsCancellationRequested) {
						source.Dispose();
						return;
					}

					// Fetch is called from the pool thread; the reply reaches the UI thread
					// through EventHistoryReceived.
					this.Fetch();
					Thread.Sleep(BACKGROUND_SLEEP_TIME_MS);
				}
			});
		}

		private void CancelRefreshTask() {
			lock (this.ctsLock) {
				if (this.cts != null) {
					// The loop notices the cancel only at its next check, so it can still finish
					// one more fetch after the window hides.
					this.cts.Cancel();
					this.cts = null;
				}
			}
		}

    private void ConnectionStateChanged(IEngineController engine, bool isConnected)
    {
			if (isConnected) {
				this.RefreshView();
			} else {
				this.Clear();
			}
    }

    private delegate void AddEventHistoryDelegate(string data);
    #endregion Private methods

		private void refreshToolStripButton_Click(object sender, EventArgs e)
		{
			this.RefreshView();
		}

		private void RefreshView() {
			// Clearing first resets currentindex to 0, so the fetch that follows requests the
			// history from the beginning.
			this.Clear();
			this.Fetch();
		}

    private void Clear()
    {
      this.currentindex = 0;
      this.model.Nodes.Clear();
    }

    private void Fetch()
    {
      if (this.engineService.IsConnected)
      {
				// This requests up to 100 events starting at currentindex and passes the reply to
				// EventHistoryReceived.
				this.engineService.GetEventHistory(this.currentindex, 100, this.EventHistoryReceived);
			}
    }

    private void EventHistoryReceived(object eventHistory, bool hasCallFailed)
    {
      // Bail if there was an error or we are not ready to invoke on the UI thread.
      if (hasCallFailed || this.IsNotReadyForInvoke)
      {
        return;
      }

      // A reply that is not a string is ignored and leaves the tree unchanged.
      string data = eventHistory as string;
			if (data == null) {
				return;
			}

			try {
				// Invoke waits for AddEventHistory on the UI thread, and exceptions thrown there,
				// such as from malformed JSON, are caught and traced here.
				this.Invoke(this.addEventHistoryDelegate, new object[] { data });
			} catch (Exception ex) {
				TraceSink.TraceError(TRACE_CHANNEL, ex.ToString());
			}
    }

		private void AddEventHistory(string data)
		{
			this.eventsTreeView.BeginUpdate();

			JObject evtHistory = (JsonConvert.DeserializeObject<JToken>(data) as JObject);
			JArray events = evtHistory["events"] as JArray;
			for (int i = 0; i < events.Count; i++) {
				// Labels use the absolute position. For example, with currentindex 200 and three
				// events, they read [200], [201] and [202], each followed by the event's Name.
				this.AddToken(events[i], string.Format("[{0}] - {1}", this.currentindex + i, (events[i] as JObject)["Name"] ), this.model.Root);
			}

			// The next fetch starts from the reply's count; if it is 203, the next request asks
			// from index 203.
			this.currentindex = Convert.ToInt32((evtHistory["count"] as JValue).Value);
			this.eventsTreeView.EndUpdate();
		}

		private void AddObject(JObject obj, string name, Node parent)
		{
			Node node = new Node(name);
			parent.Nodes.Add(node);

			if (obj.Properties().Any()) {
				foreach (JProperty p in obj.Properties()) {
					this.AddToken(p.Value, p.Name, node);
				}
			}
		}

		private void AddArray(JArray arr, string name, Node parent)
		{
			Node node = new Node(name);
			parent.Nodes.Add(node);
			if (arr.Count > 0) {
				for (int i = 0; i < arr.Count; i++) {
					this.AddToken(arr[i], string.Format("[{0}]", i), node);
				}
			}
		}

		private void AddToken(JToken token, string name, Node parent)
		{
			// Scalars become leaf nodes, while arrays and objects recurse through AddArray and
			// AddObject, each adding a parent node named by its key or index.
			if (token is JValue) {
				JTokenType tokenType = (token as JValue).Type;
				switch (tokenType) {
					case JTokenType.Float:
					case JTokenType.Integer:
						// Numbers and booleans are shown bare and strings in quotes, for example
						// "hp" : 10 versus "name" : "x".
						parent.Nodes.Add(new Node(string.Format("\"{0}\" : {1}", name, (token as JValue).Value)));
						break;
					case JTokenType.String:
						parent.Nodes.Add(new Node(string.Format("\"{0}\" : \"{1}\"", name, (token as JValue).Value)));
						break;
					case JTokenType.Boolean:
						parent.Nodes.Add(new Node(string.Format("\"{0}\" : {1}", name, (token as JValue).Value)));
						break;
					case JTokenType.Null:
						parent.Nodes.Add(new Node(string.Format("\"{0}\" : null", name)));
						break;
					default:
						// Other scalar kinds, such as dates, add no node and are only traced.
						TraceSink.TraceError(TRACE_CHANNEL, "Unhandled type when parsing token - " + tokenType);
						break;
				} 
			} else if (token is JArray) {
				this.AddArray(token as JArray, name, parent);
			} else if (token is JObject) {
				this.AddObject(token as JObject, name, parent);
			}
		}

		private bool IsNotReadyForInvoke
    {
      get
      {
        // Invoke needs a created window handle; until one exists, replies are dropped rather than
        // marshalled.
        return !this.IsHandleCreated;
      }
    }
		
	}
}
