/*
 * Holds one stored text for an action, identified by action name, parameter and image size;
 * PluginActionStrings creates, loads and saves these records.
 */
namespace Zalbevan
{
    using System;

    public class PluginActionString
    {
        public string ActionName { get; set; }

        public string ActionParameter { get; set; }

        public PluginImageSize ImageSize { get; set; }

        public string Text { get; set; }

        public PluginActionString(String actionName, String actionParameter, PluginImageSize imageSize, String text)
        {
            this.ActionName = actionName;
            this.ActionParameter = actionParameter;
            this.ImageSize = imageSize;
            this.Text = text;
        }
    }
}
