namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Xunit;

    // Plugin author's code: a lamp switch edited per lamp in the action editor.
    public class LampSwitchCommand : MultistateActionEditorCommand
    {
        public LampSwitchCommand()
        {
            this.Name = "LampSwitch";
            this.DisplayName = "Lamp";
            // The first state added is the one every parameter set starts in.
            this.AddState("Off", "Lamp off", null);
            this.AddState("On", "Lamp on", null);
        }

        protected override Boolean RunCommand(ActionEditorActionParameters actionParameters)
        {
            // The state is kept per set of action parameters, so toggling one lamp leaves the
            // others unchanged.
            this.ToggleCurrentState(actionParameters);
            return true;
        }
    }

    // Plugin author's code: a mute command whose state the host keeps in the action string.
    public class MuteCommand : PluginMultistateDynamicCommand
    {
        public MuteCommand()
            : base("Mute", "Mutes the audio", "Audio")
        {
            this.AddState("on", "Muted", null);
            this.AddState("off", "Unmuted", null);
        }

        protected override BitmapImage GetCommandImage(String actionParameter, Int32 stateIndex, PluginImageSize imageSize)
        {
            // Only state 0 has an image; null for other states makes the image request fail.
            if (stateIndex != 0)
            {
                return null;
            }

            using (var bitmapBuilder = new BitmapBuilder(imageSize))
            {
                // An empty image of the requested size is enough for the test.
                return bitmapBuilder.ToImage();
            }
        }
    }

    // Plugin author's code: a fan with three speeds.
    public class FanCommand : MultistateActionEditorCommand
    {
        public FanCommand()
        {
            // States added without a name are named "state" plus a four-digit index, so "High" is
            // "state0002".
            this.AddState("Low", null);
            this.AddState("Mid", null);
            this.AddState("High", null);
        }

        /// <summary>
        /// Any negative step goes down one state; zero or a positive step goes up one.
        /// </summary>
        public Int32 Step(ActionEditorActionParameters actionParameters, Int32 step)
            => step < 0 ? this.DecrementCurrentState(actionParameters) : this.IncrementCurrentState(actionParameters);

        /// <summary>
        /// Toggling needs exactly two states; with three it throws InvalidOperationException.
        /// </summary>
        public Int32 Toggle(ActionEditorActionParameters actionParameters) => this.ToggleCurrentState(actionParameters);

        /// <summary>
        /// State names are compared regardless of case, so "STATE0001" collides with the generated
        /// "state0001" and throws ArgumentException.
        /// </summary>
        public String Add(String name) => this.AddState(name, name, null);
    }

    public class MultistateCommandTests
    {
        /// <summary>
        /// Each distinct "lamp" value is its own parameter set with its own state.
        /// </summary>
        private static ActionEditorActionParameters Lamp(String name) => new ActionEditorActionParameters(new Dictionary<String, String> { ["lamp"] = name });

        [Fact]
        public void HostTogglesEditorCommandStatePerParameterSet()
        {
            var plugin = PluginHost.Load(new TestPlugin());
            var images = new BlockingCollection<ActionStateChangedEventArgs>();
            plugin.ActionImageChanged += (s, e) => images.Add(e);
            var commands = plugin.ActionEditorCommands;
            Assert.True(commands.TryGetAction("LampSwitch", out var action));
            Assert.True(action.IsMultiStateAction());

            plugin.EnqueueCommand(new ActionString(plugin.Name, "LampSwitch", null), Lamp("hall"));
            // The command runs from the queue, so the image change event is awaited before the
            // state is read.
            Assert.True(images.TryTake(out _, 5000));

            var lamp = (MultistateActionEditorCommand)action;
            Assert.True(lamp.TryGetCurrentStateName(Lamp("hall"), out var state));
            Assert.Equal("On", state);
            // A parameter set never run reports the first state, "Off".
            Assert.True(lamp.TryGetCurrentStateName(Lamp("desk"), out state));
            Assert.Equal("Off", state);
            Assert.True(commands.TryGetCommandDisplayName("LampSwitch", Lamp("hall"), out var displayName));
            Assert.Equal("Lamp on", displayName);
            // An explicit state name overrides the current state.
            Assert.True(commands.TryGetCommandDisplayName("LampSwitch", Lamp("hall"), "Off", out displayName));
            Assert.Equal("Lamp off", displayName);
        }

        [Fact]
        public void HostAsksDynamicCommandForStateNamesAndImages()
        {
            var plugin = PluginHost.Load(new TestPlugin());
            var name = typeof(MuteCommand).FullName;
            Assert.Equal(new[] { "on", "off" }, plugin.GetAction(name).GetStates().Select(s => s.Name));

            // A "$" action string carries the state name as its last part, matched regardless of
            // case, so "OFF" finds "off".
            Assert.True(plugin.TryGetActionDisplayNameProxy(new ActionString("$" + CombinedString.GetString(plugin.Name, name, "", "OFF")), PluginImageSize.Width90, out var displayName));
            Assert.Equal("Unmuted", displayName);
            // An unknown state falls back to the command's own name.
            Assert.True(plugin.TryGetActionDisplayNameProxy(new ActionString("$" + CombinedString.GetString(plugin.Name, name, "", "loud")), PluginImageSize.Width90, out displayName));
            Assert.Equal("Mute", displayName);
            Assert.True(plugin.TryGetActionImageProxy(new ActionString("$" + CombinedString.GetString(plugin.Name, name, "", "on")), PluginImageSize.Width90, out _));
            Assert.False(plugin.TryGetActionImageProxy(new ActionString("$" + CombinedString.GetString(plugin.Name, name, "", "off")), PluginImageSize.Width90, out _));
        }

        [Fact]
        public void EditorStatesWrapAndToggleNeedsTwoStates()
        {
            Assert.True(PluginHost.Load(new TestPlugin()).ActionEditorCommands.TryGetAction(typeof(FanCommand).FullName, out var action));
            var fan = (FanCommand)action;
            var hall = Lamp("hall");
            Assert.Equal("state0002", fan.States[2].Name);
            // States wrap: stepping down from state 0 gives the last state, 2, and stepping up
            // from 2 gives 0.
            Assert.Equal(2, fan.Step(hall, -1));
            Assert.Equal(0, fan.Step(hall, 1));
            Assert.Throws<InvalidOperationException>(() => fan.Toggle(hall));
            Assert.Throws<ArgumentException>(() => fan.Add("STATE0001"));
        }
    }
}
