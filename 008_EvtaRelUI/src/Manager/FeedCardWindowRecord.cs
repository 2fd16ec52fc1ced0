using Raldalio.Application.DTOs.Plan;

namespace EvtaRel.UI.Manager;

/// <summary>
/// One row of the caseload feed shown as a card: the item, whether journal
/// cards are reviewed, the card's colour, and who is reading it.
/// </summary>
public sealed record FeedCardWindowRecord(
    CaseloadFeedItemDto Item, bool ReviewsJournals, string Colour, int ReaderId = 0)
{
    /// <summary>Notes carry their own frame class; everything else reads as a journal.</summary>
    public static string KindOf(CaseloadFeedItemDto item) =>
        item.Kind == "Note" ? "feed-note" : "feed-journal";

    /// <summary>
    /// Kind and About are joined with a middle dot; a null About leaves the title ending in " · ".
    /// </summary>
    public static string TitleOf(CaseloadFeedItemDto item) =>
        item.Kind + " · " + item.About;
}
