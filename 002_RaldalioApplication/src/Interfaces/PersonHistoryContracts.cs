namespace Raldalio.Application.Interfaces;

using System.Text.Json;
using Raldalio.Core.Audit;

/// <summary>
/// What the person's history is allowed to show a viewer, worked out ONCE per request.
///
/// Entries carry the profile area they were changed in, so the reads stay narrower than the
/// tenant-wide <see cref="Reports.IAuditExplorerReader"/>: an entry is shown only if its area
/// is both <c>(section view)</c> on the record and a View verb the viewer actually holds.
/// Everything above that is decided here.
///
/// A reader that is handed no access shows nothing verbose - that is the default, and it is
/// also how a reader with access to no history sees the page.
/// </summary>
public sealed record PersonHistoryAccess(
    IReadOnlyList<ProfileArea> VisibleAreas,
    bool TeamsTenantWide,
    IReadOnlyCollection<int> LedTeamIds,
    bool Funding,
    bool Access,
    bool Self = false,
    bool Comms = false,
    ContactOpenOf? ContactOpen = null)
{
    /// <summary>
    /// Whether this person's person-team events are theirs to read at all. The service keeps only
    /// events on teams in <see cref="LedTeamIds"/>; this is the shortcut that says "don't bother
    /// asking" when the answer is nothing.
    /// </summary>
    public bool Teams => Self || TeamsTenantWide || LedTeamIds.Count > 0;

    /// <summary>
    /// Test seam and in-repo caller shape: an unrestricted reader who sees everything the
    /// matrix allows for <paramref name="everyArea"/>. Not for request handling - the
    /// controller builds this per request.
    /// </summary>
    public static PersonHistoryAccess Everything(IReadOnlyList<ProfileArea> everyArea, bool self) =>
        new(everyArea, TeamsTenantWide: true, LedTeamIds: [],
            Funding: true, Access: true, Self: self, Comms: true,
            ContactOpen: ids => Task.FromResult<IReadOnlySet<int>>(ids.ToHashSet()));
}

/// <summary>What one entry moved, with display names the client need not look up.</summary>
public class PersonHistoryEntryDto
{
    /// <summary>
    /// Defaults to the empty string rather than null, so the client can key on it without a null
    /// check.
    /// </summary>
    public string Id { get; set; } = string.Empty;
    public HistorySource Source { get; set; }
    public DateTime OccurredAt { get; set; }

    // Plain text: the client escapes. "in Broken Binder" / "on <that date>".
    public string Where { get; set; } = string.Empty;

    /// <summary>Plain text sentence, README voice.</summary>
    public string What { get; set; } = string.Empty;

    /// <summary>Only on the inbound-message source: "quiet" when nobody was told, null otherwise.</summary>
    public string? WhereNote { get; set; }

    public AuditOutcome Outcome { get; set; }
    /// <summary>
    /// Optional. IsVerbatim says whether this text is exact or only approximate.
    /// </summary>
    public string? Reason { get; set; }

    /// <summary>
    /// Verbatim old value, only on audit rows the Standards say to show word for word:
    /// money grounds and slot retirements (source README:399 and :427). Null on every
    /// other audit row. Safeguarding detail on an "incident grounds" row is already
    /// redacted in <c>IAuditService.WriteAsync</c>; one that slips past to here is the
    /// server prompt's job, not this screen's.
    /// </summary>
    public string? OldValue { get; set; }
    /// <summary>
    /// Shares the verbatim rule with OldValue, since IsVerbatim covers both printed values
    /// together.
    /// </summary>
    public string? NewValue { get; set; }

    /// <summary>
    /// The id, name and role are separate nullables, so any one can be missing without the others.
    /// </summary>
    public int? PerformedByUserId { get; set; }
    public string? PerformedByName { get; set; }
    public string? PerformedByRole { get; set; }

    /// <summary>
    /// Nullable like the performer fields. Both stay null when the entry names nobody else.
    /// </summary>
    public int? AboutUserId { get; set; }
    public string? AboutName { get; set; }

    /// <summary>
    /// Whether any of the above came from a row the person may not see: the matching
    /// MessageRecorded, PersonRecorded.PRIVATE, or ActionRecorded.RESTRICTED/SUSPECTED_ABUSE.
    /// The UI marks these rather than quietly nulling them.
    ///
    /// Two values, one filter: a third kind will widen this, not grow a parallel field.
    /// </summary>
    public bool IsQuiet { get; set; }

    /// <summary>
    /// Whether <see cref="Reason"/> and the two printed values are exact. False on a row
    /// written without a snapshot on the row and on a change that could not be
    /// folded back to one owner - both rendered at bigger text instead: the fix arrives
    /// on the render-time path and the wording must not look more certain than it is.
    /// </summary>
    public bool IsVerbatim { get; set; }
}

/// <summary>
/// What the read turned away, recorded honestly rather than hidden. A couple of numbers
/// and a list of source types - counts and kinds only, never a subject, a number, a detail
/// (README:196).
///
/// <see cref="HiddenByPermission"/> is the lock-out note's number: how many events are behind
/// the "not in your access levels" line, kept apart from the consent numbers - the cil-app
/// reader rendered one count for two facts and could not tell them apart.
/// </summary>
public class PersonHistoryDto
{
    /// <summary>
    /// Starts as an empty list, never null, so a reader with no access gets an empty page rather
    /// than a missing one.
    /// </summary>
    public List<PersonHistoryEntryDto> Entries { get; set; } = [];

    /// <summary>Source types present for this person that the reader may NOT see anything of.</summary>
    public List<HistorySource> WithheldSources { get; set; } = [];

    /// <summary>
    /// Defaults to zero. It counts only events hidden by the viewer's access levels, kept apart
    /// from WithheldSources, which names whole source types with nothing shown.
    /// </summary>
    public int HiddenByPermission { get; set; }

    /// <summary>
    /// True when the person being viewed is the reader themselves: no lock-out note reads it
    /// - it always sees its own record (source README:404).
    /// </summary>
    public bool IsSelf { get; set; }
}
