/*
 * Gives an action editor command a list of named states and tracks which state is current for each
 * set of action parameters. States must be added with AddState before use. The current index is
 * keyed by the parameters' 64-bit hash and falls back to 0 when none is stored. SetCurrentState
 * wraps indexes past either end, stores and reports an image change only on a real change, and the
 * increment, decrement and toggle helpers all route through it. The sealed display-name and image
 * overrides resolve the current index and pass it to per-state virtual methods.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class MultistateActionEditorCommand : ActionEditorCommand
    {
        public IReadOnlyList<PluginMultistateDynamicCommandState> States => _states;

        private readonly List<PluginMultistateDynamicCommandState> _states = new List<PluginMultistateDynamicCommandState>();
        /// <summary>
        /// Maps the parameters' 64-bit hash to a state index; a missing entry reads as state 0, and
        /// parameter sets with equal hashes share one entry.
        /// </summary>
        private readonly Dictionary<UInt64, Int32> _currentStates = new Dictionary<UInt64, Int32>();

        public MultistateActionEditorCommand(DeviceType supportedDevices = DeviceType.All)
            : base(supportedDevices)
        {
        }

        public Boolean HasStates()
            => _states.Count > 0;

        /// <summary>
        /// The name comes from the count before adding, as four hex digits: the first state is
        /// 'state0000' and the eleventh is 'state000A'.
        /// </summary>
        protected String AddState(String displayName, String description)
            => this.AddState($"state{_states.Count:X04}", displayName, description);

        protected String AddState(String name, String displayName, String description)
        {
            // A name equal under EqualsNoCase to an existing one is rejected, including a
            // generated name that matches an explicit one.
            if (_states.Any(s => s.Name.EqualsNoCase(name)))
            {
                throw new ArgumentException($"Action state with '{name}' name already exists", nameof(name));
            }

            _states.Add(new PluginMultistateDynamicCommandState(name, displayName, description));
            return name;
        }

        protected Boolean TryGetState(String stateName, out PluginMultistateDynamicCommandState state)
        {
            state = _states.FirstOrDefault(s => s.Name.EqualsNoCase(stateName));
            return state != null;
        }

        protected Boolean TryGetStateIndex(String stateName, out Int32 stateIndex)
            => _states.TryGetIndexOf(s => s.Name.EqualsNoCase(stateName), out stateIndex);

        /// <summary>
        /// Throws first if there are no states or no parameters; returns null when TryGetValue
        /// finds no state at the resolved index.
        /// </summary>
        protected PluginMultistateDynamicCommandState GetCurrentState(ActionEditorActionParameters actionParameters)
        {
            this.CheckStates(actionParameters);

            return this.TryGetCurrentStateIndex(actionParameters, out var currentStateIndex) && _states.TryGetValue(currentStateIndex, out var currentState) ? currentState : null;
        }

        /// <summary>
        /// Succeeds whenever states exist and parameters are given, even with nothing stored, in
        /// which case the 0 fallback passed to GetValueSafe is returned; otherwise it yields -1 and
        /// false.
        /// </summary>
        public Boolean TryGetCurrentStateIndex(ActionEditorActionParameters actionParameters, out Int32 currentStateIndex)
        {
            if (this.HasStates() && actionParameters != null)
            {
                currentStateIndex = _currentStates.GetValueSafe(actionParameters.GetHashCode64(), 0);
                return true;
            }

            currentStateIndex = -1;
            return false;
        }

        public Boolean TryGetCurrentStateName(ActionEditorActionParameters actionParameters, out String currentStateName)
        {
            if (this.TryGetCurrentStateIndex(actionParameters, out var currentStateIndex) && _states.TryGetValue(currentStateIndex, out var currentState))
            {
                currentStateName = currentState.Name;
                return true;
            }

            currentStateName = null;
            return false;
        }

        /// <summary>
        /// With 3 states, index 3 becomes 0 and -1 becomes 2; any index past either end, such as 7
        /// or -5, also lands on 0 or 2, so this is not modular arithmetic.
        /// </summary>
        protected Int32 SetCurrentState(ActionEditorActionParameters actionParameters, Int32 newStateIndex)
        {
            this.CheckStates(actionParameters);

            if (newStateIndex >= _states.Count)
            {
                newStateIndex = 0;
            }
            else if (newStateIndex < 0)
            {
                newStateIndex = _states.Count - 1;
            }

            // After CheckStates this lookup always succeeds; storing only on a change skips a
            // redundant ActionImageChanged call, and the wrapped index is returned either way.
            if (this.TryGetCurrentStateIndex(actionParameters, out var currentStateIndex) && (currentStateIndex != newStateIndex))
            {
                _currentStates[actionParameters.GetHashCode64()] = newStateIndex;
                this.ActionImageChanged();
            }

            return newStateIndex;
        }

        protected Int32 IncrementCurrentState(ActionEditorActionParameters actionParameters)
            => this.IncrementCurrentState(actionParameters, 1);

        protected Int32 DecrementCurrentState(ActionEditorActionParameters actionParameters)
            => this.IncrementCurrentState(actionParameters, -1);

        /// <summary>
        /// Adds step to the current index and lets SetCurrentState wrap it, so decrementing from 0
        /// moves to the last state; returns -1 without throwing when states or parameters are
        /// missing.
        /// </summary>
        private Int32 IncrementCurrentState(ActionEditorActionParameters actionParameters, Int32 step)
            => this.TryGetCurrentStateIndex(actionParameters, out var currentStateIndex) ? this.SetCurrentState(actionParameters, currentStateIndex + step) : -1;

        /// <summary>
        /// Throws unless exactly two states exist; flips 0 to 1 and any other index to 0.
        /// </summary>
        protected Int32 ToggleCurrentState(ActionEditorActionParameters actionParameters)
        {
            this.CheckStates(actionParameters);

            if (_states.Count != 2)
            {
                throw new InvalidOperationException("Toggle command can be called only when there are 2 states defined");
            }

            return this.TryGetCurrentStateIndex(actionParameters, out var currentStateIndex) ? this.SetCurrentState(actionParameters, currentStateIndex == 0 ? 1 : 0) : -1;
        }


        /// <summary>
        /// Guard for GetCurrentState and the state-changing methods; the Try methods return false
        /// instead of throwing.
        /// </summary>
        private void CheckStates(ActionEditorActionParameters actionParameters)
        {
            if (_states.Count == 0)
            {
                throw new InvalidOperationException("You need to define states first with a 'AddState' method call");
            }
            if (actionParameters == null)
            {
                throw new InvalidOperationException("Action parameters are not set");
            }
        }

        /// <summary>
        /// Asks the per-state overload first and falls back to the state's DisplayName when it
        /// returns null; with no states or no parameters the result is null.
        /// </summary>
        protected sealed override String GetCommandDisplayName(ActionEditorActionParameters actionParameters)
        {
            if (this.TryGetCurrentStateIndex(actionParameters, out var currentStateIndex))
            {
                var displayName = this.GetCommandDisplayName(actionParameters, currentStateIndex);
                if (displayName == null)
                {
                    displayName = _states.TryGetValue(currentStateIndex, out var state) ? state?.DisplayName : null;
                }
                return displayName;
            }

            return null;
        }

        /// <summary>
        /// The default uses the stored DisplayName, or null when the index has no state.
        /// </summary>
        protected virtual String GetCommandDisplayName(ActionEditorActionParameters actionParameters, Int32 stateIndex)
            => _states.TryGetValue(stateIndex, out var state) ? state?.DisplayName : null;

        private String GetMultistateCommandDisplayName(ActionEditorActionParameters actionParameters, String stateName)
            => this.TryGetStateIndex(stateName, out var index) ? this.GetCommandDisplayName(actionParameters, index) : null;

        /// <summary>
        /// Returns null when there are no states or no parameters; otherwise the per-state overload
        /// supplies the image.
        /// </summary>
        protected sealed override BitmapImage GetCommandImage(ActionEditorActionParameters actionParameters, Int32 imageWidth, Int32 imageHeight)
            => this.TryGetCurrentStateIndex(actionParameters, out var currentStateIndex) ? this.GetCommandImage(actionParameters, currentStateIndex, imageWidth, imageHeight) : null;

        /// <summary>
        /// The default supplies no image for any state.
        /// </summary>
        protected virtual BitmapImage GetCommandImage(ActionEditorActionParameters actionParameters, Int32 stateIndex, Int32 imageWidth, Int32 imageHeight)
            => null;

        private BitmapImage GetMultistateCommandImage(ActionEditorActionParameters actionParameters, String stateName, Int32 imageWidth, Int32 imageHeight)
            => this.TryGetStateIndex(stateName, out var index) ? this.GetCommandImage(actionParameters, index, imageWidth, imageHeight) : null;
    }
}
