namespace Zalbevan.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Xunit;

    public class LocalizationTests
    {
        [Fact]
        public void WritesActionsAndGroupsToLocalize()
        {
            var plugin = PluginHost.Load(new TestPlugin());
            plugin.WriteStringsToLocalize("xliff");

            // The file path is derived from the folder, the plugin assembly and the image size;
            // None gives the file of full strings.
            var filePath = XliffFileWriter.CreateXliffFilePath("xliff", plugin.Assembly, PluginImageSize.None);
            // Each unit's id is an action string, and its first child element holds the source
            // text.
            var units = XDocument.Load(filePath).Descendants().Where(e => e.Name.LocalName == "trans-unit")
                .Select(e => (String)e.Attribute("id") + "=" + e.Elements().First().Value).ToList();
            Assert.Contains(ActionString.ToString(plugin.Name, typeof(ChannelCommand).FullName, "left") + "=Left channel", units);
            Assert.Contains(typeof(PlaylistCommand).FullName + "=Play playlist", units);
            // Group names are written under the "@groups" name instead of an action name.
            Assert.Contains(ActionString.ToString(plugin.Name, "@groups", "Channels") + "=Channels", units);
            // Without short strings in the configuration no short-string file is left.
            Assert.False(File.Exists(XliffFileWriter.CreateXliffFilePath("xliff", plugin.Assembly, PluginImageSize.Width60)));
        }
    }
}
