/*
 * Collects changed resources, grouped by kind of change, and rebuilds the dialog's question after
 * each AddChange. A resource is kept in only one of Deleted and Modified, because adding it to one
 * removes it from the other. While any Modified entry remains, the message asks about reloading
 * and offers OK and Cancel; otherwise it offers only OK. On close the chosen button becomes
 * DialogResult OK or Cancel, and RequestReload and ModifiedResources tell the caller what to
 * reload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.Editor.Views.FileChangeNotification
{
  internal sealed class FileChangeNotificationDialog : UserDialogForm
  {
    /// <summary>
    /// Shows the dialog modally, centered on its owner.
    /// </summary>
    public System.Windows.Forms.DialogResult ShowDialogCentered( System.Windows.Forms.IWin32Window owner )
    {
      StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      return ShowDialog( owner );
    }

    #region - Properties -

    public bool RequestReload
    {
      get
      {
        // True when the Modified group holds at least one resource.
        return !this.changeGroups.GetValueOrNew( FileChangeNotificationType.Modified ).IsEmpty;
      }
    }

    public IEnumerable<ResourceID> ModifiedResources
    {
      get
      {
        return this.changeGroups.GetValueOrNew( FileChangeNotificationType.Modified ).ToList();
      }
    }

    #endregion

    #region - Methods -

    public void AddChange( FileChangeNotificationType changeNotificationType, ResourceID resourceID )
    {
      var l_Items = this.changeGroups.GetValueOrAddNew( changeNotificationType );
      l_Items.Add( resourceID );

      // Example: a file reported modified and then deleted ends up only under Deleted, so it no
      // longer triggers a reload. ReadOnlyFlagSet leaves the other groups alone.
      switch ( changeNotificationType )
      {
      case FileChangeNotificationType.Deleted:
        this.changeGroups.GetValueOrNew( FileChangeNotificationType.Modified ).Remove( resourceID );
        break;

      case FileChangeNotificationType.Modified:
        this.changeGroups.GetValueOrNew( FileChangeNotificationType.Deleted ).Remove( resourceID );
        break;
      }

      UpdateQuestion();
    }

    #endregion

    #region - Constants -

    private const string DIALOG_CAPTION = "WARNING: A file has changed on disk";

    #endregion

    #region - Static fields -

    /// <summary>
    /// Every change type passed to AddChange needs an entry here, or the dictionary lookup in
    /// UpdateQuestion throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<FileChangeNotificationType, string> changeNotificationTypeCaptions =
    new Dictionary<FileChangeNotificationType, string>
    {
      {FileChangeNotificationType.Deleted,           "These files have just been deleted"},
      {FileChangeNotificationType.Modified,          "These files have just changed on disk"},
      {FileChangeNotificationType.ReadOnlyFlagSet,   "These files have just become read-only"}
    };

    #endregion

    #region - Construction -

    public FileChangeNotificationDialog()
      : base( GetInitialQuestion() )
    {}

    private static DialogQuestion GetInitialQuestion()
    {
      // Until the first change arrives, the dialog shows only the caption and an OK button.
      return new DialogQuestion( DIALOG_CAPTION, string.Empty, new[] {DialogQuestion.OK}, DialogQuestion.OK );
    }

    #endregion

    #region - Implementation -

    protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
    {
      // Result indexes the buttons of the current question; the OK label maps to DialogResult.OK
      // and any other label maps to Cancel.
      string l_Response = this.Question.Buttons[ this.Result ];
      DialogResult = ( l_Response == DialogQuestion.OK ) ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Cancel;

      base.OnClosing( e );
    }

    private void UpdateQuestion()
    {
      var l_MessageText = new StringBuilder();
      if ( this.RequestReload )
      {
        l_MessageText.AppendLine( "Do you want to discard your changes and reload the current scene?" );
        l_MessageText.AppendLine();
      }

      // Empty groups are skipped, and each group's resources are sorted so their order does not
      // depend on the order they arrived.
      foreach ( var l_Pair in this.changeGroups.Where( changeGroup => ! changeGroup.Value.IsEmpty ) )
      {
        l_MessageText.AppendFormat( "{0}:\n", changeNotificationTypeCaptions[l_Pair.Key] );
        var l_Items = l_Pair.Value.ToList();
        l_Items.Sort();
        foreach ( var l_ResourceID in l_Items )
        {
          l_MessageText.AppendFormat( "  {0}\n", l_ResourceID );
        }
        l_MessageText.AppendLine();
      }
      {
        // The buttons follow RequestReload, with OK as the default either way.
        string[] l_Buttons = this.RequestReload ? DialogQuestion.OKCancel : new[] {DialogQuestion.OK};
        this.Question = new DialogQuestion( DIALOG_CAPTION, l_MessageText.ToString(), l_Buttons, DialogQuestion.OK );
      }
    }

    #endregion

    #region - Other fields and methods -

    /// <summary>
    /// Entries are added on demand by AddChange through GetValueOrAddNew.
    /// </summary>
    private readonly Dictionary<FileChangeNotificationType, Set<ResourceID>> changeGroups = new Dictionary<FileChangeNotificationType, Set<ResourceID>>();

    #endregion
  }
}
