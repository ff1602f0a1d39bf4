namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Xunit;

    // Plugin author's code: a folder of presets with a gain dial.
    public class PresetsFolder : PluginDynamicFolder
    {
        private Int32 _gain;

        public PresetsFolder() => this.DisplayName = "Presets";

        public override PluginDynamicFolderNavigation GetNavigationArea(DeviceType deviceType) => PluginDynamicFolderNavigation.ButtonArea;

        /// <summary>
        /// The navigate-up action sits among the button actions; the test expects it third.
        /// </summary>
        public override IEnumerable<String> GetButtonPressActionNames(DeviceType deviceType)
            => new[] { this.CreateCommandName("warm"), this.CreateCommandName("cold"), NavigateUpActionName };

        public override IEnumerable<String> GetEncoderRotateActionNames(DeviceType deviceType) => new[] { this.CreateAdjustmentName("gain") };

        public override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => "Preset " + actionParameter;

        /// <summary>
        /// The image callback fires first. Close then travels as a generic action through the
        /// plugin to the host.
        /// </summary>
        public override void RunCommand(String actionParameter)
        {
            this.CommandImageChanged(actionParameter);
            this.Close();
        }

        public override void ApplyAdjustment(String actionParameter, Int32 diff)
        {
            this._gain += diff;
            // Reported through the value callback, which the test records as "value …".
            this.AdjustmentValueChanged(actionParameter);
        }

        public override String GetAdjustmentValue(String actionParameter) => this._gain.ToString();
    }

    // Plugin author's code: a folder that shows the parameters of a dynamic command and adjustment.
    public class ChannelsFolder : PluginDynamicActionFolder
    {
        /// <summary>
        /// The parameters of these two action types become the folder's buttons and dials.
        /// </summary>
        public ChannelsFolder()
            : base(typeof(ChannelCommand), typeof(ChannelAdjustment))
        {
        }
    }

    // Plugin author's code: one command and one adjustment with a parameter per channel.
    public class ChannelCommand : PluginDynamicCommand
    {
        public ChannelCommand()
        {
            this.AddParameter("left", "Left channel", "Channels");
            this.AddParameter("right", "Right channel", "Channels");
        }

        /// <summary>
        /// The image is named after the parameter, so "right" gives right.png.
        /// </summary>
        protected override LibraryImage GetCommandLibraryImage(String actionParameter) => new LibraryImage(actionParameter + ".png", "Test.zip");
    }

    public class ChannelAdjustment : PluginDynamicAdjustment
    {
        /// <summary>
        /// true gives the adjustment a reset, which the folder offers as one dial press per
        /// parameter.
        /// </summary>
        public ChannelAdjustment()
            : base(true)
        {
            this.AddParameter("left", "Left level", "Channels");
            this.AddParameter("right", "Right level", "Channels");
        }

        protected override LibraryImage GetAdjustmentLibraryImage(String actionParameter) => new LibraryImage("level.png", "Test.zip");
    }

    public class DynamicFolderTests
    {
        /// <summary>
        /// Records the callbacks in the order they fire; the exact sequence is checked after the
        /// run.
        /// </summary>
        private readonly List<String> _calls = new List<String>();

        /// <summary>
        /// The host creates the folder and attaches the plugin and its callbacks through the
        /// private Init; generic actions such as Close go through the plugin to the host.
        /// </summary>
        private T OpenFolder<T>(Plugin plugin) where T : PluginDynamicFolder, new()
        {
            var folder = new T();
            // The arguments must match Init's parameters in number, order and type, or the
            // reflective call throws.
            typeof(PluginDynamicFolder).GetMethod("Init", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(folder, new Object[]
            {
                plugin,
                new Action<String, String, DeviceControlType>((p, f, t) => this._calls.Add($"names {f} {t}")),
                new Action<String, String, String>((p, a, x) => this._calls.Add($"image {a} {x}")),
                new Action<String, String, String>((p, a, x) => this._calls.Add($"value {a} {x}")),
                new Action<String, String, Int32>(plugin.ExecuteGenericAction),
            });
            // Load then Activate before use; the tests undo this with Deactivate and Unload.
            Assert.True(folder.Load());
            Assert.True(folder.Activate());
            return folder;
        }

        [Fact]
        public void HostOpensFolderRunsItsButtonsAndDialAndCloses()
        {
            var plugin = PluginHost.Load(new TestPlugin());
            var requests = new BlockingCollection<ExecuteGenericActionRequestEventArgs>();
            plugin.ExecuteGenericActionRequest += (s, e) => requests.Add(e);
            var folder = this.OpenFolder<PresetsFolder>(plugin);

            Assert.Equal(PluginDynamicFolderNavigation.ButtonArea, folder.GetNavigationArea(DeviceType.All));
            var buttons = folder.GetButtonPressActionNames(DeviceType.All).ToArray();
            Assert.Equal(PluginDynamicFolder.NavigateUpActionName, buttons[2]);
            var warm = new ActionString(buttons[0]);
            // Each command name carries the folder's CommandName as its action and the preset as
            // its parameter.
            Assert.Equal(folder.CommandName, warm.ActionName);
            Assert.Equal("Preset warm", folder.GetCommandDisplayName(warm.ActionParameter, PluginImageSize.Width90));

            folder.RunCommand(warm.ActionParameter);
            // The go-up request is awaited for up to 5 s rather than read at once.
            Assert.True(requests.TryTake(out var request, 5000));
            Assert.Equal("@DynamicFolderGoUp", request.ActionName);
            var gain = new ActionString(folder.GetEncoderRotateActionNames(DeviceType.All).Single());
            folder.ApplyAdjustment(gain.ActionParameter, -2);
            Assert.Equal("-2", folder.GetAdjustmentValue(gain.ActionParameter));
            // Only the image and value callbacks fired, in this order; the names callback did not
            // fire here.
            Assert.Equal(new[] { $"image {folder.CommandName} warm", $"value {folder.AdjustmentName} gain" }, this._calls);

            Assert.True(folder.Deactivate());
            Assert.True(folder.Unload());
        }

        [Fact]
        public void ActionFolderListsParametersOfItsDynamicActions()
        {
            var plugin = PluginHost.Load(new TestPlugin());
            var folder = this.OpenFolder<ChannelsFolder>(plugin);

            var buttons = folder.GetButtonPressActionNames(DeviceType.All).Select(a => new ActionString(a)).ToArray();
            // The order of the parameters is not fixed, so they are sorted before comparing.
            Assert.Equal(new[] { "left", "right" }, buttons.Select(a => a.ActionParameter).OrderBy(p => p));
            Assert.Equal("Left channel", folder.GetCommandDisplayName("left", PluginImageSize.Width90));
            Assert.Equal("Left level", folder.GetAdjustmentDisplayName("left", PluginImageSize.Width90));
            Assert.Equal("right.png", folder.GetCommandLibraryImage("right").ImageName);
            Assert.Equal("level.png", folder.GetAdjustmentLibraryImage("right").ImageName);
            Assert.Equal(2, folder.GetEncoderRotateActionNames(DeviceType.All).Count());
            // The adjustment has a reset, so pressing the dial resets each parameter.
            Assert.Equal(2, folder.GetEncoderPressActionNames(DeviceType.All).Count());

            // Each parameter's reset is named after that parameter.
            var name = typeof(ChannelAdjustment).FullName;
            var right = plugin.GetActionParameters(name).Single(p => p.Name == "right");
            // The reset action for "right" shows the parameter's display name, "Right level".
            Assert.Equal("Right level", right.GetDisplayName(plugin.GetAction(PluginAction.GetResetActionName(name))));
        }
    }
}
