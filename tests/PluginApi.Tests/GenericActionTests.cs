namespace Zalbevan.Tests
{
    using System;
    using System.Linq;
    using Xunit;

    public class GenericActionTests
    {
        /// <summary>
        /// The second link has no workspace or pages, and only "Home" is expected back from
        /// LinkActions.
        /// </summary>
        private const String MacrosAndLinks = @"<configuration pluginName=""Test"">
  <modes><mode name=""main"" /></modes>
  <macro_commands>
    <macro name=""Greet"" groupName=""Texts""><actions><action name=""@TypeText"" parameter=""hi"" /><action name=""@Sleep"" parameter=""50"" /></actions></macro>
  </macro_commands>
  <macro_adjustments>
    <macro name=""Zoom"" modes=""main""><actionsLeft><action name=""ZoomOut"" /></actionsLeft><actionsRight><action name=""ZoomIn"" /></actionsRight></macro>
  </macro_adjustments>
  <links><link name=""Home"" mode=""main"" workspace=""w"" touchPage=""t"" encoderPage=""e"" wheelPage=""h"" /><link name=""Broken"" mode=""main"" /></links>
</configuration>";

        [Fact]
        public void HostOffersGenericActionsWithParametersMacrosAndLinks()
        {
            var plugin = PluginHost.Load(new TestPlugin());
            var actions = plugin.GetAvailableActionsForControl(plugin.Modes[0], DeviceControlType.Button, null, DeviceType.All).Select(a => a.Name).ToArray();
            Assert.Contains("@Macro", actions);
            Assert.Contains("#DynamicFolder", actions);

            // "@Sleep" offers five preset delays; the parameter is in milliseconds, so "1000" is
            // shown as "Delay (1 s)".
            Assert.Equal(5, plugin.GetActionParameters("@Sleep").Length);
            Assert.Equal("Delay (1 s)", plugin.GetActionParameter("@Sleep", "1000").DisplayName);

            // Macros and links are read from the configuration and survive a save and reload.
            var configuration = new PluginConfiguration2();
            Assert.True(configuration.LoadXml(MacrosAndLinks));
            // Loading the written XML again checks that GetXmlString writes back everything
            // LoadXml reads.
            Assert.True(configuration.LoadXml(configuration.GetXmlString()));
            // Macro names are looked up regardless of case: "greet" finds "Greet".
            var greet = configuration.MacroCommands.GetParameter("greet");
            Assert.Equal(new[] { "@TypeText:hi", "@Sleep:50" }, greet.Actions.Select(a => a.Name + ":" + a.Parameter));
            var zoom = configuration.MacroAdjustments.GetParameter("Zoom");
            Assert.False(zoom.IsCommand);
            Assert.Equal("ZoomIn", zoom.ActionsRight.Single().Name);
            // Mode names match regardless of case, so "MAIN" matches the configured "main".
            Assert.True(zoom.HasMode("MAIN") && !zoom.HasMode("other"));
            Assert.Equal(new[] { "Home" }, configuration.LinkActions.GetParameters().Select(l => l.Value));
        }

        [Fact]
        public void DoubleActionFromTheConfigurationNamesItsCommands()
        {
            var plugin = PluginHost.Load(new ConfiguredPlugin());
            var nudge = Assert.IsType<PluginDoubleAction>(plugin.GetAction("Nudge"));
            Assert.False(nudge.IsCommand);
            Assert.Equal(("Move", "up", "Move", "down"), (nudge.CommandUp, nudge.ParameterUp, nudge.CommandDown, nudge.ParameterDown));
            // The shared command is also the reset, so the double gets a reset command.
            var reset = Assert.IsType<PluginDoubleAction>(plugin.GetAction("ResetNudge"));
            // The reset carries no parameter of its own.
            Assert.Equal(("Move", null), (reset.CommandReset, reset.ParameterReset));
        }

        [Fact]
        public void GenericParametersDoNotDependOnNameCase()
        {
            // Both spellings must give the same five parameters.
            Assert.Equal(5, GenericActions.GetActionParameters("@mouseclickright").Length);
            Assert.Equal(5, GenericActions.GetActionParameters("@MouseClickRight").Length);
        }
    }
}
