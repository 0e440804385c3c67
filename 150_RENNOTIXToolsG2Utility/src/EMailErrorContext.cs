using RENNOTIX.Tools.Base;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Mail;
using System.Text;

namespace RENNOTIX.Tools.G2Utility {
	/// <summary>
	/// Gathers reported messages into a single message which is then sent by e-mail using the given information.
	/// </summary>
	public class EMailErrorContext : IThreadSafeErrorContext, IErrorContext {
		private const string FAILURE = "Sending E-Mail from EMailErrorContext with Subject '{0}' FAILED: {1}";
		private const string NO_SUBJECT = "<no subject>";
		private const string NO_FROM = "no-reply@mail.example";
		private const string SMTP_HOST = "smtp.mail.example";
		private const int SMTP_PORT = 25;

		/// <summary>
		/// The queue keeps the messages in the order they were reported.
		/// </summary>
		private readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();

		private readonly List<Attachment> attachments = new List<Attachment>();

		private string subject = NO_SUBJECT;
		private string from = NO_FROM;

		/// <summary>
		/// From stays at the no-reply address when no valid user name is found.
		/// </summary>
		public EMailErrorContext() {
			// Populate the from field from the current user if any can be found
			Result<string> userNameResult = User.GetName();
			if (userNameResult.IsValid) {
				this.From = string.Format("{0}@mail.example", userNameResult.Payload);
			}
		}

		/// <summary>
		/// Sends any accumulated messages to the given addresses and the designated subject.
		/// </summary>
		/// <returns>A result indicating whether or not the was a success</returns>
		public RENNOTIX.Tools.Base.VoidResult SendGatheredMessages(IEnumerable<MailAddress> addresses) {
			// Messages are read, not removed, so a second call sends them again along with any
			// added since. Any error, including a malformed From address, comes back as a failure
			// result with the full exception text instead of being thrown.
			try {
				StringBuilder sb = new StringBuilder();
				foreach (string message in this.messages.ToArray()) {
					sb.AppendLine(message);
				}

				var mailMessage = new MailMessage { Subject = this.Subject, From = new MailAddress(this.From), Body = sb.ToString() };

				// Add addresses
				foreach (var address in addresses) {
					mailMessage.To.Add(address);
				}

				// Add attachments
				mailMessage.Attachments.AddRange(this.attachments);

				// Send mail
				var smtpClient = new SmtpClient(SMTPHost, SMTP_PORT);
				smtpClient.Send(mailMessage);

				return Result.VoidSuccess();
			} catch (Exception e) {
				var errorMessage = string.Format(FAILURE, this.Subject, e);
				return (VoidResult)Result.Failure(errorMessage);
			}
		}

		/// <summary>
		/// The subject of the e-mail (not the message reported).
		/// </summary>
		public string Subject {
			get { return this.subject; }
			// Null resets the value to the default, so Subject is never null.
			set { this.subject = value ?? NO_SUBJECT; }
		}

		/// <summary>
		/// The from address of the e-mail.
		/// </summary>
		public string From {
			get { return this.from; }
			set { this.from = value ?? NO_FROM; }
		}

		/// <summary>
		/// A collection of e-mail attachments. Has to be writeaccessible outside this class.
		/// </summary>
		public ICollection<Attachment> Attachments {
			// Callers add to this list directly, and everything in it is attached to each mail
			// sent.
			get { return this.attachments; }
		}

		private static string SMTPHost {
			get {
				// Read on every send. A blank or whitespace option falls back to SMTP_HOST.
				var smtpHostOption = G2Application.Instance.GetApplicationOption("smtpoverride");
				return !smtpHostOption.IsNullOrWhiteSpace() ? smtpHostOption : SMTP_HOST;
			}
		}

		public void ReportMessage(string sMessage) {
			this.messages.Enqueue(sMessage);
		}

		/// <summary>
		/// Handled exactly like ReportMessage, so errors and messages are not told apart in the
		/// mail.
		/// </summary>
		public void ReportError(string sMessage) {
			this.messages.Enqueue(sMessage);
		}

		public void ReportMessage(string message, IErrorMessageOrigin origin) {
			ReportMessage(message);
		}

		public void ReportWarning(string message) {
			this.messages.Enqueue(message);
		}

		public void ReportWarning(string message, IErrorMessageOrigin origin) {
			ReportWarning(message);
		}

		public void ReportError(string message, IErrorMessageOrigin origin) {
			ReportError(message);
		}
	}
}
