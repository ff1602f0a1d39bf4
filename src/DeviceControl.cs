namespace Zalbevan
{
    using System;

    /// <summary>
    /// A device control with its modifiers, as a layout names it. Equal when type, code and
    /// modifiers match, so a control read from a layout finds the one the device reports.
    /// </summary>
    public class DeviceControl
    {
        public DeviceControlType Type { get; }
        public Int32 Code { get; }
        public DeviceControlModifier Modifiers { get; }

        public DeviceControl(DeviceControlType type, Int32 code, DeviceControlModifier modifiers)
        {
            this.Type = type;
            this.Code = code;
            this.Modifiers = modifiers;
        }

        public override Boolean Equals(Object obj) => obj is DeviceControl that && (this.Type == that.Type) && (this.Code == that.Code) && (this.Modifiers == that.Modifiers);

        public override Int32 GetHashCode() => ((Int32)this.Type << 24) ^ (this.Code << 8) ^ (Int32)this.Modifiers;

        public static Boolean operator ==(DeviceControl x, DeviceControl y) => x?.Equals(y) ?? (y is null);

        public static Boolean operator !=(DeviceControl x, DeviceControl y) => !(x == y);
    }
}
