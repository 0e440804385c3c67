using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Base.Model.Errors
{
	/// <summary>
	/// A wrapper for <see cref="ErrorMessage"/> that implements its own Equals and GetHashcode methods,
	/// using values that are not affected by the models timestamp.
	/// </summary>
	public struct ErrorMessageIgnoreTimeWrapper
	{
		/// <summary>
		/// Wraps a message so that hashing containers treat messages differing only by time as the
		/// same entry.
		/// </summary>
		private readonly ErrorMessage errorMessage;

		public ErrorMessageIgnoreTimeWrapper(ErrorMessage errorMessage)
		{
			this.errorMessage = errorMessage;
		}

		public ErrorMessage ErrorMessage
		{
			get { return errorMessage; }
		}

		#region Equality members

		public override bool Equals(object obj)
		{
			return obj is ErrorMessageIgnoreTimeWrapper && ErrorMessageIgnoreTimeEqualityComparer.instance.Equals(errorMessage, ((ErrorMessageIgnoreTimeWrapper)obj).errorMessage);
		}

		public override int GetHashCode()
		{
			return ErrorMessageIgnoreTimeEqualityComparer.instance.GetHashCode(errorMessage);
		}
		
		#endregion
		
		public override string ToString()
		{
			return errorMessage.ToString();
		}

		/// <summary>
		/// This delegates to Equals, so the operators follow the time-ignoring comparison.
		/// </summary>
		public static bool operator ==(ErrorMessageIgnoreTimeWrapper x, ErrorMessageIgnoreTimeWrapper y)
		{
			return ObjectUtil.SafeEquals(x, y);
		}

		public static bool operator !=(ErrorMessageIgnoreTimeWrapper x, ErrorMessageIgnoreTimeWrapper y)
		{
			return !ObjectUtil.SafeEquals(x, y);
		}
	}
}
