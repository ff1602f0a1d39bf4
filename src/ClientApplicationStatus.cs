namespace Zalbevan
{
    public enum ClientApplicationStatus
    {
        /// <summary>
        /// Unknown is 0, the value of a status never set.
        /// </summary>
        Unknown = 0,
        NotInstalled,
        Installed,
    }
}
