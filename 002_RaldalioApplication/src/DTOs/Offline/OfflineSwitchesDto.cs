namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// The state of every managed offline switch, answered once per scope.
/// </summary>
public sealed class OfflineSwitchesDto
{
    /// <summary>One entry per managed switch.</summary>
    public List<OfflineSwitchDto> Switches { get; set; } = new();

    /// <summary>Whether the switch answers are loaded.</summary>
    public bool SwitchesReady { get; set; } = true;

    /// <summary>An allow-list mode's named positions.</summary>
    public List<string> ModePositions { get; set; } = new();

    /// <summary>Whether the notes stay with the device.</summary>
    public bool? NotesKept { get; set; }
    /// <summary>
    /// Parameterless constructor; every list starts empty and SwitchesReady starts true, so a new
    /// instance reads as loaded with no switches until filled.
    /// </summary>
    public OfflineSwitchesDto() { }
}

/// <summary>
/// Three flags for offline mode; each defaults to false when not set.
/// </summary>
public sealed class OfflineModeDto
{
    /// <summary>Whether offline mode is on.</summary>
    public bool On { get; set; }

    /// <summary>Sign-in is still reachable.</summary>
    public bool SignIn { get; set; }

    /// <summary>Whether copying is allowed.</summary>
    public bool Copy { get; set; }
}
