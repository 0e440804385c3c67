namespace RENNOTIX.Apps.Sweet.SweetDLL.Importer
{
    /// <summary>
    /// All the possible states a given import action may produce.
    /// </summary>
    public enum ImportState
    {
        /// <summary>
        /// The import was successful.
        /// </summary>
        Success = 0,
        /// <summary>
        /// The import failed.
        /// </summary>
        Failure = 1,
        Cancelled = 2,
    }
}
