namespace Zalbevan
{
    using System;
    using System.Linq;

    /// <summary>
    /// Miscellaneous plugin extensions, helper methods.
    /// </summary>
    public static class PluginExtensions
    {
        /// <summary>
        /// Gets plugin mode with specified name.
        /// </summary>
        public static PluginMode ByName(this PluginMode[] modes, String name)
            => modes?.FirstOrDefault(m => m.HasName(name));

        /// <summary>
        /// Returns whether the plugin is supported on the device.
        /// </summary>
        public static Boolean IsDeviceSupported(this Plugin plugin, DeviceType deviceType)
            => plugin != null && (uint)deviceType == ((uint)plugin.SupportedDevices & (uint)deviceType);

        /// <summary>
        /// Localizes the provided string via plugin.Localization object.
        /// </summary>
        public static String LocalizeString(this Plugin plugin, String @string)
            => string.IsNullOrEmpty(@string) ? @string : plugin?.Localization != null ? plugin.Localization.GetString(@string) : @string;

        /// <summary>
        /// Writes separator to the log file.
        /// </summary>
        [Obsolete("This method is obsolete and will be removed in a future version")]
        public static Boolean WriteLine(this PluginLogFile pluginLogFile)
            => pluginLogFile?.Info("------------------------------------------------------------------------------") ?? false;

        /// <summary>
        /// Gets flat list of modes and submodes.
        /// </summary>
        public static PluginMode[] GetFlatModes(this Plugin plugin)
        {
            // Modes with sub modes add only their sub modes, never the parent. A null plugin gives
            // an empty array, but a null Modes array throws.
            var modes = new System.Collections.Generic.List<PluginMode>();
            if (plugin != null)
            {
                var allModes = plugin.Modes;
                foreach (var mode in allModes)
                {
                    if (mode.HasSubModes)
                    {
                        foreach (var subMode in mode.GetSubModes())
                        {
                            modes.Add(subMode);
                        }
                    }
                    else
                    {
                        modes.Add(mode);
                    }
                }
            }
            return modes.ToArray();
        }

        /// <summary>
        /// Returns whether the plugin has one mode without sub modes.
        /// </summary>
        public static Boolean HasOnlyOneMode(this Plugin plugin)
            => plugin != null && plugin.Modes.Length == 1 && !plugin.Modes[0].HasSubModes;
    }
}
