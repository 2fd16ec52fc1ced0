using System.Globalization;
using System.Text;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Application.DTOs.Users;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// People query responder over the warm copy. It folds the search terms and ANDs them. Numbers
/// are used only once the person is read and the row's own bundle is still inside it. Kind and
/// team filters are set membership. The sort is (last name, first name, personId). Only the
/// emitted page is clipped. Read-only; no connection in this code.
/// </summary>
public sealed class PeopleQueryResponder : IOfflinePeopleReader
{
    private readonly IOfflineSitting _sitting;
    private readonly CopyTrustedClock _clock;
    private readonly IViewingAs? _viewingAs;
    private readonly ILogger? _logger;

    /// <summary>Search is space-separated, up to six distinct terms, ANDed.</summary>
    public const int MaxSearchTerms = 6;

    /// <summary>
    /// <paramref name="sitting"/> is the live opener of the copy; <paramref name="logger"/> is the
    /// People-read category.
    /// </summary>
    public PeopleQueryResponder(IOfflineSitting sitting, CopyTrustedClock? clock = null, IViewingAs? viewingAs = null, ILogger<PeopleQueryResponder>? logger = null)
    {
        _sitting = sitting ?? throw new ArgumentNullException(nameof(sitting));
        // With no clock given, time comes from the system clock through a clock bound to this
        // sitting.
        _clock = clock ?? new CopyTrustedClock(TimeProvider.System, sitting);
        _viewingAs = viewingAs;
        _logger = logger;
    }

