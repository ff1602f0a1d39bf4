namespace Zalbevan
{
    using System;

    /// <summary>
    /// The on-screen overlay that OverlayBase draws.
    /// </summary>
    public interface INativeOverlay
    {
        void Show(String primaryText, Byte[] primaryIcon = null, String secondaryText = null, Int32 secondaryIconIndex = -1);
        void Hide();
    }
}
