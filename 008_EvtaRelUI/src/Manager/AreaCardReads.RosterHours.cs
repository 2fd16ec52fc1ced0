/*
 * Builds the roster and operations figures for each area's card from API reads: staff hours
 * against target, client service hours over funding, and today's roster changes. Each async reader
 * awaits a read, narrows it to the current teams with InTeams, counts statuses, and orders the
 * cases that need attention into rows. It returns one AreaFigure holding a headline, counts, rows
 * and an empty-state message. Static helpers turn single rows into percentages, labels and
 * yes-or-no tests. Static tables list chart keys and bands in a fixed order, each with its tone.
 */
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.People;
using Raldalio.Core.Roster;

using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The reads behind each area's card: a headline figure, its counts, its rows and its chart.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>The teams the reads are limited to; it flows through the awaits.</summary>
    private static readonly AsyncLocal<IReadOnlySet<int>?> s_teams = new();

    private static readonly TimeSpan Keep = TimeSpan.FromMinutes(1);

    /// <summary>
    /// The headline figure is the number of staff under target, and it is flagged only when that
    /// number is above zero. Counts, rows and chart all come from the same team-filtered list, so
    /// they always agree with each other.
    /// </summary>
    private async Task<AreaFigure> RosterStaffHoursAsync(IRaldalioApiClient api)
    {
        ApptPeopleHoursDto people = await RosterPeopleHoursAsync(api);
        // The filter runs once, before any counting, so every count below covers only the limited
        // teams.
        var staff = people.Staff.Where(s => InTeams(s.TeamIds)).ToList();
        int under = staff.Count(s => s.Status == StaffHoursStatus.Under);
        int onTarget = staff.Count(s => s.Status == StaffHoursStatus.OnTarget);
        int over = staff.Count(s => s.Status == StaffHoursStatus.Over);
        // Sorting on a bool descending puts Under before Over. Within each group the largest gap
        // comes first, and a null difference counts as zero. For example, staff 4h under sort
        // before staff 1h under, and both sort before anyone over.
        var below = staff.Where(s => s.Status is StaffHoursStatus.Under or StaffHoursStatus.Over)
            .OrderByDescending(s => s.Status == StaffHoursStatus.Under).ThenByDescending(s => Math.Abs(s.DifferenceHours ?? 0))
            .ThenBy(s => s.Name).ToList();
        // With 2 under, 5 on target and 1 over, the detail reads "2 under, 5 on target, 1 over in
        // " followed by the fortnight label. A row's detail reads like "30h rostered of 38h target
        // · Under by 8h". When the difference is null, the row falls back to the bare status word.
        return new AreaFigure(N(under), $"{N(under)} under, {N(onTarget)} on target, {N(over)} over in {people.FortnightLabel}.", under > 0)
        {
            Counts = [
                new("under", N(under), under > 0),
                new("on target", N(onTarget), false),
                new("over", N(over), false)],
            Rows = below.Select(s => new AreaRow(RosterBits.Join(s.Name, s.Position),
                RosterBits.Join($"{s.RosteredHours:0.#}h rostered" + (s.TargetHours is { } t ? $" of {t:0.#}h target" : ""),
                    s.DifferenceHours is { } d ? $"{(d < 0 ? "Under" : "Over")} by {Math.Abs(d):0.#}h"
                        : s.Status == StaffHoursStatus.Under ? "Under" : "Over"),
                s.Status == StaffHoursStatus.Under)).ToList(),
            Empty = "Nobody is under or over their target.",
            Chart = RosterStaffChart(staff, people.FortnightLabel),
        };
    }

    /// <summary>
    /// The headline figure is the number of service lines over their funded hours, flagged when
    /// above zero. The "well short" and "no service authorisation" figures appear only as counts.
    /// </summary>
    private async Task<AreaFigure> RosterClientHoursOverAsync(IRaldalioApiClient api)
    {
        ApptPeopleHoursDto people = await RosterPeopleHoursAsync(api);
        var all = people.Lines.Where(l => InTeams(l.TeamIds)).ToList();
        // Count is a local function declared just below. C# lets a local function be called before
        // its declaration.
        int over = Count(ClientHoursStatus.Over), well = Count(ClientHoursStatus.WellShort);

        int Count(ClientHoursStatus s) => all.Count(l => l.Status == s);
        // Only Over lines become rows, with the biggest overrun first. A null difference sorts as
        // zero, and ties sort by name. Every row is flagged.
        var rows = all.Where(l => l.Status == ClientHoursStatus.Over)
            .OrderByDescending(l => l.DifferenceHours ?? 0).ThenBy(l => l.Name).ToList();
        return new AreaFigure(N(over), $"{Plural(over, "service", "services")} over in {people.PeriodLabel}. {N(well)} well short.", over > 0)
        {
            Counts = [
                new("over", N(over), over > 0),
                new("well short", N(well), false),
                new("no service authorisation", N(Count(ClientHoursStatus.NoAuthorisation)), false)],
            Rows = rows.Select(l => new AreaRow(l.Name + " · " + l.Service,
                RosterBits.Join($"{l.RosteredHours:0.#}h rostered" + (l.PlannedHours is { } p ? $" of {p:0.#}h funded" : ""),
                    l.Funder), true)).ToList(),
            Empty = "No service is over its funded hours.",
        };
    }

    /// <summary>
    /// Reads the first history page of 50 rows under a shared key and keeps only rows stamped
    /// today. The headline figure is never flagged.
    /// </summary>
    private async Task<AreaFigure> RosterChangesAsync(IRaldalioApiClient api)
    {
        List<ApptHistoryRowDto> today = await Shared("roster-history-today",
            () => api.GetApptHistoryPageAsync(1, 50, null));
        // Rows are ordered newest first, so the first row is the most recent change.
        var rows = today.Where(x => x.At >= Today).OrderByDescending(x => x.At).ToList();
        // A full page with nothing older than today may hide more changes beyond it. In that case
        // the figure reads "50+" instead of an exact count. If 50 rows come back but 10 are from
        // yesterday, the 40 today rows show as an exact count.
        bool capped = today.Count >= 50 && rows.Count == today.Count;
        ApptHistoryRowDto? last = rows.FirstOrDefault();
        // The time format h:mmtt gives text like "2:05PM". The "by" part is left out when By is
        // null or empty.
        return new AreaFigure(capped ? N(50) + "+" : N(rows.Count),
            last is null ? "Nothing has changed on the roster today."
            : $"{(capped ? "More than " + N(50) + " changes" : Plural(rows.Count, "change", "changes"))} today, the last at {last.At:h:mmtt}{(string.IsNullOrEmpty(last.By) ? "" : " by " + last.By)}.",
            false)
        {
            Counts = [
                new("roster", N(rows.Count(x => x.Area == ChangeArea.Roster)), false),
                new("cover", N(rows.Count(x => x.Area == ChangeArea.Cover)), false),
                new("review", N(rows.Count(x => x.Area == ChangeArea.VarianceReview)), false)],
            Rows = rows.Select(x => new AreaRow($"{x.At:h:mmtt} · {x.Action}",
                RosterBits.Join(x.Appointment, x.AppointmentStart is { } s ? $"{Day(s)} {s:h:mmtt}" : null, x.Staff,
                    string.IsNullOrEmpty(x.By) ? null : "by " + x.By), false)).ToList(),
            Empty = "Nothing has changed on the roster today.",
        };
    }

    // The chart keys: each segment's key, label and tone.
    private static readonly DsChartKey CheckInOnTimeKey = new("ontime", "On time", "good");
    private static readonly DsChartKey CheckInLateKey = new("late", "Late", "warn");
    private static readonly DsChartKey CheckInMissedKey = new("missed", "Missed", "bad");
    private static readonly DsChartKey RoutineDoneKey = new("done", "Done", "good");
    private static readonly DsChartKey RoutineNotDoneKey = new("notdone", "Not done", "bad");
    private static readonly DsChartKey RoutineNotAnsweredKey = new("notanswered", "Not answered", "warn");
    private static readonly DsChartKey RoutineNoShiftKey = new("noshift", "No shift", "muted");
    private static readonly DsChartKey[] RosterKindKeys =
    [
        new("support", "Support", "brand"),
        new("sleepover", "Sleepover", "info"),
        new("supervision", "Supervision", "good"),
        new("training", "Training", "pale"),
        new("other", "Other", "muted")
    ];
    private static readonly DsChartKey[] RosterOutcomeKeys =
    [
        new("notice", "Cancelled with notice", "info"),
        new("short", "Late cancellation", "warn"),
        new("nothome", "Client not home or refused", "bad"),
        new("stooddown", "Stood down", "brand"),
        new("other", "Other", "muted")
    ];
    private static readonly DsChartKey[] RequiredTrainingKeys =
    [
        new("done", "Complete", "good"),
        new("prog", "In progress or certificate to come", "info"),
        new("expired", "Expired", "bad"),
        new("none", "Not started", "muted")
    ];

    /// <summary>
    /// The share of expected windows checked in on time. Zero with no windows, and under
    /// 100% while any window is missing.
    /// </summary>
    internal static int CheckInsInWindow(int checkedIn, int all, int missing)
        => all == 0 ? 0 : missing <= 0 ? 100
            : Math.Min(99, (int)Math.Floor(100.0 * checkedIn / all));

    /// <summary>A rate that only reads 100 when everything is done; null when there is no total.</summary>
    internal static int? RatePercent(int done, int total)
        => total == 0 ? null : done >= total ? 100 : Math.Min(99, (int)Math.Floor(100.0 * done / total));

    /// <summary>
    /// Drops the time of day from the due date, and a null due date stays null. Scheduled is always
    /// false here.
    /// </summary>
    internal static (DateTime? At, bool Scheduled) TimelineAtOf(StaffReviewDueRowDto r)
        => (r.DueOn?.Date, false);

    /// <summary>
    /// Probation takes priority over any review name. A blank or whitespace name becomes "Next
    /// review".
    /// </summary>
    internal static string ReviewKindOf(StaffReviewDueRowDto r, bool probation) =>
        probation ? "Probation end"
            : string.IsNullOrWhiteSpace(r.ReviewName) ? "Next review"
            : r.ReviewName;

    /// <summary>
    /// Waived is treated the same as Suspended.
    /// </summary>
    internal static bool IsSuspended(MissingState s) =>
        s == MissingState.Suspended || s == MissingState.Waived;

    /// <summary>
    /// The available target wins when present. The result is null only when both targets are null.
    /// </summary>
    internal static double? TargetHoursOf(ApptStaffHoursDto h) =>
        h.AvailableTargetHours ?? h.TargetHours;

    // The paid hours beyond what is rostered, never below zero.
    internal static double PaidNotRosteredOf(ApptStaffHoursDto h) =>
        Math.Max(0, h.PaidHours - h.RosteredHours);

    /// <summary>
    /// Shows at most one decimal: 38 gives "38h" and 7.5 gives "7.5h".
    /// </summary>
    internal static string Hours(double hours) => $"{hours:0.#}h";


    // ───────────────────────────────────────────────────────────── Operations ──

    internal static bool IsOverRun(FundingAuthorisationRowDto r) =>
        FundingPace.OverByAQuarter(r.Variance, r.AllowedToDate);

    /// <summary>
    /// A null HeldSince is never long held. Otherwise the line counts only when its hold began
    /// before the moment 28 days before Today.
    /// </summary>
    internal static bool IsLongHeld(ServiceLineListDto l) =>
        l.HeldSince is { } held && held < Today.AddDays(-28);

    /// <summary>
    /// The "or" pattern binds tighter than &amp;&amp;, so the status must be Open or FileMade. On
    /// top of that, the processing date must exist and, with its time dropped, fall before Today.
    /// </summary>
    internal static bool IsOverdueCredit(DirectCreditRowDto c) =>
        c.Status is DirectCreditStatus.Open or DirectCreditStatus.FileMade && c.ProcessingDate is { } date && date.Date < Today;

    /// <summary>
    /// Compares dates only, so a row signed exactly seven days ago does not count but one signed
    /// eight days ago does.
    /// </summary>
    internal static bool IsSignedOverAWeek(SaSubmissionRowDto r) =>
        r.SignedOn is { } signed && signed.Date < Today.AddDays(-7);

    /// <summary>
    /// Maps the three funding pace statuses to chart keys with good, bad and warn tones.
    /// </summary>
    private static readonly IReadOnlyList<(FundingPaceStatus P, DsChartKey K)> Paces =
    [
        (FundingPaceStatus.OnTrack, new("on", "On track", "good")),
        (FundingPaceStatus.Overspending, new("over", "Overspending", "bad")),
        (FundingPaceStatus.Underspending, new("under", "Underspending", "warn")),
    ];

    /// <summary>The pace steps a share of funding spent falls in, each with its tone.</summary>
    private static readonly IReadOnlyList<(string Label, decimal MinPct, decimal MaxPct, string Tone)> PaceSteps =
    [
        ("Under 50%", decimal.MinValue, 50, "under"),
        ("50 to 75%", 50, 75, "under"),
        ("75 to 100%", 75, 100, "on"),
        ("100 to 125%", 100, 125, "over"),
        ("125 to 150%", 125, 150, "over"),
        ("Over 150%", 150, decimal.MaxValue, "over"),
    ];

    /// <summary>
    /// The four claim month segments, from paid to on hold.
    /// </summary>
    private static readonly IReadOnlyList<DsChartKey> ClaimMonthKeys =
    [
        new("paid", "Paid", "good"),
        new("proc", "Processing", "info"),
        new("pend", "Not yet processed", "brand"),
        new("hold", "On hold", "warn"),
    ];

    private static readonly string[] AdminChannels = ["Desktop", "Phone", "Terminal", "Web", "Visitor log"];

    /// <summary>
    /// Maps all seven client hours statuses to chart keys. No-authorisation and in-force lines are
    /// muted and ended lines are pale.
    /// </summary>
    private static readonly IReadOnlyList<(ClientHoursStatus S, DsChartKey K)> HoursBands =
    [
        (ClientHoursStatus.OnTrack, new("on", "On track", "good")),
        (ClientHoursStatus.Short, new("short", "Short", "warn")),
        (ClientHoursStatus.WellShort, new("well", "Well short", "bad")),
        (ClientHoursStatus.Over, new("over", "Over", "info")),
        (ClientHoursStatus.InForceNoHours, new("inforce", "In force", "muted")),
        (ClientHoursStatus.NoAuthorisation, new("none", "No service authorisation", "muted")),
        (ClientHoursStatus.Ended, new("ended", "Ended", "pale")),
    ];
}
