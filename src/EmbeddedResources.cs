/*
 * Static shortcuts that forward to the Assembly extension methods of the same names, applied to
 * the assembly that called the shortcut. NoInlining on each keeps that call in its own stack
 * frame. Inlining it into the caller would make GetCallingAssembly return the caller's caller
 * instead.
 */
using System;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.IO;

namespace Zalbevan
{
    public static class EmbeddedResources
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String[] GetFilesInFolder(String folderName) => Assembly.GetCallingAssembly().GetFilesInFolder(folderName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String FindFile(String fileName) => Assembly.GetCallingAssembly().FindFile(fileName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String[] FindFiles(String regexPattern) => Assembly.GetCallingAssembly().FindFiles(regexPattern);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stream GetStream(String resourceName) => Assembly.GetCallingAssembly().GetStream(resourceName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String ReadTextFile(String resourceName) => Assembly.GetCallingAssembly().ReadTextFile(resourceName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Byte[] ReadBinaryFile(String resourceName) => Assembly.GetCallingAssembly().ReadBinaryFile(resourceName);

        /// <summary>
        /// Resource names and lookup rules follow those extension methods, and these wrappers add
        /// no checks of their own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapImage ReadImage(String resourceName) => Assembly.GetCallingAssembly().ReadImage(resourceName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExtractFile(String resourceName, String filePathName) => Assembly.GetCallingAssembly().ExtractFile(resourceName, filePathName);
    }
}
