/*
 * A .NET Remoting sponsor that keeps leased remote objects alive. Register attaches it to an
 * object's lease, and the lease manager then calls Renewal each time the lease expires, which
 * grants another 30 minutes until Unregister detaches the sponsor. Deriving from
 * MarshalByRefObject lets the lease call it across application domains.
 */
namespace Zalbevan
{
    using System;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Activation;
    using System.Runtime.Remoting.Lifetime;

    // Sponsor prevents deactivation due to lifetime lease
    public class RemoteLifetimeSponsor : MarshalByRefObject, ISponsor
    {
        /// <summary>
        /// Used only to label trace messages.
        /// </summary>
        private readonly String _name;

        public RemoteLifetimeSponsor(String name)
        {
            this._name = name;
        }

        public void Register(Object remoteObject)
        {
            // Null objects and objects without a lease are skipped; TryGetLease only traces why.
            if (remoteObject != null && this.TryGetLease(remoteObject, out var lease))
            {
                lease.Register(this);
                Tracer.Trace($"Remote lease ({this._name}): registered '{remoteObject.GetType().FullName}' ({lease.CurrentState})");
            }
        }

        public void Unregister(Object remoteObject)
        {
            if (remoteObject != null && this.TryGetLease(remoteObject, out var lease))
            {
                lease.Unregister(this);
                Tracer.Trace($"Remote lease ({this._name}): unregistered '{remoteObject.GetType().FullName}' ({lease.CurrentState})");
            }
        }

        private Boolean TryGetLease(Object remoteObject, out ILease lease)
        {
            lease = null;
            try
            {
                if (!(remoteObject is MarshalByRefObject marshalByRefObject))
                {
                    Tracer.Error($"Remote lease ({this._name}): Object is not MarshalByRefObject '{remoteObject.GetType().FullName}'");
                    return false;
                }

                // The lifetime service is null, or not an ILease, when the object has no lease,
                // for example when its InitializeLifetimeService returns null.
                lease = RemotingServices.GetLifetimeService(marshalByRefObject) as ILease;
                if (lease == null)
                {
                    Tracer.Error($"Remote lease ({this._name}): Cannot get lease for '{remoteObject.GetType().FullName}'");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Tracer.Error(ex, $"Remote lease ({this._name}): Cannot get lease");
                return false;
            }
        }

        // Called when lease time has expired
        public TimeSpan Renewal(ILease lease)
        {
            Tracer.Trace($"Remote lease ({this._name}): renewal ({lease?.CurrentState})");
            // A fixed 30 minutes whatever the lease state; returning it renews the lease for that
            // long.
            var renewTime = TimeSpan.FromMinutes(30);
            return renewTime;
        }
    }
}
