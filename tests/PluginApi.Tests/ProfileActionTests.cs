namespace Zalbevan.Tests
{
    using System.Linq;
    using Xunit;

    // Plugin author's code: a profile action whose parameter is picked from a tree of playlists.
    public class PlaylistCommand : PluginDynamicCommand
    {
        public PlaylistCommand()
            : base("Play playlist", "Starts a playlist", "Music")
        {
            // A profile action is kept out of the actions offered to controls (see the test
            // below).
            this.MakeProfileAction("tree");
        }

        protected override PluginProfileActionData GetProfileActionData()
        {
            // Levels name the tree depths from the top: Folder, then Playlist.
            var tree = new PluginProfileActionTree("Select playlist");
            tree.AddLevel("Folder");
            tree.AddLevel("Playlist");
            var rock = tree.Root.AddNode("Rock");
            // The first argument becomes the item's ActionParameter. The description is optional,
            // as the Jazz item shows.
            rock.AddItem("rock/80s", "Eighties", "Rock of the 80s");
            tree.Root.AddNode("Jazz").AddItem("jazz/cool", "Cool jazz");
            return tree;
        }
    }

    public class ProfileActionTests
    {
        [Fact]
        public void HostGetsProfileActionTree()
        {
            var plugin = PluginHost.Load(new TestPlugin());
            // Dynamic actions are named by their type's full name.
            var name = typeof(PlaylistCommand).FullName;
            Assert.True(plugin.GetAction(name).IsProfileAction);
            Assert.DoesNotContain(plugin.GetAvailableActionsForControl(plugin.Modes[0], DeviceControlType.Button, null, DeviceType.All), a => a.Name == name);

            Assert.True(plugin.TryGetProfileActionData(name, out var data));
            var tree = Assert.IsType<PluginProfileActionTree>(data);
            Assert.Equal(PluginProfileActionItemType.Tree, tree.ItemType);
            Assert.Equal(new[] { "Folder", "Playlist" }, tree.Levels.Select(l => l.DisplayName));
            var rock = Assert.IsType<PluginProfileActionTreeNode>(tree.Root.Items[0]);
            var item = Assert.IsType<PluginProfileActionTreeItem>(rock.Items.Single());
            Assert.Equal("rock/80s", item.ActionParameter);
            Assert.Equal(PluginProfileActionItemType.TreeItem, item.ItemType);
            // An unknown action name reports false instead of throwing.
            Assert.False(plugin.TryGetProfileActionData("Unknown", out _));
        }
    }
}
