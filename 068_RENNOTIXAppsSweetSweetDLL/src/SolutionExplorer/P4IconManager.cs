/*
 * Sets a source-control status icon on each conversation node of a WinForms tree. Batch data is
 * fetched on a background task, then applied to the tree on the UI thread. Init starts a session
 * by creating a cancellation source and recording the script's root data path. Shutdown cancels
 * the session and waits for every fetch still listed in runningTasks. RefreshIcons updates every
 * expanded subtree under a node, while RefreshIconsForOneFile updates only nodes whose
 * conversation path matches one file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using RENNOTIX.Apps.Sweet.SweetDLL.Exporter;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SolutionExplorer
{
  public class P4IconManager
  {
    /// <summary>
    /// Must come before any refresh, because both refresh methods read the token from
    /// cancellationTokenSource. Calling it twice without Shutdown trips the debug check, then
    /// replaces the old source.
    /// </summary>
    public void Init(ScriptModel script)
    {
      if (cancellationTokenSource != null)
      {
        G2Debug.Fail("Call Shutdown() first");
      }

      cancellationTokenSource = new CancellationTokenSource();
      scriptPath = script.RootDataPath;
    }

    public void Shutdown()
    {
      if (cancellationTokenSource != null)
      {
        // Task.WaitAll below blocks the UI thread, so this marquee form is the only visible sign
        // of progress during the wait.
        var progressBarForm = new ProgressBarForm()
        {
          ProgressBar = { Style = ProgressBarStyle.Marquee },
          Text = "Waiting for background tasks to finish...",
        };
        progressBarForm.Show();

        cancellationTokenSource.Cancel();
        // Task.WhenAny(t) completes when t finishes, whether t succeeded, faulted or was
        // cancelled, so WaitAll never throws for a failed fetch. Cancelling only makes fetches
        // that have not yet entered their lambda return null; fetches already running are waited
        // out.
        Task.WaitAll(runningTasks.Select(t => (Task)Task.WhenAny(t)).ToArray());
        // A null source means no session is active, so Init can be called again.
        cancellationTokenSource = null;

        progressBarForm.Hide();
      }
    }

    /// <summary>
    /// Fire-and-forget: the fetch runs on the thread pool, and the tree walk runs after the await.
    /// </summary>
    public async void RefreshIcons(TreeNode rootNode)
    {
      G2Debug.Assert(!MainForm.mainForm.InvokeRequired, "Must be called from UI thread");

      // The search starts at index 2 to skip the root node's label. For example, FullPath
      // "Root\Sub\A" gives index 4 and str "\Sub\A", which is appended to scriptPath. With no
      // further backslash, the bare scriptPath is used.
      var index = rootNode.FullPath.IndexOf('\\', 2);
      var str = index > -1 ? rootNode.FullPath.Substring(index) : string.Empty;
      var fullPath = scriptPath + str;
      // The token is captured now, so a later Shutdown or Init that swaps the source does not
      // change this call's checks.
      var cancellationToken = cancellationTokenSource.Token;

      var batchDataTask = new Func<Dictionary<string, Dictionary<string, string>>>(() =>
      {
        if (cancellationToken.IsCancellationRequested)
        {
          return null;
        }

        try
        {
          return FileManager.CollectBatchData(fullPath);
        }
        catch (System.IO.FileNotFoundException e)
        {
          return null;
        }
      });

      // The task is created cold and listed before it starts, so Shutdown cannot miss a fetch that
      // is already running.
      var task = new Task<Dictionary<string, Dictionary<string, string>>>(batchDataTask);
      runningTasks.Add(task);
      task.Start();
      await Task.WhenAny(task);
      runningTasks.Remove(task);

      // A faulted fetch is logged here; awaiting through WhenAny does not rethrow.
      if (task.Exception != null)
      {
        TraceSink.TraceError("sweet", $"Couldn't get batch data on '{fullPath}':\n{task.Exception}");
        return;
      }

      // Shutdown may have cancelled while the fetch ran; if so, the tree is left untouched.
      if (cancellationToken.IsCancellationRequested)
      {
        return;
      }

      // A null result means the fetch was cancelled early or the path was missing; both end the
      // refresh without logging.
      if (task.Result == null)
      {
        return;
      }

      RefreshIconsInternal(rootNode, task.Result);
    }

    private void RefreshIconsInternal(TreeNode rootNode, Dictionary<string, Dictionary<string, string>> batchData)
    {
      var conversation = rootNode.Tag as ConversationModel;
      if (conversation != null)
      {
        RefreshIconForConversation(rootNode, conversation.FullPath, conversation.ConversationTypeKey, batchData);
      }

      // Only expanded nodes are descended into. A collapsed node still gets its own icon, but its
      // children keep their old icons.
      if (!rootNode.IsExpanded)
      {
        return;
      }

      foreach (TreeNode childNode in rootNode.Nodes)
      {
        RefreshIconsInternal(childNode, batchData);
      }      
    }

    /// <summary>
    /// Uses the same fetch pipeline as RefreshIcons, but fullPath is used as given and is not built
    /// from the tree.
    /// </summary>
    public async void RefreshIconsForOneFile(TreeNode rootNode, string fullPath)
    {
      G2Debug.Assert(!MainForm.mainForm.InvokeRequired, "Must be called from UI thread");

      var cancellationToken = cancellationTokenSource.Token;

      var batchDataTask = new Func<Dictionary<string, Dictionary<string, string>>>(() =>
      {
        if (cancellationToken.IsCancellationRequested)
        {
          return null;
        }

        try
        {
          return FileManager.CollectBatchData(fullPath);
        }
        catch(System.IO.FileNotFoundException e)
        {
          return null;
        }
      });

      var task = new Task<Dictionary<string, Dictionary<string, string>>>(batchDataTask);
      runningTasks.Add(task);
      task.Start();
      await Task.WhenAny(task);
      runningTasks.Remove(task);

      if (task.Exception != null)
      {
        TraceSink.TraceError("sweet", $"Couldn't get batch data on '{fullPath}':\n{task.Exception}");
        return;
      }

      if (cancellationToken.IsCancellationRequested)
      {
        return;
      }

      if (task.Result == null)
      {
        return;
      }

      RefreshIconsForOneFileInternal(rootNode, fullPath, task.Result);
    }

    private void RefreshIconsForOneFileInternal(TreeNode rootNode, string fullPath, Dictionary<string, Dictionary<string, string>> batchData)
    {
      var conversation = rootNode.Tag as ConversationModel;
      // Exact, case-sensitive string comparison; a path that differs only in case or separators
      // matches no node.
      if (conversation != null && conversation.FullPath == fullPath)
      {
        RefreshIconForConversation(rootNode, conversation.FullPath, conversation.ConversationTypeKey, batchData);
      }

      if (!rootNode.IsExpanded)
      {
        return;
      }

      foreach (TreeNode childNode in rootNode.Nodes)
      {
        RefreshIconsForOneFileInternal(childNode, fullPath, batchData);
      }
    }

    /// <summary>
    /// The checks run in priority order, and the first one that matches sets the key. For example,
    /// a file open by another user shows that icon even if this user also has it open. If nothing
    /// matches, the key from GetImageKeyForProjectItem is kept.
    /// </summary>
    private static void RefreshIconForConversation(TreeNode rootNode, string fullPath, string convType, Dictionary<string, Dictionary<string, string>> batchData)
    {
      ConversationParameters conversationParameters = ConversationParameters.DeclaredConversationType[convType];
      var conversationModel = rootNode.Tag as ConversationModel;
      string imageKey = SolutionExplorer.GetImageKeyForProjectItem(conversationModel);

      string imageKey1 = imageKey;
      if (!FileManager.IsConnected)
      {
        // Offline, the icon depends only on file attributes. Only an attribute set equal to
        // exactly Archive counts as open for edit; Archive combined with any other flag falls to
        // LocalFile.
        if (System.IO.File.GetAttributes(fullPath) == System.IO.FileAttributes.Archive)
          imageKey1 = "OpenForEditFile";
        else
          imageKey1 = "LocalFile";
      }
      else if (!FileManager.FileExistsInPerforceBatch(fullPath, batchData))
      {
        imageKey1 = "LocalFile";
      }
      else if (FileManager.IsOpenForEditByAnotherUserBatch(fullPath, batchData))
      {
        imageKey1 = "OpenForEditByAnotherFile";
      }
      else if (FileManager.IsOpenForEditBatch(fullPath, batchData))
      {
        imageKey1 = "OpenForEditFile";
      }
      else if (FileManager.IsOpenForMoveBatch(fullPath, batchData))
      {
        imageKey1 = "MovedFile";
      }
      else if (FileManager.IsOpenForAddBatch(fullPath, batchData))
      {
        imageKey1 = "AddedFile";
      }
      else if (!FileManager.IsSynchedToHeadRevisionBatch(fullPath, batchData))
      {
        imageKey1 = "OutOfSyncFile";
      }

      // A non-default IconSet selects a suffixed key such as "AddedFile-x", but only if the tree's
      // ImageList has that key.
      if (conversationParameters.ObtainParameterValue("IconSet") != "default")
      {
        string imageKey2 = imageKey1 + "-" + conversationParameters.ObtainParameterValue("IconSet");
        if (rootNode.TreeView.ImageList.Images.Keys.IndexOf(imageKey2) != -1)
          imageKey1 = imageKey2;
      }

      // Both keys are set so the icon does not change when the node is selected.
      rootNode.ImageKey = imageKey1;
      rootNode.SelectedImageKey = imageKey1;
    }

    private string scriptPath;
    private CancellationTokenSource cancellationTokenSource;
    /// <summary>
    /// Refresh methods add and remove entries here, and Shutdown waits on whatever is still listed.
    /// </summary>
    private readonly List<Task<Dictionary<string, Dictionary<string, string>>>> runningTasks = new List<Task<Dictionary<string, Dictionary<string, string>>>>();    
  }
}
