namespace Zalbevan
{
    public enum DeviceControlModifier
    {
        /// <summary>
        /// None is the only member and 0, and the DeviceControl hash XORs it in unchanged.
        /// </summary>
        None = 0,
    }
}
