/*
 * True when the event's ModifierIds is above zero. A null event makes the lifted comparison false.
 */
namespace Zalbevan.Devices.Zalbevan2Devices
{
    using System;

    public static class Zalbevan2DeviceEventExtensions
    {
        public static Boolean IsFnPressed(this DeviceControlEvent deviceControlEvent)
            => deviceControlEvent?.ModifierIds > 0;
    }
}
