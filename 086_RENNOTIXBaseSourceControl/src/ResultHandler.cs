/*
 * Receives messages from p4dn commands and turns them into a pass or fail result plus reports to
 * an IErrorContext. Message logs every message, then checks it against per-command rules that
 * treat some low-severity texts as errors. After that it reports the message according to its own
 * severity. Success starts true and becomes false on the first error, while ErrorMessage keeps the
 * text of the latest one. The rule table is built once in the static constructor and is keyed by
 * command name.
 */
using System.Text.RegularExpressions;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using p4dn;

namespace RENNOTIX.Base.SourceControl
{
	/// <summary>
	/// Base class for handling command results.
	/// </summary>

	internal class ResultHandler : ClientUser
	{
		#region Fields
		/// <summary>
		/// ErrorMatchingRule wraps each pattern in ^ and $, so a message must match as a whole; the
		/// path group takes everything before " - ".
		/// </summary>
		private const string FILE_NOT_OPENED_ON_THIS_CLIENT_MESSAGE = @"(?<path>.*) - file\(s\) not opened on this client.";
		private const string NO_SUCH_FILES_MESSAGE = @"(?<path>.*) - no such file\(s\).";
		private const string NO_FILES_AT_THAT_CHANGELIST_NUMBER_MESSAGE = @"(?<path>.*) - no file\(s\) at that changelist number.";
		/// <summary>
		/// The user group needs non-space text on both sides of an @, as in "name@client".
		/// </summary>
		private const string LOCK_ALREADY_LOCKED_BY_MESSAGE = @"(?<path>.*) - already locked by (?<user>\S+\@\S+)";
		private const string UNLOCK_ALREADY_LOCKED_BY_MESSAGE = @"(?<path>.*) - locked by (?<user>\S+\@\S+)";
		private const string CANT_EDIT_EXCLUSIVE_FILE_ALREADY_OPENED_MESSAGE = @"(?<path>.*) - can't edit exclusive file already opened";
		private const string CANT_DELETE_EXCLUSIVE_FILE_ALREADY_OPENED = @"(?<path>.*) - can't delete exclusive file already opened";
		private const string FILES_NOT_IN_CLIENT_VIEW = @"(?<path>.*) - file\(s\) not in client view.";

		/// <summary>
		/// Several rules can sit under one command name, e.g. "lock" holds three.
		/// </summary>
		private static readonly MultiMap<string, ErrorMatchingRule> errorMatchingRules;

		private readonly string command;
		private readonly IErrorContext errorContext;
		#endregion

		#region Constructors
		public ResultHandler(string command, IErrorContext errorContext)
		{
			this.command = command;
			this.errorContext = errorContext;
			// Nothing sets Success back to true, so one failing message marks the whole command as
			// failed.
			Success = true;
			ErrorMessage = "";
		}
		#endregion

		#region Properties
		public string Command
		{
			get { return command; }
		}

		public IErrorContext ErrorContext
		{
			get { return errorContext; }
		}
		#endregion

		#region ClientUser Members
		public override void Message(Error err)
		{
			AdHocFileLog.Trace(@"{0}: {1}", err.Severity, err.Fmt());
			// A rule match fails the command even for E_INFO or E_WARN. The switch below still
			// reports by the original severity: an E_INFO "can't edit exclusive file already
			// opened" from edit is reported as a plain message, yet Success ends up false.
			if (IsActuallyAnError(err))
			{
				Success = false;
				ErrorMessage = err.Fmt();
			}

			switch (err.Severity)
			{
				case Error.ErrorSeverity.E_EMPTY:
				case Error.ErrorSeverity.E_WARN:
					// This is just a message
					ErrorContext.ReportMessage(string.Format("{0}: {1}",
						err.Severity, err.Fmt()));
					break;

				// ErrorMessage is overwritten on each error, so the last failing message is the
				// one kept.
				case Error.ErrorSeverity.E_FAILED:
				case Error.ErrorSeverity.E_FATAL:
					// This seems to be an error - report it
					errorContext.ReportError(string.Format("{0}: {1}",
						err.Severity, err.Fmt()));
					Success = false;
					ErrorMessage = err.Fmt();
					break;

				case Error.ErrorSeverity.E_INFO:
					// This is usually just informational, report it as such
					errorContext.ReportMessage(err.Fmt());
					break;

				// An unknown severity only raises a debug failure and leaves Success unchanged.
				default:
					G2Debug.Fail("Unknown severity {0}", err.Severity);
					break;
			}
		}
		#endregion

