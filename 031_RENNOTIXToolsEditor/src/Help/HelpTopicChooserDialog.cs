/*
 * Shows a list of help topics near the mouse cursor and opens the chosen one. Each topic is
 * wrapped with a nullable existence flag taken from the shared HelpTopicDispatcher. The flag
 * colours the row green or dark red, and it is left uncoloured while unknown. The dialog
 * subscribes to the dispatcher's existence updates when it is built and unsubscribes in Dispose.
 * Each update replaces the wrappers whose WikiWord changed. Enter or a double click opens a topic
 * through the dispatcher and closes the dialog, Escape just closes it, and a static counter tracks
 * how many of these dialogs are visible.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.Tools.Editor.Help
{
  public sealed class HelpTopicChooserDialog : Form, IKeyboardShortcutScope
  {
    #region Helper Types

    private sealed class HelpTopicColumnsProvider : IColumnsProvider
    {
      /// <summary>
      /// The single column uses "Topic" as both its title and its name.
      /// </summary>
      private static readonly string[] columnTitles = new[] { "Topic" };
      private static readonly ColumnWidthConstraint[] columnWidthConstraints = new[] 
      {
        new ColumnWidthConstraint(1, true, ColumnWidthMutability.Resizable), 
      };

      public IEnumerable<string> GetColumnTitles() => columnTitles;
      public IEnumerable<string> GetColumnNames() => columnTitles;
      public IEnumerable<ColumnWidthConstraint> GetColumnWidthConstraints() => columnWidthConstraints;

      /// <summary>
      /// Every item in the data source is a HelpTopicWrapper, so the cast holds for items from this
      /// dialog's list.
      /// </summary>
      public IEnumerable<string> GetColumns(object item) => new[]
      {
        ((HelpTopicWrapper)item).HelpTopic.Caption
      };

      public void GetStyle(object item, IItemStyle style)
      {
        // null means existence is not known yet, and the style is left at its default.
        bool? exists = ((HelpTopicWrapper)item).Exists;
        if (null != exists)
        {
          style.ForeColor = exists.Value ? Color.Green : Color.DarkRed;
        }
      }
    }

    /// <summary>
    /// Immutable, so an existence change is applied by putting a new wrapper into the list rather
    /// than mutating this one.
    /// </summary>
    private sealed class HelpTopicWrapper
    {
      private readonly bool? exists;
      private readonly HelpTopic helpTopic;

      public HelpTopicWrapper(HelpTopic helpTopic, bool? exists)
      {
        this.helpTopic = helpTopic;
        this.exists = exists;
      }

      public HelpTopic HelpTopic => helpTopic;
      public bool? Exists => exists;
    }

    #endregion

    #region Dispose Pattern

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (null != components)
        {
          components.Dispose();
        }

        // The dispatcher is a shared singleton, so unsubscribing stops it from holding and calling
        // into this disposed dialog.
        if (helpTopicDispatcher != null)
        {
          helpTopicDispatcher.HelpTopicExistenceUpdated -= helpTopicDispatcher_HelpTopicExistenceUpdated;
          helpTopicDispatcher = null;
        }
      }

      base.Dispose(disposing);
    }
    #endregion

    private System.ComponentModel.IContainer components = null;
    private VirtualListViewEx listView;

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HelpTopicChooserDialog));
      this.listView = new VirtualListViewEx();
      this.SuspendLayout();
      // 
      // listView
      // 
      this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listView.FullRowSelect = true;
      this.listView.GridLines = true;
      this.listView.Location = new System.Drawing.Point(0, 0);
      this.listView.Name = "listView";
      this.listView.Size = new System.Drawing.Size(292, 237);
      this.listView.TabIndex = 0;
      this.listView.ItemDoubleClicked += listView_ItemDoubleClicked;
      // 
      // HelpTopicChooserDialog
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(292, 237);
      this.Controls.Add(this.listView);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
      this.MinimumSize = new System.Drawing.Size(237, 105);
      this.Name = "HelpTopicChooserDialog";
      this.ShowInTaskbar = false;
      this.Text = "Relevant Help Topics";
      this.ResumeLayout(false);
    }

    /// <summary>
    /// This is the same list instance the list view is bound to; only its contents are replaced.
    /// </summary>
    private readonly ObservableList<HelpTopicWrapper> helpTopics = new ObservableList<HelpTopicWrapper>();

    public HelpTopicChooserDialog()
    {
      InitializeComponent();

      this.listView.DataSource = helpTopics;
      this.listView.ColumnsProvider = new HelpTopicColumnsProvider();

      helpTopicDispatcher = DisposableSingleton<HelpTopicDispatcher>.Instance;
      helpTopicDispatcher.HelpTopicExistenceUpdated += helpTopicDispatcher_HelpTopicExistenceUpdated;
    }

    public static bool IsOpen => openCount > 0;

    public IEnumerable<HelpTopic> HelpTopics
    {
      get => helpTopics.Select(wrapper => wrapper.HelpTopic);
      // Existence is looked up once per topic when the value is assigned. The getter is a lazy
      // projection over the current list.
      set => helpTopics.Replace(value.Select(topic => new HelpTopicWrapper(topic, helpTopicDispatcher.Exist(topic))));
    }

    private HelpTopicDispatcher helpTopicDispatcher;

    public static void ShowDialog(IWin32Window owner, IEnumerable<HelpTopic> helpTopics)
    {
      // The cursor is read before the dialog is built, so the dialog is placed relative to where
      // the user clicked.
      Point cursorPosition = System.Windows.Forms.Cursor.Position;

      using (var dlg = new HelpTopicChooserDialog())
      {
        dlg.HelpTopics = helpTopics;

        // Outer height minus client height gives the title bar plus border height.
        int titleBarHeight = dlg.Height - dlg.ClientSize.Height;
        // For example, with width 300, a titleBarHeight of 30 and the cursor at (500,400), the
        // top-left is (350,370). The dialog is centred horizontally on the cursor and its client
        // area begins just under the cursor.
        Point alignCenter = cursorPosition - new Size(dlg.Width / 2, titleBarHeight);

        Rectangle simpleBounds = new Rectangle(alignCenter, dlg.Size);
        Rectangle containingScreen = System.Windows.Forms.Screen.GetWorkingArea(cursorPosition);
        // Shifts the bounds to fit the working area of the screen under the cursor.
        Rectangle finalBounds = ControlUtil.PushInsideWorkingArea(simpleBounds, containingScreen);

        dlg.Bounds = finalBounds;
        // Manual start position keeps the Bounds set above.
        dlg.StartPosition = FormStartPosition.Manual;

        dlg.ShowDialog(owner);
      }
    }

    public bool HandleShortcutKeyDown(Keys keys, int repeatCount, bool wasKeyDown)
    {
        return HandleShortcutKey(keys);
    }

    public bool HandleShortcutKeyUp(Keys keys)
    {
        return false;
    }

    public KeyboardShortcutScopeEventType SupportedEvents
    {
        get { return KeyboardShortcutScopeEventType.eKEY_DOWN; }
    }

    public bool HandleShortcutKey(Keys keys)
    {
      switch (keys)
      {
        case Keys.Escape:
          this.Close();
          return true;
        case Keys.Enter:
          OpenCurrentHelpTopic();
          return true;
      }
      // Other keys return false, so they stay available to other handling.
      return false;
    }

    /// <summary>
    /// Static, so the count is shared across every instance.
    /// </summary>
    private static int openCount = 0;
    protected override void OnVisibleChanged(EventArgs e)
    {
      // Each show adds one and each hide takes one away, so a show followed by a hide nets zero.
      if (this.Visible)
      {
        ++openCount;
      }
      else
      {
        --openCount;
      }
      base.OnVisibleChanged(e);
    }

    private void listView_ItemDoubleClicked(object obj) => OpenTopic(((HelpTopicWrapper)obj).HelpTopic);

    /// <summary>
    /// Topics whose WikiWord is absent from the update keep their existing wrapper; matches are
    /// replaced in place by index.
    /// </summary>
    private void helpTopicDispatcher_HelpTopicExistenceUpdated(IEnumerable<KeyValuePair<string, bool>> updatedWords)
    {
      var wordMap = new Dictionary<string, bool>();
      wordMap.AddRange(updatedWords);
      for (int i = 0; i < helpTopics.Count; ++i)
      {
        var helpTopic = helpTopics[i].HelpTopic;
        bool exists;
        if (wordMap.TryGetValue(helpTopic.WikiWord, out exists))
        {
          helpTopics[i] = new HelpTopicWrapper(helpTopic, exists);
        }
      }
    }

    private void OpenCurrentHelpTopic()
    {
      // Nothing happens when no item has focus.
      if (null != listView.FocusedItem)
      {
        OpenTopic(((HelpTopicWrapper)listView.FocusedItem).HelpTopic);
      }
    }

    private void OpenTopic(HelpTopic helpTopic)
    {
      // The topic opens against the top-level window before this dialog closes. From ShowDialog,
      // the using block then disposes the dialog.
      helpTopicDispatcher.Open(TopLevelControl, helpTopic);
      this.Close();
    }
  }
}
