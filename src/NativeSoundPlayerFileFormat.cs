namespace Zalbevan
{
    public enum NativeSoundPlayerFileFormat
    {
        Wave,
        Mpeg3,
        Aiff,
    }
}
