namespace EvtaRel.UI.Platform;

using System.Net;

using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;

/// <summary>
/// The triager's eyes on the feedback queue.
/// </summary>
/// <remarks>
/// <para>Lets the signed-in user know there is new feedback to triage without reloading the page by hand.</para>
///
/// <para>It asks two things — what arrived after the newest id seen, and what activity came after the last
/// activity time — because a report can arrive and be settled before the next look, and the newest id alone
/// would miss that.</para>
///
/// <para>The watch decides nothing about who is shown it; that is the API's check.</para>
/// </remarks>
public sealed class FeedbackWatcher
{
    /// <summary>The newest report id seen, passed as the point to ask after; null before the first turn,
    /// which only records where it stands.</summary>
    public int? After { get; private set; }

    /// <summary>The activity time the last turn reported, passed back so the next turn asks only for what came after.</summary>
    public DateTime? ActivitySince { get; private set; }

    /// <summary>Set the first turn this meets an older server that answers the watch with 404, and never reset.</summary>
    public bool Unsupported { get; private set; }

    /// <summary>One pass: asks what is new, and returns it unless there is nothing to say.</summary>
    /// <remarks>Failures are swallowed; the turn then returns nothing.</remarks>
    public async Task<FeedbackWatch?> TurnAsync(IRaldalioApiClient api)
    {
        // After a 404, no further requests are made; the flag is never cleared.
        if (Unsupported)
        {
            return null;
        }

        FeedbackWatch watch;

        try
        {
            // The id cursor and the activity time are sent together, so a report that arrived and
            // was settled between turns still shows as activity.
            watch = await api.WatchFeedbackAsync(After, ActivitySince);
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            Unsupported = true;
            return null;
        }
        catch (Exception)
        {
            // Any other failure leaves both cursors unchanged, so the next turn asks again from
            // the same point.
            return null;
        }

        if (watch is null)
        {
            return null;
        }

        // The first turn only records where things stand, so the existing queue is not announced
        // as new.
        var first = After is null;

        After = watch.LatestId;

        // If the server gives no activity time, the previous one is kept, so the next turn does
        // not ask from the start.
        ActivitySince = watch.ActivityAt ?? ActivitySince;

        // More counts reports beyond those returned, so a turn with only overflow or only activity
        // is still reported.
        return first || (watch.Reports.Count + watch.More + (watch.Activity?.Count ?? 0)) == 0 ? null : watch;
    }
}
