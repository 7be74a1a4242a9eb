using System;

namespace GartaDex.Networking
{
	/// <summary>
	///  Extensions to serialize an integer into an array of
	///  bytes so that it can be sent over a stream and then
	///  deserialized
	/// </summary>
	static class IntByteExtensions
	{
		/// <summary>
		/// Converts this int into 4 bytes.
		/// </summary>
		/// <param name="number"></param>
		/// <returns>int as 4 bytes</returns>
		public static byte[] ToBytes(this int number)
		{
			// Big-endian, most significant byte first: 258 becomes {0, 0, 1, 2}. Negative numbers
			// keep their two's-complement bytes.
			return new byte[] {
				(byte)((number >> 3*8) & 0xFF),
				(byte)((number >> 2*8) & 0xFF),
				(byte)((number >> 1*8) & 0xFF),
				(byte)((number >> 0*8) & 0xFF)
			};
		}
		/// <summary>
		/// Converts the serialized byte int into an integer.
		/// Note that this expects 4B serialized data and is big-endian
		/// </summary>
		/// <param name="serialized"></param>
		/// <returns>deserialized int</returns>
		public static int ToInt(this byte[] serialized)
		{
			if (serialized.Length != 4) throw new ArgumentException("serialized");
			byte n0 = serialized[0];
			byte n1 = serialized[1];
			byte n2 = serialized[2];
			byte n3 = serialized[3];
			// Reverses ToBytes. A first byte of 0x80 or more gives a negative result.
			return n3 | n2 << 8 | n1 << 16 | n0 << 24;
		}
	}
}
