/*
 * Windows helpers that find who is logged on to a session and where a user's roaming application
 * data lives. GetUsername queries Remote Desktop Services session information through Wtsapi32 and
 * frees every buffer the query returns. GetRoamingAppData reads the AppData shell folder path from
 * the registry under HKEY_USERS, keyed by the user's security identifier.
 */
using System.Runtime.InteropServices;

namespace RbService;

internal class WinHelpers
{
    /// <summary>
    /// These values are passed as the info-class argument of WTSQuerySessionInformation, and only
    /// these two are used.
    /// </summary>
    private enum WtsInfoClass
    {
        WTSUserName = 5,
        WTSDomainName = 7,
    }

    [DllImport("Wtsapi32.dll")]
    private static extern bool WTSQuerySessionInformation(
        nint hServer, int sessionId, WtsInfoClass wtsInfoClass, out nint ppBuffer, out int pBytesReturned);

    [DllImport("Wtsapi32.dll")]
    private static extern void WTSFreeMemory(nint pointer);
    
    /// <summary>
    /// Returns "SYSTEM" when the query fails or gives an empty name. Otherwise it returns the user
    /// name, prefixed with the domain and a backslash when prependDomain is set and the domain
    /// query returns text, so domain D and user U give D\U. A returned length of 1 is only the
    /// terminator.
    /// </summary>
    public static string GetUsername(int sessionId, bool prependDomain = true)
    {
        IntPtr buffer;
        int strLen;
        string username = "SYSTEM";
        // IntPtr.Zero as the server handle means the local machine.
        if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSUserName, out buffer, out strLen))
        {
            // Each buffer returned by the query must be released with WTSFreeMemory, also one
            // that holds only the terminating null.
            var named = strLen > 1;
            if (named)
                username = Marshal.PtrToStringAnsi(buffer);
            WTSFreeMemory(buffer);
            if (named && prependDomain)
            {
                if (WTSQuerySessionInformation(IntPtr.Zero, sessionId, WtsInfoClass.WTSDomainName, out buffer, out strLen))
                {
                    if (strLen > 1)
                        username = Marshal.PtrToStringAnsi(buffer) + "\\" + username;
                    WTSFreeMemory(buffer);
                }
            }
        }
        return username;
    }
    
    /// <summary>
    /// Throws PlatformNotSupportedException on other systems. It returns null when the key or value
    /// is missing, is not a string, or holds only whitespace.
    /// </summary>
    public static string? GetRoamingAppData(string userSid)
    {
        if (!OperatingSystem.IsWindows())
        {
            throw new PlatformNotSupportedException("The Registry is only supported on Windows.");
        }
        var key = $@"HKEY_USERS\{userSid}\Software\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders";
        var value = Microsoft.Win32.Registry.GetValue(key, "AppData", null) as string;
        return string.IsNullOrWhiteSpace(value) == false ? value : null;
    }
}
