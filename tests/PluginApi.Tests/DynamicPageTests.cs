namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Xunit;

    // Plugin author's code: an encoder page with one adjustment and one command.
    public class MixerPage : PluginDynamicEncoderPage
    {
        private Int32 _volume;

        public MixerPage()
            : base("Mixer", "Audio")
        {
        }

        /// <summary>
        /// The adjustment list has the single parameter "master"; any other type gets the command
        /// "mute".
        /// </summary>
        protected override IEnumerable<String> GetActions(DeviceControlActionType controlActionType)
            => controlActionType == DeviceControlActionType.Adjustment ? new[] { this.CreateAdjustmentString("master") } : new[] { this.CreateCommandString("mute") };

        protected override void ApplyAdjustment(String actionParameter, Int32 diff)
        {
            this._volume += diff;
            // This raises the plugin's AdjustmentValueChanged, which the test waits for.
            this.OnAdjustmentValueChanged(actionParameter);
        }

        protected override Boolean TryGetAdjustmentValue(String actionParameter, out Double adjustmentValue, out String adjustmentValueString)
        {
            adjustmentValue = this._volume;
            // The string form, such as "3 %", is what the host reads through
            // TryGetAdjustmentValueProxy.
            adjustmentValueString = $"{this._volume} %";
            return true;
        }

        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => "Mute " + actionParameter;

        /// <summary>
        /// Running a command reports that the page's actions changed, under the page's full type
        /// name.
        /// </summary>
        protected override void RunCommand(String actionParameter) => this.OnActionsChanged();
    }

    // Plugin author's code: a button page.
    public class ScenesPage : PluginDynamicButtonPage
    {
        public ScenesPage()
            : base("Scenes", "Lights")
        {
        }

        protected override IEnumerable<String> GetActions(DeviceControlActionType controlActionType)
            => controlActionType == DeviceControlActionType.Command ? new[] { this.CreateCommandString("evening") } : null;
    }

    public class DynamicPageTests
    {
        [Fact]
        public void HostRunsEncoderPageAndButtonPageActions()
        {
            var plugin = PluginHost.Load(new TestPlugin());
            var values = new BlockingCollection<ActionStateChangedEventArgs>();
            var pagesChanged = new BlockingCollection<DynamicPageActionsChangedEventArgs>();
            plugin.AdjustmentValueChanged += (s, e) => values.Add(e);
            plugin.DynamicPageActionsChanged += (s, e) => pagesChanged.Add(e);

            // Pages are registered under their full type names.
            Assert.True(plugin.DynamicEncoderPages.TryGetPage(typeof(MixerPage).FullName, out var mixer));
            Assert.True(plugin.DynamicButtonPages.TryGetPage(typeof(ScenesPage).FullName, out var scenes));
            Assert.NotNull(plugin.GetAction(mixer.AdjustmentName));
            Assert.NotNull(plugin.GetAction(scenes.CommandName));

            var adjustment = new ActionString(mixer.GetActionNames(DeviceControlActionType.Adjustment).Single());
            Assert.Equal("master", adjustment.ActionParameter);
            Assert.Equal(new ActionString(plugin.Name, scenes.CommandName, "evening").ToString(), scenes.GetActionNames(DeviceControlActionType.Command).Single());
            Assert.Empty(scenes.GetActionNames(DeviceControlActionType.Adjustment));

            // Queued rather than applied at once, so the result is awaited through the event with
            // a timeout.
            plugin.EnqueueAdjustment(adjustment, null, 3);
            Assert.True(values.TryTake(out var changed, 5000));
            Assert.Equal(mixer.AdjustmentName, changed.ActionName);
            Assert.True(plugin.TryGetAdjustmentValueProxy(mixer.AdjustmentName, "master", out var value));
            // The volume starts at 0, so 0 + 3 gives "3 %".
            Assert.Equal("3 %", value);
            // A change without a parameter tells the host that every parameter of the dial changed.
            plugin.EnqueueAdjustment(new ActionString(plugin.Name, mixer.AdjustmentName, null), null, 1);
            Assert.True(values.TryTake(out changed, 5000));
            Assert.True(changed.AffectsAllParameters);

            plugin.EnqueueCommand(new ActionString(plugin.Name, mixer.CommandName, "mute"), null);
            Assert.True(pagesChanged.TryTake(out var pageChanged, 5000));
            Assert.Equal(typeof(MixerPage).FullName, pageChanged.PageName);
            // A display name is produced even for "all", which the page never lists.
            Assert.Equal("Mute all", plugin.GetActionDisplayName(new ActionString(plugin.Name, mixer.CommandName, "all")));
        }
    }
}
