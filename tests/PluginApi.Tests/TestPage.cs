namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Dynamic pages are found among the public types of the plugin's assembly.
    /// </summary>
    public class TestPage : PluginDynamicButtonPage
    {
        public TestPage()
            : base("Test page", "Pages")
        {
        }

        protected override IEnumerable<String> GetActions(DeviceControlActionType controlActionType) => Array.Empty<String>();
    }
}
