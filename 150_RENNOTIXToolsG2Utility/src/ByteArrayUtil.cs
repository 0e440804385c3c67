/*
 * Extension methods that test byte arrays for equality by calling the C runtime memcmp through
 * P/Invoke, so they depend on msvcrt.dll being loadable.
 */
using System.Runtime.InteropServices;

namespace RENNOTIX.Tools.G2Utility
{
    public static class ByteArrayUtil
    {
        [DllImport("msvcrt.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        static extern int memcmp(byte[] left, byte[] right, long size);

        public static bool Compare(this byte[] left, byte[] right)
        {
            return left.Length == right.Length && memcmp(left, right, left.Length) == 0;
        }

        /// <summary>
        /// Compares only the first length bytes; if either array is shorter than length the result
        /// is false, and a length of zero gives true.
        /// </summary>
        public static bool Compare(this byte[] left, byte[] right, long length)
        {
            return left.Length >= length && right.Length >= length && memcmp(left, right, length) == 0;
        }
    }
}
