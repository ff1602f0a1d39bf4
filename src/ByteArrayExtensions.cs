/*
 * Byte array helpers for concatenation, slicing, range copying and comparison, hex, base64 and
 * short debug extracts, filling, two XOR transforms that undo themselves when repeated with the
 * same start value, a 64-bit hash and a big-endian read. None of them resize an array in place;
 * Fill, Xor and FromArray write into the given array, and the rest return new arrays or values.
 */
namespace Zalbevan
{
    using System;

    public static class ByteArrayExtensions
    {
        public static Byte[] Append(this Byte[] bytes1, Byte[] bytes2)
        {
            return Append(bytes1, bytes2, 0, bytes2 != null ? bytes2.Length : 0);
        }

        public static Byte[] Append(this Byte[] bytes1, Byte[] bytes2, int bytes2Offset, int bytes2Length)
        {
            bytes1.CheckNullArgument(nameof(bytes1));
            bytes2.CheckNullArgument(nameof(bytes2));

            // Offset and length of bytes2 are not checked here; Buffer.BlockCopy throws
            // ArgumentException when the slice runs past bytes2.
            var bytes = new Byte[bytes1.Length + bytes2Length];
            Buffer.BlockCopy(bytes1, 0, bytes, 0, bytes1.Length);
            Buffer.BlockCopy(bytes2, bytes2Offset, bytes, bytes1.Length, bytes2Length);
            return bytes;
        }

        public static String ToHexString(this Byte[] bytes, String separator = "")
        {
            // BitConverter writes uppercase pairs joined by dashes, which are swapped for the
            // separator: {0x0A, 0xFF} with ":" gives "0A:FF", and with the default gives "0AFF".
            return BitConverter.ToString(bytes).Replace("-", separator).ToUpper(StringExtensions.CultureInfo);
        }

        public static String ToBase64String(this Byte[] bytes)
        {
            return bytes == null ? null : Convert.ToBase64String(bytes);
        }

        public static Boolean IsEqualTo(this Byte[] bytes1, Byte[] bytes2)
        {
            // ReSharper disable once AssignNullToNotNullAttribute
            return bytes1.IsEqualTo(bytes2, 0, bytes2 != null ? bytes2.Length : 0);
        }

        /// <summary>
        /// Compares all of bytes1 with the bytes2 slice at bytes2Offset: {2,3} against {1,2,3,4} at
        /// offset 1, length 2 is true. A slice running past bytes2 throws, while a length differing
        /// from bytes1 just returns false.
        /// </summary>
        public static Boolean IsEqualTo(this Byte[] bytes1, Byte[] bytes2, int bytes2Offset, int bytes2Length)
        {
            bytes1.CheckNullArgument(nameof(bytes1));
            bytes2.CheckNullArgument(nameof(bytes2));

            if (bytes2.Length < bytes2Offset + bytes2Length) {
                throw new ArgumentException("Array length is too small", nameof(bytes2));
            }
            if (bytes1.Length != bytes2Length) {
                return false;
            }
            for (int index1 = bytes2Offset, index2 = 0; index2 < bytes2Length; index1++, index2++) {
                if (bytes1[index2] != bytes2[index1]) {
                    return false;
                }
            }
            return true;
        }

        public static Byte[] SubArray(this Byte[] bytes, int offset)
        {
            bytes.CheckNullArgument(nameof(bytes));
            // Takes everything from offset to the end; an offset past the end gives a negative
            // length, which makes the array allocation throw.
            return SubArray(bytes, offset, bytes.Length - offset);
        }

        public static Byte[] SubArray(this Byte[] bytes, int offset, int length)
        {
            bytes.CheckNullArgument(nameof(bytes));

            if (bytes.Length < offset + length) {
                throw new ArgumentException("Array length is too small", nameof(bytes));
            }
            var newBytes = new Byte[length];
            Array.Copy(bytes, offset, newBytes, 0, length);
            return newBytes;
        }

