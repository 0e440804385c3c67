namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    /// <summary>
    /// Reports loading progress as a percentage.
    /// </summary>
    /// <param name="progressPercentage">The progress in percent.</param>
    public delegate void LoadingProgressChangedEventHandler(int progressPercentage);
}
