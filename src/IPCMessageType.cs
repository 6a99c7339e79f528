/*
 * Names two IPC message kinds, a status message and an update message.
 */
using RbShared;

namespace RbService;

public enum IPCMessageType
{
    Status,
    Update,
}
