using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Core;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

public static class CaseloadFeedWords
{
    public const string Journal = "Journal";
    public const string Note = "Note";

    public const string TileLabel = "Caseload feed";
    public const string Range = "Past 7 days · newest first";
    public const string Back = "← Caseload feed";
    public const string FilterAuthor = "author";
    public const string FilterAbout = "about";
    public const string FilterGoal = "goal";
    public const string FilterCategory = "category";
    public const string FilterReview = "review";
    public const string FilterPinned = "pinned";

    public static IReadOnlyList<string> Kinds(CaseloadFeedDto feed) =>
        [.. feed.ReadsJournals ? new[] { Journal } : [], .. feed.ReadsNotes ? new[] { Note } : []];

    public static string TileSub(CaseloadFeedDto feed)
    {
        var parts = new List<string>();
        if (feed.ReadsJournals) parts.Add(JournalQueueWords.Plural(feed.Items.Count(i => i.Kind == Journal), "journal", "journals"));
        if (feed.ReadsNotes) parts.Add(JournalQueueWords.Plural(feed.Items.Count(i => i.Kind == Note), "note", "notes"));
        return string.Join(" · ", parts) + " this week";
    }

    public static string KindLabel(string kind) =>
        kind == Journal ? "Journals" : kind == Note ? "Notes" : "Everything";

    public static string Align(string kind, IReadOnlyList<string> kinds) =>
        kinds.Count > 0 && kinds[0] == kind ? "l" : "r";

    public static string Meta(CaseloadFeedItemDto item) => item.Author + " → " + item.About;

    /// <summary>What to call out on the card.</summary>
    public static IReadOnlyList<(string Text, string? Tone)> Badges(CaseloadFeedItemDto item, bool reviews, int readerId)
    {
        // A reader never reviews their own entry, so on their own card the status reads as it
        // would for someone who does not review.
        reviews = reviews && item.AuthorId != readerId;
        if (item.Kind == Note)
        {
            return string.IsNullOrEmpty(item.Category)
                ? Array.Empty<(string, string?)>()
                : new[] { ((string Text, string? Tone))(item.Category, null) };
        }
        // No status counts as approved, so the badge is green.
        var status = item.Status ?? JournalReviewRules.Approved;
        var tone = status is JournalReviewRules.Returned or JournalReviewRules.HeldBack ? "ret"
            : status == JournalReviewRules.Approved ? "good"
            : null;
        var badges = new List<(string Text, string? Tone)>
        {
            (item.Type ?? string.Empty, null),
            (JournalReviewRules.StatusWord(status, reviews), tone),
        };
        var photos = JournalPhotoWords.Badge(item.PhotoIds.Count);
        if (photos != null) badges.Add((photos, "photo"));
        return badges;
    }

    /// <summary>Someone is waiting on me. Never on my own entry.</summary>
    public static bool OffersReview(CaseloadFeedItemDto item, bool reviews, int readerId) =>
        reviews && item.Kind == Journal && item.Status == JournalReviewRules.UnderReview && item.AuthorId != readerId;

    /// <summary>Approved or held back already. Whoever holds the queue can still
    /// review it again, the same as a pending entry.</summary>
    public static bool OffersHoldBackReview(CaseloadFeedItemDto item, int status, bool reviews, int readerId) =>
        reviews
        && item.Kind == Journal
        && item.AuthorId != readerId
        && status is JournalReviewRules.Approved or JournalReviewRules.HeldBack;

    public static string HoldBackReviewLine(int status) => status == JournalReviewRules.HeldBack
        ? "Held back from the client and their family. Review it to approve or return it once the concern is dealt with."
        : "This entry is approved. If it should not have been, review it to hold it back and report it.";

    public static bool OffersPin(CaseloadFeedItemDto item, bool reviews) =>
        reviews && (item.Kind == Journal || item.Kind == Note && item.AboutIsClient);

    /// <summary>The button is the state, so it has to say both.</summary>
    public static string PinTitle(CaseloadFeedItemDto item) => PinTitle(item.Pinned, item.About);

