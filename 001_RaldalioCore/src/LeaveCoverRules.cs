using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Core;

/// <summary>
/// One kind of work a covering colleague can stand in for while a manager is away.
/// </summary>
/// <param name="Default">Whether work of this kind moves to the covering colleague when the tenant
/// has saved no choice of its own.</param>
/// <param name="Tag">The small label beside the name, or null when there is none.</param>
/// <param name="Moving">Whether work of this kind can reach a covering colleague at all.</param>
public sealed record LeaveCoverKind(string Key, string Name, bool Default, string? Tag, bool Moving);

/// <summary>
/// The rules for leave cover, kept in one place so the endpoints, the start-up job and the tests
/// cannot disagree about them. No clock lives here: "today" is passed in by the caller, so
/// everything is exactly testable.
/// </summary>
public static class LeaveCoverRules
{
    /// <summary>Whether the start-up check declines asks nobody answered.</summary>
    public const bool AskLapsesAtStart = false;

    /// <summary>Longest reason a colleague declines with, mirrored by the page and refused at
    /// every endpoint.</summary>
    public const int DeclineReasonMax = 500;

    /// <summary>
    /// The seeded keys, once, for code that reads a single kind.
    /// </summary>
    public const string MembershipKind = "membership", MyPlanKind = "myplan",
                        StaffReviewsKind = "staffReviews", LeaveKind = "leave", FormsKind = "forms";

    /// <summary>The catalogue of kinds, in the order the page lists them.</summary>
    public static readonly IReadOnlyList<LeaveCoverKind> Kinds =
    [
        new("staffReviews", "Staff reviews", Default: true, Tag: null, Moving: true),
        // Not wired in yet, so they show as not available and move nothing.
        new("variance",     "Variance reviews", Default: true, Tag: "Not available yet", Moving: false),
        new("leave",        "Leave requests", Default: true, Tag: null, Moving: true),
        new("forms",        "Other form requests", Default: true, Tag: null, Moving: true),
        new("journals",     "Journal reviews", Default: true, Tag: "Not available yet", Moving: false),
        new("authorisations", "Expiring service authorisations", Default: false, Tag: "Not in the To do list yet", Moving: false),
        new(MyPlanKind,     "MyPlan assessments", Default: true, Tag: null, Moving: true),
        // These are opt-in: the default stays off until the tenant switches them on.
        new(MembershipKind,   "Team membership requests", Default: false, Tag: null, Moving: true),
        new("noteAccess",   "Staff-note access requests", Default: false, Tag: "Not available yet", Moving: false),
        new("shiftCover",   "Shift cover decisions", Default: false, Tag: "Not available yet", Moving: false),
    ];

    /// <summary>Work that always stays with the manager, whatever the cover.</summary>
    public static readonly IReadOnlyList<string> AlwaysStays =
    [
        "The manager's own expiring credentials and documents",
        "Requests the manager sent",
    ];

    /// <summary>The kind with this exact key, or null.</summary>
    public static LeaveCoverKind? FindKind(string key) => Kinds.FirstOrDefault(k => string.Equals(k.Key, key, StringComparison.Ordinal));

    /// <summary>Whether work of this kind moves for a tenant: its saved choice, otherwise the
    /// kind's default. An unknown kind never moves.</summary>
    public static bool Moves(string key, bool? saved) => FindKind(key) is { } kind && (saved ?? kind.Default);

    /// <summary>The day the window closes on: EndedAfter when work came back early, otherwise the
    /// agreed last day.</summary>
    public static DateTime LastDay(LeaveCover c)
        => c.EndedAfter is { } e && e.Date < c.ToDate.Date ? e.Date : c.ToDate.Date;

    /// <summary>The agreement ended before it started: no duty, so no window and no coverage.</summary>
    public static bool Withdrawn(LeaveCover c) => c.EndedAfter is { } e && e.Date < c.FromDate.Date;

