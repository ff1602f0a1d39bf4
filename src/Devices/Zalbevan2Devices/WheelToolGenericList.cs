/*
 * Builds a wheel tool that treats its Actions parameter as a scrollable list of adjustments, with
 * no fixed slot count. Vertical swipes move the current Adjustment up and down the list, double
 * tap resets it, and the image shows the current entry with up to two neighbors on each side.
 */
using System;

namespace Zalbevan.Devices.Zalbevan2Devices
{
    public class WheelToolGenericList : WheelToolGeneric
    {
        /// <summary>
        /// Zero slots means the list length comes only from the parameter, with no padding.
        /// </summary>
        public WheelToolGenericList() : base("Adjustments List", "Lists", 0)
        { }

        protected override void OnTouchEvent(DeviceTouchEvent deviceTouchEvent)
        {
            if (DeviceTouchEventType.VerticalSwipe == deviceTouchEvent.EventType)
            {
                // The index is -1 when the Adjustment is not in the list. An upward swipe then
                // moves to entry 0.
                var adjustmentIndex = this.GetAdjustmentIndex();
                // An upward swipe (negative DeltaY) moves to the next item. The index is clamped
                // with no wrap.
                var newAdjustmentIndex = adjustmentIndex + (deviceTouchEvent.DeltaY < 0 ? 1 : -1);
                newAdjustmentIndex = Math.Max(newAdjustmentIndex, 0);
                // Min is applied after Max, so an empty list gives -1, which is unchanged.
                newAdjustmentIndex = Math.Min(newAdjustmentIndex, this.Actions.Length - 1);
                if (newAdjustmentIndex != adjustmentIndex)
                {
                    this.Adjustment = this.Actions[newAdjustmentIndex];
                    this.Draw();
                    this.Vibrate(-1);
                }
            }
            else if (DeviceTouchEventType.DoubleTap == deviceTouchEvent.EventType)
            {
                // Passing null resets the current Adjustment.
                this.ExecuteResetAction(null);
            }
        }

        protected override BitmapImage CreateImage()
        {
            using (var bitmapBuilder = this.CreateBitmapBuilder())
            {
                void DrawItem(Int32 i, Int32 y, Int32 dy, Int32 fontSize, Int32 opacity)
                {
                    // Rows outside the list are skipped, so near the ends fewer neighbors are
                    // drawn.
                    if (i >= 0 && i < this.Actions.Length)
                    {
                        var actionDisplayName = this.GetActionDisplayName(this.Actions[i].ActionString, PluginImageSize.Width90) ?? "";
                        actionDisplayName = actionDisplayName.Replace(@"\n", " ");
                        bitmapBuilder.DrawText(actionDisplayName, 0, y, 240, dy, new BitmapColor(BitmapColor.White, opacity), fontSize, 13, 3);
                    }
                }

                bitmapBuilder.Clear(BitmapColor.Black);
                // The five rows are centered on the current entry. Font size and opacity fall with
                // distance: 28 and 255 at the center, 20 and 128 one step away, 16 and 64 two
                // steps away.
                var index = this.GetAdjustmentIndex();
                DrawItem(index - 2, 10, 40, 16, 64);
                DrawItem(index - 1, 50, 40, 20, 128);
                DrawItem(index    , 90, 60, 28, 255);
                DrawItem(index + 1, 150, 40, 20, 128);
                DrawItem(index + 2, 190, 40, 16, 64);
                return bitmapBuilder.ToImage();
            }
        }

        protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolGenericList.png");
    }
}
