namespace Raldalio.Client.Offline;

/// <summary>
/// The body of the picks record, one account's record of which records that
/// account's user has picked for this device.
/// </summary>
public sealed record OfflinePicksRecord
{
    /// <summary>
    /// Defaults to empty so a body written without picks reads as no picks, not null.
    /// </summary>
    public IReadOnlyList<OfflinePickEntry> Picks { get; init; } = [];
}
