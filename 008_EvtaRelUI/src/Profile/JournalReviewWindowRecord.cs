using EvtaRel.UI.Manager;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;

namespace EvtaRel.UI.Profile;

/// <summary>
/// One journal's review life inside its window: the footer, beside the words that read it, and
/// the reasons a holder no longer rereads.
/// </summary>
public sealed record JournalReviewWindowRecord(int JournalId, int ClientId, string Client, int AuthorId, string Author)
{
    /// <summary>
    /// Identifies this window's kind in its handle; together with the journal id it keys which
    /// window holds which entry.
    /// </summary>
    public const string Kind = "journal-review";

    public const string PersonLine = "Staff · Journals";
    public const string LinkTitle = "Opens in the main window";
    public const string ApprovedLine = "This entry is approved.";
    public const string OtherLine = "This entry is not waiting on review.";

    public const string GoneLine =
        "That entry is not one you can review now. It may have been deleted, or its client is no longer one you can see.";

    /// <summary>
    /// Built from a caseload feed row, whose Id is the journal and whose AboutId is the client the
    /// entry is about.
    /// </summary>
    public static JournalReviewWindowRecord For(CaseloadFeedItemDto row) =>
        new(row.Id, row.AboutId, row.About, row.AuthorId, row.Author);

    public string Title => $"Review · {Client} · {Author}";

    public RecordHandle Handle => new(Kind, JournalId, Title, this);

    /// <summary>
    /// The dock opens the author's journals tab, not the client's, since the entry is reviewed as
    /// that author's work.
    /// </summary>
    public string DockRoute => $"/people/{AuthorId}?tab=journals";

    /// <summary>The client's plan.</summary>
    public string PlanRoute => ProfileJournals.PlanRoute(ClientId);

    /// <summary>The client's profile.</summary>
    public string ProfileRoute => $"/people/{ClientId}";

    /// <summary>
    /// The footer a status reads into.
    /// </summary>
    public static JournalReviewFooter FooterFor(int status, bool decidedHere) => decidedHere ? JournalReviewFooter.Outcome :
        status switch
        {
            1 => JournalReviewFooter.Decide,
            2 => JournalReviewFooter.Returned,
            3 => JournalReviewFooter.Approved,
            4 => JournalReviewFooter.Held,
            _ => JournalReviewFooter.Other,
        };

    /// <summary>Hold back is offered where work is still asked for, and not where it was already given away.</summary>
    public static bool OffersHoldBack(JournalReviewFooter footer) =>
        footer is JournalReviewFooter.Decide or JournalReviewFooter.Returned or JournalReviewFooter.Approved;

    /// <summary>Advice to a client is given once, where nothing else has yet been said.</summary>
    public static bool TakesNote(JournalReviewFooter footer) =>
        footer is JournalReviewFooter.Decide or JournalReviewFooter.Held;

    /// <summary>A milestone's Approve carries the consequence its ticking rule can produce.</summary>
    public static string ApproveTitle(JournalReviewDetailDto x) =>
        x.TicksMilestone ? JournalQueueWords.ApproveTitle(x) : "Approve this entry";

    /// <summary>Who sent it back, when, and that its author rewrites it. Shown only while it waits there.</summary>
    public static string? ReturnedLine(JournalReviewDetailDto x, DateTime today)
    {
        // Compares calendar days only, so a return late yesterday still reads "yesterday" however
        // few hours have passed. A Since after today gives a negative count and reads as "today".
        var ago = (today.Date - x.Since.Date).Days;
        // Past yesterday the day is stamped, for example "on" a date three days back, rather than
        // counted.
        var when = ago <= 0 ? "today" : ago == 1 ? "yesterday" : $"on {JournalReviewRules.DayStamp(x.Since, today)}";
        return $"Returned to {x.Author} {when}. It waits on review again when they rewrite it.";
    }

    /// <summary>The state line a footer shows. Outcome is handed in: it was decided in a window.</summary>
    public static string? StateLine(JournalReviewFooter footer, JournalReviewDetailDto x, string? outcome, DateTime today) =>
        footer switch
        {
            JournalReviewFooter.Outcome => outcome,
            JournalReviewFooter.Returned => ReturnedLine(x, today),
            JournalReviewFooter.Approved => ApprovedLine,
            JournalReviewFooter.Held => JournalQueueWords.HeldState(x),
            JournalReviewFooter.Other => OtherLine,
            _ => null,
        };
}
