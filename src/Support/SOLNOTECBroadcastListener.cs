/*
 * Listens on a UDP port on all IPv4 interfaces and passes each datagram, decoded as ASCII, to
 * onMessageReceived and then onMessageReceivedFrom on a background thread. Start binds a shared
 * socket and starts that thread. Stop clears running and closes the socket, which unblocks Receive
 * so the loop ends, then waits briefly for the thread. The client field, guarded by sync, and the
 * volatile running flag are the state shared between callers and the receive thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SOLNOTEC.Support
{
    public class SOLNOTECBroadcastListener : IDisposable
    {
        public Action<string> onConsole;
        public Action<string> onMessageReceived;
        public Action<string, Exception> onException;
        public Action<IPEndPoint, string> onMessageReceivedFrom;

        private int port;
        private UdpClient client;
        private Thread receiveThread;
        private volatile bool running;

        private readonly object sync = new object();

        public SOLNOTECBroadcastListener(int port)
        {
            this.port = port;
        }

        public bool IsRunning { get => running; }

        public void Dispose()
        {
            onConsole?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.Dispose()");

            Stop();
        }

        /// <summary>
        /// Does nothing while already running. Address reuse lets several listeners bind the same
        /// port. If any step fails, running is reset and the half-built socket is closed. The field
        /// is cleared only if it still holds that socket, and the error is reported.
        /// </summary>
        public void Start()
        {
            UdpClient instance = null;

            try
            {
                if (running)
                    return; // we are already listening

                onConsole?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.Start() port = {port}");

                instance = new UdpClient(AddressFamily.InterNetwork);
                instance.ExclusiveAddressUse = false;
                instance.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                instance.Client.Bind(new IPEndPoint(IPAddress.Any, port));

                lock (sync)
                    client = instance;

                running = true;

                // The thread gets its own socket reference, so Stop clearing the field does not
                // disturb the loop; closing the socket is what ends it.
                receiveThread = new Thread(() => receive(instance))
                {
                    IsBackground = true,
                    Name = $"{nameof(SOLNOTECBroadcastListener)}-{port}"
                };

                receiveThread.Start();
            }
            catch (Exception e)
            {
                running = false;

                lock (sync)
                    if (client == instance)
                        client = null;

                try { instance?.Close(); } catch { }
                onException?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.Start()", e);
            }
        }

        /// <summary>
        /// Returns early when nothing was started or it is already stopped. Closing the socket
        /// makes a blocked Receive throw, which the loop treats as shutdown. The join is skipped
        /// when Stop runs on the receive thread itself, since a thread cannot wait for its own end.
        /// Otherwise it gives up after 1500 ms with a log line.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (!running && client == null)
                    return; // never started

                onConsole?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.Stop()");

                running = false;

                UdpClient instance;
                lock (sync)
                {
                    instance = client;
                    client = null;
                }

                try { instance?.Close(); } catch { }

                var thread = receiveThread;
                receiveThread = null;

                if (thread != null && thread != Thread.CurrentThread && thread.IsAlive)
                {
                    if (!thread.Join(1500))
                        onConsole?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.Stop() receive thread still alive after joining");
                }
            }
            catch (Exception e)
            {
                onException?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.Stop()", e);
            }
        }

        /// <summary>
        /// A closed socket ends the loop, and so does a socket error after Stop. ConnectionReset is
        /// ignored. Any other error is reported and followed by a 250 ms pause, so a lasting fault
        /// does not spin. Handler exceptions are caught per message, so one bad message does not
        /// stop listening.
        /// </summary>
        private void receive(UdpClient client)
        {
            onConsole?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.receive() port = {port}");

            try
            {
                while (running)
                {
                    var remoteIPEndPoint = new IPEndPoint(IPAddress.Any, 0);
                    byte[] receiveBytes;

                    try
                    {
                        receiveBytes = client.Receive(ref remoteIPEndPoint);
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    catch (SocketException e)
                    {
                        if (!running)
                            break;

                        if (e.SocketErrorCode == SocketError.ConnectionReset)
                            continue;

                        onException?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.receive()", e);
                        Thread.Sleep(250);
                        continue;
                    }

                    try
                    {
                        string message = Encoding.ASCII.GetString(receiveBytes);

                        onConsole?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.receive() message = {message} from {remoteIPEndPoint}");

                        onMessageReceived?.Invoke(message);
                        onMessageReceivedFrom?.Invoke(remoteIPEndPoint, message);
                    }
                    catch (Exception e)
                    {
                        onException?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.receive()", e);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors after Stop come from the closed socket and are not reported.
                if (running)
                    onException?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.receive()", e);
            }
            finally
            {
                onConsole?.Invoke($"{nameof(SOLNOTECBroadcastListener)}.receive() port = {port}");
            }
        }
    }
}
