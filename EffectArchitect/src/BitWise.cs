/*
 * Reads, writes and tests 4-bit fields (nibbles) inside 8, 16, 32 and 64-bit unsigned values, and
 * also gives symmetric difference and bit-mask merge helpers. Each width has a mask table whose
 * entry i selects nibble i, and every nibble method picks its table entry by index and shifts by
 * NIBBLE_SIZE times that index. The boolean SetNibble overloads feed into the byte-valued ones, so
 * the same masks govern both.
 */
using System;

namespace Effect_Architect
{
	internal static class BitWise
	{
		#region BitWise

		private static readonly int SHIFT_INT8_SIGN = IntPtr.Size - 1;

		private static readonly int SHIFT_INT16_SIGN = 2 * IntPtr.Size - 1;

		private static readonly int SHIFT_INT32_SIGN = 4 * IntPtr.Size - 1;

		private static readonly int SHIFT_INT64_SIGN = 8 * IntPtr.Size - 1;



		/// <summary>
		/// Shift distance per nibble index: index i moves a nibble by 4 * i bits, so index 3 shifts
		/// by 12.
		/// </summary>
		private const int NIBBLE_SIZE = 4;

		/// <summary>
		/// Entry i holds 0xF in nibble i and zeros elsewhere, so the valid index range is 0 to
		/// length - 1; any other index throws IndexOutOfRangeException from the array access.
		/// </summary>
		public static readonly byte[] MaskUInt8 = new byte[]
		{
			0x0F, 0xF0,
		};

		public static readonly ushort[] MaskUInt16 = new ushort[]
		{
			0x000F, 0x00F0, 0x0F00, 0xF000,
		};

		public static readonly uint[] MaskUInt32 = new uint[]
		{
			0x0000000F, 0x000000F0, 0x00000F00, 0x0000F000, 0x000F0000, 0x00F00000, 0x0F000000, 0xF0000000,
		};

		public static readonly ulong[] MaskUInt64 = new ulong[]
		{
			0x000000000000000FUL, 0x00000000000000F0UL, 0x0000000000000F00UL, 0x000000000000F000UL,
			0x00000000000F0000UL, 0x0000000000F00000UL, 0x000000000F000000UL, 0x00000000F0000000UL,
			0x0000000F00000000UL, 0x000000F000000000UL, 0x00000F0000000000UL, 0x0000F00000000000UL,
			0x000F000000000000UL, 0x00F0000000000000UL, 0x0F00000000000000UL, 0xF000000000000000UL,
		};



		#region Validation

		#region GetNibble

		public static byte GetNibble(byte mask, int index)
		{
			// The mask keeps only the chosen nibble and the shift moves it down to bits 0-3, so
			// the result is 0-15; for 0x1234 as a ushort at index 1, 0x1234 & 0x00F0 = 0x0030, and
			// shifting by 4 gives 3.
			return (byte)((mask & BitWise.MaskUInt8[index]) >> (NIBBLE_SIZE * index));
		}

		public static byte GetNibble(ushort mask, int index)
		{
			return (byte)((mask & BitWise.MaskUInt16[index]) >> (NIBBLE_SIZE * index));
		}

		public static byte GetNibble(uint mask, int index)
		{
			return (byte)((mask & BitWise.MaskUInt32[index]) >> (NIBBLE_SIZE * index));
		}

		public static byte GetNibble(ulong mask, int index)
		{
			return (byte)((mask & BitWise.MaskUInt64[index]) >> (NIBBLE_SIZE * index));
		}

		#endregion

		#region SetNibble

		public static void SetNibble(ref byte mask, byte value, int index)
		{
			mask = (byte)((mask & ~BitWise.MaskUInt16[index]) | (value << (NIBBLE_SIZE * index)));
		}

		public static void SetNibble(ref ushort mask, byte value, int index)
		{
			mask = (ushort)((mask & ~BitWise.MaskUInt16[index]) | (value << (NIBBLE_SIZE * index)));
		}

