using static Raldalio.Core.Payroll.NativePayRules;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Snapshot of one pay run's appointments: the visits, the kinds by id and the leave. Kinds is
/// keyed by the visit's KindId, while KindOnTheDay is keyed by the visit's string Key.
/// </summary>
public sealed record PayRunAppointmentsRead(
    IReadOnlyList<Visit> Visits,
    IReadOnlyDictionary<int, Kind> Kinds,
    IReadOnlyList<Leave> Leave)
{
    /// <summary>
    /// Visit key → the current <see cref="Kind"/>, for visits whose stored
    /// kind is stale. It serves <see cref="KindOf"/>; an absent key is
    /// safe - the getter falls back to the stored kind.
    /// </summary>
    public IReadOnlyDictionary<string, Kind> KindOnTheDay { get; init; }
        = new Dictionary<string, Kind>();

    /// <summary>
    /// The per-visit override wins over the stored KindId. If neither has an entry,
    /// GetValueOrDefault returns null for the Kind.
    /// </summary>
    public Kind KindOf(Visit v)
        => KindOnTheDay.TryGetValue(v.Key, out var k)
            ? k
            : Kinds.GetValueOrDefault(v.KindId);
}
