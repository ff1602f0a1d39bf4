namespace Zalbevan
{
    /// <summary>
    /// Other names of device types, as device identification and device programs write them; each
    /// value is the DeviceType it stands for.
    /// </summary>
    public enum DeviceTypeAliases
    {
    }
}
