/*
 * Holds an action that is built from separate up, down, and reset command/parameter pairs, all
 * stored as given. HasReset is derived for the base: it is true when either commandReset or
 * parameterReset is non-empty. For example, commandReset "" with parameterReset "x" gives true.
 * The two remaining base slots are null, and supported devices is always DeviceType.All.
 */
namespace Zalbevan
{
    using System.Diagnostics;

    [DebuggerDisplay("Name '{Name}' Group '{GroupName}' HasReset '{HasReset}'")]
    public class PluginDoubleAction : PluginAction
    {
        public override string ToString() => $"Name '{this.Name}' Group '{this.GroupName}' HasReset '{this.HasReset}'";
        //
        public string CommandUp { get; }
        public string ParameterUp { get; }
        public string CommandDown { get; }
        public string ParameterDown { get; }
        public string CommandReset { get; }
        public string ParameterReset { get; }
        //
        public PluginDoubleAction(bool isCommand, string name, string displayName, string description, string groupName, bool hasParameter, string commandUp, string parameterUp, string commandDown, string parameterDown, string commandReset, string parameterReset)
           : base(isCommand, name, displayName, description, groupName, hasParameter, !string.IsNullOrEmpty(commandReset) || !string.IsNullOrEmpty(parameterReset), null, null, DeviceType.All)
        {
            this.CommandUp = commandUp;
            this.ParameterUp = parameterUp;
            this.CommandDown = commandDown;
            this.ParameterDown = parameterDown;
            this.CommandReset = commandReset;
            this.ParameterReset = parameterReset;
        }
    }
}
