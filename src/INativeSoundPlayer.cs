namespace Zalbevan
{
    using System;
    using System.IO;

    public interface INativeSoundPlayer : IDisposable
    {
        event EventHandler<NativeSoundPlayerStoppedEventArgs> PlaybackStopped;

        /// <summary>
        /// Holds any caller object, for example to tell players apart in PlaybackStopped.
        /// </summary>
        Object Tag { get; set; }

        Boolean Load(String filePath);
        Boolean Load(String filePath, String outputDevice);
        /// <summary>
        /// A stream has no file extension, so its format must be given.
        /// </summary>
        Boolean Load(Stream stream, NativeSoundPlayerFileFormat fileFormat);
        NativeSoundPlayerPlaybackState GetPlaybackState();
        Boolean Play();
        Boolean Play(Single volume, String outputDevice);
        Boolean PlayLooping();
        Boolean PlayLooping(Single volume, String outputDevice);
        Boolean Play(Int32 numberOfLoops);
        Boolean Play(Int32 numberOfLoops, Single volume, String outputDevice);
        Boolean Pause();
        Boolean Resume();
        Boolean Stop();
    }
}
