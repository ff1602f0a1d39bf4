/*
 * Encoder control event carrying a click count, stored exactly as given with no range or sign
 * check.
 */
namespace Zalbevan
{
    using System;

    [Serializable]
    public class DeviceEncoderEvent : DeviceControlEvent
    {
        public Int32 Clicks { get; }

        public DeviceEncoderEvent(Int64 timeStamp, DeviceType deviceType, String deviceId, Int32 controlId, Int32 modifierIds, Int32 clicks)
            : base(timeStamp, deviceType, deviceId, controlId, modifierIds)
        {
            this.Clicks = clicks;
        }
    }
}
