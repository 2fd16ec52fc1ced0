using System.Text.Json.Serialization;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Raldalio.Core.Time;

namespace Raldalio.Client.Offline;

/// <summary>
/// The account's committed-copy record: its format and schema, the committed generation, the key
/// ids, and the UTC times the copy was built, acknowledged, usable until, capped at by the server,
/// the highest server time seen, and when its expiry was shown.
/// </summary>
public sealed record CopyMeta
{
    public int Format { get; init; } = 1;

    public int Schema { get; init; } = 1;

    /// <summary>The committed store generation (0 for none).</summary>
    public int CommittedGeneration { get; init; } = 0;

    public string? PinKeyId { get; init; }

    public IReadOnlyList<string> KeyIds { get; init; } = [];

    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime? BuiltAtUtc { get; init; }

    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime? AckedAtUtc { get; init; }

    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime? UsableUntilUtc { get; init; }

    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime? ServerCapUtc { get; init; }

    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime? ServerHighWaterUtc { get; init; }

    /// <summary>When the expired screen was shown.</summary>
    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime? ExpiredSeenAtUtc { get; init; }
}

/// <summary>
/// Pure copy-metadata rules: the server-clock high-water mark, which only ever moves forward.
/// No volume, no key, no store.
/// </summary>
public static class CopyMetaRules
{
    /// <summary>
    /// The single merge the copy's metadata writes go through: a change never lowers the
    /// server-clock high-water mark, whatever the caller's copy of the record said; every other
    /// field takes the change as made.
    /// </summary>
    public static CopyMeta Update(CopyMeta current, Func<CopyMeta, CopyMeta> change)
    {
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(change);
        // A change that returns null throws instead of wiping the record.
        var updated = change(current) ?? throw new InvalidOperationException("A change to the copy's record returned nothing.");
        // A change that leaves out the mark or lowers it gets the kept mark back. For example,
        // kept 10:05 and changed to 10:00 stays at 10:05. A record with no mark takes whatever the
        // change sets.
        if (current.ServerHighWaterUtc is { } mark && (updated.ServerHighWaterUtc is not { } seen || seen < mark))
            updated = updated with { ServerHighWaterUtc = mark };
        return updated;
    }

    /// <summary>
    /// Marks a server clock sample on the copy's metadata, advancing only: a sample at or below
    /// the kept mark leaves the record untouched, and the first sample sets it.
    /// </summary>
    public static CopyMeta SawServerTime(CopyMeta current, DateTime serverUtc)
    {
        ArgumentNullException.ThrowIfNull(current);
        // Only UTC is taken, so a local or unspecified time cannot be compared with the UTC mark
        // as if it were UTC.
        if (serverUtc.Kind != DateTimeKind.Utc) throw new ArgumentException("A server time is UTC.", nameof(serverUtc));
        // A sample equal to the mark returns the same instance, so callers can tell there was no
        // change by reference.
        return current.ServerHighWaterUtc is { } mark && mark >= serverUtc ? current : current with { ServerHighWaterUtc = serverUtc };
    }
}

/// <summary>
/// The inert record store: no copy is kept, so reads report absent and an update returns no record.
/// </summary>
public sealed class NoCopyMetaStore : ICopyMetaStore
{
    public Task<OfflineRecordRead<CopyMeta>> ReadAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        Task.FromResult<OfflineRecordRead<CopyMeta>>(OfflineRecordRead<CopyMeta>.Absent);

    /// <summary>
    /// Returns null, not a new record, so a caller cannot think an update was stored; the change is
    /// never run.
    /// </summary>
    public Task<CopyMeta?> UpdateAsync(OfflineAccount account, Func<CopyMeta, CopyMeta> change, CancellationToken cancellationToken = default) =>
        Task.FromResult<CopyMeta?>(null);
}
