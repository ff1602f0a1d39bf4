/*
 * Immutable pair of a sound device's display name and identifier. The constructor's deviceName
 * becomes DisplayName.
 */
namespace Zalbevan
{
    using System;

    public class SoundDeviceInfo
    {
        public SoundDeviceInfo(String deviceName, String deviceIdentifier)
        {
            DisplayName = deviceName;
            DeviceIdentifier = deviceIdentifier;
        }

        public String DisplayName { get; }
        public String DeviceIdentifier { get; }
    }
}
