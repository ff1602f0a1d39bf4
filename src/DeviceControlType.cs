namespace Zalbevan
{
    public enum DeviceControlType
    {
        /// <summary>
        /// Button is 0, the value of an unset field.
        /// </summary>
        Button,
        Encoder,
    }
}
