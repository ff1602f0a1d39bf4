/*
 * Writes bytes or UTF-8 text to files through SimpleEncrypt and reads them back through the same
 * call. All four methods use the same default seed.
 */
namespace Zalbevan
{
    using System;
    using System.Text;

    // Not secure but prevents accidental reading/modification of files
    public static class SimpleEncryption
    {
        private static Encoding TextEncoding => Encoding.UTF8;

        public static Boolean WriteToFile(Byte[] bytes, String filePath, UInt32 seed = 0x5AFAA1CB) => IoHelpers.WriteBinaryFile(filePath, bytes.SimpleEncrypt(seed));

        public static Boolean WriteToFile(String text, String filePath, UInt32 seed = 0x5AFAA1CB) => WriteToFile(TextEncoding.GetBytes(text), filePath, seed);

        /// <summary>
        /// A null from ReadBinaryFile passes through as null, and ReadStringFromFile then returns
        /// null too.
        /// </summary>
        public static Byte[] ReadBytesFromFile(String filePath, UInt32 seed = 0x5AFAA1CB) => IoHelpers.ReadBinaryFile(filePath)?.SimpleEncrypt(seed);

        public static String ReadStringFromFile(String filePath, UInt32 seed = 0x5AFAA1CB)
        {
            var bytes = ReadBytesFromFile(filePath, seed);
            return bytes == null ? null : TextEncoding.GetString(bytes);
        }
    }
}
