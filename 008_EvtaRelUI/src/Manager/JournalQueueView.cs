using System.Globalization;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;

namespace EvtaRel.UI.Manager;

/// The manager's journal queue: filtering, counting and wording over the rows
/// in memory.
public static class JournalQueueView
{
    public const string FilterClient = "client";
    public const string FilterAuthor = "author";
    public const string FilterGoal = "goal";
    public const string FilterType = "type";
    public const string FilterReturned = "returned";
    public const string FilterPhotos = "photos";

    public const string NoGoal = "No goal";

    public const string ReturnedBefore = "Returned before";
    public const string NeverReturned = "Never returned";
    public const string WithPhotos = "With photos";
    public const string NoPhotos = "No photos";

    /// One row's face in a filter, by its `Filters` key.
    public static string ValueOf(string key, JournalQueueRowDto r) => key switch
    {
        FilterClient => r.Client,
        FilterAuthor => r.Author,
        FilterGoal => string.IsNullOrWhiteSpace(r.Goal) ? NoGoal : r.Goal,
        FilterType => r.Type,
        FilterReturned => r.TimesReturned > 0 ? ReturnedBefore : NeverReturned,
        FilterPhotos => r.PhotoIds.Count > 0 ? WithPhotos : NoPhotos,
        _ => string.Empty,
    };

    /// The day a row was written, or the day it went on the queue when that is not known.
    public static DateTime WrittenOn(JournalQueueRowDto r)
        => (r.Written == default ? r.Since : r.Written).Date;

    /// Whether a row was written within the given days, by whole days; either end may be open.
    public static bool InDates(JournalQueueRowDto r, DateTime? from, DateTime? to)
    {
        // Whole days only, so a time of day on either bound is ignored; a row written any time on
        // `to` still counts.
        var onDay = WrittenOn(r);
        if (from is { } begin && onDay < begin.Date) return false;
        return to is not { } end || onDay <= end.Date;
    }

