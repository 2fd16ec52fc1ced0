using System.Text.RegularExpressions;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile;

/// <summary>
/// What the Notes tab shows, with the searching, filtering and day maths kept
/// out of the markup.
///
/// Everything is worked out from the one list the server has already decided
/// somebody may open — searching filters that list and never asks the server
/// again. A note somebody may not open is not in the list, so there is nothing
/// here that could be given back: every rule in this class is about how an
/// allowed note is shown, never about who sees one.
/// </summary>
public sealed class ProfileNoteFeed
{
    /// <summary>Past this many characters a note is shown folded down, with the rest behind a Show more.</summary>
    public const int LongAt = 260;

    /// <summary>How many notes open at a time under Show more.</summary>
    public const int Page = 150;

    public ProfileNoteFeed(PersonNotesDto source) => Source = source;

    public PersonNotesDto Source { get; }

    public IReadOnlyList<PersonNoteDto> All => Source.Notes;

    /// <summary>How many notes there are at all, whatever the search and filter turn up.</summary>
    public int Total => Source.Notes.Count;

    /// <summary>The notes to show, from the one already fetched, newest first by default.</summary>
    public IReadOnlyList<PersonNoteDto> Shown(string query,
                                              int? categoryId,
                                              IReadOnlyCollection<string>? authors = null,
                                              bool oldestFirst = false)
    {
        // Both filters are off when nothing is given: no authors, or a null category.
        var found = ByAuthors(Matching(query), authors)
            .Where(n => !categoryId.HasValue || n.CategoryId == categoryId.Value);
        // Reversing assumes the server sends the notes newest first, so oldest first is that order
        // turned round rather than a fresh sort by date.
        return oldestFirst ? found.Reverse().ToList() : found.ToList();
    }

    /// <summary>
    /// Keeps the notes somebody picked out by who wrote them. Nothing asked for
    /// means there is nothing to keep by.
    ///
    /// A note somebody could not open is not in the list at all, so picking
    /// somebody out shows nobody anything new — it only narrows what this
    /// person's own list already holds.
    /// </summary>
    private static IEnumerable<PersonNoteDto> ByAuthors(IEnumerable<PersonNoteDto> notes,
                                                        IReadOnlyCollection<string>? authors)
        => authors == null || authors.Count == 0
            ? notes
            : notes.Where(n => authors.Contains(n.AuthorName));

    /// <summary>
    /// Everyone who wrote a shown note, so the footer can tell somebody WHOSE
    /// notes they are looking at.
    /// </summary>
    public IReadOnlyList<Author> Authors(string query, int? categoryId, IReadOnlyCollection<string> picked)
    {
        // The pool ignores the author filter on purpose, so picking one author does not hide the
        // others or change their counts.
        var pool = Matching(query)
            .Where(n => !categoryId.HasValue || n.CategoryId == categoryId.Value)
            .ToList();

        // The picked names are added so that an author somebody picked still shows with a count of
        // 0 after the search leaves none of their notes. Names are deduplicated by exact case, so
        // "Ann" and "ann" are listed twice, but they are sorted ignoring case.
        return pool.Select(n => n.AuthorName)
            .Concat(picked)
            .Distinct(StringComparer.Ordinal)
            .OrderBy(a => a, StringComparer.OrdinalIgnoreCase)
            .Select(a => new Author(a, pool.Count(n => n.AuthorName == a)))
            .ToList();
    }

