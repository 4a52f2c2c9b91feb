using System;
using System.Net;
using System.Net.Sockets;

namespace SOLNOTEC.Support
{
    /// <summary>
    /// UDP sender. A host that is a literal IP address becomes the default endpoint of Send(data);
    /// a host name is not resolved here, the caller sends to an endpoint of its own.
    /// </summary>
    public class SOLNOTECUdp : IDisposable
    {
        public Action<string> onConsole;
        public Action<string, Exception> onException;

        private string host;
        private int port;
        private UdpClient client;

        public SOLNOTECUdp(string host, int port, bool enableBroadcast, bool reuseAddress, bool exclusiveAddressUse, bool dontFragment)
        {
            this.host = host;
            this.port = port;

            // IPv4, as the driver resolves host names to IPv4 only. The options are set before
            // Connect, which binds the socket.
            client = new UdpClient(AddressFamily.InterNetwork)
            {
                EnableBroadcast = enableBroadcast,
                ExclusiveAddressUse = exclusiveAddressUse,
                DontFragment = dontFragment
            };
            client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, reuseAddress);

            if (IPAddress.TryParse(host, out IPAddress address))
                client.Connect(address, port);
        }

        public void Dispose()
        {
            onConsole?.Invoke($"{nameof(SOLNOTECUdp)}.Dispose()");
            var udp = client;
            client = null;

            try { udp?.Close(); } catch { }
        }

        public void Send(byte[] data)
        {
            Send(data, null);
        }

        /// <summary>
        /// A null endpoint sends to the default endpoint set up from the host.
        /// </summary>
        public void Send(byte[] data, IPEndPoint endpoint)
        {
            try
            {
                var udp = client;
                if (udp == null)
                    throw new ObjectDisposedException(nameof(client));

                onConsole?.Invoke($"{nameof(SOLNOTECUdp)}.Send() {(object)endpoint ?? $"{host}:{port}"} bytes = {data.Length}");

                if (endpoint == null)
                    udp.Send(data, data.Length);
                else
                    udp.Send(data, data.Length, endpoint);
            }
            catch (Exception e)
            {
                onException?.Invoke($"{nameof(SOLNOTECUdp)}.Send()", e);
            }
        }
    }
}