    /// <summary>The same wording, off the value it is showing.</summary>
    public static string PinTitle(bool pinned, string about) => pinned
        ? "Pinned for " + about + "'s next assessment. Press to unpin"
        : "Pin for " + about + "'s next assessment: the draft reads what is pinned";

    /// <summary>Blank matches everything. Case-blind.</summary>
    public static bool Matches(CaseloadFeedItemDto item, string? query)
    {
        var q = query?.Trim();
        if (string.IsNullOrEmpty(q)) return true;
        // The fields can be null. Those are skipped, and a blank query has already matched
        // everything.
        string?[] hay = { item.Body, item.Title, item.Author, item.About, item.Goal, item.Category, item.Type };
        return hay.Any(t => t != null && t.Contains(q, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Whose work this is. Written by, or about.</summary>
    public sealed record PersonChip(bool WrittenBy, int Id, string Name)
    {
        public string Label => (WrittenBy ? "Written by " : "About ") + Name;
        public string Title => WrittenBy ? "Show only what " + Name + " wrote" : "Show only what was written about " + Name;
    }

    /// <summary>The people a name could be, offered once a search has something
    /// to match on. Nothing until there are two letters, then only who matches,
    /// and only a person that is not already chosen.</summary>
    public static IReadOnlyList<PersonChip> People(IEnumerable<CaseloadFeedItemDto> items, string? query, int? author, int? about)
    {
        var q = query?.Trim();
        // One letter would match most names, so the chips wait for two letters after trimming.
        if (q == null || q.Length < 2) return Array.Empty<PersonChip>();
        var all = items.ToList();
        // Distinct works on the id and name together. The same id under two spellings gives two
        // chips.
        var writtenBy = all.Select(i => (i.AuthorId, i.Author)).Distinct()
            .Where(p => p.AuthorId != author && p.Author.Contains(q, System.StringComparison.OrdinalIgnoreCase))
            .OrderBy(p => p.Author)
            .Select(p => new PersonChip(true, p.AuthorId, p.Author));
        // Each list is in name order. Writers come before the people written about, and both count
        // toward the limit of six.
        var aboutThem = all.Select(i => (i.AboutId, i.About)).Distinct()
            .Where(p => p.AboutId != about && p.About.Contains(q, System.StringComparison.OrdinalIgnoreCase))
            .OrderBy(p => p.About)
            .Select(p => new PersonChip(false, p.AboutId, p.About));
        // Take(6) caps the row across both lists. Eight matching writers show six chips and no
        // "About" chip.
        return writtenBy.Concat(aboutThem).Take(6).ToList();
    }

    /// <summary>The note categories in the feed, only used to narrow it.</summary>
    public static IReadOnlyList<string> Categories(IEnumerable<CaseloadFeedItemDto> items) =>
        items.Where(i => i.Kind == Note && !string.IsNullOrEmpty(i.Category))
            .Select(i => i.Category!).Distinct().Order().ToList();

    public static string EmptyTitle(bool anything) => anything ? "Nothing matches" : "Nothing written this week";

    public static string EmptyNote(bool anything) => anything
        ? "Clear the search, pick another filter, or show every author."
        : "No journal entries or notes about your caseload in the past 7 days.";

    public static string OpenLabel(CaseloadFeedItemDto item) => item.Kind == Note ? "Open note" : "Open plan";

    public static string OpenRoute(CaseloadFeedItemDto item) => item.Kind == Note
        ? $"/people/{item.AboutId}?tab=notes"
        : $"/people/{item.AboutId}?tab=plan";

    public static IReadOnlyList<string> Kinds(bool readsJournals, bool readsNotes) =>
        [.. readsJournals ? new[] { Journal } : [], .. readsNotes ? new[] { Note } : []];

    public static string DateLabel(DateTime? from, DateTime? to, DateTime today)
        => from is { } f ? DatePickRules.SpanWords(f, to ?? today, today) : "Any date";

    /// <summary>Walking through by month, going on the months on the calendar. Any
    /// other span walks by its own length, so a week is a week back and a week on.</summary>
    public static bool WholeMonth(DateTime from, DateTime to) =>
        from.Day == 1 && to.Date == from.Date.AddMonths(1).AddDays(-1);

    public static (DateTime From, DateTime To) Step(DateTime from, DateTime to, int direction)
    {
        if (WholeMonth(from, to))
        {
            // AddMonths keeps the 1st. The end is the day before the next month starts, so a 28
            // day or a 31 day month stays whole.
            var month = from.AddMonths(direction);
            return (month, month.AddMonths(1).AddDays(-1));
        }
        // The count takes in both ends. 3 to 9 June is 7 days, so the next step is 10 to 16 June.
        var days = (to.Date - from.Date).Days + 1;
        return (from.Date.AddDays(days * direction), to.Date.AddDays(days * direction));
    }

    /// <summary>What pressing each arrow means, out loud. An icon on its own says
    /// "walk backwards"; it does not say by how much.</summary>
    public static (string Prev, string Next) StepLabels(DateTime from, DateTime to)
    {
        if (WholeMonth(from, to))
            return (from.AddMonths(-1).ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture),
                from.AddMonths(1).ToString("MMMM", System.Globalization.CultureInfo.InvariantCulture));
        var days = (to.Date - from.Date).Days + 1;
        return days switch
        {
            1 => ("Previous day", "Next day"),
            7 => ("Previous week", "Next week"),
            14 => ("Previous fortnight", "Next fortnight"),
            _ => ($"Previous {days} days", $"Next {days} days"),
        };
    }

    /// <summary>What is on hand to be looked at, and how much of it.</summary>
    public static string Caption(DateTime? from, DateTime? to, DateTime today, int? total)
    {
        // Without an end date, the range runs up to today. A span with no quick name reads "Your
        // dates".
        var word = from is { } f ? DatePickRules.QuickName(f, to ?? today, today) ?? "Your dates" : "Every date";
        return total is { } n ? word + " · " + JournalQueueWords.Plural(n, "item", "items") : word;
    }

    /// <summary>The heading over the notes an entry was returned with, one group a round.</summary>
    public static string RulingsTitle(int rounds) =>
        Raldalio.Core.JournalReviewRules.RoundsLabel(rounds, onReturnedTab: true) + ": what it came back with";

    public static string WaitingWords(int waiting) =>
        waiting == 0 ? "Nothing waiting on you" : $"{waiting} waiting on you";

    public static string PersonChipKey(PersonChip chip) => chip.WrittenBy ? "Written by" : "About";

    /// <summary>No range said nothing has been written at all, which is not the
    /// same as having written nothing this week.</summary>
    public static string EmptyTitleAnyDate(bool narrowed) => narrowed ? "Nothing matches" : "Nothing written yet";

    public static string EmptyNoteAnyDate(bool narrowed, bool dated) => narrowed
        ? "Clear the search or a filter, or change the dates."
        : dated
            ? "No journal entries or notes about your caseload in these dates. Change dates, or pick Any date."
            : "No journal entries or notes about your caseload yet.";

    /// <summary>Where the entry is in its review. Only a journal entry has one;
    /// a note gets an empty value.</summary>
    public static string ReviewValue(CaseloadFeedItemDto item) => item.Kind != Journal ? string.Empty
        : item.Status switch
        {
            JournalReviewRules.UnderReview => "Waiting on review",
            JournalReviewRules.Returned => "Returned",
            JournalReviewRules.HeldBack => "Held back",
            _ => "Approved",
        };

    /// <summary>Whether the entry is pinned for the next assessment.</summary>
    public static string PinnedValue(CaseloadFeedItemDto item) => item.Pinned ? "Pinned" : "Not pinned";

    /// <summary>On when only <c>Pinned</c> is picked, off when only
    /// <c>Not pinned</c> is, and null for "either, so do not filter".</summary>
    public static bool? PinnedPick(IReadOnlyCollection<string> picks)
    {
        var pinned = picks.Contains("Pinned");
        var notPinned = picks.Contains("Not pinned");
        // Both picked or neither picked both mean no filter, so this gives null.
        return pinned != notPinned ? pinned : null;
    }

    /// <summary>The time on its own.</summary>
    public static string Time(DateTime when) =>
        when.ToString("h:mmtt", System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant();
}
