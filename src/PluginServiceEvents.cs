namespace Zalbevan
{
    using System;

    /// <summary>
    /// Events that the host service passes to one plugin. Callback URLs start with the plugin's
    /// own base, so the host can route each URL to its plugin.
    /// </summary>
    public class PluginServiceEvents
    {
        private readonly String _pluginName;

        public event EventHandler<UrlCallbackReceivedEventArgs> UrlCallbackReceived;

        public PluginServiceEvents(String pluginName) => this._pluginName = pluginName;

        public String GetCallbackUrlBase() => $"{CommonStrings.ZalbevanProcessName.ToLowerInvariant()}://plugin/{this._pluginName}";

        /// <summary>
        /// Called by the host when it receives a URL under GetCallbackUrlBase.
        /// </summary>
        public void OnUrlCallbackReceived(Uri uri) => this.UrlCallbackReceived?.Invoke(this, new UrlCallbackReceivedEventArgs(uri));
    }
}
