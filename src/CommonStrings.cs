/*
 * Holds shared name constants and small helpers that classify plugins by name. The default and
 * generic plugin checks compare a name through EqualsNoCase against GetDefaultPluginName or
 * GenericPluginName, and the default plugin name depends on Helpers.IsWindows.
 */
using System;
using JetBrains.Annotations;


namespace Zalbevan
{
    public static class CommonStrings
    {
        public static readonly String HomeModeName = "@HOME";
        public static readonly String DefaultModeName = "main";
        public static readonly String GenericPluginName = "@Generic";
        public static readonly String DefaultImageLibraryName = "Zalbevan.zip";
        public static readonly String DefaultPluginNameWin = "DefaultWin";
        public static readonly String DefaultPluginNameMac = "DefaultMac";
        public static readonly String ResetPrefix = "Reset ";
        public static readonly String EmptyGroupDisplayName = "___GROUP___";
        public static readonly String SubgroupSeparator = "###";
        public static readonly String ZalbevanProcessName = "Zalbevan2";
        public static readonly String ZalbevanBundleIdentifier = "com.zalbevan.Zalbevan2";
        public static readonly String DefaultProfileFileName = "DefaultProfile";

        private static readonly String _genericPluginName = $"${GenericPluginName}___";

        public static String GetDefaultPluginName() => Helpers.IsWindows() ? DefaultPluginNameWin : DefaultPluginNameMac;

        /// <summary>
        /// A null plugin passes a null name on to IsDefaultPluginName.
        /// </summary>
        public static Boolean IsDefaultPlugin([CanBeNull] this Plugin plugin) => IsDefaultPluginName(plugin?.Name);
        public static Boolean IsDefaultPluginName(String pluginName) => pluginName.EqualsNoCase(GetDefaultPluginName());

        public static Boolean IsGenericPlugin([CanBeNull] this Plugin plugin) => IsGenericPluginName(plugin?.Name);
        public static Boolean IsGenericPluginName(String pluginName) => pluginName.EqualsNoCase(GenericPluginName);

        public static String FixGenericPluginName(String text) => text.ReplaceExactly("$@generic___", _genericPluginName);

        public static String MakeApplicationName(String pluginName) => $"@_{pluginName}".ToLowerInvariant();
    }
}
