/*
 * Abstract base for events from one device control: adds a control id and a modifier value to what
 * DeviceEvent keeps.
 */
namespace Zalbevan
{
    using System;

    [Serializable]
    public abstract class DeviceControlEvent : DeviceEvent
    {
        public Int32 ControlId { get; }

        public Int32 ModifierIds { get; }

        public DeviceControlEvent(Int64 timeStamp, DeviceType deviceType, String deviceId, Int32 controlId, Int32 modifierIds)
            : base(timeStamp, deviceType, deviceId)
        {
            this.ControlId = controlId;
            this.ModifierIds = modifierIds;
        }
    }
}
