/*
 * Gets a free loopback port by letting the system pick one for port 0, reading it and releasing
 * the listener.
 */
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    public static class FreePort
    {
        public static int Next()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
