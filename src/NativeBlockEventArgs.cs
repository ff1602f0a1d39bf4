/*
 * Event argument hierarchy: the base holds a device id, the next level adds a control id, and
 * concrete classes represent adjustment started, changed and stopped. Only the three concrete
 * classes can be instantiated, and every value is fixed at construction.
 */
namespace Zalbevan
{
    using System;

    public abstract class NativeBlockEventArgs : EventArgs
    {
        public String DeviceId { get; }

        public NativeBlockEventArgs(String deviceId)
        {
            DeviceId = deviceId;
        }
    }

    public abstract class NativeBlockControlEventArgs : NativeBlockEventArgs
    {
        public Int32 ControlId { get; }

        public NativeBlockControlEventArgs(String deviceId, Int32 controlId)
            : base(deviceId)
        {
            ControlId = controlId;
        }
    }

    public class NativeBlockAdjustmentChangedEventArgs : NativeBlockControlEventArgs
    {
        /// <summary>
        /// Both values are stored exactly as passed to the constructor.
        /// </summary>
        public Int32 DX { get; }
        public Int32 DY { get; }

        public NativeBlockAdjustmentChangedEventArgs(String deviceId, Int32 controlId, Int32 dx, Int32 dy)
            : base(deviceId, controlId)
        {
            DX = dx;
            DY = dy;
        }
    }

    /// <summary>
    /// Started and stopped carry only the device and control ids, so their type alone tells the two
    /// events apart.
    /// </summary>
    public class NativeBlockAdjustmentStartedEventArgs : NativeBlockControlEventArgs
    {
        public NativeBlockAdjustmentStartedEventArgs(String deviceId, Int32 controlId)
            : base(deviceId, controlId)
        {
        }
    }

    public class NativeBlockAdjustmentStoppedEventArgs : NativeBlockControlEventArgs
    {
        public NativeBlockAdjustmentStoppedEventArgs(String deviceId, Int32 controlId)
            : base(deviceId, controlId)
        {
        }
    }
}
