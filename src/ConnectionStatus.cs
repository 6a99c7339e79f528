/*
 * The three states of the OS2L link, reported to pipe clients as strings.
 */
namespace RbService;

public enum ConnectionStatus
{
    Connecting,
    Disconnected,
    Connected,
}
