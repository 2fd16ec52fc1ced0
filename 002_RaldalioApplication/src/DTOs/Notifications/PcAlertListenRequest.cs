namespace Raldalio.Application.DTOs.Notifications;

/// <summary>
/// The request a desktop agent sends to pair as an alert listener.
/// </summary>
public sealed class PcAlertListenRequest
{
    /// <summary>
    ///  The device's name — what the in-app account's paired-devices manager shows.
    ///  Optional: an older agent sends none.
    /// </summary>
    public string? DeviceName { get; set; }

    /// <summary>
    ///  Agent self-heal — the id this install held before its keyed file vanished: the
    ///  server retires that listener when this one is created, so losing the file leaves
    ///  no orphan row. Optional.
    /// </summary>
    public Guid? Replaces { get; set; }
}