		public static void SetNibble(ref uint mask, byte value, int index)
		{
			// The inverted mask clears the target nibble before the shifted value is ORed in;
			// 0x1234 with value 0xA at index 0 gives 0x1230 | 0xA = 0x123A. The value is not cut
			// to 4 bits, so it must be 0-15, or its upper bits land in the next nibble.
			mask = (mask & ~BitWise.MaskUInt32[index]) | ((uint)value << (NIBBLE_SIZE * index));
		}

		public static void SetNibble(ref ulong mask, byte value, int index)
		{
			mask = (mask & ~BitWise.MaskUInt64[index]) | ((ulong)value << (NIBBLE_SIZE * index));
		}

		#endregion

		#region SetNibble Boolean

		public static void SetNibble(ref byte mask, bool value, int index)
		{
			// True fills the whole nibble with 15 and false clears it, so ValidateNibble at the
			// same index then returns the flag back.
			SetNibble(ref mask, (byte)(value ? 15 : 0), index);
		}

		public static void SetNibble(ref ushort mask, bool value, int index)
		{
			SetNibble(ref mask, (byte)(value ? 15 : 0), index);
		}

		public static void SetNibble(ref uint mask, bool value, int index)
		{
			SetNibble(ref mask, (byte)(value ? 15 : 0), index);
		}

		public static void SetNibble(ref ulong mask, bool value, int index)
		{
			SetNibble(ref mask, (byte)(value ? 15 : 0), index);
		}

		#endregion

		#region Difference

		/// <summary> Symmetric difference. </summary>
		public static byte Difference(byte lhs, byte rhs)
		{
			// Bits set in either value but not both, the same result as XOR; 1100 and 1010 give
			// 1110 & ~1000 = 0110.
			return (byte)((lhs | rhs) & ~(lhs & rhs));
		}

		/// <summary> Symmetric difference. </summary>
		public static ushort Difference(ushort lhs, ushort rhs)
		{
			return (ushort)((lhs | rhs) & ~(lhs & rhs));
		}

		/// <summary> Symmetric difference. </summary>
		public static uint Difference(uint lhs, uint rhs)
		{
			return (lhs | rhs) & ~(lhs & rhs);
		}

		/// <summary> Symmetric difference. </summary>
		public static ulong Difference(ulong lhs, ulong rhs)
		{
			return (lhs | rhs) & ~(lhs & rhs);
		}

		#endregion

		#region Validate Nibble

		public static bool ValidateNibble(byte mask, int index)
		{
			// True when any bit of the chosen nibble is set; 0x10 gives true at index 1 and false
			// at index 0.
			return ((mask & BitWise.MaskUInt8[index]) != 0);
		}

		public static bool ValidateNibble(ushort mask, int index)
		{
			return (mask & BitWise.MaskUInt16[index]) != 0;
		}

		public static bool ValidateNibble(uint mask, int index)
		{
			return ((mask & BitWise.MaskUInt32[index]) != 0);
		}

		public static bool ValidateNibble(ulong mask, int index)
		{
			return ((mask & BitWise.MaskUInt64[index]) != 0);
		}

		#endregion

		public static byte Merge(byte x, byte y, byte mask)
		{
			// Bits set in mask come from y and the rest from x; x = 0xF0, y = 0x0F, mask = 0x3C
			// gives 0xC0 | 0x0C = 0xCC.
			return (byte)((x & ~mask) | (y & mask));
		}

		public static ushort Merge(ushort x, ushort y, ushort mask)
		{
			return (ushort)((x & ~mask) | (y & mask));
		}

		public static uint Merge(uint x, uint y, uint mask)
		{
			return (x & ~mask) | (y & mask);
		}

		public static ulong Merge(ulong x, ulong y, ulong mask)
		{
			return (x & ~mask) | (y & mask);
		}

		#endregion

		#endregion
	}
}
