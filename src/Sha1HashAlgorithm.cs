/*
 * Wraps one SHA-1 instance that is created once and used for every call. Hashes a byte range, a
 * whole array or the UTF-8 bytes of a string, and every overload ends in the offset/count version.
 * The string variants turn the digest into hex text with no separator.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zalbevan
{
    public class Sha1HashAlgorithm
    {
        public int HashSize { get; }
        private HashAlgorithm _hashAlgorithm = null;

        public Sha1HashAlgorithm()
        {
            _hashAlgorithm = SHA1.Create();
            // HashSize is reported in bits, so SHA-1's 160 becomes 20 bytes.
            HashSize = _hashAlgorithm.HashSize / 8;
        }

        public byte[] GetHash(Byte[] buffer, int offset, int count)
        {
            var ret = _hashAlgorithm.ComputeHash(buffer, offset, count);
            return ret;
        }

        public byte[] GetHash(Byte[] buffer)
        {
            var ret = this.GetHash(buffer, 0, buffer.Length);
            return ret;
        }

        public byte[] GetHash(string str)
        {
            var buf = Encoding.UTF8.GetBytes(str);
            var ret = this.GetHash(buf, 0, buf.Length);
            return ret;
        }

        public string GetHashString(Byte[] buffer, int offset, int count)
        {
            var hash = this.GetHash(buffer, offset, count);
            var ret = hash.ToHexString("");
            return ret;
        }

        public string GetHashString(Byte[] buffer)
        {
            var hash = this.GetHash(buffer);
            var ret = hash.ToHexString("");
            return ret;
        }

        public string GetHashString(string str)
        {
            var hash = this.GetHash(str);
            var ret = hash.ToHexString("");
            return ret;
        }

        public string GetHashString16(string str)
        {
            var hash = this.GetHash(str);
            // What SubArray(2, 16) selects and how many hex characters follow depend on SubArray
            // and ToHexString.
            hash = hash.SubArray(2, 16);
            var ret = hash.ToHexString("");
            // The dashes go in from right to left, so each later insert happens before any earlier
            // dash and does not shift it. A 32-character hex string becomes four groups of eight
            // characters.
            ret = ret
                .Insert(8 * 3, "-")
                .Insert(8 * 2, "-")
                .Insert(8 * 1, "-");
            return ret;
        }
    }
}
