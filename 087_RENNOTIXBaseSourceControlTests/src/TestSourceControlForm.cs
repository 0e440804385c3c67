/*
 * A test window that runs source control operations on the paths typed in the file box and shows
 * each result. Every button handler rereads the semicolon-separated text through FileNames, calls
 * SourceControl.Instance, and passes the form itself as the IErrorContext, so reports from the
 * library are appended to the log box while the call runs. Most handlers end in ShowOutput, which
 * formats the call and its success flag into a message box. Simple actions go through the
 * TestSimpleAction overloads, which choose between a single-file and a multi-file library call
 * based on how many names the text holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using JetBrains.Annotations;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;

namespace RENNOTIX.Base.SourceControl.Tests
{
  public partial class TestSourceControlForm : Form, IErrorContext
  {
    public TestSourceControlForm()
    {
      InitializeComponent();
      // Preloads two semicolon-separated depot paths so the multi-file branches can be tried
      // without typing.
      fileTextBox.Text = @"//hitman5/code/src/csproject.sln;//hitman5/code/src/editor.sln";
    }

    #region Implementation of IErrorContext

    /// <summary>
    /// Appends rather than replacing, so the log keeps every report from the form's lifetime; each
    /// append reassigns the whole Text.
    /// </summary>
    public void ReportMessage(string sMessage)
    {
      logTextBox.Text += string.Format("{0}\r\n", sMessage);
    }

    public void ReportError(string sMessage)
    {
      logTextBox.Text += string.Format("ERROR: {0}\r\n", sMessage);
    }

    /// <summary>
    /// The origin is dropped, so messages with and without an origin look the same in the log.
    /// </summary>
    public void ReportMessage(string message, IErrorMessageOrigin origin)
    {
      ReportMessage(message);
    }

    public void ReportWarning(string sMessage)
    {
      logTextBox.Text += string.Format("WARNING: {0}\r\n", sMessage);
    }

    public void ReportWarning(string message, IErrorMessageOrigin origin)
    {
      ReportWarning(message);
    }

    public void ReportError(string message, IErrorMessageOrigin origin)
    {
      ReportError(message);
    }

    #endregion

    /// <summary>
    /// Recomputed on every access from the current text, so edits made between clicks take effect
    /// at once. Split keeps empty entries: "a;b" gives two names, "a;" gives "a" and "", and an
    /// empty box gives one empty name.
    /// </summary>
    private IEnumerable<string> FileNames
    {
      get { return fileTextBox.Text.Split(';'); }
    }

    private void getStatusButton_Click(object sender, EventArgs e)
    {
      List<ResourceSourceControlStatus> statusList;
      bool success;
      // One name uses the single-file overload, whose status carries its own valid flag, and wraps
      // it in a one-item list so both branches hand ShowOutput the same list type.
      if (FileNames.IsSingle())
      {
        ResourceSourceControlStatus status = SourceControl.Instance.GetStatus(FileNames.Single(), this);
        success = status.valid;
        statusList = new[] {status}.ToList();
      }
      else
        success = SourceControl.Instance.GetStatus(FileNames, out statusList, this);

      ShowOutput(statusList,
      success,
      "GetStatus({0})", StringUtil.Join("; ", FileNames));
    }

    /// <summary>
    /// Reports through message boxes directly instead of ShowOutput, and shows nothing but the
    /// error box on failure.
    /// </summary>
    private void listCheckedOutFilesButton_Click(object sender, EventArgs e)
    {
      List<ResourceSourceControlStatus> statusList;
      if (!SourceControl.Instance.GetStatusOfCheckedOutFiles(out statusList, this))
      {
        MessageBox.Show("Failed to get checked-out files.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      MessageBox.Show("Status of checked out files:\n" + StringUtil.Join("\n", statusList), "Success", MessageBoxButtons.OK);
    }

    private void browseButton_Click(object sender, EventArgs e)
    {
      using (OpenFileDialog dialog = new OpenFileDialog())
      {
        dialog.Title = "Select a file";
        dialog.ShowReadOnly = true;
        dialog.CheckFileExists = false;
        dialog.CheckPathExists = false;
        // Seeds the dialog from the first name only; an empty box falls back to the process
        // working directory.
        dialog.InitialDirectory = string.IsNullOrEmpty(FileNames.FirstOrDefault()) ? Environment.CurrentDirectory : System.IO.Path.GetDirectoryName(FileNames.FirstOrDefault());
        dialog.FileName = StringUtil.Join(";", FileNames);
        // Single selection means a chosen file replaces the whole list in the text box with one
        // path.
        dialog.Multiselect = false;
        if (dialog.ShowDialog(this) == DialogResult.OK)
          fileTextBox.Text = dialog.FileName;
      }
    }

    private void getResolveRevisionsButton_Click(object sender, EventArgs e)
    {
      List<ResolveRevisionTriple> revisionTriples;
      if (!SourceControl.Instance.GetTextFileResolveRevisions(out revisionTriples, this))
      {
        MessageBox.Show("Failed to get resolve revisions files.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      MessageBox.Show("Checked out files:\n" + StringUtil.Join("\n", revisionTriples), "Success", MessageBoxButtons.OK);
    }

    /// <summary>
    /// Only the first name is used. The handler finds which changelists hold a chosen revision,
    /// then checks both edges of that range. It stops with no message if the status is invalid, the
    /// dialog is cancelled or the range is empty.
    /// </summary>
    private void getChangeListsButton_Click(object sender, EventArgs e)
    {
      string fileName = FileNames.First();
      ResourceSourceControlStatus status = SourceControl.Instance.GetStatus(fileName, this);
      if (!status.valid)
        return;
      int revision = status.headRevision;
      using (SelectDialog dialog = new SelectDialog())
      {
        // The closing message prints End - 1 as the last changelist, so the code treats an
        // Interval end as exclusive; (1, head + 1) therefore offers revisions 1 through the head,
        // and revision starts at the head as the default.
        if (!dialog.SelectSingleItem("Select revision", new Interval(1, status.headRevision + 1), n => fileName + "#" + n, ref revision))
          return;
      }
      var map = new Dictionary<string, int>();
      map[fileName] = revision;

      IDictionary<string, Interval> cls;
      if (!SourceControl.Instance.GetChangeLists(map, out cls, this))
      {
        MessageBox.Show(string.Format("Failed to get changelists with revision for {0}#{1}.", fileName, revision),
                        "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      // Looks up the entry keyed by the same name that went into the map.
      Interval interval = cls[fileName];
      if (interval.IsEmpty)
        return;

      IDictionary<string, int> revisionBefore;
      IDictionary<string, int> revisionAt;
      IDictionary<string, int> revisionBefore2;
      IDictionary<string, int> revisionAt2;

      // Queries the changelist just before the range and its first one. With a range of 40 to 45,
      // this asks for CL39 and CL40, then CL44 and CL45, so the message shows the revision
      // changing at each edge.
      if (!SourceControl.Instance.GetRevisionInChangeList(new[] {fileName}, interval.Start - 1, out revisionBefore, this))
        {
          MessageBox.Show(string.Format("Failed to get revision of {0} in CL{1}.", fileName, interval.Start - 1), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
      if (!SourceControl.Instance.GetRevisionInChangeList(new[] {fileName}, interval.Start, out revisionAt, this))
        {
          MessageBox.Show(string.Format("Failed to get revision of {0} in CL{1}.", fileName, interval.Start), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
          return;
        }
      if (!SourceControl.Instance.GetRevisionInChangeList(new[] { fileName }, interval.End - 1, out revisionBefore2, this))
      {
        MessageBox.Show(string.Format("Failed to get revision of {0} in CL{1}.", fileName, interval.End - 1), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      if (!SourceControl.Instance.GetRevisionInChangeList(new[] { fileName }, interval.End, out revisionAt2, this))
      {
        MessageBox.Show(string.Format("Failed to get revision of {0} in CL{1}.", fileName, interval.End), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        return;
      }
      MessageBox.Show(string.Format("{0}#{1} may be found in CL{2} through CL{3}. For instance, CL{4} is #{5}, CL{6} is #{7}, CL{8} is #{9} and CL{10} is #{11}", fileName, revision, interval.Start, interval.End - 1, interval.Start - 1, revisionBefore[fileName], interval.Start, revisionAt[fileName], interval.End - 1, revisionBefore2[fileName], interval.End, revisionAt2[fileName]), "Success", MessageBoxButtons.OK);
    }

    private void getClientPathsButton_Click(object sender, EventArgs e)
    {
      MultiMap<string, string> list;
      // A client path lookup can yield several paths per name, hence the multimap, which
      // GetAsString lists grouped by key.
      bool success = SourceControl.Instance.GetClientPaths(FileNames, out list, this);

      ShowOutput(list,
                 success,
                 "GetClientPaths({0})", StringUtil.Join("; ", FileNames));
    }

    private void getDepotPathsButton_Click(object sender, EventArgs e)
    {
      Dictionary<string, string> map;
      bool success = SourceControl.Instance.GetDepotPaths(FileNames, out map, this);

      ShowOutput(map,
                 success,
                 "GetDepotPaths({0})", StringUtil.Join("; ", FileNames));
    }

    /// <summary>
    /// Passes no single-file action, so the multi-file call is used even when only one name is
    /// given.
    /// </summary>
    private void TestSimpleAction(string actionName, Func<IEnumerable<string>, IErrorContext, bool> multiFileAction)
    {
      TestSimpleAction(actionName, null, multiFileAction);
    }

    /// <summary>
    /// The single-file action is used only when the text holds exactly one name and that action is
    /// not null; every other case goes to the multi-file action. ShowOutput gets a null result, so
    /// the dialog shows only success or failure.
    /// </summary>
    private void TestSimpleAction(string actionName, Func<string, IErrorContext, bool> singleFileAction,
                                  Func<IEnumerable<string>, IErrorContext, bool> multiFileAction)
    {
      bool success;
      if (FileNames.IsSingle())
      {
        if (singleFileAction != null)
          success = singleFileAction(FileNames.Single(), this);
        else
          success = multiFileAction(FileNames, this);        
      }
      else
        success = multiFileAction(FileNames, this);

      ShowOutput(null,
                 success,
                  "{0}({1})", actionName, StringUtil.Join("; ", FileNames));
    }

    /// <summary>
    /// Same selection rule as the non-generic version, with an extra argument such as a checkout
    /// mode or lock flag passed through to the call and printed in the title.
    /// </summary>
    private void TestSimpleAction<T>(string actionName, T arg, Func<IEnumerable<string>, T, IErrorContext, bool> multiFileAction)
    {
      TestSimpleAction(actionName, arg, null, multiFileAction);
    }

    private void TestSimpleAction<T>(string actionName, T arg, Func<string, T, IErrorContext, bool> singleFileAction, Func<IEnumerable<string>, T, IErrorContext, bool> multiFileAction)
    {
      bool success;
      if (FileNames.IsSingle())
      {
        if (singleFileAction != null)
          success = singleFileAction(FileNames.Single(), arg, this);
        else
          success = multiFileAction(FileNames, arg, this);
      }
      else
        success = multiFileAction(FileNames, arg, this);

      ShowOutput(null,
                 success,
                 "{0}({1}, {2})", actionName, StringUtil.Join("; ", FileNames), arg);
    }

    /// <summary>
    /// The attribute lets tooling check format against args; format and args build the call
    /// description used in both the body and the caption.
    /// </summary>
    [StringFormatMethod("format")]
    private void ShowOutput(object result, bool success, string format, params object[] args)
    {
      StringBuilder sb = new StringBuilder();
      // For example "{0}({1})" with "Lock" and "a; b" gives "Lock(a; b)", which also makes the
      // caption "Result of Lock(a; b)".
      string funcName = string.Format(format, args);
      sb.AppendFormat("{0}:\n", funcName);
      sb.AppendLine(success ? "OK." : "Failed!");
      sb.AppendLine();
      sb.AppendLine("Result:");
      sb.AppendLine(GetAsString(result));

      MessageBox.Show(this, sb.ToString(), "Result of " + funcName);
    }

    /// <summary>
    /// Turns a result into text: null prints as "null", a string multimap prints each key with its
    /// values indented beneath, another sequence prints one item per line or "&lt;Empty&gt;", and
    /// anything else uses ToString.
    /// </summary>
    private static string GetAsString(object result)
    {
      if (result == null)
        return "null";
      // Tested before the general IEnumerable case so a multimap gets the grouped layout instead
      // of the one-item-per-line form.
      if (result is MultiMap<string, string>)
      {
        StringBuilder sb = new StringBuilder();
        MultiMap<string, string> multimap = (MultiMap<string, string>) result;
        foreach (string key in multimap.Keys)
        {
          sb.AppendFormat("{0}:\n", key);
          foreach (string value in multimap[key])
            sb.AppendFormat("  {0}\n", value);
        }
        return sb.ToString();
      }
      // Dictionary results land here, and each entry prints in KeyValuePair's "[key, value]" form.
      if (result is IEnumerable)
      {
        StringBuilder sb = new StringBuilder();
        if (((IEnumerable)result).IsNullOrEmpty())
          sb.AppendLine("<Empty>");
        else foreach (object item in (IEnumerable)result)
          sb.AppendFormat("{0}\n", item);
        return sb.ToString();
      }
      return result.ToString();
    }

    private void addButton_Click(object sender, EventArgs e)
    {
      // The method group binds to the library overload that matches the multi-file delegate type.
      TestSimpleAction("AddToSourceControl", SourceControl.Instance.AddToSourceControl);
    }

    private void checkOutButton_Click(object sender, EventArgs e)
    {
      // T is inferred as GetLatestAction; this button and the next call the same CheckOut and
      // differ only in that mode.
      TestSimpleAction("CheckOut", GetLatestAction.AllowNotLatest, SourceControl.Instance.CheckOut);
    }

    private void checkOutLatestButton_Click(object sender, EventArgs e)
    {
      TestSimpleAction("CheckOut", GetLatestAction.GetLatestIfNotLatest, SourceControl.Instance.CheckOut);
    }

    private void getLatestButton_Click(object sender, EventArgs e)
    {
      TestSimpleAction("GetLatest", SourceControl.Instance.GetLatest);
    }

    private void revertButton_Click(object sender, EventArgs e)
    {
      TestSimpleAction("Revert", SourceControl.Instance.Revert);
    }

    private void deleteButton_Click(object sender, EventArgs e)
    {
      TestSimpleAction("Delete", SourceControl.Instance.Delete);
    }

    private void lockButton_Click(object sender, EventArgs e)
    {
      TestSimpleAction("Lock", SourceControl.Instance.Lock);
    }

    private void unlockButton_Click(object sender, EventArgs e)
    {
      TestSimpleAction("Unlock", SourceControl.Instance.Unlock);
    }

    private void exLockButton_Click(object sender, EventArgs e)
    {
      // T is inferred as bool, so this button and ExUnlock share SetExclusiveLock and differ only
      // in the flag shown in the result title.
      TestSimpleAction("SetExclusiveLock", true, SourceControl.Instance.SetExclusiveLock);
    }

    private void exUnlockButton_Click(object sender, EventArgs e)
    {
      TestSimpleAction("SetExclusiveLock", false, SourceControl.Instance.SetExclusiveLock);
    }
  }
}
