namespace RbShared.Comms;

/// <summary>
/// What the service writes to pipe clients: the packet, tagged with its type so a client knows
/// how to read Value.
/// </summary>
public class PipeMessage<T>
{
    public PipeMessageType PacketType { get; set; }
    public T? Value { get; set; }
}

public enum PipeMessageType
{
    OS2L,
    OS2LInt,
    OS2LDouble,
}
