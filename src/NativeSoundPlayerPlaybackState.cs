namespace Zalbevan
{
    public enum NativeSoundPlayerPlaybackState
    {
        Unknown = 0,
        NotLoaded,
        Stopped,
        Playing,
        Paused,
    }
}
