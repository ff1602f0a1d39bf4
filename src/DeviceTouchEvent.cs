/*
 * Predicates over touch and button event types, plus the touch event class. Each type-level check
 * compares against one enum member. The event-level overloads forward to those checks through a
 * null-conditional call, so a null event reads as false instead of throwing. Button checks also
 * group types: pressed covers press, long press and repeat, while a state change is only press or
 * release. IsValid rejects both null events and an Unknown event type.
 */
namespace Zalbevan
{
    using System;

    public static class DeviceTouchEventExtensions
    {
        public static Boolean IsPress(this DeviceTouchEventType deviceEventType) => DeviceTouchEventType.Press == deviceEventType;

        public static Boolean IsLongPress(this DeviceTouchEventType deviceEventType) => DeviceTouchEventType.LongPress == deviceEventType;

        public static Boolean IsTouchUp(this DeviceTouchEventType deviceEventType) => DeviceTouchEventType.TouchUp == deviceEventType;

        /// <summary>
        /// False for a null event as well as for an Unknown type; any other type counts as valid,
        /// even one without its own predicate.
        /// </summary>
        public static Boolean IsValid(this DeviceTouchEvent deviceEvent) => deviceEvent != null && DeviceTouchEventType.Unknown != deviceEvent.EventType;

        /// <summary>
        /// deviceEvent?.EventType.IsPress() is a bool? that is null for a null event, and comparing
        /// it with true turns that null into false.
        /// </summary>
        public static Boolean IsPress(this DeviceTouchEvent deviceEvent) => true == deviceEvent?.EventType.IsPress();

        public static Boolean IsLongPress(this DeviceTouchEvent deviceEvent) => true == deviceEvent?.EventType.IsLongPress();

        public static Boolean IsTouchUp(this DeviceTouchEvent deviceEvent) => true == deviceEvent?.EventType.IsTouchUp();
    }

    public static class DeviceButtonEventExtensions
    {
        public static Boolean IsPress(this DeviceButtonEventType deviceEventType) => DeviceButtonEventType.Press == deviceEventType;

        public static Boolean IsLongPress(this DeviceButtonEventType deviceEventType) => DeviceButtonEventType.LongPress == deviceEventType;

        public static Boolean IsRepeatPress(this DeviceButtonEventType deviceEventType) => DeviceButtonEventType.RepeatPress == deviceEventType;

        public static Boolean IsRelease(this DeviceButtonEventType deviceEventType) => DeviceButtonEventType.Release == deviceEventType;

        /// <summary>
        /// Example: Press, LongPress and RepeatPress give true; Release and Unknown give false.
        /// DeviceButtonEvent uses this to fill IsPressed.
        /// </summary>
        public static Boolean IsButtonPressed(this DeviceButtonEventType deviceEventType) => deviceEventType.IsPress() || deviceEventType.IsLongPress() || deviceEventType.IsRepeatPress();

        /// <summary>
        /// Only Press and Release count as a change; LongPress and RepeatPress return false here
        /// even though IsButtonPressed is true for them.
        /// </summary>
        public static Boolean DidButtonStateChange(this DeviceButtonEventType deviceEventType) => deviceEventType.IsPress() || deviceEventType.IsRelease();

        public static Boolean IsValid(this DeviceButtonEvent2 deviceEvent) => deviceEvent != null && DeviceButtonEventType.Unknown != deviceEvent.EventType;

        public static Boolean IsPress(this DeviceButtonEvent2 deviceEvent) => true == deviceEvent?.EventType.IsPress();

        public static Boolean IsLongPress(this DeviceButtonEvent2 deviceEvent) => true == deviceEvent?.EventType.IsLongPress();

        public static Boolean IsRepeatPress(this DeviceButtonEvent2 deviceEvent) => true == deviceEvent?.EventType.IsRepeatPress();

        public static Boolean IsRelease(this DeviceButtonEvent2 deviceEvent) => true == deviceEvent?.EventType.IsRelease();

        public static Boolean IsButtonPressed(this DeviceButtonEvent2 deviceEvent) => true == deviceEvent?.EventType.IsButtonPressed();

        public static Boolean DidButtonStateChange(this DeviceButtonEvent2 deviceEvent) => true == deviceEvent?.EventType.DidButtonStateChange();
    }

    [Serializable]
    public class DeviceTouchEvent : DeviceControlEvent
    {
        public DeviceTouchEventType EventType { get; }

        public Int32 FingerNumber { get; }

        public Int32 X { get; }

        public Int32 Y { get; }

        public Int32 DeltaX { get; }

        public Int32 DeltaY { get; }

        /// <summary>
        /// All values are stored as given with no validation; X, Y and the deltas are not checked
        /// against any touch area.
        /// </summary>
        public DeviceTouchEvent(Int64 timeStamp, DeviceType deviceType, String deviceId, Int32 controlId, Int32 modifierIds, DeviceTouchEventType eventType, Int32 fingerNumber, Int32 x, Int32 y, Int32 deltaX, Int32 deltaY)
            : base(timeStamp, deviceType, deviceId, controlId, modifierIds)
        {
            this.EventType = eventType;
            this.FingerNumber = fingerNumber;
            this.X = x;
            this.Y = y;
            this.DeltaX = deltaX;
            this.DeltaY = deltaY;
        }
    }
}
