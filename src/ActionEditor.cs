/*
 * Holds the editor controls for one action and carries editor events in both directions. Controls
 * are registered through AddControlEx until Initialize seals the set and stores the action name
 * and the callback sink; Terminate clears all three. The internal Invoke methods raise the public
 * events with args built from the given ActionEditorState, logging a warning when no handler is
 * attached. ListboxItemsChanged and InvalidateControls go the other way, forwarding to the sink
 * under the stored action name.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;

    public class ActionEditor
    {
        /// <summary>
        /// Created on the first AddControlEx call, so it stays null while no control has been
        /// added.
        /// </summary>
        private ActionEditorControlCollection _actionEditorControls = null;
        private String _actionName = null;
        private IActionEditorActionEvents _actionEditorActionEvents = null;

        /// <summary>
        /// Yields null, not an empty sequence, when no control was ever added.
        /// </summary>
        internal IEnumerable<ActionEditorControlBase> GetControls()
            => _actionEditorControls?.GetControls();

        internal void Initialize(String actionName, IActionEditorActionEvents actionEditorActionEvents)
        {
            // Sealing happens before the null check, so the control set is frozen even when this
            // call throws.
            _controlsSealed = true;

            _actionName = actionName;
            // The sink is required here because ListboxItemsChanged and InvalidateControls call it
            // without a check.
            _actionEditorActionEvents = actionEditorActionEvents ?? throw new ArgumentNullException(nameof(actionEditorActionEvents));
        }

        internal void Terminate()
        {
            // Clears the controls but leaves _controlsSealed true, so AddControlEx keeps throwing
            // after termination.
            _actionEditorControls?.Clear();
            _actionName = null;
            _actionEditorActionEvents = null;
        }

        /// <summary>
        /// Drops the typed value that AddControlEx returns.
        /// </summary>
        [Obsolete(message: "Use AddControlEx method instead")]
        public void AddControl<T>(ActionEditorControl<T> parameterControl)
            where T : ActionEditorControl<T>
            => this.AddControlEx(parameterControl);

        /// <summary>
        /// Returns the control as its concrete type T so a setter such as SetBehavior or
        /// SetPlaceholder can be chained onto the call.
        /// </summary>
        public T AddControlEx<T>(ActionEditorControl<T> parameterControl)
            where T : ActionEditorControl<T>
        {
            // True once Initialize has run.
            if (_controlsSealed)
            {
                throw new InvalidOperationException("Action editor controls can be added only in action constructor");
            }

            parameterControl.CheckNullArgument(nameof(parameterControl));

            if (_actionEditorControls == null)
            {
                _actionEditorControls = new ActionEditorControlCollection();
            }

            // The collection's lookup decides whether two names match, and a match is rejected.
            if (_actionEditorControls.TryGetValue(parameterControl.Name, out var existingParameter))
            {
                throw new InvalidOperationException($"Action editor control with name '{parameterControl.Name}' already exists");
            }

            _actionEditorControls.Add(parameterControl);

            return parameterControl as T;
        }

        /// <summary>
        /// Needs Initialize to have run first, because that is where the sink and action name are
        /// set.
        /// </summary>
        public void ListboxItemsChanged(String controlName)
            => _actionEditorActionEvents.ListboxItemsChanged(_actionName, controlName);

        public void InvalidateControls()
            => _actionEditorActionEvents.InvalidateControls(_actionName);

        /// <summary>
        /// Returns true whether or not a handler ran; the warning only records that the event went
        /// unheard.
        /// </summary>
        internal Boolean InvokeActionEditorStartedEvent(ActionEditorState actionEditorState)
        {
            if (this.Started == null)
            {
                Tracer.Warning("'Started' event is not subscribed to");
            }
            else
            {
                var eventArgs = new ActionEditorStartedEventArgs(actionEditorState);
                this.Started?.Invoke(this, eventArgs);
            }

            return true;
        }

        public event EventHandler<ActionEditorStartedEventArgs> Started;

        internal Boolean InvokeActionEditorFinishedEvent(Boolean isCanceled)
        {
            if (this.Finished == null)
            {
                Tracer.Warning("'Finished' event is not subscribed to");
            }
            else
            {
                var eventArgs = new ActionEditorFinishedEventArgs(isCanceled);
                this.Finished?.Invoke(this, eventArgs);
            }

            return true;
        }

        public event EventHandler<ActionEditorFinishedEventArgs> Finished;

        internal Boolean InvokeControlValueChangedEvent(ActionEditorState actionEditorState, String controlName)
        {
            if (this.ControlValueChanged == null)
            {
                Tracer.Warning("'ControlValueChanged' event is not subscribed to");
            }
            else
            {
                var eventArgs = new ActionEditorControlValueChangedEventArgs(actionEditorState, controlName);
                this.ControlValueChanged?.Invoke(this, eventArgs);
            }

            return true;
        }

        public event EventHandler<ActionEditorControlValueChangedEventArgs> ControlValueChanged;

        /// <summary>
        /// Unlike the other Invoke methods this returns the args, so the caller reads the Items and
        /// SelectedItemName that handlers filled in; with no handler the list comes back empty.
        /// </summary>
        internal ActionEditorListboxItemsRequestedEventArgs InvokeListboxItemsRequestedEvent(ActionEditorState actionEditorState, String controlName)
        {
            var eventArgs = new ActionEditorListboxItemsRequestedEventArgs(actionEditorState, controlName);

            if (this.ListboxItemsRequested == null)
            {
                Tracer.Warning("'ListboxItemsRequested' event is not subscribed to");
            }
            else
            {
                this.ListboxItemsRequested?.Invoke(this, eventArgs);
            }

            return eventArgs;
        }

        public event EventHandler<ActionEditorListboxItemsRequestedEventArgs> ListboxItemsRequested;

        internal Boolean InvokeControlsStateRequestedEvent(ActionEditorState actionEditorState)
        {
            if (this.ControlsStateRequested == null)
            {
                Tracer.Warning("'ControlsInvalidated' event is not subscribed to");
            }
            else
            {
                var eventArgs = new ActionEditorControlsStateRequestedEventArgs(actionEditorState);
                this.ControlsStateRequested?.Invoke(this, eventArgs);
            }

            return true;
        }

        public event EventHandler<ActionEditorControlsStateRequestedEventArgs> ControlsStateRequested;

        /// <summary>
        /// Set by Initialize and never reset; AddControlEx checks it.
        /// </summary>
        private Boolean _controlsSealed = false;
    }
}
