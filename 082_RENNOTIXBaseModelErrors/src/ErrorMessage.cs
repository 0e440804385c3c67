/*
 * Holds one error, warning or information report with its origin, creation time, help topics and
 * nested inner messages. Every constructor funnels into the six-argument one, which turns missing
 * lists into empty arrays and scans the description for scene entity paths. FromException turns an
 * exception chain into nested messages, and ToString renders a message and its inner messages
 * recursively as tab-indented lines.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;
using RENNOTIX.Tools.Trace;

namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// Message reporting an error or warning condition detected during validation or a bake operation.
	/// </summary>
	/// <remarks>
	/// <para>
	/// For localization purposes, it is highly recommended that <see cref="Description"/>
	/// only contains easy-to-parse information like entity paths.  Ideally, descriptions of
	/// error conditions should not contain continuous text.  Targeted users of these messages are
	/// G2 artists who are not expected to be fluent in English.
	/// </para>
	/// </remarks>
	public class ErrorMessage : IEquatable<ErrorMessage>
	{
		/// <summary>
		/// Both alternatives fill the entityPath group. The unquoted one, such as
		/// Scene/Level1/Door_2, needs at least one separator and a last segment of letters, digits
		/// or underscores, with dots and brackets allowed only in middle segments. The quoted one
		/// may hold spaces and is captured without its quotes.
		/// </summary>
		private const string ENTITY_PATH_SEARCH_PATTERN =
			//matches unquoted G2 entity paths (containing no spaces)
			@"(?<entityPath>Scene([\\/][0-9a-zA-Z\[\.\]_]+)*[\\/][0-9a-zA-Z_]+)" +
			//matches quoted G2 entity paths, which may contain spaces
			@"|""(?<entityPath>Scene([\\/][0-9a-zA-Z _]+)*)""";
		
		/// <summary>
		/// Built once and shared, since every constructor call runs it over the description.
		/// </summary>
		private static readonly Regex entityPathSearchPattern = new Regex(
			ENTITY_PATH_SEARCH_PATTERN,
			RegexOptions.Compiled);
		
		private readonly IList<string> entityPaths;
		private readonly IList<HelpTopic> helpTopics;
		private readonly IErrorMessageOrigin subject;
		private readonly string description;
		private readonly IList<ErrorMessage> innerMessages;
		private readonly DateTime createTime;
		private readonly Severity severity;

		public Severity Severity
		{
			get { return severity; }
		}

		[Browsable(false)]
		public IErrorMessageOrigin Subject
		{
			get { return subject; }
		}

		[Browsable(false)]
		public DateTime CreateTime
		{
			get { return createTime; }
		}
		
		[DisplayName("Origin")]
		public string SubjectName
		{
			get { return subject.Name; }
		}

		public string Description
		{
			get { return description; }
		}
		
		[Browsable(false)]
		public IEnumerable<HelpTopic> HelpTopics
		{
			get { return helpTopics; }
		}

		[Browsable(false)]
		public IEnumerable<ErrorMessage> InnerMessages
		{
			get { return innerMessages; }
		}

		/// <summary>
		/// The equivalent TraceLevel of <see cref="Severity"/>.
		/// </summary>
		[Browsable(false)]
		public TraceMessage.TraceLevel TraceLevel
		{
			get
			{
				// Each severity maps to the trace level of the same name; any other value triggers
				// a debug failure and is reported as Error.
				switch(severity)
				{
				case Severity.Error:
					return TraceMessage.TraceLevel.Error;
				case Severity.Warning:
					return TraceMessage.TraceLevel.Warning;
				case Severity.Information:
					return TraceMessage.TraceLevel.Information;
				default:
					G2Debug.Fail(string.Format("Unknown severity {0}", severity));
					return TraceMessage.TraceLevel.Error;
				}
			}
		}

		public IList<string> EntityPaths
		{
			get { return entityPaths; }
		}

		/// <summary>
		/// Inverse of TraceLevel; a trace level with no matching severity triggers a debug failure
		/// and falls back to Error.
		/// </summary>
		public static Severity GetSeverity(TraceMessage.TraceLevel level)
		{
			switch(level)
			{
			case TraceMessage.TraceLevel.Error:
				return Severity.Error;
			case TraceMessage.TraceLevel.Warning:
				return Severity.Warning;
			case TraceMessage.TraceLevel.Information:
				return Severity.Information;
			default:
				G2Debug.Fail("TraceLevel.{0} has no corresponding Severity value.", level);
				return Severity.Error;
			}
		}

		public ErrorMessage(DateTime createTime, string description, IErrorMessageOrigin subject, 
		                    Severity severity, IList<ErrorMessage> innerMessages)
			: this(createTime, description, subject, severity, null, innerMessages)
		{
		}

		public ErrorMessage(DateTime createTime, string description, IErrorMessageOrigin subject, Severity severity, HelpTopic helpTopic)
			: this(createTime, description, subject, severity, new []{helpTopic}, null)
		{
		}

		public ErrorMessage(DateTime createTime, string description, IErrorMessageOrigin subject, Severity severity)
			: this(createTime, description, subject, severity, null, null)
		{
		}

		public ErrorMessage(string description, IErrorMessageOrigin subject, Severity severity, 
		                    IList<ErrorMessage> innerMessages)
			: this(DateTime.Now, description, subject, severity, null, innerMessages)
		{
		}

		public ErrorMessage(string description, IErrorMessageOrigin subject, Severity severity, HelpTopic helpTopic)
			: this(DateTime.Now, description, subject, severity, new []{helpTopic}, null)
		{
		}
		
		public ErrorMessage(string description, IErrorMessageOrigin subject, Severity severity, IList<HelpTopic> helpTopics)
			: this(DateTime.Now, description, subject, severity, helpTopics, null)
		{
		}

		public ErrorMessage(string description, IErrorMessageOrigin subject, Severity severity)
			: this(DateTime.Now, description, subject, severity, null, null)
		{
		}

		/// <summary>
		/// A message given without a severity is an error.
		/// </summary>
		public ErrorMessage(string description, IErrorMessageOrigin subject)
			: this(DateTime.Now, description, subject, Severity.Error, null, null)
		{
		}
		
		/// <summary>
		/// A non-null exception becomes the single inner message, with the same severity; a null
		/// exception leaves the inner list empty.
		/// </summary>
		public ErrorMessage(string description, IErrorMessageOrigin subject, Severity severity, Exception exception)
			: this(DateTime.Now, description, subject, severity, null, exception != null ? new [] {FromException(exception, severity)} : null)
		{
		}

		/// <summary>
		/// description must not be null, because Regex.Matches throws ArgumentNullException on null
		/// input.
		/// </summary>
		public ErrorMessage(DateTime createTime, string description, IErrorMessageOrigin subject, Severity severity, IList<HelpTopic> helpTopics, IList<ErrorMessage> innerMessages)
		{
			this.createTime = createTime;
			this.description = description;
			this.subject = subject;
			// Null lists become empty arrays, so InnerMessages, HelpTopics and the recursive
			// formatting and equality code can enumerate them without null checks.
			this.innerMessages = innerMessages ?? new ErrorMessage[0];
			this.severity = severity;
			this.helpTopics = helpTopics ?? new HelpTopic[0];
			
			entityPaths = new List<string>();
			foreach(Match match in entityPathSearchPattern.Matches(description))
			{
				// Example: Scene/Level1/Door_2 is stored as Scene\Level1\Door_2, so paths written
				// with either separator come out alike.
				var entity = match.Groups["entityPath"].Value.Replace("/", @"\");
				entityPaths.Add(entity);
			}
		}

		public static ErrorMessage FromException(Exception exception, Severity severity)
		{
			return FromException(exception, severity, null);
		}

		/// <summary>
		/// Recurses down InnerException, so a chain of three exceptions yields a message holding
		/// one inner message that holds one more; every level gets the same severity, but only the
		/// outermost gets the passed help topics.
		/// </summary>
		public static ErrorMessage FromException(Exception exception, Severity severity, IList<HelpTopic> helpTopics)
		{
			IList<ErrorMessage> innerMessages = null;
			if (exception.InnerException != null)
			{
				var innerMessage = FromException(exception.InnerException, severity);
				innerMessages = new[] { innerMessage };
			}
			
			//append help topics from exceptions as well
			var topics = helpTopics;
			if(!string.IsNullOrEmpty(exception.HelpLink))
			{
				// ToList copies the caller's topics, so appending the topics parsed from HelpLink
				// never changes the list that was passed in.
				topics = topics != null ? topics.ToList() : new List<HelpTopic>();
				CollectionUtil.AddRange(topics, HelpTopicParser.GetHelpTopics(exception.HelpLink));
			}
			
			// The exception text becomes the description, so entity paths in it are extracted too,
			// and ExceptionOrigin takes its name from the exception's Source.
			return new ErrorMessage(DateTime.Now, exception.Message, new ExceptionOrigin(exception), severity, topics, innerMessages);
		}

		#region Equality members
		/// <summary>
		/// Only descriptions are compared, so messages that differ in severity, subject, time or
		/// inner messages count as equal here; ErrorMessageIgnoreTimeEqualityComparer compares
		/// those fields as well.
		/// </summary>
		public bool Equals(ErrorMessage other)
		{
			return description == other.description;
		}
		#endregion

		public override string ToString()
		{
			return ToString(FormatFlags.Time);
		}

		public string ToString(FormatFlags formatFlags)
		{
			var buf = new StringBuilder();
			Append(buf, this, formatFlags, 0);
			return buf.ToString();
		}

		/// <summary>
		/// Each message writes its own line with one tab per nesting level, then recurses into its
		/// inner messages at level + 1. Example with FormatFlags.None: a warning from origin Build
		/// reading Low disk gives "Warning: Build: Low disk" and a newline; the TraceLevel flag
		/// puts the trace level name and a colon in front.
		/// </summary>
		private static void Append(StringBuilder buf, ErrorMessage error, FormatFlags formatFlags, int level)
		{
			for (int i = 0; i < level; i++)
				buf.Append("\t");

			if ((formatFlags & FormatFlags.TraceLevel) != 0)
				buf.Append(error.TraceLevel).Append(": ");

			buf.Append(error.Severity).Append(": ");
			
			if ((formatFlags & FormatFlags.Time) != 0)
				buf.Append(error.CreateTime.ToString("yyyy-MM-dd H:mm:ss.fff")).Append(": ");
			
			buf.Append(error.SubjectName).Append(": ");
			
			buf.Append(error.Description).Append("\n");
			foreach (var innerMessage in error.InnerMessages)
				Append(buf, innerMessage, formatFlags, level + 1);
		}
	}
}
