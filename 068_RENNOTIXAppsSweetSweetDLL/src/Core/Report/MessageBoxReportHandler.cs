/*
 * Report handler that shows errors as modal message boxes and lets the user cancel on warnings.
 */
using System.Windows.Forms;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core.Report
{
    public class MessageBoxReportHandler : IReportHandler
    {
        public void ReportError(string message)
        {
            MessageBox.Show(message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public bool ReportCancelableWarning(string message, string caption)
        {
            var mbResult = MessageBox.Show(message, caption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
            // True only for OK; Cancel or closing the box gives false.
            return mbResult == DialogResult.OK;
        }
    }
}
