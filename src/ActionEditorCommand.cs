namespace Zalbevan
{
    /// <summary>
    /// Represents an action editor action that runs as a command: when the user presses the button
    /// it is assigned to, the <see cref="ActionEditorAction.RunCommand"/> method is called.
    /// </summary>
    public abstract class ActionEditorCommand : ActionEditorAction
    {
        /// <inheritdoc cref="ActionEditorAction"/>
        /// <param name="supportedDevices">Specifies the <see cref="PluginAction"/>'s supported device types</param>
        public ActionEditorCommand(DeviceType supportedDevices = DeviceType.All) : base(true, false, supportedDevices)
        {
        }
    }
}
