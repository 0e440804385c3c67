/*
 * Table-driven CRC-64 over a byte array.
 */
namespace RENNOTIX.Tools.Base
{
    /// <summary>
    /// CRC-64 (ECMA-182 polynomial, no reflection, zero start) of a byte sequence.
    /// </summary>
    internal static class Crc64
    {
        private const ulong Polynomial = 0x42F0E1EBA9EA3693;
        private static readonly ulong[] Table = CreateTable();

        private static ulong[] CreateTable()
        {
            var table = new ulong[256];
            for (int i = 0; i < 256; ++i)
            {
                // Each table entry is the CRC of byte i alone: i is placed in the top byte and
                // shifted out bit by bit. For i = 1 the bit reaches bit 63 after seven shifts, and
                // the eighth shift yields the polynomial itself.
                ulong crc = (ulong)i << 56;
                for (int bit = 0; bit < 8; ++bit)
                {
                    crc = (crc & 0x8000000000000000) != 0 ? (crc << 1) ^ Polynomial : crc << 1;
                }
                table[i] = crc;
            }
            return table;
        }

        public static ulong Compute(byte[] data)
        {
            ulong crc = 0;
            foreach (byte b in data)
            {
                // Leading zero bytes leave a zero CRC at zero, and empty input returns 0.
                crc = Table[(byte)(crc >> 56) ^ b] ^ (crc << 8);
            }
            return crc;
        }
    }
}
