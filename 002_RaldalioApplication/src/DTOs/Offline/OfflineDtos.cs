using System.Text.Json;

namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// The JSON options every offline copy is written and read with: the web defaults. Callers use this,
/// never a default of their own.
/// </summary>
public static class OfflineCopyJson
{
    /// <summary>
    /// Reader and writer must agree on names and casing. The web defaults use camelCase names and
    /// case-insensitive reading, and a different set here would leave copies that read back empty
    /// or wrong.
    /// </summary>
    public static JsonSerializerOptions Options => JsonSerializerOptions.Web;

    public static byte[] Serialize<T>(T value) => JsonSerializer.SerializeToUtf8Bytes(value, Options);
    /// <summary>
    /// Returns null for a JSON null. Malformed input throws JsonException rather than returning
    /// null.
    /// </summary>
    public static T? Deserialize<T>(ReadOnlySpan<byte> utf8Json) => JsonSerializer.Deserialize<T>(utf8Json, Options);
}

/// <summary>
/// What the offline copies mean, and whether a tablet's copy may keep being read while it is offline.
/// </summary>
public sealed class OfflineCapabilitiesDto
{
    public List<OfflineFamilyDto> Families { get; set; } = new();

    /// <summary>
    /// From this version on, a posted crash report's reply says whether the server kept it.
    /// </summary>
    public bool CrashReportsOnce { get; set; }

    /// <summary>
    /// The minimum replay version for the client-error mutation. Null means no version floor.
    /// </summary>
    public string? MinimumReplayVersion { get; set; }

    /// <summary>
    /// The same floor for a phone's replay. Null means no phone floor.
    /// </summary>
    public string? MinimumPhoneReplayVersion { get; set; }

    /// <summary>The UTC moment, now — for a caller's self-check, not for display.</summary>
    public DateTime ServerUtc { get; set; }

    /// <summary>
    /// The roster-copy sentences shown by every tool that has them.
    /// </summary>
    public string? CopyPicks { get; set; }
    public string? CopyRecent { get; set; }

    /// <summary>
    /// The current snapshot epoch, why it changed, and the live start id. Null on an engine that predates
    /// the fields.
    /// </summary>
    public string? EpochId { get; set; }
    public string? EpochReason { get; set; }
    public string? ServerStartId { get; set; }
}

/// <summary>
/// One offline family: the switch that refuses its tablet writes, its state, and the snapshot table it uses.
/// </summary>
public sealed class OfflineFamilyDto
{
    public string Family { get; set; } = string.Empty;
    public string Switch { get; set; } = string.Empty;
    /// <summary>
    /// A new family starts as "starting" until its real state is set.
    /// </summary>
    public string State { get; set; } = "starting";
    public string? Table { get; set; }
    public string? TableState { get; set; }

    /// <summary>
    /// The family's client schema version.
    /// </summary>
    public int SchemaVersion { get; set; }
}
