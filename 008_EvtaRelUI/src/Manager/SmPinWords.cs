using System.Globalization;
using Raldalio.Application.DTOs.Plan;

namespace EvtaRel.UI.Manager;

/// <summary>The pinned work feed, and the words the work card shares with the screen that edits the pins.</summary>
public static class SmPinWords
{
    /// <summary>
    /// The row heading the work card and the pin-editing screen share, so both read the same.
    /// </summary>
    public const string Row = "Pinned for assessments";

    /// <summary>
    /// Clients[0] is read only when there is at least one item, so a pin is taken to always bring
    /// its client; with items and no clients this throws.
    /// </summary>
    public static string Sub(CaseloadPinsDto pins)
        => pins.Items.Count == 0 ? "Nothing pinned yet."
        : Count(pins.Items.Count) + " · " + (pins.Clients.Count == 1 ? "1 client" : pins.Clients.Count + " clients") + " · first up " + pins.Clients[0].Name;

    /// <summary>
    /// Thousands are grouped under the current culture, so 1234 reads "1,234 pins" in English.
    /// </summary>
    public static string Count(int n) => n == 1 ? "1 pin" : n.ToString("N0") + " pins";

    /// <summary>A pinned client's review prompt: due date, or overdue since.</summary>
    public static string Review(PinnedClientDto client, DateTime today)
        => client.AssessmentDueOn is DateTime due
            ? (client.AssessmentOverdue || due.Date < today.Date ? "Assessment overdue since " + Day(due) : "Assessment due " + Day(due))
            : "No assessment due";

    /// <summary>Why the work card shows this client's journal: pinned since the last finalised assessment.</summary>
    public static string Since(PinnedClientDto client)
        => client.LastReview is DateTime when
            ? "Pinned since the last finalised assessment, " + Day(when) + " " + when.ToString("yyyy")
            : "No assessment finalised yet, so every pin counts";

    /// <summary>The Manager card's layout: journals under the goal they are linked to, notes last.</summary>
    public static IEnumerable<(string Key, List<CaseloadFeedItemDto> Items)> Groups(IEnumerable<CaseloadFeedItemDto> items)
    {
        // The items are listed once so the two passes below do not enumerate the source twice.
        var all = items.ToList();
        // Journals keep the order their first item appears in; journals with no goal fall under
        // one "No goal linked" group.
        foreach (var group in all.Where(i => i.Kind == "Journal").GroupBy(i => i.Goal ?? "No goal linked"))
            yield return (group.Key, group.ToList());
        // Notes always come after every journal group, and any kind other than Journal or Note is
        // left out.
        var notes = all.Where(i => i.Kind == "Note").ToList();
        // No empty "Notes" heading is yielded when there are no notes.
        if (notes.Count > 0)
            yield return ("Notes", notes);
    }

    /// <summary>A journal names its kind; a note names its category.</summary>
    public static string Meta(CaseloadFeedItemDto item)
    {
        // Author and day always lead; the label is added only when it has text.
        var parts = new List<string> { item.Author, Day(item.When) };
        var label = item.Kind == "Note" ? item.Category : item.Type;
        if (!string.IsNullOrWhiteSpace(label))
            parts.Add(label);
        return string.Join(" · ", parts);
    }

    /// <summary>A note carries its title in the lead, so its text reads after it.</summary>
    public static string Text(CaseloadFeedItemDto item)
        => item.Kind == "Note" && !string.IsNullOrWhiteSpace(item.Title) ? item.Title.Trim() + " — " + item.Body : item.Body;

    /// <summary>Whether the item may be unpinned: only by someone who reviews.</summary>
    public static bool MayUnpin(CaseloadFeedItemDto item, bool reviews) => reviews;

    /// <summary>
    /// Invariant culture keeps the month name in English whatever the browser's culture, e.g. "3
    /// Mar".
    /// </summary>
    private static string Day(DateTime d) => d.ToString("d MMM", CultureInfo.InvariantCulture);
}
