using System;

using System.Runtime.Serialization;

namespace RENNOTIX.Tools.Exchange
{
	/// <summary>
	/// Simple custom serializer that fails to serialize simply because we can't deal with copying that type sanely (very rare that you might
	/// run into this)
	/// </summary>
	public class FailOnTypeCustomSerializer<T> : SimpleCustomSerializer<T, Int32>
	{
		public FailOnTypeCustomSerializer() : base()
		{
			// Only writing fails; reading goes through the inherited conversions.
			SourceToDest		=	( reference ) =>
										{
											throw new SerializationException( String.Format( "serialization of {0} currently unsupported: {1}",
												typeof( T ), reference.ToString() ) );
										};
		}
	}
}
