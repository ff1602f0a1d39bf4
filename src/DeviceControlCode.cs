namespace Zalbevan
{
    public enum DeviceControlCode
    {
        None = 0,
    }
}
