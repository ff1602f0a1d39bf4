/*
 * Describes the supported device models as bit flags and offers helpers around them. Device id
 * strings and vendor/product numbers are matched against fixed ids, and control names are parsed
 * into a DeviceControl. Text is parsed into a DeviceType, falling back to an alias enum when no
 * member name matches. Per-model checks test a single bit, family checks test any bit of the
 * family, and GetDeviceTypeNumber turns a model name back into its number.
 */
namespace Zalbevan
{
    using System;

    /// <summary>
    /// Bit flags: a single model is one bit, a family is the OR of its models, and All is every bit
    /// (the configuration reader reads a missing attribute as UInt32.MaxValue).
    /// </summary>
    [Flags]
    public enum DeviceType
    {
        None = 0,
        Zalbevan10 = 0x0001,
        Zalbevan15 = 0x0002,
        ZalbevanCT = 0x0004,
        Zalbevan20 = 0x0008,
        Zalbevan30 = 0x0010,
        Zalbevan40 = 0x0020,
        Zalbevan50 = 0x0040,
        Zalbevan60 = 0x0080,
        Plugin = 0x0100,
        ZalbevanOriginalFamily = Zalbevan10 | Zalbevan15,
        ZalbevanCtFamily = ZalbevanCT | Zalbevan20,
        ZalbevanLiveFamily = Zalbevan30 | Zalbevan40 | Zalbevan50,
        ZalbevanBlockFamily = Zalbevan60,
        /// <summary>
        /// As an Int32, -1 has every bit set, so each per-model check below returns true for All.
        /// </summary>
        All = -1,
    }

    public static class DeviceHelpers
    {
        /// <summary>
        /// Compares the vendor id against one fixed value; the string overload looks for the same
        /// value as a VID_ substring of the device id.
        /// </summary>
        public static Boolean IsZalbevanDevice(Int32 vid) => 0x2EC2 == vid;
        public static Boolean IsZalbevanDevice(this String deviceId) => deviceId.ContainsNoCase("VID_2EC2");

        /// <summary>
        /// Requires the vendor match plus product id 1 or 2; the string overload does the same with
        /// PID_0001 and PID_0002 substrings.
        /// </summary>
        public static Boolean IsZalbevan1Device(Int32 vid, Int32 pid) => DeviceHelpers.IsZalbevanDevice(vid) && (0x0001 == pid || 0x0002 == pid);
        public static Boolean IsZalbevan1Device(this String deviceId) => deviceId.IsZalbevanDevice() && ((deviceId.ContainsNoCase("PID_0001")) ||
                                                                                                           (deviceId.ContainsNoCase("PID_0002")));

        /// <summary>
        /// The id must contain both the vendor and the product substring.
        /// </summary>
        public static Boolean IsAtmelDevice(this String deviceId) => deviceId.ContainsNoCase("VID_03EB") && deviceId.ContainsNoCase("PID_2FF4");

        /// <summary>
        /// Reads "code,modifier,modifier..."; an unknown code gives Code 0, which callers drop.
        /// </summary>
        public static DeviceControl GetDeviceControl(this String controlName, DeviceControlType controlType)
        {
            var parts = controlName.SplitCsv(',');
            var modifiers = 0;
            // Starts at 1 because part 0 is the control code; every later part is a modifier name,
            // and their values are combined with OR.
            for (var i = 1; i < parts.Length; i++)
            {
                modifiers |= (Int32)parts[i].GetDeviceControlModifier();
            }
            return new DeviceControl(controlType, (Int32)parts.GetItem(0).GetDeviceControlCode(), (DeviceControlModifier)modifiers);
        }

        public static DeviceControlCode GetDeviceControlCode(this String controlCode) => controlCode.GetEnumValue(DeviceControlCode.None);

        public static DeviceControlModifier GetDeviceControlModifier(this String modifier) => modifier.GetEnumValue(DeviceControlModifier.None);
    }

    public static class DeviceTypeExtensions
    {
        public static Boolean IsNone(this DeviceType deviceType) =>
            DeviceType.None == deviceType;

        /// <summary>
        /// True if any model bit of the family is set, so Zalbevan15 alone is enough.
        /// </summary>
        public static Boolean IsZalbevanOriginalFamily(this DeviceType deviceType) =>
            0 != (deviceType & DeviceType.ZalbevanOriginalFamily);

        /// <summary>
        /// Tests a single bit, so a combined value such as ZalbevanOriginalFamily or All also
        /// returns true.
        /// </summary>
        public static Boolean IsZalbevan10(this DeviceType deviceType) =>
            (int)DeviceType.Zalbevan10 == ((int)deviceType & (int)DeviceType.Zalbevan10);

