namespace Zalbevan.Tests
{
    using System;

    /// <summary>
    /// A plugin whose modes, layouts and actions come from its PluginConfiguration.xml, and whose
    /// default layouts come from PluginConfiguration2.xml and PluginConfiguration3.xml.
    /// </summary>
    public class ConfiguredPlugin : Plugin
    {
        // The host asks for a mode by name; a submode brings its parent mode with it.
        public override Boolean SetCurrentMode(String modeName)
        {
            var mode = this.GetModeOrSubMode(modeName);
            if (mode == null)
            {
                return false;
            }

            this.OnModeChanged(mode.ParentName == null ? mode : this.GetMode(mode.ParentName), mode.ParentName == null ? null : mode);
            return true;
        }
    }
}
