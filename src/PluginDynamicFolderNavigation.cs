namespace Zalbevan
{
    public enum PluginDynamicFolderNavigation
    {
        /// <summary>
        /// None is zero, so a default value means no navigation.
        /// </summary>
        None = 0,
        ButtonArea,
    }
}
