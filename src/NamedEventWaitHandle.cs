/*
 * The sealed subclasses choose manual or auto reset, and the shared base constructor attaches the
 * access rules built by CreateSecurity.
 */
namespace Zalbevan
{
    using System;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;

    /// <summary>
    /// A named event that every user may wait on and set, so processes of other accounts can share
    /// it.
    /// </summary>
    public abstract class NamedEventWaitHandle : EventWaitHandle
    {
        /// <summary>
        /// Whether the event was newly created is discarded. If an event with that name already
        /// exists, it is opened as it is, so initialState and the security built here do not apply
        /// to it.
        /// </summary>
        protected NamedEventWaitHandle(Boolean initialState, EventResetMode mode, String name)
            : base(initialState, mode, name, out _, CreateSecurity())
        {
        }

        private static EventWaitHandleSecurity CreateSecurity()
        {
            var security = new EventWaitHandleSecurity();
            var sidEveryone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            // Synchronize allows waiting and Modify allows Set and Reset; WorldSid is granted no
            // other rights.
            security.AddAccessRule(new EventWaitHandleAccessRule(sidEveryone, EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow));
            return security;
        }
    }

    public sealed class NamedManualResetEvent : NamedEventWaitHandle
    {
        public NamedManualResetEvent(Boolean initialState, String name) : base(initialState, EventResetMode.ManualReset, name) { }
    }

    public sealed class NamedAutoResetEvent : NamedEventWaitHandle
    {
        public NamedAutoResetEvent(Boolean initialState, String name) : base(initialState, EventResetMode.AutoReset, name) { }
    }
}