    /// <summary>Every note, or the ones the search leaves in.</summary>
    public IEnumerable<PersonNoteDto> Matching(string? query)
    {
        var q = query?.Trim();
        // A query that is null, empty or only spaces shows every note.
        if (string.IsNullOrEmpty(q))
            return All;
        return All.Where(n => n.Title.Contains(q, StringComparison.OrdinalIgnoreCase)
                           || n.Body.Contains(q, StringComparison.OrdinalIgnoreCase)
                           || n.AuthorName.Contains(q, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// How many notes there are to see, in how many ways — under each category
    /// as the admin saw fit to name it, in the admin's order.
    ///
    /// The categories are taken from every note rather than the ones the search
    /// turned up, so the list does not move while somebody is typing.
    /// </summary>
    public IReadOnlyList<Stat> Stats(string query, IReadOnlyCollection<string>? authors = null)
    {
        // Counted from the notes the search and the author filter have kept, so
        // the counts agree with the list next to them.
        var matching = ByAuthors(Matching(query), authors).ToList();

        // Each category gets its place in the admin's list. A category that notes use but the list
        // lacks sorts after every listed one, and among those the label decides the order.
        var order = Source.Categories.Select((c, i) => (c.Id, i)).ToDictionary(x => x.Id, x => x.i);
        // A category's label is taken from the first note in it, so notes are expected to agree on
        // the name for an id.
        var dated = All.GroupBy(n => n.CategoryId)
            .Select(g => (Id: g.Key, Label: g.First().CategoryName))
            .OrderBy(c => order.TryGetValue(c.Id, out var i) ? i : int.MaxValue)
            .ThenBy(c => c.Label, StringComparer.OrdinalIgnoreCase);

        // The first entry is the overall count and has no category id. Its label is "note" only
        // when exactly one note is kept.
        var stats = new List<Stat> { new(null, matching.Count == 1 ? "note" : "notes", matching.Count) };
        // A category with no kept notes still gets an entry, with a count of 0, because the
        // categories come from every note.
        stats.AddRange(dated.Select(c => new Stat(c.Id, c.Label, matching.Count(n => n.CategoryId == c.Id))));
        return stats;
    }

    /// <summary>
    /// Whether to show the counts at all: always for a client's record, and
    /// otherwise when there is more than one kind of note to tell between.
    /// </summary>
    public bool ShowsStats(bool isClient)
        => isClient || All.Select(n => n.CategoryId).Distinct().Count() > 1;

    /// <summary>The feed grouped by the month a note was written in, in the order the notes come in.</summary>
    public static IReadOnlyList<Month> ByMonth(IEnumerable<PersonNoteDto> notes)
        => notes.GroupBy(n => (n.Date.Year, n.Date.Month))
            .Select(g => new Month(
                new DateTime(g.Key.Year, g.Key.Month, 1).ToString("MMMM yyyy"),
                [.. g]))
            .ToList();

    public static string Day(DateTime date) => date.ToStamp("d MMM yyyy");

    public static string Meta(PersonNoteDto note)
    {
        var text = $"{note.AuthorName} · {Day(note.Date)}";
        // "Edited by" is added only when an editor name is present and not empty.
        return note.EditedBy is { Length: > 0 } editor ? text + $" · edited by {editor}" : text;
    }

    /// <summary>
    /// Whether a note has enough in it to fold down — otherwise the link to
    /// open it would say things nobody has added.
    /// </summary>
    public static bool IsLong(PersonNoteDto note)
    {
        var body = Body(note.Body);
        // Any kept line break counts as long even when the note is short. This works because Body
        // has already removed line breaks that only held blank space.
        return body.Length > LongAt || body.Contains('\n');
    }

    /// <summary>
    /// A note with the blank lines taken off both ends, runs of blank lines
    /// kept to one, and spaces that were only typed for their looks taken out.
    /// </summary>
    public static string Body(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return string.Empty;

        var kept = new List<string>();
        // "\r\n" is replaced before any lone '\r'. Otherwise each Windows line break would become
        // two breaks and add a blank line.
        foreach (var line in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            // Runs of two or more spaces, tabs or non-breaking spaces become one space, and the
            // ends are trimmed. For example, "a \t  b  " becomes "a b". A single tab between words
            // is left as it is.
            var mended = Spaces.Replace(line, " ").Trim();
            // A blank line is dropped when it comes first or follows another blank line, so
            // "\n\nx\n\n\ny" becomes "x\n\ny".
            if (mended.Length == 0 && (kept.Count == 0 || kept[^1].Length == 0))
                continue;
            kept.Add(mended);
        }

        // Blank lines at the end can only be removed after the loop, because while it runs there
        // is no knowing whether text follows them.
        while (kept.Count > 0 && kept[^1].Length == 0)
            kept.RemoveAt(kept.Count - 1);

        return string.Join('\n', kept);
    }

    /// <summary>Who can read a note, for the tooltip — in the admin's own wording.</summary>
    public static string TierTitle(PersonNoteDto note) => $"Who can read this note: {note.TierName}";

    /// <summary>How many notes are shown against how many exist — just the one number when there is no search to compare it with.</summary>
    public static string CountLabel(int shown, int total) => shown == total ? $"{total}" : $"{shown} of {total}";

    /// <summary>The closing words under the list: how many there are, whose, in what order, and what narrows them.</summary>
    public static string Footer(int shown,
                                int total,
                                string? category,
                                string? query,
                                bool isClient,
                                IReadOnlyCollection<string>? authors = null,
                                bool oldestFirst = false,
                                bool self = false)
    {
        // For example, 4 shown of 10 gives "4 of 10", while 10 of 10 gives just "10".
        var count = shown == total ? $"{total}" : $"{shown} of {total}";

        // Whose notes these are is the thing somebody is looking at them for,
        // so it is said here rather than taken for granted.
        var whose = self ? " on your record" : (isClient ? " on this record" : "");
        // The plural follows the total, not the shown count. So the footer reads "1 of 3 notes",
        // and "1 note" only when the total is 1.
        var text = $"{count} {(total == 1 ? "note" : "notes")}{whose}, {(oldestFirst ? "oldest" : "newest")} first";
        if (!string.IsNullOrEmpty(category))
            text += $", {category} only";
        // Several authors are joined with "or" because a note matches any one of them.
        if (authors is { Count: > 0 })
            text += $", written by {string.Join(" or ", authors)}";
        var q = query?.Trim();
        if (!string.IsNullOrEmpty(q))
            text += $", matching “{q}”";
        text += ".";

        // On somebody's own record the client alert sentence is never added, even when isClient is
        // also true.
        if (self)
            return text + " Each note says who wrote it and when.";

        if (isClient)
            text += " A client alert is not a note — it shows above every tab and is kept there.";

        return text + " Who wrote each note and when is what it says; who changed it is in History.";
    }

    /// <summary>What there is to say when there are no notes at all, or none that match.</summary>
    public static string EmptyTitle(int total, bool ownOnly = false, string? personFirst = null)
        => total > 0 ? "No notes match"
            : ownOnly ? $"You have not written a note about {personFirst ?? "this person"}"
            : "No notes on this record";

    /// <summary>What to do about it.</summary>
    public static string EmptyNote(int total, bool canAdd, bool self = false)
        => total > 0 ? "Clear the search and filter, or pick another category."
            : canAdd ? "Press Add note to write one."
            : self ? "There are no notes on your record for you to read yet."
            : "Nothing has been written about this person yet.";

    /// <summary>
    /// The line that goes down the middle of the page — whose notes are on it
    /// and how to get the rest of the record. It is shown whenever access has
    /// been approved, or somebody's own notes are what they are looking at,
    /// because the page is no longer the whole record and nothing else on it
    /// says that.
    /// </summary>
    public static Strip? StaffStrip(bool ownOnly,
                                    Approval? approval,
                                    DateTime? pendingSince,
                                    Decline? declined,
                                    bool canRequest,
                                    string personFirst,
                                    string? leaderName,
                                    string opensTo = "below")
    {
        // An approval wins over every other state, including a pending request or a decline. The
        // strip then offers no ask button (CanAsk is false).
        if (approval != null)
            return new Strip(
                approval.Until is { } until
                    ? $"Open to you until {Day(until)}."
                    : "Open to you until you give it back.",
                approval.ByName is { Length: > 0 } by
                    ? $"Approved by {by}{(approval.On is { } on ? $" on {Day(on)}" : "")}."
                    : "",
                false,
                AskLabel: "Request access");

        // Without an approval, the strip is shown only when somebody sees just their own notes.
        if (!ownOnly)
            return null;

        // It is said whether a request is still being waited on, because until it
        // is, somebody would otherwise think the way to read everything had been
        // shut to them by whoever has it.
        if (pendingSince != null)
            return new Strip($"Access requested on {Day(pendingSince.Value)}.",
                             "Until it is approved you see the notes you wrote. Access requested at the top of the page shows who it went to.",
                             false);

        // A decline is said here, with its reason, so somebody knows why they
        // cannot read the rest of this record.
        if (declined != null)
            return new Strip(
                declined.Reason is { Length: > 0 } reason
                    ? $"{declined.ByName} declined on {Day(declined.On)}: “{reason}”"
                    : $"{declined.ByName} declined on {Day(declined.On)}.",
                "", canRequest, AskLabel: "Ask again");

        // The ask button and the sentence inviting a request appear together, both controlled by
        // canRequest.
        return new Strip(
            $"You see the notes you wrote about {personFirst}.",
            $"{ReadersLine(personFirst, leaderName, opensTo)}{(canRequest ? " Ask for access to read them." : "")}",
            canRequest);
    }

    /// <summary>
    /// Who somebody's OTHER notes are read by, said the way this record's
    /// policy says it: anyone who outranks the person, their team leader, or
    /// their team leader and the leaders of the teams above.
    ///
    /// Nothing here names a note or a note's wording, so it says where the rest
    /// of the record lives without saying who is in it.
    /// </summary>
    public static string ReadersLine(string personFirst, string? leaderName, string opensTo)
    {
        // opensTo takes "rank", "led" or anything else. Any other value, including the default
        // "below", gets the wording that also names the leaders of the teams above.
        if (opensTo == "rank")
            return $"Anyone who outranks {personFirst} reads them.";

        // An empty leader name is treated the same as none, so the sentence never ends in a stray
        // ", ".
        var leader = leaderName is { Length: > 0 } name ? (string?)name : null;

        // The person's own team leader is said first, by name, because it is
        // the one somebody is most likely to recognise.
        var senior = $"{personFirst}'s team leader{(leader is { } l ? $", {l}" : "")}";

        return opensTo == "led"
            ? $"{personFirst}'s other notes are read by {senior}."
            : $"{personFirst}'s other notes are read by {senior}, and the leaders of the teams above.";
    }

    /// <summary>
    /// Compiled once and shared, because Body runs this on every line of every note each time the
    /// list is redrawn.
    /// </summary>
    private static readonly Regex Spaces = new("[ \t\u00a0]{2,}", RegexOptions.Compiled);

    public sealed record Author(string Name, int Count);

    public sealed record Stat(int? CategoryId, string Label, int Count);

    public sealed record Month(string Label, IReadOnlyList<PersonNoteDto> Notes);

    public sealed record Strip(string Title, string Line, bool CanAsk, string AskLabel = "Request access");

    public sealed record Approval(DateTime? Until, string? ByName, DateTime? On);

    public sealed record Decline(string ByName, DateTime On, string? Reason);
}
