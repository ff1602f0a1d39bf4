/*
 * A file stream that XORs every byte with a one-byte mask, so the same path reads back what was
 * written. It accepts only Read or Write access.
 */
using System;
using System.IO;

namespace Zalbevan
{
    public class XorFileStream : FileStream
    {

        private Byte _mask = 0xA5;

        public XorFileStream(string path, FileMode mode, FileAccess access, FileShare share) : base(path, mode, access, share)
        {

            if (FileAccess.Read != access && FileAccess.Write != access)
            {
                throw new ArgumentException("Can only be Read or Write", "access");
            }

            if (path.Length >= 5)
            {
                // The mask replaces 0xA5 with the upper-cased character five from the end of the
                // path. For "data.bin" that is 'a', so the mask is 0x41. Characters above 255 are
                // truncated by the byte cast.
                _mask = (byte)Char.ToUpper(path[path.Length-5]);
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int ret = base.Read(buffer, offset, count);

            // Only the bytes actually read are unmasked.
            for (int i = offset, n = 0; n < ret; ++i, ++n)
            {
                buffer[i] ^= _mask;
            }
            return ret;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The bytes are masked in a copy, so the caller's buffer is left as it was.
            var masked = new byte[count];
            for (int i = offset, n = 0; n < count; ++i, ++n)
            {
                masked[n] = (byte)(buffer[i] ^ _mask);
            }

            base.Write(masked, 0, count);
        }
    }
}
