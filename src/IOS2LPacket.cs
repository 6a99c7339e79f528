namespace RbService;

/// <summary>
/// A packet that OS2LClient can queue and serialize to OS2L JSON.
/// </summary>
public interface IOS2LPacket
{
}
