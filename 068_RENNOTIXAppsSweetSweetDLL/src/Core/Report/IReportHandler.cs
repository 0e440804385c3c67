namespace RENNOTIX.Apps.Sweet.SweetDLL.Core.Report
{
    /// <summary>
    /// Handles alerting the user to IO.
    /// </summary>
    public interface IReportHandler
    {
        /// <summary>
        /// Report an IO error.
        /// </summary>
        /// <param name="message">The error to report.</param>
        void ReportError(string message);
        /// <summary>
        /// Report a warning that the user can either accept or reject.
        /// </summary>
        /// <param name="message">The warning.</param>
        /// <param name="caption">The window title.</param>
        /// <returns><c>true</c> if the user accepted; <c>false</c> if they cancelled.</returns>
        bool ReportCancelableWarning(string message, string caption);
    }
}
