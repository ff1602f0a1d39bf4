/*
 * Provides the base for configurable wheel tools that bind one adjustment and a set number of
 * action slots to plugin actions kept as parameters. UpdateActions turns the parameter strings
 * into WheelToolGenericAction objects and runs on init, on start and after each parameter change,
 * so Adjustment and Actions are rebuilt from the current parameters. Plain encoder turns drive the
 * current adjustment, and turns with Fn pressed move it among the non-command slots. Taps and
 * double taps reach a slot through GetButtonIndex, which subclasses override. Subclasses do the
 * drawing from Actions and use GetArcColor to mark the adjustment.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalbevan.Devices.Zalbevan2Devices
{
    public abstract class WheelToolGeneric : WheelTool
    {
        public const String TemplateNamePrefix = "WheelToolGeneric";

        /// <summary>
        /// The Actions parameter holds every slot in one comma-separated string.
        /// </summary>
        public const String ActionsParameterName = "Actions";

        public const String AdjustmentParameterName = "Adjustment";

        public override Boolean IsConfigurable => true;

        /// <summary>
        /// This is the action that encoder turns are applied to. It is read from its own parameter
        /// and can later be replaced by one of the Actions entries.
        /// </summary>
        protected WheelToolGenericAction Adjustment { get; set; }

        protected WheelToolGenericAction[] Actions { get; set; }

        public Int32 NumberOfActions { get; private set; }

        /// <summary>
        /// Stroke width that subclasses pass to DrawArc.
        /// </summary>
        protected Int32 ArcWidth { get; } = 5;

        /// <summary>
        /// NumberOfActions is assigned before SetDefaultParameters is called, because that virtual
        /// call reaches overrides such as the Axes one, which read NumberOfActions before their own
        /// constructor body has run.
        /// </summary>
        public WheelToolGeneric(String templateDisplayName, String templateGroupName, Int32 numberOfActions) : base(templateDisplayName, templateGroupName)
        {
            this.NumberOfActions = numberOfActions;
            this.SetDefaultParameters(this._parameters);
        }

        public override void SetDefaultParameters(Dictionary<String, String> parameters)
        {
            parameters.Clear();
            var initialString = ActionString.NoAction;
            parameters.Add(AdjustmentParameterName, initialString);
            // With 4 slots this stores four copies of the no-action string joined by commas.
            // UpdateActions then builds the matching objects right away.
            parameters.Add(ActionsParameterName, this.NumberOfActions == 0 ? "" : String.Join(",", Enumerable.Repeat(initialString, this.NumberOfActions)));
            this.UpdateActions();
        }

        /// <summary>
        /// Matching ignores case. The adjustment is checked first, then each slot, and a null slot
        /// counts as no match.
        /// </summary>
        public Boolean HasAction(String actionName) =>
            (this.Adjustment?.ActionString?.EqualsNoCase(actionName) ?? false)
            || this.Actions.Any(a => a?.ActionString?.EqualsNoCase(actionName) ?? false);

        protected override void OnInit() => this.UpdateActions();

        protected override void OnStart() => this.UpdateActions();

        /// <summary>
        /// Rebuilds the action objects before redrawing, so the image reflects the edited
        /// parameter.
        /// </summary>
        protected override void OnParameterModified(String parameterName)
        {
            this.UpdateActions();
            this.Draw();
        }

        /// <summary>
        /// With Fn pressed, a turn selects another adjustment. Otherwise the clicks are applied to
        /// the current adjustment.
        /// </summary>
        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent)
        {

            if (deviceEncoderEvent.IsFnPressed())
            {
                // select a new Adjustment
                if (this.Adjustment != null)
                {
                    // Only non-command slots can become the adjustment. For example, with the
                    // adjustment at slot 1 and slots 2 and 3 as commands, a clockwise turn finds
                    // nothing ahead, and the wrap below then picks slot 0.
                    var adjustmentIndex = this.GetAdjustmentIndex();
                    var newAdjustmentIndex = -1;

                    // A negative click count is counter-clockwise. Zero is handled as clockwise.
                    if (deviceEncoderEvent.Clicks < 0) // CCW
                    {
                        for (var i = adjustmentIndex - 1; i >= 0; i--)
                        {
                            if (!this.Actions[i].IsCommand)
                            {
                                newAdjustmentIndex = i;
                                break;
                            }
                        }
                    }
                    else // CW
                    {
                        for (var i = adjustmentIndex + 1; i < this.Actions.Length; i++)
                        {
                            if (!this.Actions[i].IsCommand)
                            {
                                newAdjustmentIndex = i;
                                break;
                            }
                        }
                    }

                    // index out of range, wrap it
                    if (newAdjustmentIndex < 0)
                    {
                        if (deviceEncoderEvent.Clicks < 0) // CCW
                        {
                            for (var i = this.Actions.Length - 1; i > adjustmentIndex; i--)
                            {
                                if (!this.Actions[i].IsCommand)
                                {
                                    newAdjustmentIndex = i;
                                    break;
                                }
                            }
                        }
                        else // CW
                        {
                            for (var i = 0; i < adjustmentIndex; i++)
                            {
                                if (!this.Actions[i].IsCommand)
                                {
                                    newAdjustmentIndex = i;
                                    break;
                                }
                            }
                        }
                    }

                    // No redraw or vibration happens when no other adjustment was found.
                    if (newAdjustmentIndex >= 0)
                    {
                        this.Adjustment = this.Actions[newAdjustmentIndex];
                        this.Draw();
                        this.Vibrate(-1);
                    }
                }
            }
            else
            {
                if (this.Adjustment != null && !this.Adjustment.IsNone)
                {
                    // The signed click count is passed on as the value change.
                    this.ExecuteAction(this.Adjustment.ActionString, deviceEncoderEvent.Clicks);
                }
            }
        }

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            var x = deviceTouchEvent.X;
            var y = deviceTouchEvent.Y;

            if (DeviceTouchEventType.TouchDown == deviceTouchEvent.EventType)
            {
                var index = this.GetButtonIndex(x, y);
                // Vibration happens only for an index inside the slot range whose action is set.
                // The -1 from the base GetButtonIndex gives no feedback.
                if (index >= 0 && index < this.NumberOfActions && !(this.Actions[index]?.IsNone ?? true))
                {
                    this.Vibrate(-1); // on button down
                }
            }
            else if (DeviceTouchEventType.Tap == deviceTouchEvent.EventType)
            {
                var index = this.GetButtonIndex(x, y);
                this.OnButtonClick(index);
            }
            else if (DeviceTouchEventType.DoubleTap == deviceTouchEvent.EventType)
            {
                var index = this.GetButtonIndex(x, y);
                this.OnButtonDoubleClick(index);
            }
        }

        /// <summary>
        /// -1 means no slot was hit. The click and double-click handlers map it to the Adjustment.
        /// </summary>
        protected virtual Int32 GetButtonIndex(Int32 x, Int32 y) => -1;

        /// <summary>
        /// Empty or missing actions are ignored. Commands run at once with a change of 0. Any other
        /// action becomes the adjustment and is redrawn.
        /// </summary>
        protected virtual void OnButtonClick(Int32 index)
        {
            var action = index < 0 ? this.Adjustment : this.Actions[index];
            if (action?.IsNone ?? true)
            {
                // do nothing
            }
            else if (action.IsCommand)
            {
                this.ExecuteAction(action.ActionString, 0);
                this.Vibrate(-1); // on execute
            }
            else
            {
                this.Adjustment = action;
                this.Draw();
            }
        }

        /// <summary>
        /// Resets the touched slot, or the Adjustment for -1. ExecuteResetAction ignores commands.
        /// </summary>
        protected virtual void OnButtonDoubleClick(Int32 index) => this.ExecuteResetAction(index < 0 ? this.Adjustment : this.Actions[index]);

        protected virtual void UpdateActions()
        {
            this.Adjustment = this.GetAction(AdjustmentParameterName);
            this.Actions = this.GetActions(ActionsParameterName, this.NumberOfActions);
        }

        protected WheelToolGenericAction GetAction(String parameterName)
        {
            // When the parameter is absent, the fixed no-action string is used as the default.
            var actionString = this.GetParameter(parameterName, "@None");
            var action = this.CreateWheelToolGenericAction(actionString);
            return action;
        }

        /// <summary>
        /// Entries beyond the parsed list are padded with actions built from a null string, up to
        /// expectedCount. For example, "a,b" with expectedCount 4 gives four entries. A longer list
        /// is kept whole, not cut down.
        /// </summary>
        protected WheelToolGenericAction[] GetActions(String parameterName, Int32 expectedCount = -1)
        {
            var actions = new List<WheelToolGenericAction>();

            var actionsStrings = this.GetParameters(parameterName, -1 );
            foreach (var actionString in actionsStrings)
            {
                actions.Add(this.CreateWheelToolGenericAction(actionString));
            }

            for (var i = actions.Count; i < expectedCount; i++)
            {
                actions.Add(this.CreateWheelToolGenericAction(null));
            }

            return actions.ToArray();
        }

        #region Execute

        /// <summary>
        /// The plugin action looked up here decides IsCommand for the new object.
        /// </summary>
        private WheelToolGenericAction CreateWheelToolGenericAction(String actionString)
        {
            var pluginAction = this.GetPluginAction(actionString);
            var action = new WheelToolGenericAction(actionString, pluginAction);
            return action;
        }

        protected void ExecuteAction(WheelToolGenericAction action, Int32 valueDiff)
        {
            if (action != null && !action.IsNone)
            {
                this.ExecuteAction(action.ActionString, valueDiff);
            }
        }

        /// <summary>
        /// A null argument falls back to the current Adjustment. Only non-command actions get their
        /// reset command executed.
        /// </summary>
        protected void ExecuteResetAction(WheelToolGenericAction action = null)
        {
            if (action == null)
            {
                action = this.Adjustment;
            }

            if (action != null && !action.IsNone && !action.IsCommand)
            {
                this.ExecuteAction(action.GetResetCommandName(), 0);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Slots are compared by action string, ignoring case, so when two slots hold the same
        /// string, the first one counts as the adjustment.
        /// </summary>
        protected Int32 GetAdjustmentIndex() => this.Actions.IndexOf(a => a.IsSameAs(this.Adjustment));

        /// <summary>
        /// The arc is fully opaque for the current adjustment and drawn at alpha 128 for the other
        /// slots.
        /// </summary>
        protected BitmapColor GetArcColor(WheelToolGenericAction action) => new BitmapColor(0, 159, 227, action.IsSameAs(this.Adjustment) ? 255 : 128);

        #endregion

        /// <summary>
        /// Keeps the raw action string, its parsed form and the plugin action it resolves to.
        /// </summary>
        protected class WheelToolGenericAction
        {
            private readonly ActionString _actionString;

            private readonly PluginAction _pluginAction;

            public String ActionString { get; }
            
            public String PluginName => this._actionString.PluginName;

            public String ActionName => this._actionString.ActionName;

            public String ActionParameter => this._actionString.ActionParameter;

            /// <summary>
            /// When no plugin action is found, the action counts as a command. Such an action can
            /// never become the adjustment and gets no arc.
            /// </summary>
            public Boolean IsCommand => this._pluginAction?.IsCommand ?? true;
            
            public Boolean IsNone { get; }

            public WheelToolGenericAction(String actionString, PluginAction pluginAction)
            {
                this.ActionString = actionString;
                this._pluginAction = pluginAction;
                this._actionString = new ActionString(actionString);
                this.IsNone = this._actionString.IsNoAction();
            }

            /// <summary>
            /// Compares the raw strings, ignoring case. A null argument is never the same.
            /// </summary>
            public Boolean IsSameAs(WheelToolGenericAction that)
            {
                if (that != null && this.ActionString.EqualsNoCase(that.ActionString))
                {
                    return true;
                }
                return false;
            }

            public String GetResetCommandName() => this._actionString.ToResetString();
        }
    }
}
