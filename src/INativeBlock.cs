namespace Zalbevan
{
    using System;

    public interface INativeBlock
    {
        event EventHandler<NativeBlockAdjustmentStartedEventArgs> AdjustmentStarted;
        event EventHandler<NativeBlockAdjustmentChangedEventArgs> AdjustmentChanged;
        event EventHandler<NativeBlockAdjustmentStoppedEventArgs> AdjustmentStopped;

        /// <summary>
        /// Windows are picked by process id, the same ids INativeMethods returns.
        /// </summary>
        Boolean SetMainWindowTopMostAndNoActive(Int32 processId);
        Boolean StartAdjustment(String deviceId, Int32 controlId);
        Boolean DockWindow(Int32 processId, NativeBlockEdge edge);
    }
}
