/*
 * Computes the standard CRC-32 checksum. A 256-entry table is built once, when the class
 * initializes, so Compute handles a whole byte per step instead of eight separate bit shifts.
 */
namespace RENNOTIX.Tools.Base
{
	/// <summary>
	/// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) over a byte array.
	/// </summary>
	public static class CRC32
	{
		private static readonly uint[] table = CreateTable();

		private static uint[] CreateTable()
		{
			var result = new uint[256];
			for (uint i = 0; i < 256; ++i)
			{
				uint c = i;
				for (int k = 0; k < 8; ++k)
					c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				result[i] = c;
			}
			return result;
		}

		public static uint Compute(byte[] data)
		{
			// Starting from all ones and inverting at the end is the standard form; an empty array
			// therefore gives 0.
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
				crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
