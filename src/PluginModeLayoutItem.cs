/*
 * Holds one action, made of a name and a parameter, together with the device controls bound to it
 * by default and the other controls allowed for it. The control arrays are stored as passed in.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("ActionName '{ActionName}' ActionParameter '{ActionParameter}' DefaultControls '{DefaultControls.Length}' OtherControls '{OtherControls.Length}'")]
    public class PluginModeLayoutItem
    {
        public String ActionName { get; }
        public String ActionParameter { get; }

        public DeviceControl[] DefaultControls { get; }
        public DeviceControl[] OtherControls { get; }

        public PluginModeLayoutItem(String actionName, String actionParameter, DeviceControl[] defaultControls, DeviceControl[] otherControls)
        {
            this.ActionName = actionName;
            this.ActionParameter = actionParameter;

            this.DefaultControls = defaultControls;
            this.OtherControls = otherControls;
        }

        /// <summary>
        /// Compares the name only and ignores ActionParameter.
        /// </summary>
        public Boolean HasActionName(String actionName) => this.ActionName.EqualsNoCase(actionName);
    }
}
