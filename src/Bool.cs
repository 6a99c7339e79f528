/*
 * Sequential one-byte struct whose only field holds a boolean as a raw byte.
 */
using System.Runtime.InteropServices;

namespace RbService;

[StructLayout(LayoutKind.Sequential)]
public struct Bool
{
    /// byte[0..0]
    public byte b;
}
