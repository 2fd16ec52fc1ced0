/*
 * Turns appointment-centre people-hours data into display text: status keys, percentages, signed
 * gaps, tooltips, period names and summary panels. There are two kinds of row. Client lines carry
 * planned hours, and staff rows carry expected hours. Every percentage goes through Ratio, which
 * divides rostered by planned hours only when planned is positive. Percent, LinesPercent,
 * StaffPercent, Away, Lines and Staff all build on it. Date labels choose their format by
 * comparing years with a supplied today. Rows without a plan or expectation are left out of the
 * sums and reported separately as an aside.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

public static class PeopleHoursWords
{
    /// <summary>
    /// Numbers are formatted with this culture, while dates use the invariant culture in Inv.
    /// </summary>
    static CultureInfo En => RosterView.En;

    /// <summary>
    /// Any status not matched above falls through to "ended".
    /// </summary>
    public static string LineKey(ClientHoursStatus s) => s switch
    {
        ClientHoursStatus.Over        => "over",
        ClientHoursStatus.WellShort   => "wellshort",
        ClientHoursStatus.Short       => "short",
        ClientHoursStatus.OnTrack     => "ontrack",
        ClientHoursStatus.InForce     => "inforce",
        ClientHoursStatus.NotAuthTime => "noauth",
        _                             => "ended"
    };

    /// <summary>
    /// A null status, or one not matched, gives "none".
    /// </summary>
    public static string StaffKey(StaffHoursStatus? s) =>
        s is StaffHoursStatus.Over ? "over" :
        s is StaffHoursStatus.Under ? "under" :
        s is StaffHoursStatus.OnTarget ? "ontarget" : "none";

    /// <summary>
    /// Gives null when planned is null, zero or negative, so no caller divides by zero. For
    /// example, 30 rostered of 40 planned gives 0.75.
    /// </summary>
    public static double? Ratio(double rostered, double? planned) =>
        planned is > 0 ? rostered / planned.Value : null;

    /// <summary>
    /// Rounds half away from zero to a whole percent: a ratio of 0.875 gives 87.5, which becomes
    /// "88%". Gives null whenever Ratio does.
    /// </summary>
    public static string? Percent(double rostered, double? planned) =>
        Ratio(rostered, planned) is { } r ? Math.Round(r * 100, MidpointRounding.AwayFromZero).ToString("N0", En) + "%" : null;

    public static string? LinesPercent(IEnumerable<ApptPeopleHoursLineDto> rows)
    {
        // Unplanned rows are dropped from both sums, so their rostered hours cannot raise the
        // percent. If no row has a plan, planned sums to 0 and the result is null.
        var withPlan = rows.Where(r => r.PlannedHours is not null).ToList();
        return Percent(withPlan.Sum(r => r.RosteredHours), withPlan.Sum(r => r.PlannedHours!.Value));
    }

    public static string? StaffPercent(IEnumerable<ApptPeopleHoursStaffDto> rows)
    {
        // Same filtering as LinesPercent, keyed on ExpectedHours.
        var withTarget = rows.Where(r => r.ExpectedHours is not null).ToList();
        return Percent(withTarget.Sum(r => r.RosteredHours), withTarget.Sum(r => r.ExpectedHours!.Value));
    }

    public static string? Difference(double? hours, bool employed = false)
    {
        // Null in gives null out, so callers can pass optional gaps straight through.
        if (hours is null) return null;
        // The sign is decided on the value rounded to one decimal, so -0.04 counts as zero. The
        // shown amount still uses the unrounded magnitude, as in -2.35 giving H(2.35) + " short".
        var h = Math.Round(hours.Value, 1, MidpointRounding.AwayFromZero);
        return h < 0 ? PanelHours.H(-hours.Value) + (employed ? " under" : " short")
             : h > 0 ? PanelHours.H(hours.Value) + " over" : PanelHours.H(0);
    }

    /// Distance from the plan, negated; 9 when there is no plan.
    public static double Away(double rostered, double? planned) =>
        Ratio(rostered, planned) is { } r ? -Math.Abs(r - 1) : 9;

    /// <summary>
    /// "Still to come" is clamped at zero, so worked 10 against rostered 8 shows 0 rather than a
    /// negative.
    /// </summary>
    public static string BarTip(double worked, double rostered, double planned, bool staff) =>
        $"{PanelHours.H(worked)} worked · {PanelHours.H(Math.Max(0, rostered - worked))} still to come · {PanelHours.H(planned)} {(staff ? "expected" : "planned")}";

    /// <summary>
    /// Gives text only when a target exists and leave is above zero; otherwise null.
    /// </summary>
    public static string? ExpectedTip(ApptPeopleHoursStaffDto p) =>
        p is { TargetHours: { } t, LeaveHours: > 0 } lv
            ? PanelHours.H(t) + " Target less " + PanelHours.H(lv.LeaveHours!.Value) + " leave and public holidays"
            : null;

    /// <summary>
    /// When StaffChip gives null, the chip falls back to NoTargetReason, or to fixed text if that
    /// is null too.
    /// </summary>
    public static PanelChip StaffStatus(ApptPeopleHoursStaffDto p) =>
        PanelHours.StaffChip(p.Status) ?? new(p.NoTargetReason ?? "Target not shown");

    /// <summary>
    /// Only the sign of offset matters.
    /// </summary>
    public static string When(int offset) => offset < 0 ? "Last" : offset > 0 ? "Next" : "This";

    /// <summary>
    /// FortnightFromDate has no entry in this list.
    /// </summary>
    public static readonly IReadOnlyList<(ApptPeopleHoursSpan Span, string Words)> Spans =
    [
        (ApptPeopleHoursSpan.Day, "Day"), (ApptPeopleHoursSpan.Week, "Week"), (ApptPeopleHoursSpan.Month4, "4 weeks"),
        (ApptPeopleHoursSpan.PayPeriod, "Pay period"), (ApptPeopleHoursSpan.Custom, "Custom"),
    ];

    /// <summary>
    /// Invariant culture keeps day and month names the same whatever the current culture is.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// A day as its date, any other span as its range.
    public static string DateLabel(ApptPeopleHoursDto d, DateTime today) => d.Span != ApptPeopleHoursSpan.Day
        ? Range(d.PeriodFrom, d.PeriodTo, today)
        : d.PeriodFrom.ToString(d.PeriodFrom.Year == today.Year ? "ddd d MMM" : "ddd d MMM yyyy", Inv);

    /// <summary>
    /// Three cases. Both ends in today's year go to HoursRules.RangeLabel. Another single year and
    /// month prints the start day only. Otherwise both ends print in full, with the year on the
    /// start only when the years differ.
    /// </summary>
    public static string Range(DateTime from, DateTime to, DateTime today)
    {
        // Time parts are dropped so that year and month comparisons and the output are date-only.
        var (a, b) = (from.Date, to.Date);
        if (a.Year == b.Year && a.Year == today.Year) return HoursRules.RangeLabel(a, b);
        if (a.Year == b.Year && a.Month == b.Month) return $"{a.Day} – {b.ToString("d MMM yyyy", Inv)}";
        return a.ToString(a.Year == b.Year ? "d MMM" : "d MMM yyyy", Inv) + " – " + b.ToString("d MMM yyyy", Inv);
    }

    /// <summary>
    /// Handles the singular; other counts use N0 grouping.
    /// </summary>
    static string Days(int n) => n == 1 ? "1 day" : $"{n:N0} days";

    /// The current span's name.
    public static string Caption(ApptPeopleHoursDto d, DateTime today)
    {
        // Inclusive at both ends and compared by date only.
        var current = d.PeriodFrom.Date <= today.Date && today.Date <= d.PeriodTo.Date;
        // Month4 and FortnightFromDate both fall to the claim-period default.
        return d.Span switch
        {
            ApptPeopleHoursSpan.Day       => current ? "Today" : d.PeriodFrom.ToString("dddd", Inv),
            ApptPeopleHoursSpan.Week      => current ? "This week" : "Week",
            ApptPeopleHoursSpan.PayPeriod => current ? "This pay period" : "Pay period",
            ApptPeopleHoursSpan.Custom    => Days((d.PeriodTo.Date - d.PeriodFrom.Date).Days + 1),
            _                             => current ? "This claim period" : "Claim period"
        };
    }

    /// Earlier and later, named for the span they step by.
    public static (string Prev, string Next) Steps(ApptPeopleHoursSpan span) => span switch
    {
        ApptPeopleHoursSpan.Day       => ("Previous day", "Next day"),
        ApptPeopleHoursSpan.Week      => ("Previous week", "Next week"),
        ApptPeopleHoursSpan.PayPeriod => ("Previous pay period", "Next pay period"),
        ApptPeopleHoursSpan.Custom    => ("Earlier", "Later"),
        _                             => ("Previous 4 weeks", "Next 4 weeks")
    };

    /// What it is called in headings and counts: 'Pay period 8', 'Week 12 May – 18 May'.
    public static string Over(ApptPeopleHoursDto d, bool staff, DateTime? today = null)
    {
        // Without today, the server's PeriodLabel is used as it is.
        var range = today is { } day ? Range(d.PeriodFrom, d.PeriodTo, day) : d.PeriodLabel;
        // FortnightFromDate ignores range: staff get FortnightLabel and clients get PeriodLabel.
        // Day adds the year only when today is given and the year differs.
        return d.Span switch
        {
            ApptPeopleHoursSpan.FortnightFromDate => staff ? "Pay period " + d.FortnightLabel : "Claim period " + d.PeriodLabel,
            ApptPeopleHoursSpan.Day               => today is not { } t || d.PeriodFrom.Year == t.Year
                ? d.PeriodFrom.ToString("dddd d MMM", Inv) : d.PeriodFrom.ToString("dddd d MMM yyyy", Inv),
            ApptPeopleHoursSpan.Week              => "Week " + range,
            ApptPeopleHoursSpan.Month4            => "Claim period " + range,
            ApptPeopleHoursSpan.PayPeriod         => "Pay period " + range,
            _                                     => range
        };
    }

    /// <summary>
    /// Hours is null when nothing is planned or expected. Aside is null unless unplanned hours
    /// round above zero.
    /// </summary>
    public sealed record Summary(string Figure, string Measure, string? Hours, string? Aside, string Count);

    /// <summary>
    /// Shows "on plan" when the gap rounds to zero at one decimal.
    /// </summary>
    static string Gap(double hours, bool staff) => Difference(hours, staff) is { } d && Math.Round(hours, 1) != 0 ? d : "on plan";

    static string? AsideWords(double hours, bool staff) =>
        Math.Round(hours, 1) > 0 ? "+" + PanelHours.H(hours) + (staff ? " for staff with no target shown" : " on lines with no hours planned") : null;

    /// Rostered hours against planned hours, over the lines that have a plan.
    public static Summary Lines(IReadOnlyCollection<ApptPeopleHoursLineDto> rows)
    {
        var withPlan = rows.Where(r => r.PlannedHours is not null).ToList();
        var planned = withPlan.Sum(r => r.PlannedHours!.Value);
        var rostered = withPlan.Sum(r => r.RosteredHours);
        // Rostered hours on unplanned lines go only into the aside, never into the percent.
        var unplanned = rows.Where(r => r.PlannedHours is null).Sum(r => r.RosteredHours);
        // The on-track count covers planned lines only.
        var count = $"{withPlan.Count(r => r.Status == ClientHoursStatus.OnTrack):N0} of {withPlan.Count:N0} on track";
        // When planned is above zero, Percent cannot be null, which is why the null-forgiving
        // operator is used.
        return planned <= 0
            ? new("None", "No lines with hours planned", null, AsideWords(unplanned, false), count)
            : new(Percent(rostered, planned)!, "rostered of planned",
                PanelHours.H(rostered) + " rostered (" + PanelHours.H(withPlan.Sum(r => r.WorkedHours)) +
                " worked) of " + PanelHours.H(planned) + " planned · " + Gap(rostered - planned, false),
                AsideWords(unplanned, false), count);
    }

    public static Summary Staff(IReadOnlyCollection<ApptPeopleHoursStaffDto> rows)
    {
        var withTarget = rows.Where(r => r.ExpectedHours is not null).ToList();
        var expected = withTarget.Sum(r => r.ExpectedHours!.Value);
        var rostered = withTarget.Sum(r => r.RosteredHours);
        var unexpected = rows.Where(r => r.ExpectedHours is null).Sum(r => r.RosteredHours);
        // Counted by TargetHours, not ExpectedHours, so a person with a target but a null
        // expectation still counts here.
        var targeted = rows.Where(r => r.TargetHours is not null).ToList();
        var count = $"{targeted.Count(r => r.Status == StaffHoursStatus.OnTarget):N0} of {targeted.Count:N0} on target";
        // Targets that exist with no expected hours mean the pay details behind them are withheld,
        // so the figure reads "Not shown" instead of "None".
        bool detailsHidden = withTarget.Count == 0 && targeted.Count > 0;
        // The layout matches Lines, with "expected" wording and staff aside text.
        return expected <= 0
            ? new(detailsHidden ? "Not shown" : "None", detailsHidden ? "Expected hours come from pay details you cannot see" : "No staff with hours expected", null,
                AsideWords(unexpected, true), count)
            : new(Percent(rostered, expected)!, "rostered of expected",
                PanelHours.H(rostered) + " rostered (" + PanelHours.H(withTarget.Sum(r => r.WorkedHours)) +
                " worked) of " + PanelHours.H(expected) + " expected · " + Gap(rostered - expected, true),
                AsideWords(unexpected, true), count);
    }
}
