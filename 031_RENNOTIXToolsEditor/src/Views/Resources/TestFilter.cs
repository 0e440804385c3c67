namespace RENNOTIX.Tools.Editor.Views.Resources
{
    /// <summary>
    /// Which "_TEST" folders the resource browser shows.
    /// </summary>
    public enum TestFilter
    {
        ShowTestFolders,
        ShowOwnTestFolders,
        HideTestFolders
    }
}
