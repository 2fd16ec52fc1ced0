using Microsoft.Extensions.Configuration;

namespace Raldalio.Application.Replay;

/// <summary>
/// The minimum client versions read from configuration on every access, so a changed setting
/// applies to the next check.
/// </summary>
public sealed class ReplaySettings
{
    private readonly IConfiguration configuration;

    public ReplaySettings(IConfiguration configuration) => this.configuration = configuration;

    /// <summary>
    /// The configuration key of <see cref="MinimumReplayVersion"/>.
    /// </summary>
    public const string MinimumReplayVersionKey = "Versioning:MinimumReplayVersion";

    /// <summary>
    /// The configuration key of <see cref="MinimumPhoneReplayVersion"/>.
    /// </summary>
    public const string MinimumPhoneReplayVersionKey = "Versioning:MinimumPhoneReplayVersion";

    /// <summary>The version replays must be written by; absent where the setting is absent or malformed.</summary>
    public string? MinimumReplayVersion => Floor(MinimumReplayVersionKey);

    /// <summary>The version a phone's own syncs must be written by. Absent or malformed is no floor.</summary>
    public string? MinimumPhoneReplayVersion => Floor(MinimumPhoneReplayVersionKey);

    private string? Floor(string key)
    {
        var value = configuration[key];
        // The trimmed text is returned, so a floor of " 0.34.0 " is compared as 0.34.0.
        return value is null || Core.Replay.ClientVersions.Parse(value) is null ? null : value.Trim();
    }

    /// <summary>Whether a client version is below the floor every client replays against.</summary>
    public bool IsBelowFloor(string? clientVersion) => IsBelowFloor(clientVersion, null);

    /// <summary>
    /// Whether a client of the given kind is below the floor it is measured against: a phone is held
    /// to its own floor, and everything else to the one every client replays against.
    /// </summary>
    public bool IsBelowFloor(string? clientVersion, string? clientApp) =>
        Core.Replay.ClientVersions.IsBelow(clientVersion,
            Core.Replay.ClientApps.IsPhone(clientApp) ? MinimumPhoneReplayVersion : MinimumReplayVersion);
}
