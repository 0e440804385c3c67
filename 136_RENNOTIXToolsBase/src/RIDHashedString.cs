/*
 * Holds a string, a caller-supplied ulong hash and an optional display name, which is serialized
 * but ignored by the base class's equality. ComputeHash throws NotSupportedException, so only the
 * constructors that take a hash can be used.
 */
using System;
using System.Runtime.Serialization;

namespace RENNOTIX.Tools.Base
{
	[DataContract]
	public class RIDHashedString : HashedResource<ulong>
	{
		[DataMember]
		public string PrettyNameValue
		{
			get;
			private set;
		}

		public RIDHashedString(string strIn, ulong hashIn) : base(strIn, hashIn)
		{
			this.PrettyNameValue = string.Empty;
		}

		public RIDHashedString(string strIn, string strPretty, ulong hashIn) : base(strIn, hashIn)
		{
			this.PrettyNameValue = strPretty;
		}

		public override ulong ComputeHash(string input)
		{
			throw new NotSupportedException();
		}
	}
}
