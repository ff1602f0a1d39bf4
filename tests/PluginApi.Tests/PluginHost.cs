namespace Zalbevan.Tests
{
    using System.Reflection;

    /// <summary>
    /// Does the device service's part: hands the plugin a native layer through its private
    /// InternalLoad, then loads it.
    /// </summary>
    internal static class PluginHost
    {
        public static T Load<T>(T plugin) where T : Plugin
        {
            typeof(Plugin).GetMethod("InternalLoad", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(plugin, new object[] { new NoNativeApi(), null });
            plugin.TryLoad();
            return plugin;
        }

        public static object Call(object target, string method, params object[] args)
            => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        /// <summary>
        /// A native layer with no parts: the action editor and configuration jobs touch none.
        /// </summary>
        private class NoNativeApi : INativeApi
        {
            public IZalbevanMidiDevices GetZalbevanMidiDevices() => null;
            public Midi.IMidiDevice GetMidiDevice() => null;
            public INativeMethods GetNativeMethods() => null;
            public INativeKeyboard GetNativeKeyboard() => null;
            public INativeUsbEvents GetNativeUsbEvents() => null;
            public INativeSystemEvents GetNativeSystemEvents() => null;
            public INativeGui GetNativeGui() => null;
            public INativeProcessEvents GetNativeProcessEvents() => null;
            public INativeBluetooth GetNativeBluetooth() => null;
            public INativeOverlay GetNativeOverlay() => null;
            public INativeSoundPlayer CreateNativeSoundPlayer() => null;
            public INativeService GetNativeService() => null;
            public INativeBlock GetNativeBlock() => null;
        }
    }
}
