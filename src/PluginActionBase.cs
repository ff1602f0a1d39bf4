/*
 * Base for plugin actions that uses a self-referencing type parameter, so each Set method returns
 * the derived type T and calls can be chained. It holds an action's name, display texts and
 * grouping, plus the operating systems, devices and modes the action is limited to. The
 * Is...Supported checks test a requested value against those limits. Name and IsCommand are set
 * only by constructors or derived classes, while the limits can be changed later through the
 * setters.
 */
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public abstract class PluginActionBase<T>
        where T : PluginActionBase<T>
    {
        #region Properties

        public Boolean IsCommand { get; protected set; }

        public String Name { get; protected set; }

        public String DisplayName { get; set; }

        public String Description { get; set; }

        public String GroupName { get; set; } = "";

        public String SuperGroupName { get; set; } = "";

        public Boolean Localize { get; private set; } = true;

        public ZalbevanOperatingSystem SupportedOs { get; private set; } = ZalbevanOperatingSystem.All;

        public DeviceType SupportedDevices { get; private set; } = DeviceType.All;

        public Boolean IsHidden { get; private set; } = false;

        /// <summary>
        /// Yields null, not an empty sequence, when no modes were given; IsModeSupported treats
        /// that as every mode allowed.
        /// </summary>
        public IEnumerable<String> SupportedModes => this._supportedModes;
        private String[] _supportedModes;

        public String ResetDisplayName { get; set; }

        #endregion

        #region Constructors

        #region Plugin

        public PluginActionBase(Boolean isCommand, String name, String displayName, String description, String groupName)
        {
            this.IsCommand = isCommand;
            this.Name = name;
            this.DisplayName = displayName;
            this.Description = description;
            this.GroupName = groupName;
        }

        /// <summary>
        /// Stores the supportedModes array itself; null here means no mode restriction.
        /// </summary>
        public PluginActionBase(Boolean isCommand, String name, String displayName, String description, String groupName, String superGroupName, ZalbevanOperatingSystem supportedOs = ZalbevanOperatingSystem.All, String[] supportedModes = null)
            : this(isCommand, name, displayName, description, groupName)
        {
            this.SuperGroupName = superGroupName;
            this.SupportedOs = supportedOs;
            this._supportedModes = supportedModes;
        }

        #endregion

        #endregion

        #region Functions

        public Boolean HasName(String name)
            => this.Name.EqualsNoCase(name);

        /// <summary>
        /// A request of All always passes; otherwise every bit of the request must be in
        /// SupportedOs. With SupportedOs holding bits A and B, a request for A passes and a request
        /// for A and C fails.
        /// </summary>
        public Boolean IsOsSupported(ZalbevanOperatingSystem supportedOs)
            => ZalbevanOperatingSystem.All == supportedOs || (this.SupportedOs & supportedOs) == supportedOs;

        /// <summary>
        /// Same bit test as IsOsSupported, applied to SupportedDevices, which stays All unless
        /// SetSupportedDevices is called.
        /// </summary>
        public Boolean IsDeviceSupported(DeviceType deviceType)
            => DeviceType.All == deviceType || (this.SupportedDevices & deviceType) == deviceType;

        /// <summary>
        /// Passes when no mode is asked for or no list is set; otherwise the mode must be in the
        /// list, matched with ContainsNoCase.
        /// </summary>
        public Boolean IsModeSupported(String modeName)
            => String.IsNullOrEmpty(modeName) || this._supportedModes == null || this._supportedModes.ContainsNoCase(modeName);

        #endregion

        #region Setters

        public T SetDescription(String description)
        {
            this.Description = description;

            return this as T;
        }

        public T SetLocalize(Boolean localize)
        {
            this.Localize = localize;

            return this as T;
        }

        public T SetSupportedOs(ZalbevanOperatingSystem supportedOs)
        {
            this.SupportedOs = supportedOs;

            return this as T;
        }

        public T SetSupportedDevices(DeviceType supportedDevices)
        {
            this.SupportedDevices = supportedDevices;

            return this as T;
        }

        public T SetSupportedModes(IEnumerable<String> supportedModes)
        {
            // ToArray takes a snapshot, so later changes to the given sequence do not alter the
            // stored modes.
            this._supportedModes = supportedModes != null ? supportedModes.ToArray() : null;

            return this as T;
        }

        public T SetHidden()
        {
            this.IsHidden = true;

            return this as T;
        }

        #endregion
    }
}
