/*
 * Uses a uint hash computed by CRC32.Compute over the string's ASCII bytes; characters outside
 * ASCII become '?' before hashing.
 */
using System.Runtime.Serialization;

namespace RENNOTIX.Tools.Base
{
	[DataContract]
	public class HashedString : HashedResource<uint>
	{
		public HashedString(string strIn) : base(strIn)
		{
		}

		public HashedString(string strIn, uint hashIn) : base(strIn, hashIn)
		{
		}

		public override uint ComputeHash(string input)
		{
			return CRC32.Compute(System.Text.Encoding.ASCII.GetBytes(input));
		}
	}
}
