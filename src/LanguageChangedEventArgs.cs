/*
 * Carries a plugin name and a language string as read-only values for the handlers of a
 * language-change event.
 */
namespace Zalbevan
{
    using System;

    public class LanguageChangedEventArgs : EventArgs
    {
        public String PluginName { get; }

        public String Language { get; }

        public LanguageChangedEventArgs(String pluginName, String language)
        {
            this.PluginName = pluginName;
            this.Language = language;
        }
    }
}
