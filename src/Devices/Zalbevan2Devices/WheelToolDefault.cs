/*
 * A wheel tool named "Default" whose image is read from an embedded PNG resource.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    public class WheelToolDefault : WheelTool
    {
        public WheelToolDefault()
            : base("Default", null)
        {
        }

        protected override BitmapImage CreateImage()
            => EmbeddedResources.ReadImage("Zalbevan.Zalbevan2Devices.WheelTools.WheelToolDefault.png");
    }
}
