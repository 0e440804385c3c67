namespace RENNOTIX.Tools.Editor.Views.FileChangeNotification
{
  /// <summary>
  /// What happened on disk to a file the editor has open.
  /// </summary>
  public enum FileChangeNotificationType
  {
    Deleted,
    Modified,
    ReadOnlyFlagSet
  }
}
