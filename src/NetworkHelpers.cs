namespace Zalbevan
{
    using System;
    using System.Net;
    using System.Net.Sockets;

    public static class NetworkHelpers
    {
        /// <summary>
        /// Lets the system pick a free loopback port, then releases it for the caller to bind.
        /// </summary>
        public static Int32 GetFreeTcpPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
