using System;
using System.IO;
using System.Threading.Tasks;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// A 128-bit MD5 digest as a value. The constructors from data hash the data; FromByteArray and
	/// the int[] constructor take a digest as it is.
	/// </summary>
	[Serializable]
	public struct MD5 : IEquatable<MD5>
	{
		public static readonly MD5 EmptyMD5 = new MD5(new int[] { 0, 0, 0, 0 });
		public static readonly MD5 Null = default(MD5);

		private readonly ulong low;
		private readonly ulong high;

		private MD5(ulong low, ulong high)
		{
			this.low = low;
			this.high = high;
		}

		/// <summary>
		/// The digest of the given data.
		/// </summary>
		public MD5(byte[] data) : this(FromDigest(Compute(data)))
		{
		}

		/// <summary>
		/// The digest of the rest of the stream.
		/// </summary>
		public MD5(Stream stream) : this(FromDigest(Compute(stream)))
		{
		}

		/// <summary>
		/// A digest given as four 32-bit words, lowest first.
		/// </summary>
		public MD5(int[] words)
		{
			low = (uint)words[0] | ((ulong)(uint)words[1] << 32);
			high = (uint)words[2] | ((ulong)(uint)words[3] << 32);
		}

		private MD5(MD5 other)
		{
			low = other.low;
			high = other.high;
		}

		public static MD5 FromByteArray(byte[] digest)
		{
			return FromDigest(digest);
		}

		public static MD5 FromStream(Stream stream)
		{
			return new MD5(stream);
		}

		public static Task<MD5> FromStreamAsync(Stream stream)
		{
			return Task.Run(() => new MD5(stream));
		}

		/// <summary>
		/// The 16 digest bytes.
		/// </summary>
		public byte[] Bytes
		{
			get
			{
				var result = new byte[16];
				BitConverter.GetBytes(low).CopyTo(result, 0);
				BitConverter.GetBytes(high).CopyTo(result, 8);
				return result;
			}
		}

		/// <summary>
		/// The first eight digest bytes as a little-endian number.
		/// </summary>
		public ulong GetULongHashCode()
		{
			return low;
		}

		/// <summary>
		/// The digest as 32 lower-case hex digits.
		/// </summary>
		public string CompactStringRepresentation()
		{
			var sb = new System.Text.StringBuilder(32);
			foreach (byte b in Bytes)
				sb.Append(b.ToString("x2"));
			return sb.ToString();
		}

		public static MD5 FromCompactStringRepresentation(string text)
		{
			if (text == null || text.Length != 32)
				throw new FormatException(string.Format("'{0}' is not an MD5 string.", text));
			var digest = new byte[16];
			for (int i = 0; i < 16; i++)
				digest[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
			return FromDigest(digest);
		}

		public override string ToString()
		{
			return CompactStringRepresentation();
		}

		public bool Equals(MD5 other)
		{
			return low == other.low && high == other.high;
		}

		public override bool Equals(object obj)
		{
			return obj is MD5 && Equals((MD5)obj);
		}

		public override int GetHashCode()
		{
			return low.GetHashCode() ^ high.GetHashCode();
		}

		public static bool operator ==(MD5 a, MD5 b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(MD5 a, MD5 b)
		{
			return !a.Equals(b);
		}

		private static MD5 FromDigest(byte[] digest)
		{
			if (digest == null || digest.Length != 16)
				throw new ArgumentException("An MD5 digest has 16 bytes.", "digest");
			return new MD5(BitConverter.ToUInt64(digest, 0), BitConverter.ToUInt64(digest, 8));
		}

		private static byte[] Compute(byte[] data)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return md5.ComputeHash(data);
		}

		private static byte[] Compute(Stream stream)
		{
			using (var md5 = System.Security.Cryptography.MD5.Create())
				return md5.ComputeHash(stream);
		}
	}
}
