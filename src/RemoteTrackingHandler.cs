/*
 * Hooks into .NET Remoting tracking services so that marshaling, unmarshaling and disconnecting
 * remote objects are traced under the given name. The constructor registers the handler, and it
 * stays registered until Dispose unregisters it.
 */
namespace Zalbevan
{
    using System;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Activation;
    using System.Runtime.Remoting.Services;

    // Monitors remote domain activity
    // Not available in .NET Core & .NET 5
    public sealed class RemoteTrackingHandler : ITrackingHandler, IDisposable
    {
        private readonly String _name;

        public RemoteTrackingHandler(String name)
        {
            this._name = name;

            // Registration failures are only traced, so the constructor does not throw from here.
            try
            {
                TrackingServices.RegisterTrackingHandler(this);
                Tracer.Trace($"Remote tracking ({this._name}): registered");
            }
            catch (Exception ex)
            {
                Tracer.Trace(ex, $"Remote tracking ({this._name}): cannot register");
            }
        }

        public void Dispose()
        {
            // Unregistration failures are traced, not thrown, so Dispose can also follow a failed
            // registration.
            try
            {
                TrackingServices.UnregisterTrackingHandler(this);
                Tracer.Trace($"Remote tracking ({this._name}): unregistered");
            }
            catch (Exception ex)
            {
                Tracer.Trace(ex, $"Remote tracking ({this._name}): cannot unregister");
            }
            GC.SuppressFinalize(this);
        }

        public void MarshaledObject(Object obj, ObjRef objRef) => Tracer.Trace($"Remote tracking ({this._name}): marshaled '{obj.GetType().FullName}'");

        public void UnmarshaledObject(Object obj, ObjRef objRef) => Tracer.Trace($"Remote tracking ({this._name}): unmarshaled '{obj.GetType().FullName}'");

        public void DisconnectedObject(Object obj) => Tracer.Trace($"Remote tracking ({this._name}): disconnected '{obj.GetType().FullName}'");
    }
}