    /// <summary>The day an unanswered ask lapses: the day after the agreed last day.</summary>
    public static DateTime LapsesOn(LeaveCover c)
        => LapsesOn(c.FromDate, c.ToDate, c.AskedAt);
    /// <summary>
    /// Only the agreed last day decides the lapse; from and askedAtUtc are taken but not read. For
    /// example, a cover to 14 March lapses on 15 March, however early it was asked.
    /// </summary>
    public static DateTime LapsesOn(DateTime from, DateTime to, DateTime askedAtUtc)
        => to.Date.AddDays(1);

    /// <summary>The NZ business day the ask was made on, from its stored moment; a moment of
    /// unspecified kind is read as UTC.</summary>
    public static DateTime AskedOn(DateTime askedAtUtc)
        => Time.NzClock.ToNzDate(askedAtUtc.Kind == DateTimeKind.Unspecified
            ? DateTime.SpecifyKind(askedAtUtc, DateTimeKind.Utc) : askedAtUtc);

    /// <summary>An ask nobody answered that was withdrawn before it started.</summary>
    public static bool Replaced(LeaveCover c) => c.Answer == LeaveCoverAnswer.Unanswered && Withdrawn(c);

    /// <summary>Whether the agreement being saved replaces an ask nobody answered: the same
    /// colleague's still-asked cover for the same team over overlapping days.</summary>
    public static bool ReplacedBy(LeaveCover older, int teamId, int coverUserId,
        DateTime from, DateTime to, DateTime today)
        => older.TeamId == teamId
        && older.CoverUserId == coverUserId
        && StateOf(older, today) == LeaveCoverState.Asked
        && older.FromDate.Date <= to.Date
        && older.ToDate.Date >= from.Date;

    /// <summary>
    /// The state of a cover on the given day.
    /// </summary>
    public static LeaveCoverState StateOf(LeaveCover c, DateTime today)
    {
        // Only the calendar day counts, so a caller may pass a full timestamp and a cover still
        // reads as asked or accepted all through its last day.
        today = today.Date;
        // Order matters: an unanswered ask withdrawn before its start counts as ended early even
        // after its lapse day, and ended early outranks finished for an accepted cover.
        return c.Answer switch
        {
            LeaveCoverAnswer.Unanswered when Replaced(c) => LeaveCoverState.EndedEarly,
            LeaveCoverAnswer.Unanswered when today >= LapsesOn(c) => LeaveCoverState.Lapsed,
            LeaveCoverAnswer.Unanswered                         => LeaveCoverState.Asked,
            LeaveCoverAnswer.Declined                            => LeaveCoverState.Declined,
            _ when c.EndedAfter is not null                      => LeaveCoverState.EndedEarly,
            _ when today > c.ToDate.Date                         => LeaveCoverState.Finished,
            _                                                    => LeaveCoverState.Accepted,
        };
    }

    /// <summary>Whether an accepted, not withdrawn cover's window includes the calendar day
    /// (FromDate up to and including its last day).</summary>
    public static bool AppliesOn(LeaveCover c, DateTime day)
        => c.Answer == LeaveCoverAnswer.Accepted && !Withdrawn(c)
           && day.Date >= c.FromDate.Date && day.Date <= LastDay(c);

    /// <summary>Whether an accepted, not withdrawn cover has not yet run past today.</summary>
    public static bool Holds(LeaveCover c, DateTime today)
        => c.Answer == LeaveCoverAnswer.Accepted && !Withdrawn(c) && LastDay(c) >= today.Date;

    /// <summary>The first accepted, not withdrawn cover of the same team whose window overlaps the
    /// given days, skipping the cover with <paramref name="exceptId"/>; null when none does.</summary>
    public static LeaveCover? Clash(IEnumerable<LeaveCover> sameTeam, DateTime from, DateTime to, int? exceptId = null)
        => sameTeam.FirstOrDefault(c => c.Id != exceptId
            && c.Answer == LeaveCoverAnswer.Accepted && !Withdrawn(c)
            && c.FromDate.Date <= to.Date && LastDay(c) >= from.Date);

    /// <summary>The number of calendar days from one date to another, both included.</summary>
    public static int Days(DateTime from, DateTime to)
        => (int)(to.Date - from.Date).TotalDays + 1;
}
