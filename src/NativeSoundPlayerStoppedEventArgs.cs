/*
 * Immutable event data pairing a tag object with an exception. Both are stored as given, null
 * included.
 */
namespace Zalbevan
{
    using System;

    public class NativeSoundPlayerStoppedEventArgs: EventArgs
    {
        public Object Tag { get; }
        public Exception Exception { get; }

        public NativeSoundPlayerStoppedEventArgs(Object tag, Exception exception)
        {
            Tag = tag;
            Exception = exception;
        }
    }
}
