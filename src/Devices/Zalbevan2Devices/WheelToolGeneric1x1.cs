/*
 * A one-button wheel tool in which the whole surface is button 0. When its single action is an
 * adjustment rather than a command, that action also becomes the tool's Adjustment, and a click
 * resets it instead of running it. A double click always resets. The image shows the action's icon
 * centred, or the Adjustment's icon when the slot has no action.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    public class WheelToolGeneric1x1 : WheelToolGeneric
    {
        private Boolean _actionIsAdjustment;

        public WheelToolGeneric1x1()
            : base("One Button", "Buttons", 1)
        {
        }

        protected override void UpdateActions()
        {
            base.UpdateActions();
            // A null action counts as a command through "?? true". The flag is therefore set only
            // for exactly one non-null action whose IsCommand is false.
            this._actionIsAdjustment = this.Actions?.Length == 1 && !(this.Actions[0]?.IsCommand ?? true);
            if (this._actionIsAdjustment)
            {
                this.Adjustment = this.Actions[0];
            }
        }

        protected override Int32 GetButtonIndex(Int32 x, Int32 y)
        {
            // There is only one button, so every touch position maps to index 0.
            return 0;
        }

        protected override void OnButtonDoubleClick(Int32 index)
        {
            this.ExecuteResetAction();
        }

        protected override void OnButtonClick(Int32 index)
        {
            if (this._actionIsAdjustment)
            {
                this.ExecuteResetAction();
            }
            else
            {
                base.OnButtonClick(index);
            }
        }

        protected override BitmapImage CreateDemoImage()
            => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolGeneric1x1.png");

        protected override BitmapImage CreateImage()
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                bitmapBuilder.TranslateToCenter();
                bitmapBuilder.Clear(BitmapColor.Black);

                // Centered image
                var name = this.Actions[0]?.ActionString;
                // When the slot holds no action, the current Adjustment's icon is drawn instead.
                if (ActionString.IsNoAction(name))
                {
                    name = this.Adjustment?.ActionString;
                }
                if (!ActionString.IsNoAction(name))
                {
                    using (var actionImage = this.GetActionImage(name, PluginImageSize.Width90))
                    {
                        // After TranslateToCenter, drawing the 90-pixel icon at (-45, -45) centres
                        // it on the wheel.
                        bitmapBuilder.DrawImage(actionImage, -45, -45);
                    }
                }
                return bitmapBuilder.ToImage();
            }
        }
    }
}
