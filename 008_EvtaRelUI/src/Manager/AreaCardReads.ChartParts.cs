/*
 * Builds the bars, columns and rows that the manager area cards draw, each with a short label, end
 * or cap text, a Says sentence and an Opens link to the page behind it. Small static predicates
 * choose which records a card shows: workers under roster, reviews by due date, earlier
 * fortnights, invoice runs, claims by year and incidents in view. The builders then turn each
 * chosen record, or a count over a list, into a DsChartBar, DsChartColumn or AreaRow. Part values
 * and legend labels come from the same count helpers, so the number drawn and the number printed
 * agree. Fortnight hours are fetched through Shared, under a key built from the fortnight's start
 * day.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core.Enums;
using Raldalio.Core.Governance;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

/// <summary>
/// What each manager area card reads: the little English that turns the same numbers into a
/// bar, a column or a row, and a statement a reader can carry.
/// </summary>
public sealed partial class AreaCardReads
{
    // ── Hours ─────────────────────────────────────────────────────────────────

    static bool HasHoursStatus(ApptPeopleHoursStaffDto s, StaffHoursStatus? status) => s.Status == status;

    /// <summary>
    /// A null DifferenceHours compares false here, so only a real negative difference makes a
    /// worker count as under.
    /// </summary>
    static bool RosteredUnder(ApptPeopleHoursStaffDto s) => s.DifferenceHours < 0;

    // A worker rostered under their expected hours, drawn as the gap.
    static DsChartBar UnderBar(ApptPeopleHoursStaffDto s)
    {
        // The negated difference is the gap, e.g. -3.5 becomes 3.5. Value throws on null, so
        // callers must first filter with RosteredUnder.
        double under = -s.DifferenceHours.Value;
        return new DsChartBar(s.Name, [new DsChartPart("gap", under, RosterTenths(under))])
        {
            // The position is added to the sentence only when it is non-empty, and a missing
            // expected figure reads as 0.
            Sub = s.Position,
            End = RosterTenths(under),
            EndSub = "under",
            Says = $"{s.Name}{(s.Position is { Length: > 0 } position ? ", " + position : "")}: {RosterTenths(under)} under, {RosterTenths(s.RosteredHours)} rostered of {RosterTenths(s.ExpectedHours.GetValueOrDefault())} expected.",
            Opens = "/appointments?tab=hours",
        };
    }

    /// <summary>
    /// The part's value and its printed label both come from the same count.
    /// </summary>
    static DsChartPart CountPart((DsChartKey Key, int Count) x) => new(x.Key.Key, x.Count, N(x.Count));

    /// <summary>
    /// Legend text is the key's label followed by its count, e.g. a label and 4 read as that label
    /// then "4".
    /// </summary>
    static string CountLabel((DsChartKey Key, int Count) x) => x.Key.Label + " " + N(x.Count);

    /// <summary>
    /// Axis tick i sits at i steps, e.g. i 3 with step 5 gives 15.
    /// </summary>
    static double Tick(int i, int step) => i * step;

    // ── Reviews ───────────────────────────────────────────────────────────────

    static bool IsLate(DateTime? due, DateTime today) => due < today;

    /// <summary>
    /// Due today and due exactly 30 days on both count as soon, and later starts the day after. A
    /// null due date is neither late, soon nor later.
    /// </summary>
    static bool IsDueSoon(DateTime? due, DateTime today) => due >= today && due <= today.AddDays(30);

    static bool IsDueLater(DateTime? due, DateTime today) => due > today.AddDays(30);

    // When any review is late the card shows only late ones, so every bar reads as days over.
    static DsChartBar ReviewBar((StaffReviewDueRowDto Row, (DateTime? Due, bool) Next) x, DateTime today, bool late)
    {
        // Value throws when the next review has no due date, so only dated reviews may reach here.
        DateTime due = x.Next.Due.Value;
        // The sign is dropped, so a review 3 days late and one due in 3 days both give 3; the late
        // flag carries the direction.
        int days = Math.Abs((due - today).Days);
        string kind = ReviewState(x.Row, x.Next.Item2);
        // A review due today has 0 days, so the bar is drawn at 0.5 to stay visible while its
        // label still reads 0.
        return new DsChartBar(x.Row.Name, [new DsChartPart(late ? "late" : "soon", Math.Max(days, 0.5), N(days))])
        {
            Sub = kind,
            End = late ? Plural(days, "day over", "days over") : days == 0 ? "due today" : "in " + Plural(days, "day", "days"),
            Says = late
                ? $"{x.Row.Name}: {kind.ToLowerInvariant()} was due {Day(due)}, {Plural(days, "day", "days")} ago."
                : $"{x.Row.Name}: {kind.ToLowerInvariant()} is due {Day(due)}{(days == 0 ? ", today" : ", in " + Plural(days, "day", "days"))}.",
            Opens = "/people?tab=reviews",
            Warn = late,
        };
    }

    /// <summary>
    /// The next review is matched to the person by id alone.
    /// </summary>
    static bool IsNextReview(ScheduledReviewDto r, StaffReviewPersonDto p) => r.Id == p.NextReviewId;

    // ── My hours ──────────────────────────────────────────────────────────────

    static DateTime FortnightsBack(DateTime today, int i) => today.AddDays(-14 * i);

    // Each fortnight is read once per page visit, keyed by the day it starts.
    Task<ApptStaffHoursDto> FortnightHours(IRaldalioApiClient api, int me, DateTime from)
        => Shared($"my-hours-{from:yyyyMMdd}", () => api.GetApptStaffHoursAsync(me, from, ApptStaffHoursRange.Fortnight));

    /// <summary>
    /// A fortnight counts as earlier only when it is not flagged current and starts on a date
    /// before the current one.
    /// </summary>
    static bool IsEarlierFortnight(ApptStaffHoursDto h, ApptStaffHoursDto now)
        => !h.IsCurrent && h.From.Date < now.From.Date;

    // The running fortnight shows what is paid so far against what is still to come; earlier ones
    // show only what was paid.
    static DsChartColumn FortnightColumn(ApptStaffHoursDto h, ApptStaffHoursDto now)
    {
        // PaidHours is the figure shown in the Cap, on every column.
        double paid = h.PaidHours;
        // A null target leaves the column with no line and ends the sentence without a target.
        double? target = TargetHoursOf(h);
        // A fortnight that starts on the current one's date counts as running even when it is not
        // flagged current.
        bool running = h.IsCurrent || h.From.Date == now.From.Date;
        IReadOnlyList<DsChartPart> parts = running
            ? [new DsChartPart("paid", paid, null), new DsChartPart("tocome", h.RosteredHours, null)]
            : [new DsChartPart("paid", h.PaidHours, null)];
        // The column is labelled by its start day, e.g. "3 Mar".
        return new DsChartColumn(h.From.ToString("d MMM"), parts)
        {
            Line = target,
            Cap = Hours(h.PaidHours),
            Says = "Fortnight " + h.PeriodLabel
                + (running ? ", the one running" : "") + ": "
                + (running ? Hours(paid) + " paid so far and " + Hours(h.RosteredHours) + " still to come" : Hours(h.PaidHours) + " paid")
                + (target is double t ? ", against a target of " + Hours(t) + "." : "."),
            Opens = "/me/roster",
        };
    }

    // ── Funding ───────────────────────────────────────────────────────────────

    static bool InvoicedSince(InvoiceRunDto r, DateTime yearStart)
        => r.Status != InvoiceRunStatus.Cancelled && r.InvoicedAt >= yearStart;

    /// <summary>
    /// Counts rows whose pace status matches exactly; an empty list gives 0.
    /// </summary>
    static int PaceCount(IEnumerable<FundingAuthorisationRowDto> rows, FundingPaceStatus status)
        => rows.Count(r => r.Status == status);

    /// <summary>
    /// The value and its label each count the rows again, so both show the same number.
    /// </summary>
    static DsChartPart PacePart(IEnumerable<FundingAuthorisationRowDto> rows, (FundingPaceStatus, DsChartKey) p)
        => new(p.Item2.Key, PaceCount(rows, p.Item1), N(PaceCount(rows, p.Item1)));

    static string PaceLabel(IEnumerable<FundingAuthorisationRowDto> rows, (FundingPaceStatus, DsChartKey) p)
        => p.Item2.Label + " " + N(PaceCount(rows, p.Item1));

    // One band of how much of the allowance has been spent by now. "Over" leaves its lower edge to
    // the band below, "on" keeps both edges, the rest leave the upper edge to the band above.
    static DsChartColumn PaceColumn((string Label, decimal From, decimal To, string Key) band, List<decimal> measured)
    {
        // Each measured value is tested against this band only. For a band not keyed "over" or
        // "on", a value equal to its To is not counted in it.
        int count = measured.Count(x => band.Key switch
        {
            "over" => x > band.From && x <= band.To,
            "on" => x >= band.From && x <= band.To,
            _ => x >= band.From && x < band.To,
        });
        // First throws when Paces holds no entry with this band's key, so every band key must
        // appear there.
        string pace = Paces.First(p => p.Item2.Key == band.Key).Item2.Label;
        return new DsChartColumn(band.Label, [new DsChartPart(band.Key, count, null)])
        {
            Says = $"{Plural(count, "service authorisation has", "service authorisations have")} spent {band.Label.ToLowerInvariant()} of what is allowed by now: {pace.ToLowerInvariant()}.",
            Opens = "/funding?tab=overview",
        };
    }

    // ── Claims ────────────────────────────────────────────────────────────────

    static bool ClaimInYear(FundingClaimRowDto c, DateTime yearStart, DateTime thisMonth)
        => c.ClaimStartDate.Date >= yearStart && c.ClaimStartDate.Date < thisMonth.AddMonths(1);

    static bool ClaimBeforeYear(FundingClaimRowDto c, DateTime yearStart) => c.ClaimStartDate.Date < yearStart;

    /// <summary>
    /// A step fits when the top divides into at most five steps, e.g. top 40 fits step 10 (4) but
    /// not step 5 (8).
    /// </summary>
    static bool StepFits(double top, int step) => top / step <= 5d;

    /// <summary>
    /// Claims are grouped by the key their status maps to, not by status itself.
    /// </summary>
    static int ClaimCount(List<FundingClaimRowDto> counted, string key)
        => counted.Count(c => ClaimMonthKey(c.Status) == key);

    static DsChartPart ClaimPart(List<FundingClaimRowDto> counted, DsChartKey k)
        => new(k.Key, ClaimCount(counted, k.Key), N(ClaimCount(counted, k.Key)));

    static string ClaimLabel(List<FundingClaimRowDto> counted, DsChartKey k)
        => k.Label + " " + N(ClaimCount(counted, k.Key));

    /// <summary>
    /// Pairs a month with the number of denied claims falling in it.
    /// </summary>
    static (DateTime Month, int Denied) DeniedInMonth(List<FundingClaimRowDto> denied, DateTime month)
        => (month, denied.Count(c => AreaCardReads.InMonth(c, month)));

    // A month of claims by outcome; denied claims are counted apart rather than in the column.
    static DsChartColumn ClaimMonthColumn(DateTime month, DateTime thisMonth, List<FundingClaimRowDto> counted, List<FundingClaimRowDto> denied)
    {
        // This local InMonth hides the static one, so the class name is needed to reach the month
        // test.
        int InMonth(string key) => counted.Count(c => AreaCardReads.InMonth(c, month) && ClaimMonthKey(c.Status) == key);

        int deniedCount = denied.Count(c => AreaCardReads.InMonth(c, month));
        // Only claims whose key is one of ClaimMonthKeys add to the total; denied ones are in a
        // list of their own.
        int total = ClaimMonthKeys.Sum(k => InMonth(k.Key));
        // "so far" is added only when the month equals thisMonth exactly.
        string when = $"{month:MMMM yyyy}{(month == thisMonth ? " so far" : "")}";
        return new DsChartColumn(month.ToString("MMM"), ClaimMonthKeys.Select(k => new DsChartPart(k.Key, InMonth(k.Key), N(InMonth(k.Key)))).ToList())
        {
            // The denied clause appears only when the month has at least one denied claim.
            Says = when + ": " + Plural(total, "claim", "claims") + ", "
                + string.Join(", ", ClaimMonthKeys.Select(k => N(InMonth(k.Key)) + " " + k.Label.ToLowerInvariant()))
                + (deniedCount > 0 ? ". " + N(deniedCount) + " denied, counted apart." : "."),
            Opens = "/funding?tab=claims",
        };
    }

    // ── Governance ────────────────────────────────────────────────────────────

    static (GovRiskDto Risk, RiskRating Rating, bool Overdue) RatedRisk(GovIndex g, GovRiskDto r)
        => (r, GovIndex.Rating(r), g.DaysTo(r.NextReview) < 0);

    /// <summary>
    /// The row joins reference and title, then rating, owner names and review date. It is flagged
    /// when RatedRisk found the next review fewer than 0 days away.
    /// </summary>
    static AreaRow RiskRow(GovIndex g, (GovRiskDto Risk, RiskRating Rating, bool Overdue) x)
        => new(GovernanceRules.RiskRef(x.Risk.Number) + " · " + x.Risk.Title,
            GovernanceRules.Word(x.Rating) + " · " + g.Names(x.Risk.OwnerIds) + " · "
                + (x.Overdue ? "review overdue since " + Day(x.Risk.NextReview) : "review " + Day(x.Risk.NextReview)),
            x.Overdue);

    static bool IncidentInQuarter(GovIndex g, GovIncidentDto i) => g.InQuarter(i.Date);

    /// <summary>
    /// A major open incident stays in view whatever its date; others show only when dated in the
    /// quarter.
    /// </summary>
    static bool IncidentInView(GovIndex g, GovIncidentDto i) => GovMajorOpen(i) || g.InQuarter(i.Date);
}
