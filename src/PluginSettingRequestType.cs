namespace Zalbevan
{
    public enum PluginSettingRequestType
    {
        /// <summary>
        /// GetSetting is zero, so an unset request type reads as GetSetting.
        /// </summary>
        GetSetting,
        SetSetting,
        DeleteSetting,
        ListSettings,
    }
}