    public async Task<CopyPeoplePage> ReadAsync(CopyPeopleQuery query, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(query);
        var copy = ReadableCopy.Of(_sitting, _viewingAs);
        // With no readable copy for this sitting and viewer, the answer is an empty page, not an
        // error.
        if (copy is null) return CopyPeoplePage.Empty;
        try
        {
            var directoryRead = await copy.DirectoryAsync(cancellationToken).ConfigureAwait(false);
            // An unreadable directory is an error, while a missing one simply gives an empty page.
            if (directoryRead.Outcome == CopyReadOutcome.Unreadable) throw new CopyUnreadableException(directoryRead.Failure);

            if (directoryRead is not { Outcome: CopyReadOutcome.Found, Value: { } directory })
                return CopyPeoplePage.Empty;

            // Cover scope, bundle ends and readability are all judged against this one instant, so
            // the whole page is evaluated at a single time.
            var now = await _clock.NowAsync(cancellationToken).ConfigureAwait(false);
            var rows = new CopyRowBundles(copy, now);
            var page = await PageAsync(directory, query, now, false,
                rows.NumbersReadableAsync, cancellationToken, rows.StillHeldAsync).ConfigureAwait(false);
            // A close during the read drops the answer rather than deliver a page from a copy that
            // is no longer installed.
            return ReadableCopy.IsStill(copy, _sitting, _viewingAs) ? page : CopyPeoplePage.Empty;
        }
        catch (ObjectDisposedException)
        {
            // A disposed copy means it was closed mid-read, which gets the same empty answer as a
            // close detected afterwards.
            return CopyPeoplePage.Empty;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { throw; }
        catch (OperationCanceledException timed) { throw CopyUnreadableException.TimedOut(timed); }
        catch (Exception ex) when (ex is not ApiException)
        {
            _logger?.LogWarning("The People list could not be read from the offline copy ({Exception})",
                ex.GetType().Name);
            throw CopyUnreadableException.Fault(ex);
        }
    }

    /// <summary>
    /// The reproduced read over an already-captured directory. <paramref name="trustedNowUtc"/>
    /// is the clock for the cover rows. Numbers are asked of <paramref name="numbersReadable"/>
    /// once per person, and only for a row matched by number or emitted on the page. When
    /// <paramref name="stillHeld"/> is supplied, a cover row with no end of its own must still
    /// hold its bundle.
    /// </summary>
    public static async Task<CopyPeoplePage> PageAsync(
        CopyDirectory directory, CopyPeopleQuery query, DateTime trustedNowUtc, bool descending,
        Func<CopyDirectoryRow, CancellationToken, Task<bool>> numbersReadable,
        CancellationToken cancellationToken = default,
        Func<CopyDirectoryRow, CancellationToken, Task<bool>>? stillHeld = null)
    {
        ArgumentNullException.ThrowIfNull(directory);
        ArgumentNullException.ThrowIfNull(query);
        ArgumentNullException.ThrowIfNull(numbersReadable);

        var terms = SearchTerms(query.Search);
        // A null or empty kind list means no kind filter. Kinds compare ordinally and
        // case-sensitively.
        var kinds = query.Kinds is { Count: > 0 } k
            ? k.ToHashSet(StringComparer.Ordinal)
            : null;
        var teamIds = query.TeamIds is { Count: > 0 } t ? t.ToHashSet() : null;

        // Pass 1: the cover rows in scope; a row with no end of its own must still hold its bundle.
        var surviving = new List<CopyDirectoryRow>();
        foreach (var row in CopyCovers.InScope(directory, trustedNowUtc))
        {
            // With no stillHeld supplied, open-ended rows are kept without a bundle check.
            if (stillHeld is not null
                && CopyCovers.HasNoEndOfItsOwn(row)
                && !await stillHeld(row, cancellationToken).ConfigureAwait(false))
                continue;

            surviving.Add(row);
        }

        var known = new Dictionary<int, bool>();
        var matched = new List<CopyDirectoryRow>();

        foreach (var row in surviving)
        {
            if (kinds is not null && !kinds.Contains(row.Kind)) continue;
            // A row passes when it shares at least one team with the filter.
            if (teamIds is not null && !row.TeamIds.Any(teamIds.Contains)) continue;

            var match = Match(row, terms);
            if (match == RowMatch.None) continue;

            // A number match counts only when the row still carries a number and that person's
            // numbers may be read. The answer is stored in known, which the page clip reuses, so
            // numbersReadable is asked at most once per person across both passes.
            if (match == RowMatch.ByNumber
                && !(HasNumbers(row) && (known.TryGetValue(row.PersonId, out var readable)
                    ? readable
                    : known[row.PersonId] = await numbersReadable(row, cancellationToken).ConfigureAwait(false))))
                continue;

            matched.Add(row);
        }

        // The sort key: stable ordinal collation of the carried last/first name, personId tiebreak.
        IOrderedEnumerable<CopyDirectoryRow> ordered = descending
            ? matched.OrderByDescending(r => Fold(r.LastName), StringComparer.Ordinal).ThenByDescending(r => Fold(r.FirstName), StringComparer.Ordinal)
            : matched.OrderBy(r => Fold(r.LastName), StringComparer.Ordinal).ThenBy(r => Fold(r.FirstName), StringComparer.Ordinal);

        // Page and pageSize below 1 are treated as 1, matching what Answer reports back.
        var page = Math.Max(query.Page, 1);
        var pageSize = Math.Max(query.PageSize, 1);
        // The skip is computed in long and capped at int.MaxValue, so a huge page cannot overflow
        // into a negative skip. For example, page 3 with pageSize 20 skips 40 rows. The personId
        // tiebreak is always ascending, even when descending is set.
        var pageRows = ordered.ThenBy(r => r.PersonId).Skip((int)Math.Min((long)(page - 1) * pageSize, int.MaxValue)).Take(pageSize).ToList();

        // Clip only the emitted page: numbers stay only where they may be read.
        var visible = new List<CopyDirectoryRow>(pageRows.Count);
        foreach (var row in pageRows)
            visible.Add(!HasNumbers(row) || await NumbersReadableOnceAsync(row).ConfigureAwait(false) ? row : row with { ClientNumber = null, NHINumber = null });

        // Total is the count after all filters. The last value is the count of in-scope rows
        // before the kind, team and search filters.
        return new CopyPeoplePage(visible, matched.Count, surviving.Count);

        async Task<bool> NumbersReadableOnceAsync(CopyDirectoryRow row)
        {
            if (!known.TryGetValue(row.PersonId, out var readable))
                known[row.PersonId] = readable = await numbersReadable(row, cancellationToken).ConfigureAwait(false);
            return readable;
        }
    }

    /// <summary>Converts the page into a paged result with the caller's page and pageSize.</summary>
    public static PagedResult<UserListDto> Answer(CopyPeoplePage page, PeopleQueryParameters parameters, CopyReference reference)
    {
        ArgumentNullException.ThrowIfNull(page);
        ArgumentNullException.ThrowIfNull(parameters);
        return new PagedResult<UserListDto>(
            page.Rows.Select(row => CopyTranslators.PeopleRow(row, reference)).ToList(),
            page.Total,
            Math.Max(parameters.Query.Page, 1),
            Math.Max(parameters.Query.PageSize, 1));
    }

    /// <summary>Whitespace split, <c>distinct</c> in order, <c>take 6</c>; fold each term.</summary>
    public static IReadOnlyList<string> SearchTerms(string? search)
        => string.IsNullOrWhiteSpace(search)
            ? new List<string>()
            : Fold(search!).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Distinct(StringComparer.Ordinal).Take(MaxSearchTerms).ToList();

    /// <remarks>
    /// Terms are ANDed; a term found only in a number makes the match one by number.
    /// </remarks>
    private static RowMatch Match(CopyDirectoryRow row, IReadOnlyList<string> terms)
    {
        var numbers = false;
        foreach (var term in terms)
            if (!Contains(row.FirstName, term) && !Contains(row.LastName, term)
                && !Contains(row.PreferredName, term) && !Contains(row.FullName, term))
            {
                // A term found in no name field but in a number marks the whole match as by
                // number. A term found in neither returns None at once, which gives the AND.
                if (Contains(row.ClientNumber, term) || Contains(row.NHINumber, term)) numbers = true;
                else return RowMatch.None;
            }

        return numbers ? RowMatch.ByNumber : RowMatch.ByName;
    }

    private static bool HasNumbers(CopyDirectoryRow row) => row.ClientNumber is not null || row.NHINumber is not null;

    /// <summary>
    /// Terms arrive already folded, so only the field is folded here. A null field never matches.
    /// </summary>
    private static bool Contains(string? field, string term) => field is not null && Fold(field).Contains(term, StringComparison.Ordinal);

    /// <summary>Strips non-spacing marks and lower-cases invariantly.</summary>
    public static string Fold(string text)
    {
        var normalized = text.Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(normalized.Length);
        foreach (var ch in normalized)
            if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) builder.Append(ch);
        // FormD splits accented letters into base plus mark, the marks are dropped, then the rest
        // is recomposed and lower-cased. For example, "Émile" folds to "emile".
        return builder.ToString().Normalize(NormalizationForm.FormC).ToLowerInvariant();
    }

