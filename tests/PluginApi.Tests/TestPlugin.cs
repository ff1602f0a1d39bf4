namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Concurrent;

    /// <summary>
    /// The plugin of the hosting tests; its dynamic actions and page are found in this
    /// assembly when it loads, beside its one preference. Every handler reports to Calls.
    /// </summary>
    internal class TestPlugin : Plugin
    {
        /// <summary>
        /// Preferences can only be added before load, so the constructor adds this one.
        /// </summary>
        public TestPlugin() => this.PluginPreferences.Add(new PluginPreferenceAccount("account"));

        /// <summary>
        /// BlockingCollection lets tests wait for handlers that run on other threads.
        /// </summary>
        public BlockingCollection<String> Calls { get; } = new BlockingCollection<String>();

        public Int32 Level { get; set; }

        /// <summary>
        /// The "plugin" prefix tells plugin-level handling apart from the "command" and
        /// "adjustment" entries.
        /// </summary>
        public override void RunCommand(String commandName, String parameter) => this.Calls.Add($"plugin {commandName}");

        public override void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff) => this.Calls.Add($"plugin {adjustmentName} {diff}");
    }

    internal class TestApplication : ClientApplication
    {
        private readonly String _bundleName;

        public TestApplication(String bundleName) => this._bundleName = bundleName;

        protected override String GetBundleName() => this._bundleName;
    }

    internal class TestCommand : PluginDynamicCommand
    {
        public Boolean IsLoaded { get; private set; }

        public TestCommand()
        {
            this.DisplayName = "Switch";
            this.AddParameter("a", "Alpha", "Letters");
        }

        private TestPlugin TestPlugin => (TestPlugin)this.Plugin;

        /// <summary>
        /// IsLoaded is set true on load and false on unload.
        /// </summary>
        protected override Boolean OnLoad() => this.IsLoaded = true;

        protected override Boolean OnUnload() => this.IsLoaded = false;

        protected override void RunCommand(String actionParameter) => this.TestPlugin.Calls.Add($"command {actionParameter}");

        /// <summary>
        /// Shown as the localized "Switch" followed by the parameter, for example "Switch a".
        /// </summary>
        protected override String GetCommandDisplayName(String actionParameter, PluginImageSize imageSize) => this.Plugin.LocalizeString("Switch") + " " + actionParameter;

        protected override BitmapImage GetCommandImage(String actionParameter, PluginImageSize imageSize)
        {
            using (var bitmapBuilder = new BitmapBuilder(imageSize))
            {
                bitmapBuilder.Clear(BitmapColor.White);
                return bitmapBuilder.ToImage();
            }
        }
    }

    internal class TestAdjustment : PluginDynamicAdjustment
    {
        public TestAdjustment()
            : base("Level", "", "Levels", true)
        {
        }

        private TestPlugin TestPlugin => (TestPlugin)this.Plugin;

        protected override void ApplyAdjustment(String actionParameter, Int32 diff)
        {
            this.TestPlugin.Level += diff;
            this.TestPlugin.Calls.Add($"adjustment {diff}");
        }

        /// <summary>
        /// Here RunCommand resets the level to zero.
        /// </summary>
        protected override void RunCommand(String actionParameter)
        {
            this.TestPlugin.Level = 0;
            this.TestPlugin.Calls.Add("reset");
        }

        /// <summary>
        /// A level of 5 shows as "5%".
        /// </summary>
        protected override String GetAdjustmentValue(String actionParameter) => $"{this.TestPlugin.Level}%";

        protected override LibraryImage GetAdjustmentLibraryImage(String actionParameter) => new LibraryImage("level.png", "Test.zip");
    }
}
