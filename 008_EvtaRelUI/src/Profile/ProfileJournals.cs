namespace EvtaRel.UI.Profile;

using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;
using EvtaRel.UI.Components;

/// <summary>The right-hand journals feed on a client profile, as a manager reads it.</summary>
public static class ProfileJournals
{
    /// <summary>Page size of the all-journal view.</summary>
    public const int AllPageSize = 30;

    /// <summary>Segment key of the notes feed.</summary>
    public const string NotesFeed = "notes";

    /// <summary>Segment key of the journals feed.</summary>
    public const string JournalsFeed = "journals";

    /// <summary>The client's plan tab.</summary>
    public static string PlanRoute(int clientId)
    {
        return $"/people/{clientId}?tab=plan";
    }

    /// <summary>The relative URL of one entry — the dashboard, the entry section, the entry itself.</summary>
    public static string EntryRoute(int clientId, int journalId)
    {
        return $"/people/{clientId}?tab=dashboard&feed=journals&entry={journalId}";
    }

    /// <summary>The menu's reach to a single entry, named by the client's first name.</summary>
    public static string OpenEntryLabel(string client)
    {
        // A null, empty or all-space name has no first word and falls back to the generic label.
        // "Ana Maria Lopes" gives "Open on Ana's dashboard".
        var first = (client ?? "").Split(' ', System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

        return first is null ? "Open on the client's dashboard" : "Open on " + first + "'s dashboard";
    }

    /// <summary>The menu's reach to the client's plan, named by the client's first name.</summary>
    public static string OpenLabel(string client)
    {
        // The fallback matches OpenEntryLabel. "Ana Maria Lopes" gives "Open on Ana's plan".
        var first = (client ?? "").Split(' ', System.StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

        return first is null ? "Open on the client's plan" : "Open on " + first + "'s plan";
    }

    /// <summary>Review belongs to a holder of the review key, on someone else's entry.</summary>
    public static bool OffersReview(bool holdsReviewKey, int? status, int authorId, int readerId) =>
        holdsReviewKey && authorId != readerId && status is >= 1 and <= 4;

    /// <summary>The status word of a feed row; a missing status reads as 0.</summary>
    public static string StatusOf(CaseloadFeedItemDto r) => JournalReviewRules.StatusWord(r.Status ?? 0, false);

    /// <summary>The goal of a feed row, or "No goal named" when there is none.</summary>
    public static string GoalOf(CaseloadFeedItemDto r) => string.IsNullOrWhiteSpace(r.Goal) ? "No goal named" : r.Goal;

    public static string EmptyNote(string first) => "Entries " + first + " writes on a client's goals appear here once they are submitted.";

    /// <summary>The journal profile's shape, whatever feed it came off.</summary>
    public static FeedEntryDto FeedEntryOf(ClientJournalEntryDto e) => new()
    {
        Id = e.Id,
        Text = e.Text,
        AuthorName = e.Author,
        Date = e.Written,
        Against = e.Goal,
        PhotoIds = e.PhotoIds
    };

    /// <summary>Grouped per month, in the order the entries come.</summary>
    public static IReadOnlyList<Month> ByMonth(IEnumerable<FeedEntryDto> entries) =>
        entries.GroupBy(e => (e.Date.Year, e.Date.Month))
            .Select(g => new Month(new DateTime(g.Key.Year, g.Key.Month, 1).ToString("MMMM yyyy"), g.ToList()))
            .ToList();

    public sealed record Month(string Label, IReadOnlyList<FeedEntryDto> Entries);

    /// <summary>Whether an entry is long enough that the reader may want the whole entry rather than the excerpt.</summary>
    public static bool IsLong(FeedEntryDto entry)
    {
        var body = ProfileNoteFeed.Body(entry.Text);

        // An empty body is never long. Otherwise a body over 260 characters, or any line break,
        // counts as long.
        return body is { Length: > 0 } && (body.Length > 260 || body.Contains('\n'));
    }

    /// <summary>The foot line under the journal: how many entries are shown and whether older ones remain.</summary>
    public static string JournalFoot(int shown, bool more) =>
        shown == 1
            ? more ? "The newest entry. Show older entries reads more." : "1 entry, the whole journal."
            : more ? $"The newest {shown} entries. Show older entries reads more." : $"{shown} entries, the whole journal, newest first.";

    /// <summary>All entries' foot when only reviewed entries are shown; null otherwise.</summary>
    public static string? AllReviewedOnlyNote(bool reviewedOnly, bool isOwn)
    {
        if (!reviewedOnly)
        {
            return null;
        }

        // The reader's own view explains that approval is pending. Another reader is told that
        // their own entries are shown as well.
        return isOwn
            ? "Entries appear here once a manager has approved them."
            : "Only approved entries are shown, and your own.";
    }

    /// <summary>The status pill for a row, or null for a row with status 3.</summary>
    public static string? AllStatusOf(ClientJournalEntryDto e) => e.Status switch
    {
        3 => null,
        _ => string.IsNullOrWhiteSpace(e.StatusWord) ? JournalReviewRules.StatusWord(e.Status, false) : e.StatusWord
    };

    /// <summary>The feed switch between notes and journals.</summary>
    public static IReadOnlyList<DsSegmentScope.Segment> NotesFeedSegments { get; } = new[]
    {
        new DsSegmentScope.Segment(NotesFeed, "Notes"),
        new DsSegmentScope.Segment(JournalsFeed, "Journals"),
    };

    /// <summary>Turns the new-entry panel on once per arrival at the address that asks for it.</summary>
    public sealed class NewFromAddress
    {
        public const string Open = "journal:new";

        private bool _taken;

        /// <returns>visible: whether the panel is on; dispensed: whether this call is the one that turns it on.</returns>
        public (bool Visible, bool Dispensed) Arrive(string? open)
        {
            // Any other address resets the flag, so leaving and coming back to "journal:new" turns
            // the panel on again.
            if (!string.Equals(open, Open, StringComparison.Ordinal))
            {
                _taken = false;
                return (false, false);
            }

            // On a repeat arrival at the same address the panel stays visible but is not dispensed
            // a second time.
            if (_taken)
            {
                return (true, false);
            }

            _taken = true;

            return (true, true);
        }
    }

    /// <summary>The "All journal" view, as a manager reads it: no goal named.</summary>
    public sealed class AllJournal
    {
        private readonly List<FeedEntryDto> _entries = [];
        private readonly Dictionary<int, string?> _status = [];
        private readonly Dictionary<int, int> _returnedBy = [];

        public IReadOnlyList<FeedEntryDto> Entries => _entries;

        public bool More { get; private set; }

        /// <summary>Whether the server showed reviewed entries only.</summary>
        public bool ReviewedOnly { get; private set; }

        public bool Busy { get; private set; }

        public bool Closed { get; private set; }

        /// <summary>The query for the next page, or null while one is in flight or once the view is closed.</summary>
        public ClientJournalQuery? Ask()
        {
            // At most one page is in flight. Take or Failed must follow every query handed out, or
            // Ask keeps returning null.
            if (Busy || Closed)
            {
                return null;
            }

            Busy = true;

            // Take matches the page size, so a full page plus HasMore from the server drives the
            // next request.
            return new ClientJournalQuery { Skip = _entries.Count, Take = ProfileJournals.AllPageSize };
        }

        /// <summary>True if it was for this view; false once closed, so a superseded reply cannot answer a query for a different client.</summary>
        public bool Take(ClientJournalPageDto page)
        {
            Busy = false;

            if (Closed)
            {
                return false;
            }

            // Entries are de-duplicated by Id because Skip is the count kept so far: if entries
            // shift between pages, an overlapping row is dropped and Skip still counts only
            // distinct entries.
            foreach (var e in page.Items)
            {
                if (!_entries.Any(s => s.Id == e.Id))
                {
                    _entries.Add(ProfileJournals.FeedEntryOf(e));

                    var pill = ProfileJournals.AllStatusOf(e);

                    // Status 3 rows get no pill and are never stored, so StatusOf returns null for
                    // them.
                    if (pill is not null)
                    {
                        _status[e.Id] = pill;
                    }

                    // Only status 2 entries are recorded with their author, so OffersRewrite is
                    // false for every other entry.
                    if (e.Status == 2)
                    {
                        _returnedBy[e.Id] = e.AuthorId;
                    }
                }
            }

            // More and ReviewedOnly always take the latest page's values, not a merge across
            // pages.
            More = page.HasMore;
            ReviewedOnly = page.ReviewedOnly;

            return true;
        }

        /// <summary>
        /// This frees the view after a failed fetch, so the next Ask can retry from the same Skip.
        /// </summary>
        public void Failed() => Busy = false;

        /// <summary>Closed: a fetch that resolves afterwards is ignored.</summary>
        public void Close() => Closed = true;

        /// <summary>
        /// Entries without a stored pill read as null.
        /// </summary>
        public string? StatusOf(int entryId) => _status.GetValueOrDefault(entryId);

        public bool OffersRewrite(int entryId, int? readerId, bool writesJournals)
        {
            if (!writesJournals || readerId is not { } me)
            {
                return false;
            }

            // Status 2 is passed as a constant because only status 2 entries are kept in
            // _returnedBy.
            return _returnedBy.TryGetValue(entryId, out var authorId) && JournalWriteRules.CanResubmit(authorId, me, 2);
        }
    }
}
