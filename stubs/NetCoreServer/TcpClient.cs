// Stand-in for the NetCoreServer package, which NuGet does not serve here: a TCP client over
// System.Net.Sockets with only the members that the service calls or overrides.
using System.Net.Sockets;
using System.Text;

namespace NetCoreServer;

/// <summary>
/// ConnectAsync and SendAsync return at once; the connection's progress and the data received
/// arrive through the protected On... methods.
/// </summary>
public class TcpClient
{
    private readonly object _lock = new();
    private readonly List<byte> _pending = new();
    private Socket? _socket;
    private bool _connecting;
    private bool _sending;

    private readonly string _address;
    private readonly int _port;

    public bool IsConnected { get; private set; }

    public TcpClient(string address, int port)
    {
        _address = address;
        _port = port;
    }

    /// <summary>
    /// Starts connecting; false when already connected or connecting.
    /// </summary>
    public bool ConnectAsync()
    {
        Socket socket;
        lock (_lock)
        {
            if (IsConnected || _connecting)
                return false;
            _connecting = true;
            socket = _socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
        }
        OnConnecting();
        _ = RunAsync(socket);
        return true;
    }

    private async Task RunAsync(Socket socket)
    {
        try
        {
            await socket.ConnectAsync(_address, _port);
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException)
        {
            lock (_lock)
            {
                // Disconnect has already closed it.
                if (!_connecting || socket != _socket)
                    return;
                _connecting = false;
            }
            socket.Dispose();
            if (e is SocketException socketError)
                OnError(socketError.SocketErrorCode);
            OnDisconnected();
            return;
        }

        lock (_lock)
        {
            if (!_connecting || socket != _socket)
                return;
            _connecting = false;
            IsConnected = true;
        }
        OnConnected();

        var buffer = new byte[8192];
        try
        {
            int received;
            while ((received = await socket.ReceiveAsync(buffer, SocketFlags.None)) > 0)
                OnReceived(buffer, 0, received);
        }
        catch (SocketException e)
        {
            // Not an error where Disconnect closed the socket.
            if (IsConnected)
                OnError(e.SocketErrorCode);
        }
        catch (ObjectDisposedException)
        {
        }
        Close(socket);
    }

    public bool Disconnect()
    {
        return _socket != null && Close(_socket);
    }

    /// <summary>
    /// Closes the socket, connected or still connecting, once: whoever comes second, the receive
    /// loop or Disconnect, does nothing.
    /// </summary>
    private bool Close(Socket socket)
    {
        lock (_lock)
        {
            if (socket != _socket || !(IsConnected || _connecting))
                return false;
            IsConnected = false;
            _connecting = false;
            _pending.Clear();
        }
        OnDisconnecting();
        try
        {
            socket.Shutdown(SocketShutdown.Both);
        }
        catch (SocketException)
        {
        }
        socket.Dispose();
        OnDisconnected();
        return true;
    }

    /// <summary>
    /// Queues the text as UTF-8 behind what is still being sent; false when not connected.
    /// </summary>
    public bool SendAsync(string text)
    {
        Socket socket;
        lock (_lock)
        {
            if (!IsConnected)
                return false;
            _pending.AddRange(Encoding.UTF8.GetBytes(text));
            if (_sending)
                return true;
            _sending = true;
            socket = _socket!;
        }
        _ = SendPendingAsync(socket);
        return true;
    }

    private async Task SendPendingAsync(Socket socket)
    {
        while (true)
        {
            byte[] data;
            lock (_lock)
            {
                if (_pending.Count == 0 || socket != _socket)
                {
                    _sending = false;
                    return;
                }
                data = _pending.ToArray();
                _pending.Clear();
            }
            try
            {
                var sent = 0;
                while (sent < data.Length)
                    sent += await socket.SendAsync(data.AsMemory(sent), SocketFlags.None);
            }
            catch (Exception e) when (e is SocketException or ObjectDisposedException)
            {
                lock (_lock)
                    _sending = false;
                if (e is SocketException se)
                    OnError(se.SocketErrorCode);
                Close(socket);
                return;
            }
            long pending;
            lock (_lock)
                pending = _pending.Count;
            OnSent(data.Length, pending);
        }
    }

    public virtual long Receive(byte[] buffer)
    {
        return Receive(buffer, 0, buffer.Length);
    }

    public virtual long Receive(byte[] buffer, long offset, long size)
    {
        var socket = _socket;
        if (socket == null || !IsConnected)
            return 0;
        try
        {
            return socket.Receive(buffer, (int)offset, (int)size, SocketFlags.None);
        }
        catch (SocketException e)
        {
            OnError(e.SocketErrorCode);
            return 0;
        }
    }

    protected virtual void OnConnecting() { }
    protected virtual void OnConnected() { }
    protected virtual void OnDisconnecting() { }
    protected virtual void OnDisconnected() { }
    protected virtual void OnReceived(byte[] buffer, long offset, long size) { }
    protected virtual void OnSent(long sent, long pending) { }
    protected virtual void OnError(SocketError error) { }
}