    /// Space-separated words that all have to appear, in any order and across a row's
    /// own columns. A blank term matches everything.
    public static bool Matches(JournalQueueRowDto r, string? search)
    {
        // Null, empty or spaces-only terms match every row.
        if (string.IsNullOrWhiteSpace(search)) return true;
        // Columns are joined with a control character so a word cannot match across the end of one
        // column and the start of the next.
        string hay = string.Join(
            '\u0001',
            r.Client, r.Author, r.Goal, r.Type, r.Text);
        return search.Split(
            ' ',
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .All(word => hay.Contains(word, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A filter with no picks passes every row; `except` leaves one filter out so its own options
    /// can be counted. Values compare case-sensitively.
    /// </summary>
    static bool Picked(JournalQueueRowDto r, IReadOnlyDictionary<string, IReadOnlyList<string>> picks, string except = null)
        => picks.All(p => p.Key == except || p.Value.Count == 0 || p.Value.Contains(ValueOf(p.Key, r), StringComparer.Ordinal));

    /// The queue narrowed by author, dates and search.
    public static IEnumerable<JournalQueueRowDto> Base(
        IEnumerable<JournalQueueRowDto> rows, int? authorId, DateTime? from, DateTime? to, string search)
        => rows.Where(r => (!authorId.HasValue || r.AuthorId == authorId.Value)
            && InDates(r, from, to) && Matches(r, search));

    /// `Base` plus every filter's pick, oldest or newest first.
    public static IReadOnlyList<JournalQueueRowDto> Shown(
        IEnumerable<JournalQueueRowDto> rows, int? authorId, DateTime? from, DateTime? to,
        string search, IReadOnlyDictionary<string, IReadOnlyList<string>> picks, bool oldestFirst)
    {
        // Ties on time fall back to the journal id, so rows with the same time keep a steady order
        // between renders.
        var shown = Base(rows, authorId, from, to, search).Where(r => Picked(r, picks));
        return (oldestFirst ? shown.OrderBy(When).ThenBy(r => r.JournalId)
                : shown.OrderByDescending(When).ThenByDescending(r => r.JournalId))
            .ToList();
    }

    /// When a row was approved, or else when it went on the queue.
    static DateTime When(JournalQueueRowDto r) => r.ApprovedAt ?? r.Since;

    /// Each filter's options, counted over what `Shown` would show if that
    /// filter's own pick were dropped.
    public static IReadOnlyDictionary<string, IReadOnlyList<GridOption>> Options(
        IEnumerable<JournalQueueRowDto> rows, int? authorId, DateTime? from, DateTime? to,
        string search, IReadOnlyDictionary<string, IReadOnlyList<string>> picks)
    {
        // Materialised once because the list is walked again for each of the six filters.
        var queue = Base(rows, authorId, from, to, search).ToList();
        // Counting each filter with its own pick dropped lets a user see, and add, the other
        // values of a filter they have already narrowed.
        return Filters.ToDictionary(key => key, key => (IReadOnlyList<GridOption>)queue
            .Where(r => Picked(r, picks, except: key))
            .GroupBy(r => ValueOf(key, r), StringComparer.Ordinal)
            .Select(g => new GridOption(g.Key, g.Count()))
            .OrderBy(o => o.Value == NoGoal) // "No goal" last, then by count,
            .ThenByDescending(o => o.Count)  // then by name
            .ThenBy(o => o.Value, StringComparer.OrdinalIgnoreCase)
            .ToList(), StringComparer.Ordinal);
    }

    /// <summary>
    /// Equal when both hold the same non-empty picks, whatever the key order, value order or empty
    /// entries.
    /// </summary>
    public static bool SamePicks(
        IReadOnlyDictionary<string, IReadOnlyList<string>> a, IReadOnlyDictionary<string, IReadOnlyList<string>> b)
    {
        // Empty pick lists are dropped so a filter cleared to nothing equals one never set.
        IEnumerable<string> Flat(IReadOnlyDictionary<string, IReadOnlyList<string>> d)
            => d.Where(p => p.Value.Count > 0)
                .OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + string.Join('\u0001', p.Value.Order(StringComparer.Ordinal)));
        return Flat(a).SequenceEqual(Flat(b));
    }

    public static string TabLabel(JournalQueueTab tab) => tab switch
    {
        JournalQueueTab.Returned => "Returned",
        JournalQueueTab.Approved => "Approved by me",
        _ => "Awaiting review",
    };

    /// <summary>A tab's heading: <see cref="TabLabel"/>.</summary>
    public static string Heading(this JournalQueueTab tab) => TabLabel(tab);

    /// <summary>What a tab holds, as the words after "Nothing in".</summary>
    public static string Subject(this JournalQueueTab tab) => tab switch
    {
        JournalQueueTab.Returned => "the returned entries",
        JournalQueueTab.Approved => "what you approved",
        _ => "the entries awaiting review",
    };

    /// The label for the current date range and the number of entries shown.
    public static string Caption(DateTime? from, DateTime? to, DateTime today, int shown)
        => (from is { } f ? DatePickRules.QuickName(f, to ?? today, today) ?? "Your dates" : "Every date")
            + " · " + JournalQueueWords.Plural(shown, "entry", "entries");

    /// An approved row is measured from its own approval, never from when it went on
    /// the queue.
    public static string Age(JournalQueueRowDto r, DateTime today, JournalQueueTab tab)
        => tab == JournalQueueTab.Approved
            ? "Approved " + JournalReviewRules.AgeLabel(Math.Max(
                0, (today.Date - (r.ApprovedAt ?? r.Since).Date).Days))
            : JournalQueueWords.Age(r.Since, today, onReturned: tab == JournalQueueTab.Returned);

    /// <summary>
    /// Only the awaiting tab can show a row as late; returned and approved rows never do.
    /// </summary>
    public static bool Late(JournalQueueRowDto r, DateTime today, JournalQueueTab tab)
        => tab == JournalQueueTab.Waiting && JournalQueueWords.IsLate(r.Since, today);

    public static string EmptyTitle(JournalQueueTab tab, bool narrowed, string author)
    {
        // A search or filter that hides everything takes priority over the tab's own empty
        // wording.
        if (narrowed) return "Nothing matches";
        return tab == JournalQueueTab.Approved
            ? "Nothing approved by you"
            : JournalQueueWords.EmptyTitle(tab == JournalQueueTab.Returned, author);
    }

    public static string EmptyNote(JournalQueueTab tab, bool narrowed, bool dated,
        string author)
    {
        if (narrowed) return "Clear the search or a filter, or change the dates.";
        if (tab == JournalQueueTab.Approved)
        {
            return dated
                ? "You approved no entries written in these dates. Change dates, or pick Any date."
                : "Entries you approve are kept here, so you can find one again after it leaves the queue.";
        }
        // Without dates the returned and awaiting wording comes from `JournalQueueWords`, keyed by
        // the author.
        if (!dated) return JournalQueueWords.EmptyNote(tab == JournalQueueTab.Returned, author);
        return tab == JournalQueueTab.Returned
            ? "No returned entries were written in these dates. Change dates, or pick Any date."
            : "No entries waiting on you were written in these dates. Change dates, or pick Any date.";
    }

    /// The approved tab's line saying when the entry was approved.
    public static string ApprovedLine(JournalQueueRowDto r, DateTime today)
    {
        if (r.ApprovedAt is not { } when) return "You approved this entry.";
        // Counted in calendar days, so 23:59 yesterday against 00:01 today is "yesterday"; a
        // future date gives a negative count and reads "on" the date.
        int days = (today.Date - when.Date).Days;
        string on = days switch
        {
            0 => "today",
            1 => "yesterday",
            _ => "on " + when.ToString("ddd d MMM", CultureInfo.InvariantCulture),
        };
        // A 12-hour clock with the suffix from the hour: 13:05 reads "1:05pm", 00:30 reads
        // "12:30am".
        string at = when.ToString("h:mm", CultureInfo.InvariantCulture) + (when.Hour < 12 ? "am" : "pm");
        return $"You approved this entry {on}, at {at}.";
    }

    /// <summary>
    /// The filter keys in order; `Options` returns one entry for each, and `ValueOf` answers each
    /// of them.
    /// </summary>
    public static readonly IReadOnlyList<string> Filters =
        [FilterClient, FilterAuthor, FilterGoal, FilterType, FilterReturned, FilterPhotos];
}
