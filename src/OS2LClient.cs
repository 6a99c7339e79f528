/*
 * Batches OS2L packets for sending over a TCP connection. Callers queue packets with SendOS2L, and
 * a later ProcessQueue call drains the whole queue, serializes each packet to JSON, joins them
 * with newlines and sends the result in one asynchronous write. Connection lifecycle callbacks
 * from the base client are logged, and connect and disconnect are raised again as this class's
 * events. Incoming data is discarded.
 */
using NetCoreServer;
using Newtonsoft.Json;
using Serilog;
using System.Collections;
using System.Diagnostics.Contracts;
using System.Net.Sockets;


namespace RbService
{
    public class OS2LClient : NetCoreServer.TcpClient
    {
        public event Action OnDisconnect;
        public event Action OnConnect;

        /// <summary>
        /// Packets wait here between SendOS2L and ProcessQueue and go out in the order they were
        /// queued.
        /// </summary>
        Queue<IOS2LPacket> _queue = new();

        public OS2LClient(string address, int port) : base(address, port) { }

        public void SendOS2L(IOS2LPacket packet)
        {
            _queue.Enqueue(packet);
        }

        /// <summary>
        /// The level argument is ignored, and this overload queues the packet exactly as the
        /// one-argument form does.
        /// </summary>
        public void SendOS2L(IOS2LPacket packet, int level)
        {
            SendOS2L(packet);
        }

        /// <summary>
        /// updateNumber is not used. Three queued packets produce JSON1, newline, JSON2, newline,
        /// JSON3, with a newline before every packet except the first. An empty queue sends
        /// nothing.
        /// </summary>
        public void ProcessQueue(long updateNumber)
        {
            var valuesSent = 0;

            var sendString = "";

            while (_queue.Count > 0)
            {
                var packet = _queue.Dequeue();
                valuesSent += 1;
                if (valuesSent != 1)
                    sendString += '\n';
                sendString += JsonConvert.SerializeObject(packet);

            }

            if (valuesSent > 0)
                SendAsync(sendString);
        }


        protected override void OnConnected()
        {
            base.OnConnected();
            Log.Logger.Information("OS2L client connected");
            // Subscribers run after the base handling and the log entry, and the null-conditional
            // skips the call when there are none.
            OnConnect?.Invoke();
        }

        protected override void OnConnecting()
        {
            base.OnConnecting();
            Log.Logger.Information("OS2L client connecting");
        }

        protected override void OnDisconnected()
        {
            base.OnDisconnected();
            Log.Logger.Information("OS2L client disconnected");
            OnDisconnect?.Invoke();
        }

        protected override void OnDisconnecting()
        {
            base.OnDisconnecting();
            Log.Logger.Information("OS2L client disconnecting");
        }

        /// <summary>
        /// Received bytes are dropped without being read.
        /// </summary>
        protected override void OnReceived(byte[] buffer, long offset, long size)
        {
        }

        protected override void OnSent(long sent, long pending)
        {
            base.OnSent(sent, pending);
        }

        protected override void OnError(SocketError error)
        {
            base.OnError(error);
            Console.WriteLine("Error: {0}", error);
        }

        public override long Receive(byte[] buffer)
        {
            Console.WriteLine("received? {0}", buffer.Length);
            return base.Receive(buffer);
        }

        public override long Receive(byte[] buffer, long offset, long size)
        {
            Console.WriteLine("received? {0}", size);
            return base.Receive(buffer, offset, size);
        }
    }
}
