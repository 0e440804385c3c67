/*
 * Converts numbers to and from bytes in a byte order chosen at construction, whatever the
 * machine's order. The constructor's swap flag drives every method. GetBytes and the To methods
 * reverse byte arrays when it is set, and ConditionalSwap reverses bits in integers. Swap always
 * reverses, ignoring the flag.
 */
using System;

namespace RENNOTIX.Tools.G2Utility
{
	/// <summary>
	/// BitConverter for a chosen byte order: big-endian when constructed with true, otherwise
	/// little-endian.
	/// </summary>
	public sealed class EndianBitConverter
	{
		private readonly bool swap;

		public EndianBitConverter(bool bigEndian)
		{
			// Swapping is needed when the wanted order differs from the machine's. Big-endian on a
			// little-endian machine gives true; little-endian there gives false.
			swap = bigEndian == BitConverter.IsLittleEndian;
		}

		public byte[] GetBytes(short value) { return Order(BitConverter.GetBytes(value)); }
		public byte[] GetBytes(ushort value) { return Order(BitConverter.GetBytes(value)); }
		public byte[] GetBytes(int value) { return Order(BitConverter.GetBytes(value)); }
		public byte[] GetBytes(uint value) { return Order(BitConverter.GetBytes(value)); }
		public byte[] GetBytes(long value) { return Order(BitConverter.GetBytes(value)); }
		public byte[] GetBytes(ulong value) { return Order(BitConverter.GetBytes(value)); }
		public byte[] GetBytes(float value) { return Order(BitConverter.GetBytes(value)); }
		public byte[] GetBytes(double value) { return Order(BitConverter.GetBytes(value)); }

		public short ToInt16(byte[] value, int startIndex) { return BitConverter.ToInt16(Read(value, startIndex, 2), 0); }
		public ushort ToUInt16(byte[] value, int startIndex) { return BitConverter.ToUInt16(Read(value, startIndex, 2), 0); }
		public int ToInt32(byte[] value, int startIndex) { return BitConverter.ToInt32(Read(value, startIndex, 4), 0); }
		public uint ToUInt32(byte[] value, int startIndex) { return BitConverter.ToUInt32(Read(value, startIndex, 4), 0); }
		public long ToInt64(byte[] value, int startIndex) { return BitConverter.ToInt64(Read(value, startIndex, 8), 0); }
		public ulong ToUInt64(byte[] value, int startIndex) { return BitConverter.ToUInt64(Read(value, startIndex, 8), 0); }
		public float ToSingle(byte[] value, int startIndex) { return BitConverter.ToSingle(Read(value, startIndex, 4), 0); }
		public double ToDouble(byte[] value, int startIndex) { return BitConverter.ToDouble(Read(value, startIndex, 8), 0); }

		/// <summary>
		/// A value read in the machine's byte order, turned into the chosen order (or back).
		/// </summary>
		public byte ConditionalSwap(byte value) { return value; }
		/// <summary>
		/// 0x1234 becomes 0x3412; the cast drops the bits shifted above 16 by the int arithmetic.
		/// </summary>
		public ushort ConditionalSwap(ushort value) { return swap ? (ushort)((value >> 8) | (value << 8)) : value; }
		/// <summary>
		/// Casting through ushort keeps the bit pattern, so negative values swap correctly.
		/// </summary>
		public short ConditionalSwap(short value) { return (short)ConditionalSwap((ushort)value); }
		public uint ConditionalSwap(uint value)
		{
			// Each byte moves to its mirrored place: 0x11223344 becomes 0x44332211.
			return swap ? (value >> 24) | ((value >> 8) & 0xFF00) | ((value << 8) & 0xFF0000) | (value << 24) : value;
		}
		public int ConditionalSwap(int value) { return (int)ConditionalSwap((uint)value); }
		public ulong ConditionalSwap(ulong value)
		{
			// Swaps each 32-bit half and exchanges the halves, reversing all eight bytes.
			return swap ? ((ulong)ConditionalSwap((uint)value) << 32) | ConditionalSwap((uint)(value >> 32)) : value;
		}
		public long ConditionalSwap(long value) { return (long)ConditionalSwap((ulong)value); }

		/// <summary>
		/// The value with its byte order reversed.
		/// </summary>
		public static uint Swap(uint value) { return (value >> 24) | ((value >> 8) & 0xFF00) | ((value << 8) & 0xFF0000) | (value << 24); }
		/// <summary>
		/// Always reverses, unlike ConditionalSwap, which depends on the constructor's order.
		/// </summary>
		public static int Swap(int value) { return (int)Swap((uint)value); }

		private byte[] Order(byte[] bytes)
		{
			// Reverses in place; callers pass arrays that only they hold.
			if (swap)
				Array.Reverse(bytes);
			return bytes;
		}

		private byte[] Read(byte[] value, int startIndex, int count)
		{
			var bytes = new byte[count];
			// Copying keeps the caller's array unreversed. Array.Copy throws when fewer than count
			// bytes follow startIndex.
			Array.Copy(value, startIndex, bytes, 0, count);
			return Order(bytes);
		}
	}
}
