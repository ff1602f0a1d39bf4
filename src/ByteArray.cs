/*
 * Wraps a byte array with little-endian integer reads and writes. These work either at an explicit
 * position or at a Position cursor, which the sequential Read/Write overloads advance by the
 * value's size. The positional overloads leave Position untouched, so the two styles can be mixed.
 * Static factories build instances from a byte array, a file, a base64 string or an assembly
 * resource; the FromX forms return null where the TryCreateFromX form returns false.
 */
using System;
using System.IO;
using System.Reflection;

namespace Zalbevan
{
    public class ByteArray
    {
        private readonly Byte[] _bytes;

        public Int32 Length => _bytes.Length;

        public Int32 Position { get; set; } = 0;

        public ByteArray(Int32 length) => _bytes = new Byte[length];

        /// <summary>
        /// Keeps the caller's array itself, so later changes through either reference are seen by
        /// both; null becomes an empty array.
        /// </summary>
        public ByteArray(Byte[] bytes) => _bytes = bytes ?? Array.Empty<Byte>();

        public ByteArray(Byte[] bytes, Boolean makeCopy = false)
        {
            // Only a non-empty array is copied when makeCopy is set; null still becomes an empty
            // array.
            if (makeCopy && bytes?.Length > 0)
            {
                _bytes = new Byte[bytes.Length];
                bytes.CopyTo(_bytes, 0);
            }
            else
            {
                _bytes = bytes ?? Array.Empty<Byte>();
            }
        }

        /// <summary>
        /// Returns the wrapped array itself, not a copy.
        /// </summary>
        public Byte[] ToArray() => _bytes;

        public String ToBase64String() => _bytes.ToBase64String();

        public Stream ToStream() => new MemoryStream(_bytes);

        public Boolean ToFile(String filePath) => _bytes != null && IoHelpers.WriteBinaryFile(filePath, _bytes);

        public void CopyTo(Byte[] target) => this.CopyTo(target, 0);

        public void CopyTo(Byte[] target, Int32 index) => _bytes.CopyTo(target, index);

        public Byte this[Int32 position]
        {
            get => _bytes[position];
            set => _bytes[position] = value;
        }

        public Byte Read8(Int32 position) => this[position];

        public UInt16 Read16(Int32 position) => (UInt16)this.Read(position, 2);

        public UInt32 Read32(Int32 position) => (UInt32)this.Read(position, 4);

        public UInt64 Read64(Int32 position) => this.Read(position, 8);

        /// <summary>
        /// Assembles count bytes least significant first: bytes 0x34, 0x12 at position give 0x1234
        /// for count 2. Indexes are not range-checked here, so reading past Length throws
        /// IndexOutOfRangeException.
        /// </summary>
        private UInt64 Read(Int32 position, Int32 count)
        {
            UInt64 value = 0;
            for (Int32 shift = 0, i = 0; i < count; position++, shift += 8, i++)
            {
                value |= ((UInt64)_bytes[position]) << shift;
            }
            return value;
        }

        public void Write8(Int32 position, Byte value) => this[position] = value;

        public void Write16(Int32 position, UInt16 value) => this.Write(position, 2, value);

        public void Write32(Int32 position, UInt32 value) => this.Write(position, 4, value);

        public void Write64(Int32 position, UInt64 value) => this.Write(position, 8, value);

        /// <summary>
        /// Stores the low count bytes of value least significant first and drops the higher ones:
        /// Write16 with 0x1234 stores 0x34, then 0x12.
        /// </summary>
        private void Write(Int32 position, Int32 count, UInt64 value)
        {
            for (Int32 shift = 0, i = 0; i < count; position++, shift += 8, i++)
            {
                _bytes[position] = (Byte)(value >> shift & 0xFF);
            }
        }

        public Byte Read8() => (Byte)this.ReadAndAdvance(1);

        public UInt16 Read16() => (UInt16)this.ReadAndAdvance(2);

        public UInt32 Read32() => (UInt32)this.ReadAndAdvance(4);

        public UInt64 Read64() => this.ReadAndAdvance(8);

        /// <summary>
        /// Position moves only after the read succeeds, so a read that runs past the end leaves the
        /// cursor where it was.
        /// </summary>
        public UInt64 ReadAndAdvance(Int32 count)
        {
            var val = this.Read(Position, count);
            Position += count;
            return val;
        }

        public void Write8(Byte value) => this.WriteAndAdvance(1, value);

        public void Write16(UInt16 value) => this.WriteAndAdvance(2, value);

        public void Write32(UInt32 value) => this.WriteAndAdvance(4, value);

        public void Write64(UInt64 value) => this.WriteAndAdvance(8, value);

        private void WriteAndAdvance(Int32 count, UInt64 value)
        {
            this.Write(Position, count, value);
            Position += count;
        }

        public void Fill(Byte value) => _bytes.Fill(value);

        public void Xor(Byte xorMask) => _bytes.Xor(xorMask);

        public static ByteArray FromArray(Byte[] bytes) => TryCreateFromArray(bytes, out var byteArray) ? byteArray : null;

        /// <summary>
        /// A null input is the only failure; a non-null array, even an empty one, is wrapped
        /// without copying.
        /// </summary>
        public static Boolean TryCreateFromArray(Byte[] bytes, out ByteArray byteArray)
        {
            //The caller usually expects no exceptions raised inside TryXXX() methods
            byteArray = bytes == null ? null : new ByteArray(bytes);
            return byteArray != null;
        }

        public static ByteArray FromFile(String filePath) => TryCreateFromFile(filePath, out var byteArray) ? byteArray : null;

        public static Boolean TryCreateFromFile(String filePath, out ByteArray byteArray) => TryCreateFromArray(IoHelpers.ReadBinaryFile(filePath), out byteArray);

        public static ByteArray FromBase64String(String base64String) => TryCreateFromBase64String(base64String, out var byteArray) ? byteArray : null;

        /// <summary>
        /// Conversion errors, such as malformed base64 or a null string, are caught and traced with
        /// only the string's length, then reported as false.
        /// </summary>
        public static Boolean TryCreateFromBase64String(String base64String, out ByteArray byteArray)
        {
            try
            {
                var arr = Convert.FromBase64String(base64String);
                return TryCreateFromArray(arr, out byteArray);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Cannot create byte array from base64 string ({base64String?.Length})");
                byteArray = null;
                return false;
            }
        }

        public static ByteArray FromResource(Assembly assembly, String filePath) => TryCreateFromResource(assembly, filePath, out var byteArray) ? byteArray : null;

        public static Boolean TryCreateFromResource(Assembly assembly, String filePath, out ByteArray byteArray)
        {
            try
            {
                // Any exception from locating or reading the resource is traced and turned into a
                // false result.
                filePath = assembly.FindFile(filePath);
                var fileBytes = assembly.ReadBinaryFile(filePath);
                return TryCreateFromArray(fileBytes, out byteArray);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Cannot create byte array from resource '{filePath}'");
                byteArray = null;
                return false;
            }
        }
    }
}
