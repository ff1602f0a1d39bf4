/*
 * Builds a four-button wheel tool laid out in square quadrants, mapping touch points to slots and
 * drawing them through the shared 2x2 renderer.
 */
using System;

namespace Zalbevan.Devices.Zalbevan2Devices
{
    public class WheelToolGeneric2x2 : WheelToolGeneric2x2Common
    {
        public WheelToolGeneric2x2() : base("Buttons 2x2")
        { }

        public WheelToolGeneric2x2(String templateDisplayName) : base(templateDisplayName)
        { }

        /// <summary>
        /// Slots run clockwise from the top-left. For example, (200, 50) is top-right, so slot 1,
        /// and (50, 200) is bottom-left, so slot 3.
        /// </summary>
        protected override Int32 GetButtonIndex(Int32 x, Int32 y) => y < 120
            ? x < 120 ? 0 : 1
            : x < 120 ? 3 : 2;

        protected override BitmapImage CreateImage() => this.CreateImage(false);

        protected override BitmapImage CreateDemoImage() => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolGeneric2x2.png");
    }
}
