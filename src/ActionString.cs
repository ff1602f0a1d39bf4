namespace Zalbevan
{
    using System;

    /// <summary>
    /// A full action string is "$" followed by plugin name, action name, parameter and state joined
    /// with CombinedString.Separator, for example "$Demo___Volume___Left". A string without the
    /// "$" has no plugin name and starts with the action name, as the "@None" of wheel pages.
    /// </summary>
    public class ActionString
    {
        private const String Prefix = "$";

        private const String NoActionName = "@None";

        /// <summary>
        /// "@None2" is the adjustment twin of "@None"; it has a reset command.
        /// </summary>
        private const String NoAdjustmentName = "@None2";

        public static String NoAction { get; } = ToString(NoActionName, null);

        public String PluginName { get; }

        public String ActionName { get; }

        public String ActionParameter { get; }

        public String ActionState { get; }

        public Boolean HasParameter => !String.IsNullOrEmpty(this.ActionParameter);

        public ActionString(String pluginName, String actionName, String actionParameter)
        {
            this.PluginName = pluginName;
            this.ActionName = actionName;
            this.ActionParameter = actionParameter;
        }

        public ActionString(String actionString)
        {
            if (actionString?.StartsWith(Prefix) == true)
            {
                var parts = new CombinedString(actionString.Substring(Prefix.Length));
                this.PluginName = parts.String1;
                this.ActionName = parts.String2;
                this.ActionParameter = parts.String3;
                this.ActionState = parts.String4;
            }
            else
            {
                var parts = new CombinedString(actionString);
                this.ActionName = parts.String1;
                this.ActionParameter = parts.String2;
            }
        }

        public static String ToString(String pluginName, String actionName, String actionParameter)
            => Prefix + CombinedString.GetString(pluginName, actionName, actionParameter);

        /// <summary>
        /// Names without a plugin are generic actions, such as "@MouseWheel".
        /// </summary>
        public static String ToString(String actionName, String actionParameter)
            => ToString(CommonStrings.GenericPluginName, actionName, actionParameter);

        public override String ToString()
            => Prefix + CombinedString.GetString(this.PluginName, this.ActionName, this.ActionParameter, this.ActionState);

        public static Boolean IsNoAction(String actionString) => new ActionString(actionString).IsNoAction();

        /// <summary>
        /// An empty action name counts as no action too, as the padding slots of wheel tools.
        /// </summary>
        public Boolean IsNoAction()
            => String.IsNullOrEmpty(this.ActionName) || this.ActionName.EqualsNoCase(NoActionName) || this.ActionName.EqualsNoCase(NoAdjustmentName);

        public Boolean IsNoActionReset() => this.ActionName.EqualsNoCase(PluginAction.GetResetActionName(NoAdjustmentName));

        /// <summary>
        /// The reset command of an adjustment keeps its plugin and parameter.
        /// </summary>
        public String ToResetString() => ToString(this.PluginName, PluginAction.GetResetActionName(this.ActionName), this.ActionParameter);

        /// <summary>
        /// Equal strings compare equal ignoring case, so queued adjustments of one action merge.
        /// </summary>
        public override Boolean Equals(Object obj) => obj is ActionString that && this.ToString().EqualsNoCase(that.ToString());

        public override Int32 GetHashCode() => StringExtensions.StringComparerNoCase.GetHashCode(this.ToString());
    }
}
