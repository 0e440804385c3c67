/*
 * Error origin taken from an exception's Source, stack trace and target site at construction, with
 * Source as the displayed name.
 */
using System;
using System.Reflection;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Errors
{
	public class ExceptionOrigin : IErrorMessageOrigin
	{
		private readonly string source;
		private readonly string stackTrace;
		private readonly MethodBase targetSite;

		public ExceptionOrigin(Exception exception)
		{
			source = exception.Source;
			stackTrace = exception.StackTrace;
			targetSite = exception.TargetSite;
		}

		public string Name
		{
			get { return source; }
		}
		
		/// <summary>
		/// Equality and hashing use only Source and StackTrace, so two origins from the same throw
		/// point match even when they come from different exception objects.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as ExceptionOrigin;
			return other != null && source == other.source && stackTrace == other.stackTrace;
		}

		public override int GetHashCode()
		{
			var hasher = new Hasher();
			hasher.Append(source);
			hasher.Append(stackTrace);
			return hasher.Value;
		}
	}
}
