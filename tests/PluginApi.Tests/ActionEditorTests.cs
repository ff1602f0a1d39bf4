namespace Zalbevan.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// No members of its own: the test still expects Volume and Balance among its actions, so they
    /// are found without being listed here.
    /// </summary>
    public class EditorPlugin : Plugin
    {
    }

    // A command as a plugin author writes it: a slider, a key, a text box, a list box and a hidden
    // control.
    public class VolumeCommand : ActionEditorCommand
    {
        /// <summary>
        /// Read by the test after queued commands have run; shared across instances, so entries
        /// from earlier runs stay.
        /// </summary>
        public static readonly List<String> Runs = new List<String>();

        public VolumeCommand()
        {
            this.Name = "Volume";
            this.DisplayName = "Volume";
            this.ActionEditor.AddControlEx(new ActionEditorSlider("level", "Level"));
            this.ActionEditor.AddControlEx(new ActionEditorKeyboardKey("key", "Key"));
            // AddControlEx hands back the control it took, so settings such as the placeholder can
            // be chained.
            this.ActionEditor.AddControlEx(new ActionEditorTextbox("note", "Note")).SetPlaceholder("Optional");
            this.ActionEditor.AddControlEx(new ActionEditorListbox("side", "Side"));
            this.ActionEditor.AddControlEx(new ActionEditorHidden("summary"));
            // One item, selected; the test checks both the name and the display name of that
            // single item.
            this.ActionEditor.ListboxItemsRequested += (s, e) =>
            {
                e.AddItem("left", "Left", null);
                e.SetSelectedItemName("left");
            };
            // Writes "control=value" into the hidden control, e.g. "level=7" after the level
            // changes; the test reads this back.
            this.ActionEditor.ControlValueChanged += (s, e) => e.ActionEditorState["summary"] = $"{e.ControlName}={e.ActionEditorState[e.ControlName]}";
        }

        protected override String GetCommandDisplayName(ActionEditorActionParameters actionParameters) => $"Volume {actionParameters["level"]}";

        /// <summary>
        /// The size comes from the host: the test asks for Width60 and expects a 50 pixel wide
        /// image.
        /// </summary>
        protected override BitmapImage GetCommandImage(ActionEditorActionParameters actionParameters, Int32 imageWidth, Int32 imageHeight)
        {
            using (var builder = new BitmapBuilder(imageWidth, imageHeight))
            {
                return builder.ToImage();
            }
        }

        protected override Boolean RunCommand(ActionEditorActionParameters actionParameters)
        {
            // Commands run on the plugin's queue, not the caller's thread, so adds are locked.
            lock (Runs)
            {
                Runs.Add(actionParameters["level"]);
            }
            return true;
        }
    }

    public class BalanceAdjustment : ActionEditorAdjustment
    {
        public Int32 Value;

        /// <summary>
        /// The test runs this action under its reset name, which ends in RunCommand below.
        /// </summary>
        public BalanceAdjustment() : base(true)
        {
            this.Name = "Balance";
            this.DisplayName = "Balance";
            this.ActionEditor.AddControlEx(new ActionEditorNumericUpDown("step", "Step"));
        }

        protected override String GetAdjustmentDisplayName(ActionEditorActionParameters actionParameters) => $"Balance x{actionParameters["step"]}";

        protected override Boolean ApplyAdjustment(ActionEditorActionParameters actionParameters, Int32 diff)
        {
            // Each step moves by diff times "step": 3 steps of 2 give 6. A missing or non-numeric
            // "step" throws in Int32.Parse.
            this.Value += diff * Int32.Parse(actionParameters["step"]);
            this.AdjustmentValueChanged();
            return true;
        }

        /// <summary>
        /// Reached through the reset action name; sets Value back to 0.
        /// </summary>
        protected override Boolean RunCommand(ActionEditorActionParameters actionParameters)
        {
            this.Value = 0;
            return true;
        }
    }

    public class ActionEditorTests
    {
        [Fact]
        public void HostEditsAndRunsActionEditorActions()
        {
            var plugin = PluginHost.Load(new EditorPlugin());
            Assert.Contains(plugin.GetActions(), a => a.Name == "Volume" && a.HasActionEditor);
            Assert.True(plugin.TryGetActionEditorAction("Volume", out var volume));
            var controls = (IEnumerable<ActionEditorControlBase>)PluginHost.Call(volume.ActionEditor, "GetControls");
            // Control types come back in the order the constructor added them.
            Assert.Equal(new[] { ActionEditorControlType.Slider, ActionEditorControlType.KeyboardKey, ActionEditorControlType.Textbox, ActionEditorControlType.Listbox, ActionEditorControlType.Hidden }, controls.Select(c => c.Type).ToArray());

            // The host starts the editor, asks for list box items and sets a value.
            var state = new ActionEditorState { ["level"] = "7" };
            // The host's calls are made by name, with the saved value level = 7 in the state.
            PluginHost.Call(volume.ActionEditor, "InvokeActionEditorStartedEvent", state);
            var items = (ActionEditorListboxItemsRequestedEventArgs)PluginHost.Call(volume.ActionEditor, "InvokeListboxItemsRequestedEvent", state, "side");
            Assert.Equal(("left", "Left"), (items.SelectedItemName, items.Items.Single().DisplayName));
            PluginHost.Call(volume.ActionEditor, "InvokeControlValueChangedEvent", state, "level");
            Assert.Equal("level=7", state["summary"]);
            String changedList = null;
            plugin.ActionEditorListboxItemsChanged += (s, e) => changedList = e.ControlName;
            volume.ActionEditor.ListboxItemsChanged("side");
            Assert.Equal("side", changedList);

            // Names, images and the command itself, for the values the editor saved.
            var parameters = new ActionEditorActionParameters(state);
            // The display name is built from the saved parameters: "Volume " plus level 7.
            Assert.True(plugin.ActionEditorCommands.TryGetCommandDisplayName("Volume", parameters, out var displayName));
            Assert.Equal("Volume 7", displayName);
            Assert.True(plugin.ActionEditorCommands.TryGetCommandImage("Volume", parameters, PluginImageSize.Width60, out var image));
            Assert.Equal(50, image.Width);
            // Commands run later on the queue, so the test waits up to 5 seconds for the run.
            plugin.EnqueueCommand(new ActionString(plugin.Name, "Volume", null), parameters);
            Assert.True(SpinWait.SpinUntil(() => VolumeCommand.Runs.Contains("7"), 5000));

            // The adjustment turns, reports its value change and resets through its reset command.
            var changed = new List<String>();
            plugin.AdjustmentValueChanged += (s, e) => { lock (changed) changed.Add(e.ActionName); };
            Assert.True(plugin.TryGetActionEditorAction("Balance", out var action));
            var balance = (BalanceAdjustment)action;
            var step = new ActionEditorActionParameters(new Dictionary<String, String> { ["step"] = "2" });
            // Three steps with step 2 should end at Value 6.
            plugin.EnqueueAdjustment(new ActionString(plugin.Name, "Balance", null), step, 3);
            Assert.True(SpinWait.SpinUntil(() => balance.Value == 6, 5000));
            Assert.True(SpinWait.SpinUntil(() => { lock (changed) return changed.Contains("Balance"); }, 5000));
            Assert.True(plugin.ActionEditorAdjustments.TryGetAdjustmentDisplayName("Balance", step, out var balanceName));
            Assert.Equal("Balance x2", balanceName);
            plugin.EnqueueCommand(new ActionString(plugin.Name, PluginAction.GetResetActionName("Balance"), null), step);
            Assert.True(SpinWait.SpinUntil(() => balance.Value == 0, 5000));

            plugin.TryUnload();
        }

        [Fact]
        public void EqualParametersMergeQueuedAdjustmentSteps()
        {
            using (var queue = new PluginAdjustmentQueue("test", () => { }))
            {
                var actionString = new ActionString("Editor", "Balance", null);
                // Parameters that differ only in key case are taken as equal, so the first two
                // merge: 3 + -1 = 2.
                queue.EnqueueOrUpdate(actionString, new ActionEditorActionParameters { ["step"] = "2" }, 3);
                queue.EnqueueOrUpdate(actionString, new ActionEditorActionParameters { ["STEP"] = "2" }, -1);
                // A different value starts its own entry, queued after the merged one.
                queue.EnqueueOrUpdate(actionString, new ActionEditorActionParameters { ["step"] = "5" }, 1);

                Assert.True(queue.TryDequeue(out _, out _, out var diff));
                Assert.Equal(2, diff);
                Assert.True(queue.TryDequeue(out _, out var parameters, out _));
                Assert.Equal("5", parameters["step"]);
            }
        }

        [Fact]
        public void EditorRejectsDuplicateAndLateControls()
        {
            var editor = new ActionEditor();
            editor.AddControlEx(new ActionEditorLabel("info", "Info"));
            // Control names clash regardless of case: "INFO" repeats "info".
            Assert.Throws<InvalidOperationException>(() => editor.AddControlEx(new ActionEditorSeparator("INFO")));

            var plugin = PluginHost.Load(new EditorPlugin());
            plugin.TryGetActionEditorAction("Volume", out var volume);
            // Once the plugin is loaded its editors take no more controls.
            Assert.Throws<InvalidOperationException>(() => volume.ActionEditor.AddControlEx(new ActionEditorSeparator("line")));
            plugin.TryUnload();
        }
    }
}
