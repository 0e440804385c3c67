/*
 * Drives a template-method export. ExportConversations calls DoBeginExport, then for each
 * conversation BeginExportConversation followed by DoExportDialogItem for each of its dialog
 * items, and finally DoEndExport; all of these are abstract hooks a subclass implements. Progress
 * is accumulated as a float and published through ExportProgressInPercent, which raises
 * ExportProgressInPercentChanged only when the truncated integer changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Apps.Sweet.SweetDLL.Core;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Exporter
{
  public abstract class ScriptExporter
  {
    public event EventHandler ExportProgressInPercentChanged;

    protected ScriptExporter(string exportFilePath)
    {
      ExportFilePath = exportFilePath;
    }

    public int ExportProgressInPercent
    {
      get
      {
        return this.exportProgressInPercent;
      }
      private set
      {
        if (this.exportProgressInPercent != value)
        {
          this.exportProgressInPercent = value;
          OnExportProgressInPercentChanged();
        }
      }
    }

    protected string ExportFilePath 
    {
      get;
      private set;
    }

    protected object[,] Values { get; set; }

    public bool ExportConversations(IEnumerable<ConversationModel> conversations, out string errorMsg)
    {
      var conversationsArray = conversations.ToArray();
      // When DoBeginExport fails nothing is exported and DoEndExport is skipped, and the begin
      // error message is what the caller receives.
      var success = DoBeginExport(conversationsArray, out errorMsg);
      if (success)
      {
        float progressInFloat = 0.0f;
        // With 3 conversations the increment is about 33.33, so progress reads 33, then 66, then
        // about 100 after truncation. With none the loop is skipped and DoEndExport still runs.
        float increment = (100.0f / conversationsArray.Length);
        foreach (var conversation in conversationsArray)
        {
          ExportConversation(conversation);
          progressInFloat += increment;
          this.ExportProgressInPercent = (int)progressInFloat;
        }
        // errorMsg is overwritten with whatever DoEndExport reports.
        success = DoEndExport(out errorMsg);
      }
      return success;
    }

    protected abstract bool DoBeginExport(IEnumerable<ConversationModel> conversations, out string errorMsg);
    protected abstract bool DoEndExport(out string errorMsg);

    protected virtual void OnExportProgressInPercentChanged()
    {
      // Copying the delegate to a local means an unsubscribe between the null check and the call
      // cannot null it; the event arguments passed are null.
      var handler = this.ExportProgressInPercentChanged;
      if (handler != null)
      {
        handler(this, null);
      }
    }

    private void ExportConversation(ConversationModel conversation)
    {
      BeginExportConversation(conversation);
      for (int i = 0; i < conversation.DialogItemCount; i++)
      {
        ExportDialogItem(conversation[i]);
      }
    }

    private void ExportDialogItem(DialogItemModel di)
    {
      DoExportDialogItem(di);
    }

    protected abstract void BeginExportConversation(ConversationModel conversation);
    protected abstract void DoExportDialogItem(DialogItemModel di);

    private int exportProgressInPercent;

  }
}