    private enum RowMatch { None, ByName, ByNumber }
}

/// <summary>
/// Per-cover-row bundle reads for People reproduction, memoised per person: <c>Person</c>
/// lookups by id plus one warm holder read. An unreadable read that counts as passing throws;
/// any other miss reads as absent.
/// </summary>
internal sealed class CopyRowBundles
{
    private IOpenedCopy _copy;
    private DateTime _trustedNowUtc;
    private readonly Dictionary<int, Task<CopyPerson?>> _people;
    private Task<CopyHolder?>? _holder;

    public CopyRowBundles(IOpenedCopy copy, DateTime trustedNowUtc)
    {
        _copy = copy;
        _trustedNowUtc = trustedNowUtc;
        _people = new Dictionary<int, Task<CopyPerson?>>();
    }

    public async Task<bool> StillHeldAsync(CopyDirectoryRow row, CancellationToken cancellationToken)
    {
        // Rows with their own end, or with no bundle, are not checked here and always pass.
        if (!CopyCovers.HasNoEndOfItsOwn(row) || !row.HasBundle) return true;
        var person = await PersonAsync(row.PersonId, cancellationToken).ConfigureAwait(false);
        return person is not null && !CopyCovers.BundleHasEnded(person, _trustedNowUtc);
    }

    public async Task<bool> NumbersReadableAsync(CopyDirectoryRow row, CancellationToken cancellationToken)
    {
        // Without a bundle the numbers are never readable.
        if (!row.HasBundle) return false;
        // The holder is read once per instance. The first caller's token drives that shared read.
        var holder = await (_holder ??= HolderAsync(cancellationToken)).ConfigureAwait(false);
        if (holder is null) return false;
        var person = await PersonAsync(row.PersonId, cancellationToken).ConfigureAwait(false);
        return person is not null && new CopyBundleView(person, holder, _trustedNowUtc).Readable("information");
    }

    /// <summary>
    /// The task itself is cached, so repeated lookups for one person share a single read, including
    /// one that faulted.
    /// </summary>
    private Task<CopyPerson?> PersonAsync(int personId, CancellationToken cancellationToken)
        => _people.TryGetValue(personId, out var task) ? task : _people[personId] = ReadPersonAsync(personId, cancellationToken);

    private async Task<CopyPerson?> ReadPersonAsync(int personId, CancellationToken cancellationToken)
    {
        var read = await _copy.PersonAsync(personId, cancellationToken).ConfigureAwait(false);
        ThrowIfPassing(read);
        // A person whose id differs from the one asked for is treated as absent.
        return read is { Outcome: CopyReadOutcome.Found, Value: { } person } && person.PersonId == personId ? person : null;
    }

    private async Task<CopyHolder?> HolderAsync(CancellationToken cancellationToken)
    {
        var read = await _copy.HolderAsync(cancellationToken).ConfigureAwait(false);
        ThrowIfPassing(read);
        return read is { Outcome: CopyReadOutcome.Found, Value: { } holder } ? holder : null;
    }

    private static void ThrowIfPassing<T>(CopyRead<T> read) where T : class
    {
        // Only failures that count as passing throw. Any other unreadable read falls through and
        // reads as absent.
        if (read.Outcome == CopyReadOutcome.Unreadable && CopyReadFailures.IsPassing(read.Failure))
            throw new CopyUnreadableException(read.Failure);
    }
}
