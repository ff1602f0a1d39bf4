/*
 * Base data for a device event: time stamp, device type and device id, all fixed in the
 * constructor.
 */
namespace Zalbevan
{
    using System;

    [Serializable]
    public abstract class DeviceEvent
    {
        public Int64 TimeStamp { get; }

        public DeviceType DeviceType { get; }

        public String DeviceId { get; }

        public DeviceEvent(Int64 timeStamp, DeviceType deviceType, String deviceId)
        {
            // A zero or negative stamp becomes the current local time in ticks.
            this.TimeStamp = timeStamp <= 0 ? DateTime.Now.Ticks : timeStamp;
            this.DeviceType = deviceType;
            this.DeviceId = deviceId;
        }
    }
}
