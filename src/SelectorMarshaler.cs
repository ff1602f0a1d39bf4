/*
 * A custom marshaler that converts between managed selector-name strings and Objective-C selector
 * pointers. Strings go through ObjC.GetSelector, and native pointers come back through
 * ObjC.GetSelectorName. One shared instance is created lazily and returned for every cookie. Both
 * cleanup methods do nothing.
 */
namespace Zalbevan
{
    using System;
    using System.Runtime.InteropServices;

    public class SelectorMarshaler : ICustomMarshaler
    {
        private static readonly Lazy<SelectorMarshaler> lazyObj = new Lazy<SelectorMarshaler>(() => new SelectorMarshaler());

        public static ICustomMarshaler GetInstance(String _) => lazyObj.Value;

        public void CleanUpManagedData(Object managedObj)
        {
        }

        public void CleanUpNativeData(IntPtr pNativeData)
        {
        }

        public Int32 GetNativeDataSize() => IntPtr.Size;

        public Object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return ObjC.GetSelectorName(pNativeData);
        }

        public IntPtr MarshalManagedToNative(Object managedObj)
        {
            var selector = (managedObj as String);
            // A null or empty string marshals to a zero pointer without a selector lookup.
            var ptr = String.IsNullOrEmpty(selector) ? IntPtr.Zero : ObjC.GetSelector(selector);
            return ptr;
        }
    }
}
