using NAudio.Midi;
using Serilog;

namespace RbService;

/// <summary>
/// The MIDI output that the service may open. Building it opens nothing; SetMIDIDevice opens a
/// device. NAudio's MidiOut calls winmm, so opening a device works on Windows only.
/// </summary>
public class MIDIClock
{
    private int _deviceIndex;
    private readonly int _channel;
    private MidiOut? _midiOut;

    public MIDIClock(int deviceIndex, int channel)
    {
        _deviceIndex = deviceIndex;
        _channel = channel;
    }

    /// <summary>
    /// Opens the output device with that index, closing the one opened before.
    /// </summary>
    public void SetMIDIDevice(int index)
    {
        _midiOut?.Dispose();
        _midiOut = null;
        _deviceIndex = index;
        _midiOut = new MidiOut(index);
        Log.Logger.Information("MIDI output {0} opened on channel {1}", _deviceIndex, _channel);
    }
}
