/*
 * Compares error messages field by field, leaving out CreateTime, and uses the same comparer on
 * inner messages so nested messages created at different times still match. GetHashCode hashes the
 * same fields, so equal messages hash alike.
 */
using System.Collections.Generic;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// An IEqualityComparer{ErrorMessage} implementation that compares all properties, except <see cref="ErrorMessage.CreateTime"/>
	/// </summary>
	public sealed class ErrorMessageIgnoreTimeEqualityComparer : IEqualityComparer<ErrorMessage>
	{
		public static readonly ErrorMessageIgnoreTimeEqualityComparer instance = new ErrorMessageIgnoreTimeEqualityComparer();

		private ErrorMessageIgnoreTimeEqualityComparer()
		{
		}

		public bool Equals(ErrorMessage x, ErrorMessage y)
		{
			// Subjects are compared through ObjectUtil.SafeEquals, so the result depends on each
			// origin type's equality; ExceptionOrigin overrides Equals, while FileOrigin and
			// ResourceOrigin do not.
			return x.Description == y.Description
				&& x.Severity == y.Severity
				&& ObjectUtil.SafeEquals(x.Subject, y.Subject)
				&& x.HelpTopics.SequenceEqual(y.HelpTopics)
				&& x.InnerMessages.SequenceEqual(y.InnerMessages, instance);
		}

		public int GetHashCode(ErrorMessage obj)
		{
			var hasher = new Hasher();
			
			hasher.Append(obj.Description);
			hasher.Append(obj.Severity);
			
			hasher.AppendObject(obj.Subject);
			
			hasher.AppendObjects(obj.HelpTopics);
			
			foreach (var innerMessage in obj.InnerMessages)
				hasher.Append(GetHashCode(innerMessage));
			
			return hasher.Value;
		}
	}
}
