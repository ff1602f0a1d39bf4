/*
 * Event data for the end of an editing session, holding only whether it was canceled.
 */
namespace Zalbevan
{
    using System;

    public class ActionEditorFinishedEventArgs : EventArgs
    {
        public Boolean IsCanceled { get; }

        public ActionEditorFinishedEventArgs(Boolean isCanceled)
            => this.IsCanceled = isCanceled;
    }
}
