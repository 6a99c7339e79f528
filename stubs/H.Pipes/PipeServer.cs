// Stand-in for the H.Pipes package, which NuGet does not serve here: a named pipe server over
// System.IO.Pipes with only what the service calls. Each client gets a stream of its own, and
// messages go one UTF-8 line each way.
using System.IO.Pipes;
using System.Text;
using H.Pipes.Args;

namespace H.Pipes;

public class PipeConnection<T>
{
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    public string PipeName { get; }
    internal NamedPipeServerStream Stream { get; }
    private readonly StreamWriter _writer;

    internal PipeConnection(string pipeName, NamedPipeServerStream stream)
    {
        PipeName = pipeName;
        Stream = stream;
        _writer = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\n" };
    }

    internal async Task WriteLineAsync(string line)
    {
        await _writeLock.WaitAsync();
        try
        {
            await _writer.WriteLineAsync(line);
            await _writer.FlushAsync();
        }
        finally
        {
            _writeLock.Release();
        }
    }
}

public class PipeServer<T> : IAsyncDisposable
{
    private readonly List<PipeConnection<T>> _connections = new();
    private readonly CancellationTokenSource _stop = new();
    private Task? _listening;

    private readonly string _pipeName;

    /// <summary>
    /// Set on Windows by AllowUsersReadWrite; null keeps the default access.
    /// </summary>
    internal PipeSecurity? PipeSecurity { get; set; }

    public event EventHandler<ConnectionEventArgs<T>>? ClientConnected;
    public event EventHandler<ConnectionEventArgs<T>>? ClientDisconnected;
    public event EventHandler<ConnectionMessageEventArgs<T>>? MessageReceived;
    public event EventHandler<ExceptionEventArgs>? ExceptionOccurred;

    public PipeServer(string pipeName)
    {
        _pipeName = pipeName;
    }

    /// <summary>
    /// Starts waiting for clients; a new stream waits as soon as one is taken.
    /// </summary>
    public Task StartAsync()
    {
        _listening = ListenAsync(_stop.Token);
        return Task.CompletedTask;
    }

    private NamedPipeServerStream CreateStream()
    {
        const PipeOptions options = PipeOptions.Asynchronous;
        if (OperatingSystem.IsWindows() && PipeSecurity != null)
            return NamedPipeServerStreamAcl.Create(_pipeName, PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, options, 0, 0, PipeSecurity);
        return new NamedPipeServerStream(_pipeName, PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, options);
    }

    private async Task ListenAsync(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            var stream = CreateStream();
            try
            {
                await stream.WaitForConnectionAsync(token);
            }
            catch (OperationCanceledException)
            {
                await stream.DisposeAsync();
                return;
            }
            catch (Exception e)
            {
                await stream.DisposeAsync();
                ExceptionOccurred?.Invoke(this, new ExceptionEventArgs(e));
                continue;
            }

            var connection = new PipeConnection<T>(_pipeName, stream);
            lock (_connections)
                _connections.Add(connection);
            ClientConnected?.Invoke(this, new ConnectionEventArgs<T>(connection));
            _ = ReadAsync(connection, token);
        }
    }

    private async Task ReadAsync(PipeConnection<T> connection, CancellationToken token)
    {
        try
        {
            using var reader = new StreamReader(connection.Stream, new UTF8Encoding(false), false, 1024, true);
            string? line;
            while ((line = await reader.ReadLineAsync(token)) != null)
                MessageReceived?.Invoke(this, new ConnectionMessageEventArgs<T>(connection, (T)Convert.ChangeType(line, typeof(T))));
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            ExceptionOccurred?.Invoke(this, new ExceptionEventArgs(e));
        }
        Drop(connection);
    }

    /// <summary>
    /// Sends the value, as one line, to every connected client.
    /// </summary>
    public async Task WriteAsync(T value)
    {
        PipeConnection<T>[] connections;
        lock (_connections)
            connections = _connections.ToArray();
        foreach (var connection in connections)
        {
            try
            {
                await connection.WriteLineAsync(Convert.ToString(value) ?? "");
            }
            catch (Exception e)
            {
                ExceptionOccurred?.Invoke(this, new ExceptionEventArgs(e));
                Drop(connection);
            }
        }
    }

    /// <summary>
    /// Forgets a client once and raises ClientDisconnected for it.
    /// </summary>
    private void Drop(PipeConnection<T> connection)
    {
        lock (_connections)
        {
            if (!_connections.Remove(connection))
                return;
        }
        connection.Stream.Dispose();
        ClientDisconnected?.Invoke(this, new ConnectionEventArgs<T>(connection));
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        if (_listening != null)
            await _listening;
        PipeConnection<T>[] connections;
        lock (_connections)
            connections = _connections.ToArray();
        foreach (var connection in connections)
            Drop(connection);
    }
}
