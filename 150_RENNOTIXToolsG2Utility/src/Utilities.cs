/*
 * Bit helpers: extracting a field from a byte, decoding a two-byte color, and rendering integers
 * as fixed-width binary strings with the most significant bit first.
 */
using System.Drawing;

namespace RENNOTIX.Tools.G2Utility
{
    internal static class Utilities
    {
        internal static int GetBits(byte b, int offset, int count)
        {
            // For example, b=10110100b with offset 2 and count 3 gives 101101b masked with 111b,
            // which is 101b = 5.
            int shifted = b >> offset;
            int countBit = 1 << count;
            int mask = countBit - 1;
            return shifted & mask;
        }

        internal static Color GetColorFrom2Bytes(byte one, byte two)
        {
            // With byte one high, bit 15 is alpha, bits 14-10 red, 9-5 green and 4-0 blue. Each
            // 5-bit channel is shifted left 3 into the range 0-248, and alpha becomes 0 or 255.
            int r = GetBits(one, 2, 5) << 3;
            int greenHigh = GetBits(one, 0, 2) << 6;
            int greenLow = GetBits(two, 5, 3) << 3;
            int g = greenHigh + greenLow;
            int b = GetBits(two, 0, 5) << 3;
            return Color.FromArgb(GetBits(one, 7, 1) * 255, r, g, b);
        }

        internal static string GetIntBinaryString(int n)
        {
            // Bit i is written to index 31-i. A negative number shows its two's complement, so -1
            // gives 32 ones.
            char[] digits = new char[32];
            int digitIndex = 31;
            for (int i = 0; i < 32; i++)
            {
                if ((n & (1 << i)) != 0)
                {
                    digits[digitIndex] = '1';
                }
                else
                {
                    digits[digitIndex] = '0';
                }

                digitIndex--;
            }

            return new string(digits);
        }

        internal static string GetInt16BinaryString(short n)
        {
            char[] digits = new char[16];
            int digitIndex = 15;
            for (int i = 0; i < 16; i++)
            {
                // n is sign-extended to int, but only bits 0-15 are read, so -1 gives 16 ones.
                if ((n & (1 << i)) != 0)
                {
                    digits[digitIndex] = '1';
                }
                else
                {
                    digits[digitIndex] = '0';
                }

                digitIndex--;
            }

            return new string(digits);
        }
    }
}
