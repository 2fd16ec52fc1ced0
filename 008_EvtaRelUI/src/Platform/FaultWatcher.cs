namespace EvtaRel.UI.Platform;

using System.Net;

using Raldalio.Application.DTOs.Management;
using Raldalio.Client;

/// <summary>
/// Supervisor's eyes on the faults page.
/// </summary>
/// <remarks>
/// It asks where the report stream has got to rather than reading the list. The first turn only records the cursor.
/// </remarks>
public sealed class FaultWatcher
{
    /// <summary>The newest report id seen, passed as the point to ask after; null before the first turn.</summary>
    public int? After { get; private set; }

    /// <summary>Set the first turn this meets an older server, and never reset.</summary>
    public bool Unsupported { get; private set; }

    /// <summary>One pass: asks what is new, and returns it unless there is nothing to say.</summary>
    /// <remarks>Failures are swallowed; the turn then returns nothing.</remarks>
    public async Task<FaultWatch?> TurnAsync(IRaldalioApiClient api)
    {
        // Once the server has answered 404, no further requests are made for the life of this
        // watcher.
        if (Unsupported)
        {
            return null;
        }

        FaultWatch watch;

        try
        {
            watch = await api.WatchFaultsAsync(After);
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            // A 404 here means the server has no watch endpoint, so the watcher stops asking
            // rather than failing on every turn.
            Unsupported = true;
            return null;
        }
        catch (Exception)
        {
            // Any other failure is treated as transient: the cursor is kept and the next turn asks
            // from the same point.
            return null;
        }

        if (watch is null)
        {
            return null;
        }

        // The first turn is read before the cursor moves, because it only sets where to start;
        // anything reported before the page opened is not new.
        var first = After is null;

        After = watch.LatestId;

        // Nothing is returned on the first turn, or when no new reports arrived, so the page is
        // only told when there is something to say.
        return first || watch.NewReports == 0 ? null : watch;
    }
}
