namespace Zalbevan
{
    using System;
    using System.Runtime.InteropServices;

    internal static partial class NativeMacHelpers
    {
        /// <summary>
        /// A null string, or a failing runtime call, gives false and IntPtr.Zero. The NSString is
        /// autoreleased, so the caller does not release it.
        /// </summary>
        public static Boolean TryGetNSString(String str, out IntPtr nsString)
        {
            nsString = IntPtr.Zero;
            if (str == null)
            {
                return false;
            }

            var chars = Marshal.StringToHGlobalUni(str);
            try
            {
                nsString = ObjC.MessageSendIntPtr(ObjC.GetClass("NSString"), "stringWithCharacters:length:", chars, str.Length);
                return nsString != IntPtr.Zero;
            }
            catch (Exception ex)
            {
                Tracer.Warning(ex, "Cannot create NSString");
                return false;
            }
            finally
            {
                Marshal.FreeHGlobal(chars);
            }
        }
    }
}
