namespace Zalbevan
{
    public enum PluginProfileActionItemType
    {
        /// <summary>
        /// Tree is zero, so an unset value reads as Tree.
        /// </summary>
        Tree,
        TreeLevel,
        TreeNode,
        TreeItem,
    }
}
