namespace RbService;

/// <summary>
/// A chain of offsets into the Rekordbox process: the first is added to the module base, and each
/// further one to the pointer read at the address before it.
/// </summary>
public class Pointer
{
    public List<int> Offsets { get; }

    public Pointer(List<int> offsets)
    {
        Offsets = offsets;
    }
}
