namespace RENNOTIX.Tools.Editor.ActionBindings
{
    /// <summary>
    /// Opens the file of a recent-files slot; filePath is null for a slot without a path.
    /// </summary>
    public delegate void OpenRecentFileHandler(string filePath);
}
