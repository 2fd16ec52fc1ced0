using Raldalio.Client;

namespace EvtaRel.UI.Services;

/// <summary>
/// Reads the centres a menu group is about to show before they are opened, taking each
/// from the screen bundle where it carries it and from the API otherwise.
/// </summary>
public sealed class CentreWarmup(IRaldalioApiClient api, LastRead last)
{
    /// <summary>How long an opening waits for its reads.</summary>
    public static readonly TimeSpan Limit = TimeSpan.FromSeconds(8);

    // One read per centre, and only for centres nothing else has read.
    private static readonly CentreRead[] Reads =
    [
        new("appointments", "roster.centre", "roster-centre",
            async a => await a.GetAppointmentCentreAsync(), async s => await s.RosterCentreAsync()),
        new("forms", "forms.viewer", "forms-viewer",
            async a => await a.GetFormsViewerAsync(), async s => await s.FormsViewerAsync()),
        new("forms", "forms.list", "forms-list",
            async a => await a.GetFormsAsync(), async s => await s.FormsListAsync()),
        new("residential", "residential.houses", "houses-centre",
            async a => await a.GetHousesCentreAsync(), async s => await s.HousesCentreAsync()),
        new("comms", "comms.centre", "comms-centre",
            async a => await a.GetCommsCentreAsync(), async s => await s.CommsCentreAsync()),
        new("governance", "governance.centre", "governance",
            async a => await a.GetGovernanceAsync(), async s => await s.GovernanceAsync()),
    ];

    // Only the latest opening keeps what it read.
    private int _run;

    /// <summary>
    /// Reads the centres that are missing. A centre the screen bundle carries is taken from
    /// it; otherwise it is read from the API. Waits at most <see cref="Limit"/>.
    /// </summary>
    public async Task OpenAsync(IReadOnlySet<string> centres, Task<ScreenBundle>? screen = null)
    {
        // Each call takes a new run number; an older run still in flight then sees a mismatch and
        // keeps nothing.
        var run = Interlocked.Increment(ref _run);
        // Taken before any await so values are stored against the generation current when this
        // opening began.
        var generation = last.Generation;
        var tasks = Wanted(centres).Select(async r =>
        {
            try
            {
                // Every read awaits the same screen task; when it faults, the catch drops that
                // read and it does not fall back to the API.
                var bundle = screen == null ? null : await screen;
                var read = bundle is not null && bundle.Has(r.Part)
                    ? await r.FromScreen(bundle)
                    : await r.Read(api);
                if (run == Volatile.Read(ref _run)) last.Keep(r.Key, read, generation);
            }
            catch
            {
                // A failed read leaves nothing recorded.
            }
        }).ToList();
        // Nothing missing means nothing to wait for, so the delay is skipped.
        if (tasks.Count == 0) return;
        // Returns after Limit even if reads are still running; those reads carry on and may still
        // keep their values if no newer opening started.
        await Task.WhenAny(Task.WhenAll(tasks), Task.Delay(Limit));
    }

    /// <summary>
    /// The bundle parts of the centres that are still missing.
    /// </summary>
    public IReadOnlyList<string> PartsFor(IReadOnlySet<string> centres)
        => Wanted(centres).Select(r => r.Part).ToList();

    /// <summary>
    /// A centre already held under its key is skipped, so repeated openings do not read it again.
    /// </summary>
    private IEnumerable<CentreRead> Wanted(IReadOnlySet<string> centres)
        => Reads.Where(r => centres.Contains(r.Centre) && !last.TryGet<object>(r.Key, out _));

    /// <summary>One centre's two routes to the same data: the key the value is
    /// stored under, the part the bundle names it by, and both ways of reading it.</summary>
    private sealed record CentreRead(
        string Centre,
        string Key,
        string Part,
        Func<IRaldalioApiClient, Task<object>> Read,
        Func<ScreenBundle, Task<object>> FromScreen);
}