        public static void FromArray(this Byte[] bytes1, int bytes1Offset, Byte[] bytes2, int bytes2Offset, int bytes2Length)
        {
            bytes1.CheckNullArgument(nameof(bytes1));
            bytes2.CheckNullArgument(nameof(bytes2));

            // Both spans are validated before copying, so a bad range throws without modifying
            // bytes1.
            if (bytes1.Length < bytes1Offset + bytes2Length) {
                throw new ArgumentException("Array length is too small", nameof(bytes1));
            }
            if (bytes2.Length < bytes2Offset + bytes2Length) {
                throw new ArgumentException("Array length is too small", nameof(bytes2));
            }
            for (int index1 = bytes1Offset, index2 = bytes2Offset, count = 0; count < bytes2Length; index1++, index2++, count++) {
                bytes1[index1] = bytes2[index2];
            }
        }

        /// <summary>
        /// Each output byte is the input byte XORed with bits 11 to 18 of seed, after which seed is
        /// multiplied, incremented and reduced modulo 2^31. The keystream depends only on seed, so
        /// running the output through again with the same seed restores the input; the input array
        /// is left unchanged.
        /// </summary>
        public static Byte[] SimpleEncrypt(this Byte[] bytes, UInt32 seed = 0x5afaa1cb)
        {
            bytes.CheckNullArgument(nameof(bytes));
            var newBytes = new Byte[bytes.Length];
            for (var index = 0; index < bytes.Length; index++) {
                newBytes[index] = (Byte)(bytes[index] ^ (Byte)((seed >> 11) & 0xff));
                seed *= 1103515245;
                seed = (seed + 12345) % 2147483648;
            }
            return newBytes;
        }

        public static String GetExtract(this Byte[] bytes, Int32 maxLength = 16)
        {
            // With 20 bytes and the default limit the result is "(20) " plus the first 16 bytes as
            // dash-separated hex and " ...".
            var length = bytes?.Length ?? 0;
            var info = $"({length}) ";
            if (bytes == null) {
                return info + "<null>";
            }
            if (length == 0) {
                return info + "<empty>";
            }
            if (length > maxLength) {
                return info + BitConverter.ToString(bytes, 0, maxLength) + " ...";
            }
            return info + BitConverter.ToString(bytes);
        }

        public static void Fill(this Byte[] bytes, Byte value)
        {
            bytes.CheckNullArgument(nameof(bytes));
            if (value == 0) {
                Array.Clear(bytes, 0, bytes.Length);
            }
            else {
                for (var index = 0; index < bytes.Length; index++) {
                    bytes[index] = value;
                }
            }
        }

        /// <summary>
        /// Works in place: the mask is rotated right one bit after each byte, so 0x01 is used, then
        /// 0x80, then 0x40. Calling it again with the same starting mask restores the data.
        /// </summary>
        public static void Xor(this Byte[] bytes, Byte xorMask)
        {
            bytes.CheckNullArgument(nameof(bytes));
            for (var index = 0; index < bytes.Length; index++) {
                bytes[index] ^= xorMask;
                xorMask = (Byte)(xorMask >> 1 | xorMask << 7);
            }
        }

        /// <summary>
        /// The null check runs on the array before its Length is taken for the full range.
        /// </summary>
        public static UInt64 GetKnuthHash(this Byte[] bytes) => bytes.GetKnuthHash(0, bytes.CheckNullArgument(nameof(bytes)).Length);

        /// <summary>
        /// Each byte in the range is added to the running value, which is then multiplied by a
        /// fixed constant; an empty range returns the starting constant. The range is bounded only
        /// by the array indexer.
        /// </summary>
        public static UInt64 GetKnuthHash(this Byte[] bytes, Int32 offset, Int32 length)
        {
            bytes.CheckNullArgument(nameof(bytes));
            var hash = 3074457345618258791ul;
            for (Int32 index = offset, count = 0; count < length; index++, count++) {
                hash += bytes[index];
                hash *= 3074457345618258799ul;
            }
            return hash;
        }

        public static Boolean TryGetBigEndianUInt32(this Byte[] bytes, Int32 offset, out UInt32 value)
        {
            if (bytes == null) {
                value = 0;
                return false;
            }
            // Reads four bytes most significant first: {0x12,0x34,0x56,0x78} gives 0x12345678.
            // Only null gives false; fewer than four bytes after offset throws
            // IndexOutOfRangeException.
            value = ((UInt32)bytes[offset] << 24) | ((UInt32)bytes[offset + 1] << 16) | ((UInt32)bytes[offset + 2] << 8) | bytes[offset + 3];
            return true;
        }
    }
}
