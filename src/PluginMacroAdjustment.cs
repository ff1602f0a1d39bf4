/*
 * Macro adjustment holding four arrays of action items, for before, left, right and reset,
 * supplied by the caller. Name, grouping, operating system and modes go to the macro base class.
 */
namespace Zalbevan
{
    using System;
    using System.Diagnostics;

    [DebuggerDisplay("Macro A '{Value}' DisplayName '{DisplayName}' GroupName '{GroupName}' SuperGroupName '{SuperGroupName}'")]
    public class PluginMacroAdjustment : PluginMacroAction
    {
        public override String ToString() => "Macro A '" + this.Value + "' DisplayName '" + this.DisplayName + "' GroupName '" + this.GroupName + "' SuperGroupName '" + this.SuperGroupName + "'";

        public PluginActionItem[] ActionsBefore { get; }
        public PluginActionItem[] ActionsLeft { get; }
        public PluginActionItem[] ActionsRight { get; }
        public PluginActionItem[] ActionsReset { get; }

        public PluginMacroAdjustment(String name, String displayName, String groupName, String superGroupName,
            ZalbevanOperatingSystem supportedOs, String[] modeNames,
            PluginActionItem[] actionsBefore, PluginActionItem[] actionsLeft, PluginActionItem[] actionsRight, PluginActionItem[] actionsReset)

            : base(name, displayName, groupName, superGroupName, supportedOs, modeNames)
        {
            // Marks the macro as an adjustment, not a command.
            this.IsCommand = false;
            // The arrays are kept as given, not copied, so later changes made by the caller show
            // through.
            this.ActionsBefore = actionsBefore;
            this.ActionsLeft = actionsLeft;
            this.ActionsRight = actionsRight;
            this.ActionsReset = actionsReset;
        }
    }
}
