/*
 * Builds a four-button wheel tool rotated 45 degrees, with one slot on each side of the center,
 * chosen from the angle of the touch point.
 */
using System;

namespace Zalbevan.Devices.Zalbevan2Devices
{
    public class WheelToolGeneric2x2Cross : WheelToolGeneric2x2Common
    {
        public WheelToolGeneric2x2Cross() : base("Buttons 2x2 45°")
        { }


        public WheelToolGeneric2x2Cross(String templateDisplayName) : base(templateDisplayName)
        { }

        protected override Int32 GetButtonIndex(Int32 x, Int32 y)
        {
            // The arguments are swapped, so the angle is measured from straight down toward the
            // right. For example, (120, 230) gives 0 and slot 2, (230, 120) gives 90 and slot 1,
            // (120, 10) gives 180 and slot 0, and (10, 120) gives -90, then 270 and slot 3.
            var angle = Math.Atan2(x - 120, y - 120) * 180.0 / Math.PI;
            while (angle < 0)
            {
                angle += 360;
            }
            return angle < 45 ? 2 :
                   angle < 135 ? 1 :
                   angle < 225 ? 0 :
                   angle < 315 ? 3 : 2;
        }

        protected override BitmapImage CreateImage() => this.CreateImage(true);

        protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolGeneric2x2Cross.png");
    }
}
