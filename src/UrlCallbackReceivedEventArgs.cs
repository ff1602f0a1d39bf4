namespace Zalbevan
{
    using System;

    /// <summary>
    /// A callback URL that the host received for a plugin, such as the end of a login.
    /// </summary>
    public class UrlCallbackReceivedEventArgs : EventArgs
    {
        public Uri Uri { get; }

        public UrlCallbackReceivedEventArgs(Uri uri) => this.Uri = uri;
    }
}
