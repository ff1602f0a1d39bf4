namespace Zalbevan.Tests
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Does the device service's part: loads the native layer through NativeApiLoader and starts it,
    /// hands it and the client application to the plugin through their private InternalLoad, then
    /// loads it.
    /// </summary>
    internal static class PluginHost
    {
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        public static readonly Lazy<INativeApi> NativeApi = new Lazy<INativeApi>(() =>
        {
            var nativeApi = NativeApiLoader.Load(null);
            nativeApi.Start();
            return nativeApi;
        });

        public static T Load<T>(T plugin, ClientApplication application = null) where T : Plugin
        {
            if (application != null)
            {
                typeof(ClientApplication).GetMethod("InternalLoad", Private).Invoke(application, new Object[] { plugin, NativeApi.Value });
            }
            typeof(Plugin).GetMethod("InternalLoad", Private).Invoke(plugin, new Object[] { NativeApi.Value, application });
            Xunit.Assert.True(plugin.TryLoad());
            return plugin;
        }

        public static Object Call(Object target, String method, params Object[] args)
            => target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
    }
}
