/*
 * Function-key page saved under "square_page" with twelve items in each set.
 */
namespace Zalbevan
{
	public class PluginLayout2SquarePage : PluginLayout2FnPage
	{
		public PluginLayout2SquarePage(PluginConfiguration2 pluginCollection) : base("square_page", 12, pluginCollection)
		{
		}
	}
}
