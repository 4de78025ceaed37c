/*
 * Packs a float into 16 IEEE half-precision bits in the bits field and expands them back, so a
 * round trip keeps only about three significant digits.
 */
using System;

namespace ElriNex
{
	/// <summary>
	/// A float kept in 16 bits (IEEE half precision) to save network bandwidth.
	/// </summary>
	[Serializable]
	public struct SmallFloat
	{
		public ushort bits;

		public static implicit operator SmallFloat(float f)
		{
			int i = BitConverter.ToInt32(BitConverter.GetBytes(f), 0);
			int sign = (i >> 16) & 0x8000;
			// Rebias the exponent from 127 to 15: for 1.0f the exponent 127 becomes 15, giving
			// bits 0x3C00.
			int exp = ((i >> 23) & 0xff) - 127 + 15;
			int mant = i & 0x7fffff;
			// Values too small for a normal half, subnormals included, become a zero that keeps
			// its sign.
			if (exp <= 0)
				return new SmallFloat { bits = (ushort) sign };
			// Values too large, infinity and NaN included, clamp to 0x7bff, the largest finite
			// half.
			if (exp >= 31)
				return new SmallFloat { bits = (ushort) (sign | 0x7bff) };
			int h = sign | (exp << 10) | (mant >> 13);
			// Bit 12 is the highest dropped mantissa bit, so this rounds half up, but never past
			// 0x7bff into the infinity pattern.
			if ((mant & 0x1000) != 0 && (h & 0x7fff) < 0x7bff)
				h++;
			return new SmallFloat { bits = (ushort) h };
		}

		public static implicit operator float(SmallFloat s)
		{
			int exp = (s.bits >> 10) & 0x1f;
			// A zero exponent reads back as positive 0, so a negative zero loses its sign.
			if (exp == 0)
				return 0f;
			int i = ((s.bits & 0x8000) << 16) | ((exp - 15 + 127) << 23) | ((s.bits & 0x3ff) << 13);
			return BitConverter.ToSingle(BitConverter.GetBytes(i), 0);
		}

		public override string ToString()
		{
			return ((float) this).ToString();
		}
	}
}
