/*
 * Wheel-page list whose CreateItem takes a template name and parameters. It builds the page with a
 * name from Helpers.NewGuid and a generated display name, then adds it through AddItem so the
 * layout's SaveLocal runs; unlike the base CreateItem, the page is not padded.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    public class PluginLayout2WheelPageList
            : PluginLayout2ItemList<PluginLayout2WheelPage>
    {
        public PluginLayout2WheelPageList(PluginLayout2 pluginLayout)
            : base("wheel_pages", pluginLayout)
        { }

        public PluginLayout2WheelPage CreateItem(String templateName, Dictionary<String, String> parameters)
        {
            var item = new PluginLayout2WheelPage(Helpers.NewGuid(), this.GenerateDisplayName(), templateName, parameters);
            var newItem = this.AddItem(item);
            return newItem;
        }
    }
}
