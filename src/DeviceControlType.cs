namespace Zalbevan
{
    public enum DeviceControlType
    {
        None = 0,
        Button,
        Encoder,
    }
}
