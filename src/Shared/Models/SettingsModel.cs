namespace Rb.Shared.Models;

/// <summary>
/// Contents of Settings.json.
/// </summary>
public class SettingsModel
{
    /// <summary>
    /// True connects to SoundSwitchIPAddress and SoundSwitchIPPort; false finds SoundSwitch by
    /// discovery.
    /// </summary>
    public bool SoundSwitchConnectionMode { get; set; }
    public string? SoundSwitchIPAddress { get; set; }
    public int? SoundSwitchIPPort { get; set; }
    public bool MIDIEnabled { get; set; }
    public OutputDeviceModel? OutputDevice { get; set; }
}

public class OutputDeviceModel
{
    public int? Index { get; set; }
}
