namespace Zalbevan
{
    public enum ClientApplicationStatus
    {
        Unknown = 0,
        Installed,
    }
}
