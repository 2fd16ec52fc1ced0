namespace Raldalio.Application.DTOs.Offline;

/// <summary>The on-device switches as the client reads them.</summary>
public sealed class OfflineSwitchDto
{
    public string Key { get; set; } = string.Empty;
    public bool On { get; set; }
    public string Says { get; set; } = string.Empty;
    public bool Changeable { get; set; }
    public DateTime? ChangedAtUtc { get; set; }
}

/// <summary>Change a switch: <c>on</c> turns it on, <c>off</c> turns it off.</summary>
public sealed class ChangeOfflineSwitchRequest
{
    /// <summary>
    /// Nullable, so a body with no value can be told apart from one asking to turn the switch off.
    /// </summary>
    public bool? On { get; set; }
}
