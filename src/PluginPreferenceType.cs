namespace Zalbevan
{
    public enum PluginPreferenceType
    {
        /// <summary>
        /// Account is zero, so an unset value reads as Account.
        /// </summary>
        Account,
    }
}
