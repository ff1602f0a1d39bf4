namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Xunit;

    public class PluginConfigurationFileTests
    {
        [Fact]
        public void PluginTakesModesLayoutsActionsAndDefaultLayoutsFromItsConfigurationFiles()
        {
            // PluginHost.Load also asserts that TryLoad succeeded.
            var plugin = PluginHost.Load(new ConfiguredPlugin());

            // The mode for Windows only is left out here; leaf modes come in file order.
            Assert.Equal(new[] { "cut", "color", "play" }, plugin.GetPluginModeNames());
            // After loading, the current mode is the first leaf, "cut", under its parent "edit".
            Assert.Equal(("edit", "cut"), (plugin.CurrentMode.Name, plugin.CurrentSubMode.Name));
            var cut = plugin.GetModeOrSubMode("cut");
            // The base layout's items come first, then the reset button of the adjustment.
            Assert.Equal(new[] { "Split", "ResetZoom" }, plugin.GetPluginActions(cut, true, DeviceType.Zalbevan20).Select(a => a.Name));
            // The boolean selects between two action sets of the same mode: one set holds two
            // items, the other only Zoom.
            Assert.Equal("Zoom", plugin.GetPluginActions(cut, false, DeviceType.Zalbevan20).Single().Name);
            var split = plugin.GetModeOrSubMode("play").GetLayoutItems(DeviceControlType.Button).Single();
            // Default controls keep the order in which the file lists them.
            Assert.Equal(new[] { (Int32)DeviceControlCode.Dial1, (Int32)DeviceControlCode.Button3 }, split.DefaultControls.Select(c => c.Code));
            // Non-customizable modes are never offered as supported modes.
            Assert.Equal(new[] { "cut", "color" }, plugin.GetAction("Split").SupportedModes);

            Assert.Equal(("Configured 2", "Tests"), (plugin.Info.DisplayName, plugin.Info.Author));
            // The layout is looked up by the mode's name.
            var page = plugin.GetConfiguration2(DeviceType.Zalbevan20).GetLayout("cut").TouchPages.Single();
            Assert.Equal(("Tools", "Split"), (page.Name, page.Commands[0].ActionName));
        }

        [Fact]
        public void VerifierCountsEveryFaultOfABadFileAndNoneOfAGoodOne()
        {
            Int32 Verify(String xml)
            {
                // The verifier is internal with a non-public constructor, hence the true argument.
                var verifier = Activator.CreateInstance(typeof(Plugin).Assembly.GetType("Zalbevan.PluginConfigurationVerifier"), true);
                PluginHost.Call(verifier, "Verify", xml);
                // The error count is read from a private field, so renaming that field breaks this
                // test.
                return (Int32)verifier.GetType().GetField("_verificationErrorsCount", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(verifier);
            }

            var plugin = new ConfiguredPlugin();
            // The configuration file shipped as a resource must verify without a single error.
            Assert.Equal(0, Verify(plugin.ReadResourceFile("PluginConfiguration.xml")));
            // Mode without its layout, an action declared twice, a layout item of an unknown action,
            // an unknown control.
            Assert.Equal(4, Verify("<configuration><modes><mode name='main' /></modes><actions><group displayName='G'>"
                + "<command name='A' /><command name='A' /></group></actions><layouts><layout name='other'>"
                + "<command name='B' defaultControls='Knob' /></layout></layouts></configuration>"));
            // With no whitespace between siblings, each second one is checked too: mode 'b' without
            // its layout, group 'G' and layout 'a' declared twice.
            Assert.Equal(3, Verify("<configuration><modes><mode name='a' /><mode name='b' /></modes><actions><group displayName='G' />"
                + "<group displayName='G' /></actions><layouts><layout name='a' /><layout name='a' /></layouts></configuration>"));
        }

        [Fact]
        public void ReaderTakesEverySiblingWithoutWhitespaceBetweenThem()
        {
            var reader = Activator.CreateInstance(typeof(Plugin).Assembly.GetType("Zalbevan.PluginConfigurationReader"), true);
            PluginHost.Call(reader, "Read", "Compact", "<configuration><modes><mode name='a' /><mode name='b'><mode name='b1' /><mode name='b2' layoutName='a' /></mode>"
                + "<mode name='w' os='win'><mode name='w1' /></mode></modes><actions><group displayName='G'><command name='A' /></group><group displayName='H'>"
                + "<command name='B' /></group></actions><layouts><layout name='a'><command name='A' /></layout><layout name='b1' base='a'><command name='B' />"
                + "</layout></layouts></configuration>");

            // The reader type is internal, so its results are read by reflection.
            Object Get(String property) => reader.GetType().GetProperty(property).GetValue(reader);
            Assert.Equal(new[] { "A", "B" }, ((List<PluginAction>)Get("PluginActions")).Select(a => a.Name));
            // The mode for Windows only is left out here, with its nested mode.
            var modes = (PluginMode[])Get("PluginModes");
            Assert.Equal(new[] { "a", "b" }, modes.Select(m => m.Name));
            Assert.Equal(new[] { "b1", "b2" }, modes[1].GetSubModes().Select(m => m.Name));
            // b1's layout is based on layout 'a', so the base's A comes before b1's own B.
            Assert.Equal(new[] { "A", "B" }, modes[1].GetSubModes()[0].GetLayoutItems(DeviceControlType.Button).Select(i => i.ActionName));
        }

        [Fact]
        public void ModeChangeIsRaisedOnlyWhenModeOrSubmodeDiffers()
        {
            var plugin = PluginHost.Load(new ConfiguredPlugin());
            var changes = new List<PluginModeChangedEventArgs>();
            plugin.ModeChanged += (sender, e) => changes.Add(e);

            // "cut" is already current after loading, so this call raises nothing.
            plugin.SetCurrentMode("cut");
            plugin.SetCurrentMode("color");
            plugin.SetCurrentMode("play");
            Assert.Equal(new[] { "color", "play" }, changes.Select(e => e.ModeOrSubMode.Name));
            // The first change keeps parent "edit" with the new submode "color".
            Assert.Equal(("edit", "play"), (changes[0].Mode.Name, plugin.CurrentModeOrSubmode.Name));
            // "play" is a top-level leaf, so its change carries no submode.
            Assert.Null(changes[1].SubMode);
        }

        [Fact]
        public void DeviceTypeSelectsConfiguration2Or3()
        {
            var plugin = PluginHost.Load(new ConfiguredPlugin());
            // The Live family and Zalbevan30 use configuration 3, while Zalbevan20 and Zalbevan40
            // use configuration 2, even though the getter is named GetConfiguration2.
            Assert.Contains("Configured 3", plugin.GetDefaultConfigurationXml(DeviceType.ZalbevanLiveFamily));
            Assert.Contains("Configured 2", plugin.GetDefaultConfigurationXml(DeviceType.Zalbevan40));
            Assert.Same(plugin.Configuration3, plugin.GetConfiguration2(DeviceType.Zalbevan30));
            Assert.Same(plugin.Configuration2, plugin.GetConfiguration2(DeviceType.Zalbevan20));
            Assert.Equal("Configured 3", plugin.Configuration3.PluginInfo.DisplayName);
        }

        [Fact]
        public void FileOfAnotherPluginIsRefusedAndSavingGoesOn()
        {
            var plugin = PluginHost.Load(new ConfiguredPlugin());
            // A file whose plugin_info names another plugin is refused, and the configuration
            // stays usable for saving.
            Assert.False(plugin.Configuration2.LoadXml("<configuration><plugin_info name='Other' /></configuration>"));
            Assert.True(plugin.Configuration2.SaveLocal());
            // Resetting removes the saved file so that other tests start from the default.
            plugin.ResetConfiguration2(DeviceType.Zalbevan20);
        }

        [Fact]
        public void SavedLayoutWinsOverTheDefaultUntilReset()
        {
            // The second command of the first touch page of "cut" is null in the default layout.
            ActionString Slot(ConfiguredPlugin plugin, DeviceType deviceType) => plugin.GetConfiguration2(deviceType).GetLayout("cut").TouchPages[0].Commands[1];

            var first = PluginHost.Load(new ConfiguredPlugin());
            // A run before may have left a saved layout.
            first.ResetConfiguration2(DeviceType.Zalbevan30);
            first.Configuration3.GetLayout("cut").TouchPages[0].Commands[1] = new ActionString("Configured", "Tint", null);
            Assert.True(first.Configuration3.SaveLocal());
            // Each plugin and device type has its own local file.
            Assert.Contains("Tint", File.ReadAllText(Path.Combine(Helpers.GetZalbevanDataDirectory(), "Layouts2", "Configured_30_Configuration.xml")));

            var second = PluginHost.Load(new ConfiguredPlugin());
            Assert.Equal("Tint", Slot(second, DeviceType.Zalbevan30).ActionName);
            // Zalbevan20 reads configuration 2, so the saved configuration 3 does not reach it.
            Assert.Null(Slot(second, DeviceType.Zalbevan20));
            second.ResetConfiguration2(DeviceType.Zalbevan30);
            Assert.Null(Slot(second, DeviceType.Zalbevan30));
            // After a reset, a fresh load gets the default again, so the saved file is gone.
            Assert.Null(Slot(PluginHost.Load(new ConfiguredPlugin()), DeviceType.Zalbevan30));
        }
    }
}
