/*
 * Base for dynamic pages shown as button pages, with helpers that pack a page name and a plugin
 * name into one action parameter.
 */
namespace Zalbevan
{
    using System;

    public abstract class PluginDynamicButtonPage : PluginDynamicPageBase
    {
        public virtual bool HidePageButton => false;

        protected PluginDynamicButtonPage(String displayName, String groupName)
            : base(displayName, groupName)
        {
        }

        /// <summary>
        /// Joins the two with '/'; for example, page "Mixer" and plugin "Audio" give "Mixer/Audio".
        /// </summary>
        public static String MakeActionParameter(String dynamicPageName, String dynamicPagePluginName)
            => dynamicPageName + "/" + dynamicPagePluginName;
        public static String[] ParseActionParameter(String actionParamneter)
            => actionParamneter.SplitByFirst('/');
    }
}
