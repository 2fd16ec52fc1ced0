namespace Raldalio.Client.Offline.Items;

/// <summary>What the server named when it changed hands — the code and the words pair together,
/// so a reason is never kept with nothing saying what it said.</summary>
public sealed record EpochSaid(string EpochId, string Reason, string? StartId = null)
{
    /// <summary>Pairs them, or keeps neither — an epoch said without the reason given with it is not
    /// half kept, it is not kept.</summary>
    public static EpochSaid? Of(string? epochId, string reason, string? startId) =>
        string.IsNullOrWhiteSpace(epochId)
            ? null
            : new EpochSaid(epochId!, reason, string.IsNullOrWhiteSpace(startId) ? null : startId);
}
