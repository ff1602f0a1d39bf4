namespace Zalbevan.Tests
{
    using System.Linq;
    using Xunit;

    public class ConfigurationTests
    {
        /// <summary>
        /// The plugin name must be "Demo" so the actions the tests store belong to it.
        /// AddMissingItems runs after the layout is added. It leaves one touch page and one encoder
        /// page, which the tests reach at index 0.
        /// </summary>
        private static PluginLayout2 CreateLayout(PluginConfiguration2 configuration)
        {
            configuration.PluginInfo.Name = "Demo";
            var layout = new PluginLayout2(configuration, "Demo", "main");
            configuration.PluginLayouts.Add(layout);
            configuration.AddMissingItems();
            return layout;
        }

        [Fact]
        public void ConfigurationSavesAndReadsBackPageItemsAndActionImages()
        {
            var configuration = new PluginConfiguration2();
            var layout = CreateLayout(configuration);
            layout.TouchPages[0].Commands[14] = new ActionString("Demo", "Volume", "up");
            layout.EncoderPages[0].Adjustments[0] = new ActionString("Demo", "Balance", null);
            configuration.RoundPage.CommandsFn[7] = new ActionString("Demo", "Mute", null);
            // Nothing in the library sets an action image: it comes in with the XML.
            var xml = configuration.GetXmlString().Replace("<images />", "<images><image action=\"Volume\" image=\"speaker.png___Demo.lib\" /></images>");

            // The image exists only in hand-edited XML. Loading a second time from the first
            // copy's output checks that it survives being written out too.
            var first = new PluginConfiguration2();
            Assert.True(first.LoadXml(xml));
            var readBack = new PluginConfiguration2();
            Assert.True(readBack.LoadXml(first.GetXmlString()));

            var commands = readBack.GetLayout("main").TouchPages[0].Commands;
            // A touch page holds 15 command slots, and the unset ones read back as null.
            Assert.Equal(15, commands.Count);
            Assert.Null(commands[0]);
            Assert.Equal(("Demo", "Volume", "up"), (commands[14].PluginName, commands[14].ActionName, commands[14].ActionParameter));
            Assert.Equal("Balance", readBack.GetLayout("main").EncoderPages[0].Adjustments[0].ActionName);
            Assert.Equal("Mute", readBack.RoundPage.CommandsFn[7].ActionName);
            // Fn slots are separate: setting CommandsFn[7] leaves Commands[7] empty.
            Assert.Null(readBack.RoundPage.Commands[7]);
            // The image is found when looked up with the parameter "up".
            var image = readBack.ActionImages.GetImage("Volume", "up");
            Assert.Equal(("speaker.png", "Demo.lib"), (image.ImageName, image.ImageLibrary));
        }

        [Fact]
        public void DeletingAPageClearsEveryLinkToIt()
        {
            var layout = CreateLayout(new PluginConfiguration2());
            var page = layout.TouchPages.CreateItem();
            var commands = layout.TouchPages[0].Commands;
            commands[0] = new ActionString("@Generic", "@ChangeTouchPage", page.Name);
            // This page name is only a parameter of a plugin action, not a link, so deleting the
            // page must leave it in place.
            commands[1] = new ActionString("Demo", "Volume", page.Name);
            commands[14] = new ActionString("@Generic", "@ChangeTouchPage", page.Name);

            Assert.True(layout.TouchPages.DeleteItem(page.Name));
            Assert.Null(commands[0]);
            Assert.NotNull(commands[1]);
            Assert.Null(commands[14]);
        }

        [Fact]
        public void ConfigurationWithoutWhitespaceBetweenSiblingsKeepsEachOne()
        {
            var configuration = new PluginConfiguration2();
            var layout = CreateLayout(configuration);
            layout.TouchPages.CreateItem();
            layout.TouchPages.CreateItem();
            var xml = configuration.GetXmlString().Replace("<macro_commands />", "<macro_commands><macro name=\"One\" /><macro name=\"Two\" /></macro_commands>");

            var readBack = new PluginConfiguration2();
            // Strips all whitespace between tags. The three pages are the one AddMissingItems made
            // plus the two created above.
            Assert.True(readBack.LoadXml(System.Text.RegularExpressions.Regex.Replace(xml, @">\s+<", "><")));
            Assert.Equal(3, readBack.GetLayout("main").TouchPages.Count);
            Assert.Equal(2, readBack.MacroCommands.GetParameters().Count());
        }
    }
}
