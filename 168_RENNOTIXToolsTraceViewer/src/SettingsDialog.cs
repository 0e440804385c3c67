/*
 * Shows the viewer settings dialog, which edits a TraceViewerSettings value: five radio buttons
 * and two count boxes form the startup load condition, and a check box sets whether sign-on and
 * sign-off messages are shown. The Settings setter pushes values into the controls through
 * SetConditionType and the count boxes, and the getter reads them back. ValidateText runs on every
 * count-box edit and on each IsValid read, marks bad boxes red and enables OK only when both
 * counts are valid. Two extra buttons act at once: one loads chosen log files into the owning
 * TraceView and closes the dialog, the other deletes archived log files after asking the user.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.UserDialog;

namespace RENNOTIX.Tools.TraceViewer
{
  public class SettingsDialog : Form
  {
    private IContainer components;
    private RadioButton nothingButton;
    private RadioButton lastNSecondsButton;
    private RadioButton lastNMessagesButton;
    private RadioButton allButton;
    private RadioButton sinceTraceSinkStartButton;
    private Label label1;
    private TextBox lastNSecondsTextBox;
    private TextBox lastNMessagesTextBox;
    private Label label2;
    private Label label3;
    private Button okButton;
    private Button cancelButton;
    private CheckBox showSignOnSignOffMessages;
    private Button loadLogFileButton;
    private Button clearArchiveButton;
    /// <summary>
    /// Receives the messages from the Load Log File button; it is set once in the constructor.
    /// </summary>
    private readonly TraceView traceView;
    private ToolTip clearButtonToolTip;

    /// <summary>
    /// The components container owns the tooltip, so disposing it releases the tooltip too.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout and wires each radio button and count box to its handler; both tooltip
    /// texts come from the form's resources.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      var resources = new ComponentResourceManager(typeof(SettingsDialog));
      nothingButton = new RadioButton();
      lastNSecondsButton = new RadioButton();
      lastNMessagesButton = new RadioButton();
      allButton = new RadioButton();
      sinceTraceSinkStartButton = new RadioButton();
      label1 = new Label();
      lastNSecondsTextBox = new TextBox();
      lastNMessagesTextBox = new TextBox();
      label2 = new Label();
      label3 = new Label();
      okButton = new Button();
      cancelButton = new Button();
      showSignOnSignOffMessages = new CheckBox();
      loadLogFileButton = new Button();
      clearArchiveButton = new Button();
      clearButtonToolTip = new ToolTip(components);
      SuspendLayout();
      // 
      // nothingButton
      // 
      nothingButton.AutoSize = true;
      nothingButton.Location = new Point(24, 53);
      nothingButton.Name = "nothingButton";
      nothingButton.Size = new Size(75, 17);
      nothingButton.TabIndex = 0;
      nothingButton.TabStop = true;
      nothingButton.Text = "... nothing.";
      nothingButton.UseVisualStyleBackColor = true;
      nothingButton.Click += nothingButton_Click;
      // 
      // lastNSecondsButton
      // 
      lastNSecondsButton.AutoSize = true;
      lastNSecondsButton.Location = new Point(24, 76);
      lastNSecondsButton.Name = "lastNSecondsButton";
      lastNSecondsButton.Size = new Size(144, 17);
      lastNSecondsButton.TabIndex = 1;
      lastNSecondsButton.TabStop = true;
      lastNSecondsButton.Text = "... messages from the last";
      lastNSecondsButton.UseVisualStyleBackColor = true;
      lastNSecondsButton.Click += lastNSecondsButton_Click;
      // 
      // lastNMessagesButton
      // 
      lastNMessagesButton.AutoSize = true;
      lastNMessagesButton.Location = new Point(24, 100);
      lastNMessagesButton.Name = "lastNMessagesButton";
      lastNMessagesButton.Size = new Size(71, 17);
      lastNMessagesButton.TabIndex = 2;
      lastNMessagesButton.TabStop = true;
      lastNMessagesButton.Text = "... the last";
      lastNMessagesButton.UseVisualStyleBackColor = true;
      lastNMessagesButton.Click += lastNMessagesButton_Click;
      // 
      // allButton
      // 
      allButton.AutoSize = true;
      allButton.Location = new Point(23, 123);
      allButton.Name = "allButton";
      allButton.Size = new Size(100, 17);
      allButton.TabIndex = 3;
      allButton.TabStop = true;
      allButton.Text = "... all messages.";
      allButton.UseVisualStyleBackColor = true;
      allButton.Click += allButton_Click;
      // 
      // sinceTraceSinkStartButton
      // 
      sinceTraceSinkStartButton.AutoSize = true;
      sinceTraceSinkStartButton.Location = new Point(24, 30);
      sinceTraceSinkStartButton.Name = "sinceTraceSinkStartButton";
      sinceTraceSinkStartButton.Size = new Size(206, 17);
      sinceTraceSinkStartButton.TabIndex = 4;
      sinceTraceSinkStartButton.TabStop = true;
      sinceTraceSinkStartButton.Text = "... messages since last TraceSink start";
      sinceTraceSinkStartButton.UseVisualStyleBackColor = true;
      sinceTraceSinkStartButton.Click += sinceTraceSinkStartButton_Click;
      // 
      // label1
      // 
      label1.AutoSize = true;
      label1.Location = new Point(13, 13);
      label1.Name = "label1";
      label1.Size = new Size(91, 13);
      label1.TabIndex = 5;
      label1.Text = "On startup, load...";
      // 
      // lastNSecondsTextBox
      // 
      lastNSecondsTextBox.Location = new Point(175, 76);
      lastNSecondsTextBox.Name = "lastNSecondsTextBox";
      lastNSecondsTextBox.Size = new Size(54, 20);
      lastNSecondsTextBox.TabIndex = 6;
      lastNSecondsTextBox.TextChanged += lastNSecondsTextBox_TextChanged;
      // 
      // lastNMessagesTextBox
      // 
      lastNMessagesTextBox.Location = new Point(101, 100);
      lastNMessagesTextBox.Name = "lastNMessagesTextBox";
      lastNMessagesTextBox.Size = new Size(54, 20);
      lastNMessagesTextBox.TabIndex = 7;
      lastNMessagesTextBox.TextChanged += lastNMessagesTextBox_TextChanged;
      // 
      // label2
      // 
      label2.AutoSize = true;
      label2.Location = new Point(161, 102);
      label2.Name = "label2";
      label2.Size = new Size(57, 13);
      label2.TabIndex = 8;
      label2.Text = "messages.";
      // 
      // label3
      // 
      label3.AutoSize = true;
      label3.Location = new Point(235, 78);
      label3.Name = "label3";
      label3.Size = new Size(50, 13);
      label3.TabIndex = 9;
      label3.Text = "seconds.";
      // 
      // okButton
      // 
      okButton.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
      okButton.DialogResult = DialogResult.OK;
      okButton.Location = new Point(143, 226);
      okButton.Name = "okButton";
      okButton.Size = new Size(75, 23);
      okButton.TabIndex = 10;
      okButton.Text = "OK";
      okButton.UseVisualStyleBackColor = true;
      // 
      // cancelButton
      // 
      cancelButton.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
      cancelButton.DialogResult = DialogResult.Cancel;
      cancelButton.Location = new Point(226, 226);
      cancelButton.Name = "cancelButton";
      cancelButton.Size = new Size(75, 23);
      cancelButton.TabIndex = 11;
      cancelButton.Text = "Cancel";
      cancelButton.UseVisualStyleBackColor = true;
      // 
      // showSignOnSignOffMessages
      // 
      showSignOnSignOffMessages.AutoSize = true;
      showSignOnSignOffMessages.Location = new Point(16, 146);
      showSignOnSignOffMessages.Name = "showSignOnSignOffMessages";
      showSignOnSignOffMessages.Size = new Size(241, 17);
      showSignOnSignOffMessages.TabIndex = 13;
      showSignOnSignOffMessages.Text = "Show process sign-on and sign-off messages.";
      showSignOnSignOffMessages.UseVisualStyleBackColor = true;
      // 
      // loadLogFileButton
      // 
      loadLogFileButton.Location = new Point(12, 169);
      loadLogFileButton.Name = "loadLogFileButton";
      loadLogFileButton.Size = new Size(289, 23);
      loadLogFileButton.TabIndex = 14;
      loadLogFileButton.Text = "Load Log File";
      clearButtonToolTip.SetToolTip(loadLogFileButton, resources.GetString("loadLogFileButton.ToolTip"));
      loadLogFileButton.UseVisualStyleBackColor = true;
      loadLogFileButton.Click += loadLogFileButtonClick;
      // 
      // clearArchiveButton
      // 
      clearArchiveButton.Location = new Point(12, 197);
      clearArchiveButton.Name = "clearArchiveButton";
      clearArchiveButton.Size = new Size(289, 23);
      clearArchiveButton.TabIndex = 15;
      clearArchiveButton.Text = "Clear Log File Archive";
      clearButtonToolTip.SetToolTip(clearArchiveButton, resources.GetString("clearArchiveButton.ToolTip"));
      clearArchiveButton.UseVisualStyleBackColor = true;
      clearArchiveButton.Click += clearArchiveButton_Click;
      // 
      // SettingsDialog
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      ClientSize = new Size(313, 261);
      Controls.Add(clearArchiveButton);
      Controls.Add(loadLogFileButton);
      Controls.Add(showSignOnSignOffMessages);
      Controls.Add(cancelButton);
      Controls.Add(okButton);
      Controls.Add(label3);
      Controls.Add(label2);
      Controls.Add(lastNMessagesTextBox);
      Controls.Add(lastNSecondsTextBox);
      Controls.Add(label1);
      Controls.Add(sinceTraceSinkStartButton);
      Controls.Add(allButton);
      Controls.Add(lastNMessagesButton);
      Controls.Add(lastNSecondsButton);
      Controls.Add(nothingButton);
      Icon = ((Icon)(resources.GetObject("$this.Icon")));
      MaximumSize = new Size(329, 330);
      MinimumSize = new Size(329, 230);
      Name = "SettingsDialog";
      ShowInTaskbar = false;
      Text = "Settings";
      ResumeLayout(false);
      PerformLayout();

    }

    public SettingsDialog(TraceView traceView)
    {
      InitializeComponent();
      // Asserts a non-null view because loadLogFileButtonClick calls into it.
      G2Debug.AssertNotNull(traceView);
      this.traceView = traceView;
    }

    // Public

    public TraceViewerSettings Settings
    {
      get
      {
        // When the counts are invalid, LoadCondition yields null, so callers should check IsValid
        // first.
        return new TraceViewerSettings
                 {
                   LoadCondition = LoadCondition,
                   ShowSignOnSignOffMessages = showSignOnSignOffMessages.Checked
                 };
      }
      set
      {
        LoadCondition = value.LoadCondition;
        showSignOnSignOffMessages.Checked = value.ShowSignOnSignOffMessages;
      }
    }

    public bool IsValid
    {
      get
      {
        // Revalidates on every read, so the result follows the current box text rather than a
        // cached value.
        ValidateText();
        return isValid;
      }
    }

    // Callbacks

    private void sinceTraceSinkStartButton_Click(object sender, EventArgs e)
    {
      SetConditionType(LoadConditionType.SinceTraceSinkStart);
    }

    private void nothingButton_Click(object sender, EventArgs e)
    {
      SetConditionType(LoadConditionType.Nothing);
    }

    private void lastNSecondsButton_Click(object sender, EventArgs e)
    {
      SetConditionType(LoadConditionType.LastNSeconds);
    }

    private void lastNMessagesButton_Click(object sender, EventArgs e)
    {
      SetConditionType(LoadConditionType.LastNMessages);
    }

    private void allButton_Click(object sender, EventArgs e)
    {
      SetConditionType(LoadConditionType.All);
    }

    private void lastNSecondsTextBox_TextChanged(object sender, EventArgs e)
    {
      ValidateText();
    }

    private void lastNMessagesTextBox_TextChanged(object sender, EventArgs e)
    {
      ValidateText();
    }

    // Private

    private LoadCondition LoadCondition
    {
      get
      {
        // Checking validity first keeps the Int32.Parse calls below from throwing, since IsValid
        // means both boxes parsed as positive integers.
        if (!IsValid)
        {
          return null;
        }
        var loadCondition = new LoadCondition();
        if (allButton.Checked)
        {
          loadCondition.Type = LoadConditionType.All;
        }
        else if (nothingButton.Checked)
        {
          loadCondition.Type = LoadConditionType.Nothing;
        }
        else if (lastNMessagesButton.Checked)
        {
          loadCondition.Type = LoadConditionType.LastNMessages;
        }
        else if (lastNSecondsButton.Checked)
        {
          loadCondition.Type = LoadConditionType.LastNSeconds;
        }
        else if (sinceTraceSinkStartButton.Checked)
        {
          loadCondition.Type = LoadConditionType.SinceTraceSinkStart;
        }
        // Both counts are stored whatever type is chosen, so the box that is not in use still
        // carries its last value.
        loadCondition.LastNMessagesCount = Int32.Parse(lastNMessagesTextBox.Text);
        loadCondition.LastNSecondsCount = Int32.Parse(lastNSecondsTextBox.Text);
        return loadCondition;
      }
      set
      {
        SetConditionType(value.Type);
        // Setting Text can raise TextChanged, which reruns ValidateText and updates the OK button.
        lastNMessagesTextBox.Text = value.LastNMessagesCount.ToString();
        lastNSecondsTextBox.Text = value.LastNSecondsCount.ToString();
      }
    }

    private void SetConditionType(LoadConditionType loadConditionType)
    {
      // Every button is set from the one type, so only the matching one stays checked; only the
      // count box that belongs to the chosen type is enabled.
      allButton.Checked = loadConditionType == LoadConditionType.All;
      nothingButton.Checked = loadConditionType == LoadConditionType.Nothing;
      lastNMessagesButton.Checked = loadConditionType == LoadConditionType.LastNMessages;
      lastNMessagesTextBox.Enabled = loadConditionType == LoadConditionType.LastNMessages;
      lastNSecondsButton.Checked = loadConditionType == LoadConditionType.LastNSeconds;
      lastNSecondsTextBox.Enabled = loadConditionType == LoadConditionType.LastNSeconds;
      sinceTraceSinkStartButton.Checked = loadConditionType == LoadConditionType.SinceTraceSinkStart;
    }

    /// <summary>
    /// Holds the result of the last ValidateText run; it is false until the first run.
    /// </summary>
    private bool isValid;
    private void ValidateText()
    {
      var isLastNSecondsValid = false;
      int lastNSeconds;
      // A value must parse and be above zero: "0", "-5" or "abc" all count as invalid.
      if (Int32.TryParse(lastNSecondsTextBox.Text, out lastNSeconds) && lastNSeconds > 0)
      {
        isLastNSecondsValid = true;
      }
      lastNSecondsTextBox.ForeColor = isLastNSecondsValid ? SystemColors.ControlText : Color.Red;

      var isLastNMessagesValid = false;
      int lastNMessagesCount;
      if (Int32.TryParse(lastNMessagesTextBox.Text, out lastNMessagesCount) && lastNMessagesCount > 0)
      {
        isLastNMessagesValid = true;
      }
      lastNMessagesTextBox.ForeColor = isLastNMessagesValid ? SystemColors.ControlText : Color.Red;
        
      // Both boxes must be valid even when neither is in use: with All chosen and "0" in the
      // messages box, OK stays disabled.
      isValid = isLastNSecondsValid && isLastNMessagesValid;
      okButton.Enabled = isValid;
    }

    private void loadLogFileButtonClick(object sender, EventArgs e)
    {
      using (Operation.StartUserOperation("Picking Log File to load"))
      {
        using (var fileDialog = new OpenFileDialog
                                {
                                  InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                                  Filter = "G2 Log Files(*.log;*.clog)|*.log;*.clog",
                                  Multiselect = true
                                })
        {
          // Cancelling the file picker leaves the dialog open and loads nothing.
          if (fileDialog.ShowDialog() != DialogResult.OK)
          {
            return;
          }
          traceView.LoadMessages(TraceView.LoadMode.UNFILTERED, fileDialog.FileNames);
          // Closing through Close gives a modal caller DialogResult.Cancel, so the settings are
          // not taken as accepted.
          Close();
        }
      }
    }

    private void clearArchiveButton_Click(object sender, EventArgs e)
    {
      var senderControl = sender as Control;
      // The sender is required because it owns both the question and the result dialogs.
      G2Debug.Ensure(senderControl != null);
      using (Operation.StartUserOperation("Clearing log file archive"))
      {
        var result = Dialog.Ask(senderControl,
                                new DialogQuestion(
                                  "Delete Archived Log Files",
                                  "Are you sure you want to delete all archived log files?",
                                  new[] { "Yes", "No" },
                                  "No"));
        // Deletion goes ahead only when Ask returns 0; Yes is the first choice and No is the
        // default.
        if (result == 0)
        {
          // Archived files are looked up in the logs folder under BuildPath.Path, and the report
          // that comes back is shown to the user.
          VoidResult deleteCommentary = FileTraceLogger.DeleteAllArchivedLogFiles(String.Format("{0}/{1}", BuildPath.Path, "logs"));
          Dialog.ShowInformation(senderControl, deleteCommentary.Information.ToString());
        }
      }
    }
  }
}
