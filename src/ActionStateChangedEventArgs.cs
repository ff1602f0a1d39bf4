namespace Zalbevan
{
    using System;

    /// <summary>
    /// Tells the host which action's image or adjustment value to fetch again; a null parameter
    /// with AffectsAllParameters means every parameter of the action.
    /// </summary>
    public class ActionStateChangedEventArgs : EventArgs
    {
        public String PluginName { get; }

        public String ActionName { get; }

        public String ActionParameter { get; }

        public Boolean AffectsAllParameters { get; }

        public ActionStateChangedEventArgs(String pluginName, String actionName, String actionParameter, Boolean affectsAllParameters)
        {
            this.PluginName = pluginName;
            this.ActionName = actionName;
            this.ActionParameter = actionParameter;
            this.AffectsAllParameters = affectsAllParameters;
        }
    }
}
