/*
 * Event data carrying a plugin name and a dynamic page name, both set once in the constructor.
 */
namespace Zalbevan
{
    using System;

    public class DynamicPageActionsChangedEventArgs : EventArgs
    {
        public String PluginName { get; }

        public String PageName { get; }

        public DynamicPageActionsChangedEventArgs(String pluginName, String pageName)
        {
            this.PluginName = pluginName;

            this.PageName = pageName;
        }
    }
}
