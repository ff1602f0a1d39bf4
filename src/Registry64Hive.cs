namespace Zalbevan
{
    public enum Registry64Hive
    {
        /// <summary>
        /// CurrentUser is zero, so an unset hive means the current user.
        /// </summary>
        CurrentUser,
        LocalMachine,
    }
}
