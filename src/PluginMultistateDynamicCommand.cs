namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The dynamic twin of MultistateActionEditorCommand: a command with named states. The host
    /// passes the state in the action string and asks for that state's name and image.
    /// </summary>
    public abstract class PluginMultistateDynamicCommand : PluginDynamicCommand
    {
        public IReadOnlyList<PluginMultistateDynamicCommandState> States => this._states;
        //
        private readonly List<PluginMultistateDynamicCommandState> _states = new List<PluginMultistateDynamicCommandState>();
        //
        protected PluginMultistateDynamicCommand(DeviceType supportedDevices = DeviceType.All)
           : base(supportedDevices)
        { }
        protected PluginMultistateDynamicCommand(string displayName, string description, string groupName, DeviceType supportedDevices = DeviceType.All)
           : base(displayName, description, groupName, supportedDevices)
        { }
        //
        /// <summary>
        /// Names are compared without regard to case, as in MultistateActionEditorCommand.
        /// </summary>
        protected string AddState(string name, string displayName, string description)
        {
            if (this._states.Any(s => s.Name.EqualsNoCase(name)))
            {
                throw new ArgumentException($"Action state with '{name}' name already exists", nameof(name));
            }
            this._states.Add(new PluginMultistateDynamicCommandState(name, displayName, description));
            return name;
        }
        //
        /// <summary>
        /// False for an unknown state, so the caller falls back to the stateless name.
        /// </summary>
        public bool TryGetCommandDisplayName(string actionParameter, string stateName, PluginImageSize imageSize, out string displayName)
        {
            displayName = null;
            return this.TryGetStateIndex(stateName, out var stateIndex) && this.TryCallSafe(() => this.GetCommandDisplayName(actionParameter, stateIndex, imageSize), nameof(this.GetCommandDisplayName), out displayName);
        }
        protected virtual string GetCommandDisplayName(string actionParameter, int stateIndex, PluginImageSize imageSize) => this._states[stateIndex].DisplayName;
        //
        public bool TryGetCommandImage(string actionParameter, string stateName, PluginImageSize imageSize, out BitmapImage image)
        {
            image = null;
            return this.TryGetStateIndex(stateName, out var stateIndex) && this.TryCallSafe(() => this.GetCommandImage(actionParameter, stateIndex, imageSize), nameof(this.GetCommandImage), out image);
        }
        protected virtual BitmapImage GetCommandImage(string actionParameter, int stateIndex, PluginImageSize imageSize) => null;
        //
        private bool TryGetStateIndex(string stateName, out int stateIndex) => this._states.TryGetIndexOf(s => s.Name.EqualsNoCase(stateName), out stateIndex);
    }
}
