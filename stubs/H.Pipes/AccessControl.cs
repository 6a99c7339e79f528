// Stand-in for the H.Pipes.AccessControl package, which NuGet does not serve here.
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

namespace H.Pipes.AccessControl;

public static class PipeServerExtensions
{
    /// <summary>
    /// On Windows, lets the local Users group read and write the pipe, while the account that
    /// runs the server keeps full control. Elsewhere the pipe's socket is already open to local
    /// users, and nothing changes.
    /// </summary>
    public static void AllowUsersReadWrite<T>(this PipeServer<T> server)
    {
        if (!OperatingSystem.IsWindows())
            return;
        var security = new PipeSecurity();
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
            PipeAccessRights.ReadWrite, AccessControlType.Allow));
        security.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User!,
            PipeAccessRights.FullControl, AccessControlType.Allow));
        server.PipeSecurity = security;
    }
}
