namespace Zalbevan
{
    public enum DeviceControlCode
    {
        /// <summary>
        /// None is 0, the value of a code never set.
        /// </summary>
        None = 0,
        Dial1,
        Dial2,
        Button3,
    }
}