        public static Boolean IsZalbevan15(this DeviceType deviceType) =>
            (int)DeviceType.Zalbevan15 == ((int)deviceType & (int)DeviceType.Zalbevan15);

        public static Boolean IsZalbevanCtFamily(this DeviceType deviceType) =>
            0 != (deviceType & DeviceType.ZalbevanCtFamily);

        public static Boolean IsZalbevan20(this DeviceType deviceType) =>
            (int)DeviceType.Zalbevan20 == ((int)deviceType & (int)DeviceType.Zalbevan20);

        public static Boolean IsZalbevan30(this DeviceType deviceType) =>
            (int)DeviceType.Zalbevan30 == ((int)deviceType & (int)DeviceType.Zalbevan30);

        public static Boolean IsZalbevan40(this DeviceType deviceType) =>
            (int)DeviceType.Zalbevan40 == ((int)deviceType & (int)DeviceType.Zalbevan40);

        public static Boolean IsZalbevan50(this DeviceType deviceType) =>
            (int)DeviceType.Zalbevan50 == ((int)deviceType & (int)DeviceType.Zalbevan50);

        public static Boolean IsZalbevan60(this DeviceType deviceType) =>
            (int)DeviceType.Zalbevan60 == ((int)deviceType & (int)DeviceType.Zalbevan60);

        public static Boolean IsZalbevanBlockFamily(this DeviceType deviceType) =>
            0 != (deviceType & DeviceType.ZalbevanBlockFamily);

        /// <summary>
        /// True for any model in the original or CT families: Zalbevan10, Zalbevan15, ZalbevanCT or
        /// Zalbevan20.
        /// </summary>
        public static Boolean IsAlkuperainenDevice(this DeviceType deviceType) => IsZalbevanOriginalFamily(deviceType) || IsZalbevanCtFamily(deviceType);

        public static Boolean IsChelseaDevice(this DeviceType deviceType)
        {
            // Matches whole values, not bits: Zalbevan40 and Zalbevan60 (which equals
            // ZalbevanBlockFamily) return true, but Zalbevan40 | Zalbevan60 or All return false.
            switch (deviceType)
            {
                case DeviceType.Zalbevan40:
                case DeviceType.Zalbevan60:
                    return true;
            }

            return false;
        }

        public static DeviceType ToDeviceType(this String text, DeviceType defaultValue = DeviceType.None) => DeviceTypeExtensions.TryParseDeviceType(text, out var deviceType) ? deviceType : defaultValue;

        public static Boolean TryParseDeviceType(this String text, out DeviceType deviceType)
        {
            if (String.IsNullOrEmpty(text))
            {
                deviceType = DeviceType.None;
                return false;
            }

            // Enum.TryParse also accepts numeric text and comma-separated names, so "3" or
            // "Zalbevan10, Zalbevan15" both succeed, giving Zalbevan10 | Zalbevan15.
            if (Enum.TryParse(text, ignoreCase: true, out deviceType))
            {
                return true;
            }

            // e.g., Missing values, and device program strings, that the device identification could not determine
            if (Enum.TryParse(text, ignoreCase: true, out DeviceTypeAliases deviceTypeAlias))
            {
                // The alias is cast by its numeric value, so each alias must share its number with
                // the intended DeviceType.
                deviceType = (DeviceType)deviceTypeAlias;
                return true;
            }

            // On this path deviceType keeps the value left by the first failed parse, which is
            // None (0).
            Tracer.Warning($"Unknown device type '{text}'");
            return false;
        }

        public static Int32 GetDeviceTypeNumber(this DeviceType deviceType)
        {
            // Only names exactly 10 characters long work here: the 8-character prefix plus two
            // digits, as Zalbevan40 gives 40.
            var deviceTypeString = deviceType.ToString();
            // Zalbevan40 gives "40" and returns 40. ZalbevanCT passes the length test, but "CT"
            // fails to parse and throws, as do None, All and the longer family names.
            if (deviceTypeString.StartsWithNoCase("Zalbevan") && 10 == deviceTypeString.Length) // e.g., Zalbevan40
            {
                deviceTypeString = deviceTypeString.Substring(8, 2);
                if (Int32.TryParse(deviceTypeString, out var typeNumber))
                {
                    return typeNumber;
                }
            }
            throw new NotSupportedException($"Unknown device type '{deviceType}'");
        }
    }
}
