/*
 * Function-key page saved under "round_page" with eight items in each set.
 */
namespace Zalbevan
{
	public class PluginLayout2RoundPage : PluginLayout2FnPage
	{
        public PluginLayout2RoundPage(PluginConfiguration2 pluginCollection) : base("round_page", 8, pluginCollection)
		{
		}
	}
}
