namespace Zalbevan
{
    using System;

    /// <summary>
    /// Plain settable metadata; nothing is validated when the values are set.
    /// </summary>
    public class PluginInfo
    {
        /// <summary>
        /// Valid plugin name - only letters and digits. Used for Plugin class inator and Assembly name.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// Original input string plugin name, it can have special chars. Used for localized folder, display name in profiles 
        /// and in top level All plugin actions Pages.
        /// </summary>
        public String OriginalName { get; set; }

        /// <summary>
        /// Name displayed in the user interface.
        /// </summary>
        public String DisplayName { get; set; }

        /// <summary>
        /// Short info about the plugin.
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        /// Plugin author.
        /// </summary>
        public String Author { get; set; }

        /// <summary>
        /// Copyright statement.
        /// </summary>
        public String Copyright { get; set; }

        /// <summary>
        /// Plugin version.
        /// </summary>
        public String Version { get; set; }

        /// <summary>
        /// URL address of the plugin homepage.
        /// </summary>
        public String Homepage { get; set; }

        /// <summary>
        /// Plugin icon with size of 16x16 pixels. May be null.
        /// </summary>
        public BitmapImage Icon16x16 { get; set; }

        /// <summary>
        /// Plugin icon with size of 32x32 pixels. May be null.
        /// </summary>
        public BitmapImage Icon32x32 { get; set; }

        /// <summary>
        /// Plugin icon with size of 48x48 pixels.
        /// </summary>
        public BitmapImage Icon48x48 { get; set; }

        /// <summary>
        /// Plugin icon with size of 256x256 pixels. May be null.
        /// </summary>
        public BitmapImage Icon256x256 { get; set; }

        /// <summary>
        /// Initializes instance of the PluginInfo class.
        /// </summary>
        public PluginInfo()
        {
        }

        /// <summary>
        /// Initializes instance of the PluginInfo class.
        /// </summary>
        /// <param name="name"> Plugin name. </param>
        /// <param name="displayName"> Plugin display name. </param>
        public PluginInfo(String name, String displayName)
        {
            this.Name = name;
            this.DisplayName = displayName;
        }

        /// <summary>
        /// Initializes instance of the PluginInfo class.
        /// </summary>
        /// <param name="name"> Plugin name. </param>
        /// <param name="displayName"> Plugin display name. </param>
        /// <param name="description"> Short info about the plugin. </param>
        /// <param name="author"> Plugin author. </param>
        /// <param name="copyright"> Copyright statement. </param>
        /// <param name="version"> Plugin version string. </param>
        /// <param name="homepage"> The URL address of the plugin home page. </param>
        public PluginInfo(String name, String displayName, String description, String author, String copyright, String version, String homepage)
            : this(name, displayName)
        {
            this.Description = description;
            this.Author = author;
            this.Copyright = copyright;
            this.Version = version;
            this.Homepage = homepage;
        }

        /// <summary>
        /// Initializes instance of the PluginInfo class.
        /// </summary>
        /// <param name="pluginInfo"> PluginInfo instance. </param>
        public PluginInfo(PluginInfo pluginInfo)
        {
            // Copying from null fails here before any field is read. OriginalName is not copied,
            // so it is null on the copy. The icon images are shared with the source instance, not
            // duplicated.
            pluginInfo.CheckNullArgument(nameof(pluginInfo));
            this.Name = pluginInfo.Name;
            this.DisplayName = pluginInfo.DisplayName;
            this.Description = pluginInfo.Description;
            this.Author = pluginInfo.Author;
            this.Copyright = pluginInfo.Copyright;
            this.Version = pluginInfo.Version;
            this.Homepage = pluginInfo.Homepage;
            this.Icon16x16 = pluginInfo.Icon16x16;
            this.Icon32x32 = pluginInfo.Icon32x32;
            this.Icon48x48 = pluginInfo.Icon48x48;
            this.Icon256x256 = pluginInfo.Icon256x256;
        }
    }
}
