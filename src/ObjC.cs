namespace Zalbevan
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Objective-C runtime calls that the macOS helpers need.
    /// </summary>
    internal static class ObjC
    {
        private const String ObjCLibrary = "/usr/lib/libobjc.dylib";

        [DllImport(ObjCLibrary, EntryPoint = "objc_getClass")]
        public static extern IntPtr GetClass(String className);

        [DllImport(ObjCLibrary, EntryPoint = "sel_registerName")]
        public static extern IntPtr GetSelector(String selector);

        [DllImport(ObjCLibrary, EntryPoint = "sel_getName")]
        private static extern IntPtr sel_getName(IntPtr selector);

        public static String GetSelectorName(IntPtr selector) => Marshal.PtrToStringAnsi(sel_getName(selector));

        // SelectorMarshaler turns the selector name into the runtime's selector pointer.
        [DllImport(ObjCLibrary, EntryPoint = "objc_msgSend")]
        public static extern IntPtr MessageSendIntPtr(IntPtr receiver, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(SelectorMarshaler))] String selector, IntPtr arg1, Int32 arg2);
    }
}
