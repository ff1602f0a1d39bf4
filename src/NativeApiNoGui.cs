/*
 * Gives lazily loaded, shared access to a native API loaded without a GUI object and to its native
 * methods. Each is created once, on first access. Reading NativeMethods first also loads
 * NativeApi.
 */
namespace Zalbevan
{
    using System;

    public static class NativeApiNoGui
    {
        private static readonly Lazy<INativeApi> _nativeApi = new Lazy<INativeApi>(() => NativeApiLoader.Load(null));
        public static INativeApi NativeApi => _nativeApi.Value;

        private static readonly Lazy<INativeMethods> _nativeMethods = new Lazy<INativeMethods>(() => NativeApi.GetNativeMethods());
        public static INativeMethods NativeMethods => _nativeMethods.Value;
    }
}
