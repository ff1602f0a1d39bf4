namespace Zalbevan
{
    using System;
    
    /// <summary>
    /// A level in the action tree.
    /// </summary>
    public class PluginProfileActionTreeLevel : PluginProfileActionItem
    {
        /// <summary>
        /// Internal, so only this assembly creates levels; description may stay null.
        /// </summary>
        internal PluginProfileActionTreeLevel(String displayName, String description = null)
            : base(PluginProfileActionItemType.TreeLevel, displayName, description) { }
    }
}