		#region IClientUser Implementation

		/// <summary>
		/// Was the operation a success?
		/// </summary>
		public bool Success
		{
			get;
			private set;
		}

		public string ErrorMessage
		{
			get;
			set;
		}

		#endregion

		#region IsActuallyAnError
		/// <summary>
		/// Some messages are reported with a low severity although they are really errors. Checks the message
		/// against the rules for the current command.
		/// </summary>
		private bool IsActuallyAnError(Error err)
		{
			// The lookup uses the command string exactly as given to the constructor, so it must
			// equal a key such as "edit".
			foreach (ErrorMatchingRule rule in errorMatchingRules[command])
			{
				if (rule.GetErrorData(err) != null)
				{
					return true;
				}
			}

			return false;
		}
		#endregion

		#region Nested Types
		private sealed class ErrorData
		{
			public string User { get; set; }
			public string Path { get; set; }
		}

		private sealed class ErrorMatchingRule
		{
			private readonly Error.ErrorSeverity severity;
			private readonly Regex pattern;

			public ErrorMatchingRule(Error.ErrorSeverity severity, string patternString)
			{
				this.severity = severity;
				// Anchoring means extra text before or after the expected message stops the match.
				pattern = new Regex("^" + patternString + "$");
			}

			public ErrorData GetErrorData(Error error)
			{
				// The severity must match exactly, so the same text arriving at another severity
				// is not counted as an error.
				if (severity != error.Severity)
					return null;

				Match match = pattern.Match(error.Fmt());
				if (!match.Success)
					return null;

				return new ErrorData
				{
					Path = GetGroupValueOrNull(match, "path"),
					User = GetGroupValueOrNull(match, "user"),
				};
			}

			private static string GetGroupValueOrNull(Match m, string groupname)
			{
				Group group = m.Groups[groupname];
				return group == null ? null : group.Value;
			}
		}
		#endregion

		/// <summary>
		/// Runs once before the class is first used, so all handlers share one read-only table.
		/// </summary>
		static ResultHandler()
		{
			var m = new MultiMap<string, ErrorMatchingRule>();
			m.Add("delete", new ErrorMatchingRule(Error.ErrorSeverity.E_INFO, CANT_DELETE_EXCLUSIVE_FILE_ALREADY_OPENED));
			// The E_WARN "not in client view" rule is added under each of the seven commands in
			// this table.
			m.Add("delete", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, FILES_NOT_IN_CLIENT_VIEW));

			m.Add("edit", new ErrorMatchingRule(Error.ErrorSeverity.E_INFO, CANT_EDIT_EXCLUSIVE_FILE_ALREADY_OPENED_MESSAGE));
			m.Add("edit", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, FILES_NOT_IN_CLIENT_VIEW));

			m.Add("filelog", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, NO_SUCH_FILES_MESSAGE));
			m.Add("filelog", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, FILES_NOT_IN_CLIENT_VIEW));

			m.Add("lock", new ErrorMatchingRule(Error.ErrorSeverity.E_INFO, LOCK_ALREADY_LOCKED_BY_MESSAGE));
			m.Add("lock", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, FILE_NOT_OPENED_ON_THIS_CLIENT_MESSAGE));
			m.Add("lock", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, FILES_NOT_IN_CLIENT_VIEW));

			m.Add("sync", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, NO_SUCH_FILES_MESSAGE));
			m.Add("sync", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, NO_FILES_AT_THAT_CHANGELIST_NUMBER_MESSAGE));
			m.Add("sync", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, FILES_NOT_IN_CLIENT_VIEW));

			m.Add("print", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, FILES_NOT_IN_CLIENT_VIEW));

			m.Add("unlock", new ErrorMatchingRule(Error.ErrorSeverity.E_INFO, UNLOCK_ALREADY_LOCKED_BY_MESSAGE));
			m.Add("unlock", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, FILE_NOT_OPENED_ON_THIS_CLIENT_MESSAGE));
			m.Add("unlock", new ErrorMatchingRule(Error.ErrorSeverity.E_WARN, FILES_NOT_IN_CLIENT_VIEW));

			errorMatchingRules = m;
		}
	}
}
