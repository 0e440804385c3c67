/*
 * Holds the process-wide report handler that code can swap between console and message-box output.
 * Also sends a best-effort report email over SMTP.
 */
using System;
using System.Net.Mail;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core.Report
{
    public static class Reporting
    {
        private static IReportHandler reportHandler;

        public static IReportHandler ReportHandler
        {
            get { return reportHandler; }
            set { reportHandler = value; }
        }

        public static void SendEmail(string subject, string bodyText)
        {
            try
            {
                // Despite its name, this is the mail body: bodyText prefixed with the local time,
                // machine name and user name.
                var subject1 = "Time: " + DateTime.Now + "\n" +
                              "Machine: " + Environment.MachineName + "\n" +
                              "User: " + Environment.UserName + "\n\n" + bodyText;

                var message = new MailMessage("reports@studio.example", "reports@studio.example", subject, subject1);
                var smtpClient = new SmtpClient("mail.studio.example");
                smtpClient.Send(message);
            }
            catch (Exception)
            { }
        }
    }
}
