using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// Collects UI signals in batches and posts them to the server. There is one
/// entry per screen, holding how often the screen was visited and its counts.
/// Only counts are kept, never the terms or values behind them.
/// </summary>
public sealed class UiSignalLog : ScreenCountLog<UiSignalEntry, UiSignalBatch>
{
    /// <summary>The most distinct counts one entry holds. Any more are dropped.</summary>
    public const int MaxCounts = 400;
    /// <summary>The most distinct seen names one entry keeps. Any more are dropped.</summary>
    public const int MaxSeen = 600;

    public UiSignalLog(Func<IRaldalioApiClient> api, ISessionStorage session,
        IScreenCountStore<UiSignalEntry, UiSignalBatch> store = null,
        TimeProvider clock = null, Func<IConnectionState> connection = null,
        string appVersion = null, string app = null)
        : base(api, session, store, clock, connection, appVersion, app) { }

    /// <summary>Counts a visit.</summary>
    public void Record(UiSignalEntry entry) => Count(entry);

    /// <inheritdoc />
    protected override string ScreenOf(UiSignalEntry entry) => entry.Screen;
    /// <inheritdoc />
    protected override UiSignalEntry Merge(UiSignalEntry was, UiSignalEntry add) => Add(was, add);
    /// <inheritdoc />
    protected override UiSignalBatch Close(Guid batchId, DateTime fromUtc, DateTime toUtc, IReadOnlyList<UiSignalEntry> screens)
        => new UiSignalBatch(batchId, fromUtc, toUtc, App, AppVersion, screens);
    /// <inheritdoc />
    protected override DateTime ToUtcOf(UiSignalBatch batch) => batch.ToUtc;
    /// <inheritdoc />
    protected override Task<bool> SendBatchAsync(IRaldalioApiClient api, UiSignalBatch batch)
        => api.SendUiSignalsAsync(batch);

    /// <summary>Sums two entries for the same screen into one.</summary>
    public static UiSignalEntry Add(UiSignalEntry a, UiSignalEntry b)
    {
        // Counts with the same kind, item and detail are added together.
        var counts = new List<UiSignalCount>(a.Counts.Count + b.Counts.Count);
        // Maps each kind, item and detail to the index of its merged count in the list, so a
        // repeat is added in place rather than appended.
        var touched = new Dictionary<(string, string, string), int>();
        foreach (var count in a.Counts.Concat(b.Counts))
        {
            var key = (count.Kind, count.Item, count.Detail);
            if (!touched.TryGetValue(key, out var at))
            {
                // A new key past the cap is dropped, but a key already held still adds up, so hits
                // for known counts are never lost.
                if (counts.Count >= MaxCounts)
                {
                    // Skipping here leaves the key out of the map, so a later repeat of the same
                    // dropped key is dropped again too.
                    continue;
                }
                touched[key] = counts.Count;
                counts.Add(count);
                continue;
            }

            // Counts are records, so the summed copy replaces the old one at the same index and
            // the first-seen order is kept.
            var was = counts[at];
            counts[at] = was with
            {
                Hits = was.Hits + count.Hits,
                Empty = was.Empty + count.Empty,
                Unpicked = was.Unpicked + count.Unpicked
            };
        }

        // Names from the first entry come first, so when both hold more than the cap together, the
        // older names survive.
        var seen = a.Seen.Concat(b.Seen).Distinct(StringComparer.Ordinal).Take(MaxSeen).ToList();
        // The screen is taken from the first entry; callers only merge entries for the same
        // screen.
        return new UiSignalEntry(a.Screen, a.Visits + b.Visits, counts, seen);
    }
}
