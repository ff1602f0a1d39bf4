/*
 * Builds a wheel tool that drives three adjustments at once. The encoder drives the Adjustment,
 * and touch drags drive two slots, one per axis, each scaled by its own ratio parameter. The
 * ratios are read again in UpdateActions whenever the base class rebuilds its actions. Double tap
 * resets all three, and the image shows the names of the two slots.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalbevan.Devices.Zalbevan2Devices
{
    public class WheelToolGenericAxes : WheelToolGeneric
    {
        protected Int32 AdjustmentRatio { get; set; }

        protected Int32[] ActionsRatio { get; set; }

        public WheelToolGenericAxes() : base("XYZ Axes", "Lists", 2) => this.LockOnStart = true;

        public override void SetDefaultParameters(Dictionary<String, String> parameters)
        {
            base.SetDefaultParameters(parameters);
            // Each ratio defaults to 1, which leaves deltas unchanged. At least one entry is
            // written even when there are no slots.
            parameters.Add("AdjustmentRatio", "1");
            parameters.Add("ActionsRatio", String.Join(",", Enumerable.Repeat("1", this.NumberOfActions > 0 ? this.NumberOfActions : 1)));
        }

        protected override void UpdateActions()
        {
            base.UpdateActions();

            // A missing or non-numeric ratio falls back to 1.
            this.AdjustmentRatio = Int32.TryParse(this.GetParameter("AdjustmentRatio"), out var value) ? value : 1;
            this.ActionsRatio = new Int32[this.NumberOfActions];
            var ratios = this.GetParameters("ActionsRatio", this.NumberOfActions);
            for (var i = 0; i < this.NumberOfActions; ++i)
            {
                this.ActionsRatio[i] = Int32.TryParse(ratios[i], out var ratio) ? ratio : 1;
            }
        }

        /// <summary>
        /// Unlike the base class, Fn gives no selection here. Every turn goes to the Adjustment,
        /// scaled by its ratio.
        /// </summary>
        protected override void OnEncoderEvent(DeviceEncoderEvent deviceEncoderEvent) => this.ExecuteAction(this.Adjustment, ApplyRatio(this.AdjustmentRatio, deviceEncoderEvent.Clicks));

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            if (DeviceTouchEventType.DoubleTap == deviceTouchEvent.EventType)
            {
                this.ExecuteResetAction(this.Adjustment);
                // Both drag slots are indexed directly, which relies on the two slots set up in
                // the constructor.
                this.ExecuteResetAction(this.Actions[0]);
                this.ExecuteResetAction(this.Actions[1]);
            }
            else if (DeviceTouchEventType.Move == deviceTouchEvent.EventType)
            {
                if (deviceTouchEvent.DeltaX != 0)
                {
                    // Horizontal movement drives slot 0. Vertical movement drives slot 1 with the
                    // sign flipped, so a negative DeltaY gives a positive change.
                    this.ExecuteActionRatio(0, deviceTouchEvent.DeltaX);
                }

                if (deviceTouchEvent.DeltaY != 0)
                {
                    this.ExecuteActionRatio(1, -deviceTouchEvent.DeltaY);
                }
            }
        }

        protected override BitmapImage CreateImage()
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                void DrawAction(Int32 i, Int32 y, Int32 dy, Int32 fontSize)
                {
                    var actionDisplayName = this.GetActionDisplayName(this.Actions[i].ActionString, PluginImageSize.Width90) ?? "";
                    actionDisplayName = actionDisplayName.Replace(@"\n", " ");
                    bitmapBuilder.DrawText(actionDisplayName, 0, y, 240, dy, BitmapColor.White, fontSize, 13, 3);
                }

                bitmapBuilder.Clear(BitmapColor.Black);
                // Slot 0's name is drawn in the upper band and slot 1's name in the lower band.
                DrawAction(0, 50, 40, 24);
                DrawAction(1, 150, 40, 24);
                return bitmapBuilder.ToImage();
            }
        }

        protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolGenericAxes.png");

        private void ExecuteActionRatio(Int32 index, Int32 delta) => this.ExecuteAction(this.Actions[index], ApplyRatio(this.ActionsRatio[index], delta));

        /// <summary>
        /// A ratio above 1 multiplies the delta and a ratio below -1 divides it, truncating toward
        /// zero. Ratios -1, 0 and 1 leave it unchanged. For example, ratio 3 turns 2 into 6, and
        /// ratio -4 turns 6 into 1 and 3 into 0.
        /// </summary>
        private static Int32 ApplyRatio(Int32 ratio, Int32 delta)
        {
            if (ratio > 1)
            {
                delta *= ratio;
            }
            else if (ratio < -1)
            {
                delta /= Math.Abs(ratio);
            }
            return delta;
        }
    }
}
