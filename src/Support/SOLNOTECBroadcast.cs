/*
 * Sends ASCII text as UDP broadcast datagrams to a fixed port from one IPv4 socket opened in the
 * constructor. Send failures, including a call after Dispose or a null address, go to onException
 * instead of being thrown.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcast : IDisposable
    {
        public Action<string> onConsole;
        public Action<string> onMessage;
        public Action<string, Exception> onException;

        private int port;
        private UdpClient client;

        public SOLNOTECBroadcast(int port)
        {
            this.port = port;

            // EnableBroadcast must be set before the socket may send to a broadcast address.
            client = new UdpClient(AddressFamily.InterNetwork)
            {
                EnableBroadcast = true
            };
        }

        public void Dispose()
        {
            onConsole?.Invoke($"{nameof(SOLNOTECBroadcast)}.Dispose()");
            // The field is cleared before closing, so a Send that starts afterwards finds null and
            // reports ObjectDisposedException; close errors are ignored.
            var udp = client;
            client = null;

            try { udp?.Close(); } catch { }
        }

        public void Send(string message)
        {
            // Uses the limited broadcast address 255.255.255.255.
            Send(message, IPAddress.Broadcast);
        }

        public void Send(string message, IPAddress broadcastAddress)
        {
            try
            {
                var udp = client;
                if (udp == null)
                    throw new ObjectDisposedException(nameof(client));

                if (broadcastAddress == null)
                    throw new ArgumentNullException(nameof(broadcastAddress));

                onConsole?.Invoke($"{nameof(SOLNOTECBroadcast)}.Send() broadcastAddress = {broadcastAddress} port = {port} message = {message}");

                // Characters outside ASCII are replaced with '?', and a null message sends an
                // empty datagram.
                byte[] data = Encoding.ASCII.GetBytes(message ?? string.Empty);

                udp.Send(data, data.Length, new IPEndPoint(broadcastAddress, port));

                onConsole?.Invoke($"{nameof(SOLNOTECBroadcast)}.Send() sent to broadcastAddress = {broadcastAddress} port = {port}");
            }
            catch (Exception e)
            {
                onException?.Invoke($"{nameof(SOLNOTECBroadcast)}.Send()", e);
            }
        }
    }
}
