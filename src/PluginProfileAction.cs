/*
 * Models the data a plugin offers for profile actions as a tree. A PluginProfileActionTree holds a
 * list of level descriptors and an unnamed root node. Each node keeps an ordered list of items,
 * which are either child nodes or leaf items that carry an action parameter. The node and leaf
 * constructors are internal, so callers build the tree with AddNode and AddItem starting from
 * Root.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    public abstract class PluginProfileActionItem
    {
        public PluginProfileActionItemType ItemType { get; }
        public String DisplayName { get; }
        public String Description { get; }

        public PluginProfileActionItem(PluginProfileActionItemType itemType, String displayName, String description)
        {
            this.ItemType = itemType;
            this.DisplayName = displayName;
            this.Description = description;
        }
    }

    public abstract class PluginProfileActionData : PluginProfileActionItem
    {
        public PluginProfileActionData(PluginProfileActionItemType itemType, String displayName, String description)
            : base(itemType, displayName, description)
        { }
    }

    public class PluginProfileActionTree : PluginProfileActionData
    {
        public List<PluginProfileActionTreeLevel> Levels { get; } = new List<PluginProfileActionTreeLevel>();

        /// <summary>
        /// The root has a null display name and a null description.
        /// </summary>
        public PluginProfileActionTreeNode Root { get; } = new PluginProfileActionTreeNode(null, null);

        public PluginProfileActionTree(String displayName, String description = null)
            : base(PluginProfileActionItemType.Tree, displayName, description)
        { }

        /// <summary>
        /// Levels are appended in call order. The shown code does not link a level to the depth of
        /// any node.
        /// </summary>
        public void AddLevel(String displayName, String description = null) => this.Levels.Add(new PluginProfileActionTreeLevel(displayName, description));
    }

    public class PluginProfileActionTreeNode : PluginProfileActionItem
    {
        public List<PluginProfileActionItem> Items { get; } = new List<PluginProfileActionItem>();

        internal PluginProfileActionTreeNode(String displayName, String description = null)
            : base(PluginProfileActionItemType.TreeNode, displayName, description)
        { }

        public PluginProfileActionTreeItem AddItem(String name, String displayName, String description = null)
        {
            // The name argument becomes the leaf's ActionParameter.
            var item = new PluginProfileActionTreeItem(name, displayName, description);
            this.Items.Add(item);
            return item;
        }

        public PluginProfileActionTreeNode AddNode(String displayName, String description = null)
        {
            // Returns the new child so the caller can keep adding items one level deeper.
            var child = new PluginProfileActionTreeNode(displayName, description);
            this.Items.Add(child);
            return child;
        }
    }

    public class PluginProfileActionTreeItem : PluginProfileActionItem
    {
        public String ActionParameter { get; }

        internal PluginProfileActionTreeItem(String actionParameter, String displayName, String description = null)
            : base(PluginProfileActionItemType.TreeItem, displayName, description)
        {
            this.ActionParameter = actionParameter;
        }
    }
}
