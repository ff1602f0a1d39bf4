namespace Zalbevan
{
    using System;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;

    /// <summary>
    /// Differ only in the reset mode passed to the base; manual reset stays signalled until reset,
    /// auto reset releases one waiter.
    /// </summary>
    public sealed class NamedManualResetEvent : NamedEventWaitHandle
    {
        public NamedManualResetEvent(Boolean initialState, String name) : base(initialState, EventResetMode.ManualReset, name) { }
    }

    public sealed class NamedAutoResetEvent : NamedEventWaitHandle
    {
        public NamedAutoResetEvent(Boolean initialState, String name) : base(initialState, EventResetMode.AutoReset, name) { }
    }
}
