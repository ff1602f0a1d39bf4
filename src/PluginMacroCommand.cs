/*
 * Macro command that keeps one array of action items as given; name, grouping, operating system
 * and modes go to the macro base class.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("Macro C '{Value}' DisplayName '{DisplayName}' GroupName '{GroupName}' SuperGroupName '{SuperGroupName}'")]
    public class PluginMacroCommand : PluginMacroAction
    {
        public override String ToString() => "Macro C '" + this.Value + "' DisplayName '" + this.DisplayName + "' GroupName '" + this.GroupName + "' SuperGroupName '" + this.SuperGroupName + "'";

        public PluginActionItem[] Actions { get; }

        /// <summary>
        /// Unlike PluginMacroAdjustment, this constructor does not change IsCommand.
        /// </summary>
        public PluginMacroCommand(String name, String displayName, String groupName, String superGroupName,
            ZalbevanOperatingSystem supportedOs, String[] modeNames,
            PluginActionItem[] actions)

            : base(name, displayName, groupName, superGroupName, supportedOs, modeNames) =>
            this.Actions = actions;
    }
}
