/*
 * Helper checks on a PluginAction: a null test, a dynamic folder test by name prefix, and access
 * to the state list of the two multistate command kinds.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    public static class PluginActionExtensions
    {
        public static Boolean IsValid(this PluginAction pluginAction) => pluginAction != null;

        /// <summary>
        /// A null action is never a dynamic folder action; otherwise its Name must begin with one
        /// of the two prefixes.
        /// </summary>
        public static Boolean IsDynamicFolderAction(this PluginAction pluginAction) =>
           IsValid(pluginAction) && (
                pluginAction.Name.StartsWithExactly("DynamicFolderCommand#") || pluginAction.Name.StartsWithExactly("DynamicFolderAdjustment#"));

        public static Boolean IsMultiStateAction(this PluginAction pluginAction) =>
            IsValid(pluginAction) && (
                pluginAction is PluginMultistateDynamicCommand ||
                pluginAction is MultistateActionEditorCommand);

        /// <summary>
        /// Returns null for null input and for any action that is neither multistate kind.
        /// </summary>
        public static IReadOnlyList<PluginMultistateDynamicCommandState> GetStates(this PluginAction pluginAction)
        {
            if (pluginAction is PluginMultistateDynamicCommand multistateDynamicCommand)
            {
                return multistateDynamicCommand.States;
            }

            if (pluginAction is MultistateActionEditorCommand multistateEditorCommand)
            {
                return multistateEditorCommand.States;
            }

            return null;
        }
    }
}
