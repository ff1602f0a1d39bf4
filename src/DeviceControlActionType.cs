namespace Zalbevan
{
    public enum DeviceControlActionType
    {
        /// <summary>
        /// Command is 0, the value of an unset field.
        /// </summary>
        Command,
        Adjustment,
    }
}
