using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace RbService;

/// <summary>
/// Reads values out of another process's memory by following pointer chains. Windows only.
/// </summary>
public class MemoryReader
{
    private const int ProcessVmRead = 0x0010;

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern nint OpenProcess(int dwDesiredAccess, bool bInheritHandle, int dwProcessId);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool ReadProcessMemory(
        nint hProcess, nint lpBaseAddress, byte[] lpBuffer, int dwSize, out nint lpNumberOfBytesRead);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool CloseHandle(nint hObject);

    private readonly Process _process;
    private readonly nint _handle;

    public MemoryReader(Process process)
    {
        _process = process;
        _handle = OpenProcess(ProcessVmRead, false, process.Id);
    }

    ~MemoryReader()
    {
        CloseHandle(_handle);
    }

    /// <summary>
    /// Throws RbNotReadyException where a pointer on the chain is null.
    /// </summary>
    public T ReadMemory<T>(IntPtr baseAddress, List<int> offsets) where T : unmanaged
    {
        return ReadMemorySafe<T>(baseAddress, offsets) ?? throw new RbNotReadyException();
    }

    /// <summary>
    /// Returns null where a pointer on the chain is null, such as a deck with nothing loaded.
    /// </summary>
    public T? ReadMemorySafe<T>(IntPtr baseAddress, List<int> offsets) where T : unmanaged
    {
        var address = FollowChain(baseAddress, offsets);
        if (address == null)
            return null;
        return MemoryMarshal.Read<T>(ReadBytes(address.Value, Marshal.SizeOf<T>()));
    }

    /// <summary>
    /// Reads up to maxLength bytes at the chain's end and cuts them at the first zero byte.
    /// </summary>
    public string? ReadNullTerminatedString(IntPtr baseAddress, int maxLength, List<int> offsets)
    {
        var address = FollowChain(baseAddress, offsets);
        if (address == null)
            return null;
        var bytes = ReadBytes(address.Value, maxLength);
        var length = Array.IndexOf(bytes, (byte)0);
        return Encoding.UTF8.GetString(bytes, 0, length < 0 ? bytes.Length : length);
    }

    /// <summary>
    /// The address starts at baseAddress + offsets[0]; each further offset is added to the pointer
    /// read at the address before it. Null where such a pointer is null.
    /// </summary>
    private nint? FollowChain(nint baseAddress, List<int> offsets)
    {
        var address = baseAddress + offsets[0];
        foreach (var offset in offsets.Skip(1))
        {
            var pointer = MemoryMarshal.Read<nint>(ReadBytes(address, IntPtr.Size));
            if (pointer == 0)
                return null;
            address = pointer + offset;
        }
        return address;
    }

    private byte[] ReadBytes(nint address, int size)
    {
        var buffer = new byte[size];
        if (!ReadProcessMemory(_handle, address, buffer, size, out _))
        {
            var error = (uint)Marshal.GetLastWin32Error();
            if (_process.HasExited)
                throw new RbExitedException();
            throw new RbMemoryReadException(error);
        }
        return buffer;
    }
}
