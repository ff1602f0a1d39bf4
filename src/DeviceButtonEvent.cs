/*
 * Two forms of a button event: DeviceButtonEvent2 keeps the raw event type, and DeviceButtonEvent
 * flattens that type into pressed and long-press flags while copying every other field across
 * unchanged.
 */
namespace Zalbevan
{
    using System;

    [Serializable]
    public class DeviceButtonEvent2 : DeviceControlEvent
    {
        public DeviceButtonEventType EventType { get; }

        public int PressDuration { get; }

        public DeviceButtonEvent2(Int64 timeStamp, DeviceType deviceType, String deviceId, Int32 controlId, Int32 modifierIds, DeviceButtonEventType eventType, Int32 pressDuration)
            : base(timeStamp, deviceType, deviceId, controlId, modifierIds)
        {
            this.EventType = eventType;
            this.PressDuration = pressDuration;
        }
    }

    [Serializable]
    public class DeviceButtonEvent : DeviceControlEvent
    {
        public Boolean IsPressed { get; }

        public Boolean IsLongPress { get; }

        public Int32 PressDuration { get; }

        public DeviceButtonEvent(DeviceButtonEvent2 deviceButtonEvent2)
            : base(deviceButtonEvent2.TimeStamp, deviceButtonEvent2.DeviceType, deviceButtonEvent2.DeviceId, deviceButtonEvent2.ControlId, deviceButtonEvent2.ModifierIds)
        {
            // Press, LongPress and RepeatPress all count as pressed, so Release, Unknown or any
            // other type gives false.
            this.IsPressed = deviceButtonEvent2.EventType.IsButtonPressed();
            // True only for LongPress; a RepeatPress sets IsPressed but leaves this false.
            this.IsLongPress = deviceButtonEvent2.EventType.IsLongPress();
            this.PressDuration = deviceButtonEvent2.PressDuration;
        }
    }
}
