namespace Zalbevan
{
    public enum DeviceControlActionType
    {
        None = 0,
        Command,
        Adjustment,
    }
}
