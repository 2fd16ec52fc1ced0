using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Payroll;

namespace Raldalio.Core.Roster;

/// Hours tracking for staff and for clients' funding lines: targets, guarantees, leave, usage
/// against what is authorised, and whether someone is short, on track, or over, counted over
/// whatever span the screen asks for.
public static class HoursRules
{
    /// The length of a claim period where no pay calendar says otherwise: 28 days.
    public const int ClaimPeriodDays = 28;

    /// The longest custom period offered: a year.
    public const int MaxCustomDays = 366;

    /// A year reads better than 366 days.
    public const string MaxCustomWords = "a year";
    /// <summary>
    /// Six weeks: the longest span split by day.
    /// </summary>
    public const int BucketDays = 42;
    /// <summary>
    /// 53 weeks: the longest span split by week.
    /// </summary>
    public const int BucketWeekDays = 371;

    /// What a whole day counts for when no weekly hours are set.
    public const double StandardDayHours = 7.5;

    /// What a staff member shows as when there is nothing to show: no target, no guarantee.
    /// Salaried staff have no hours target, so for them the reason reads that way.
    public const string NoTargetSet = "No target set";
    /// <summary>
    /// Shown as the reason a salaried staff member has no target.
    /// </summary>
    public const string SalariedWords = "On a salary, no hours target";
    public const string GuaranteedNotRecorded = "Not recorded";
    public const string NoGuarantee = "No guaranteed hours";

    /// The period [date] falls in: the scheduled pay period holding it where there is one,
    /// otherwise a 28-day run counted on from the nearest scheduled period.
    public static (DateTime from, DateTime to) ClaimPeriod(
        IReadOnlyList<PayFortnight> fortnights, DateTime date)
    {
        var day = date.Date;
        // Halves of one pay period share its dates, so Distinct leaves each period once.
        var periods = fortnights.Where(f => f.Half != 0).Select(f => (Start: f.PeriodStart.Date, End: f.PeriodEnd.Date)).Distinct().ToList();
        foreach (var period in periods)
            if (period.Start <= day && period.End >= day)
                return period;

        // Outside the scheduled periods: 28 days running from the nearest one, or from the
        // calendarless anchor when there is no calendar at all.
        var anchor = periods.Count == 0
            ? CalendarlessAnchor : periods.OrderBy(p => Math.Abs((p.Start - day).TotalDays)).First().Start;
        // Floor keeps the count aligned to the anchor for dates before it as well. Anchor 1 Jan,
        // day 10 Feb: 40 days / 28 floors to 1, so the period is 29 Jan to 25 Feb. Day 20 Dec
        // before: -12 / 28 floors to -1, so the period starts 4 Dec.
        var start = anchor.AddDays(Math.Floor((day - anchor).TotalDays / ClaimPeriodDays) * ClaimPeriodDays);
        return (start, start.AddDays(ClaimPeriodDays - 1));
    }

    /// The fortnight a date is worked in, for a staff member the payday cycle does not reach.
    public static (DateTime from, DateTime to) FortnightWithoutCalendar(DateTime date)
    {
        // The window's end is used as exclusive here; a day comes off to give an inclusive last
        // day.
        var week = Funding.ClaimRoutingRules.PeriodWindow(ClaimReviewPeriod.Fortnight, date);
        return (week.Item1, week.Item2.AddDays(-1));
    }

    /// The week [date] falls in, as the roster week: Monday to Sunday.
    public static (DateTime from, DateTime to) WeekOf(DateTime date)
    {
        // Sunday is 0, so (0 + 6) % 7 = 6 takes it back to the Monday before. A Wednesday (3) goes
        // back 2.
        var from = date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        return (from, from.AddDays(6));
    }

    /// How a from-to period reads: "1 – 28 Sep" when it does not cross a month, "28 Sep – 24 Oct"
    /// when it does. Invariant culture.
    public static string RangeLabel(DateTime from, DateTime to)
    {
        // The year is compared too, so a December in two different years still shows both months.
        if (from.Month != to.Month || from.Year != to.Year)
            return from.ToString("d MMM", Inv) + " – " + to.ToString("d MMM", Inv);
        return from.Day + " – " + to.ToString("d MMM", Inv);
    }

    /// The buckets a trend splits a period into: one per day up to six weeks, one per calendar
    /// week (ending Sunday) after that. A single day or a span past 53 weeks gets none.
    public static IReadOnlyList<(DateTime From, DateTime To)> Buckets(DateTime from, DateTime to)
    {
        from = from.Date; to = to.Date;
        // Both ends are inclusive: 1 to 28 Sep is 28 days.
        var days = (to - from).Days + 1;
        // Too short to be a trend, or too long to plot week by week.
        if (days < 2 || days > BucketWeekDays) return [];
        var list = new List<(DateTime, DateTime)>();
        if (days <= BucketDays)
        {
            for (var day = from; day <= to; day = day.AddDays(1)) list.Add((day, day));
            return list;
        }
        for (var start = from; start <= to;)
        {
            // (7 − day) % 7 is 0 on a Sunday, so a Sunday closes its own bucket. The first and
            // last buckets can be short weeks.
            var nextSunday = start.AddDays((7 - (int)start.DayOfWeek) % 7);
            var end = nextSunday > to ? to : nextSunday;
            list.Add((start, end));
            start = end.AddDays(1);
        }
        return list;
    }

    /// The hours of [window], clipped to [from]–[end], not taken up by any of the busy spans.
    public static double FreeWithin(
        (DateTime From, DateTime To) window, IEnumerable<(DateTime From, DateTime To)> busy, DateTime from, DateTime end)
    {
        var start = Later(window.From, from);
        var stop = Earlier(window.To, end);
        if (stop <= start) return 0;
        var free = (stop - start).TotalHours;
        // coveredTo is the furthest point already taken off. Overlapping busy spans are then
        // subtracted once, not twice. Window 9–17 with busy 10–12 and 11–13: 2 hours come off,
        // then only 12–13, leaving 5 free.
        var coveredTo = start;
        // Sorting by start is what lets coveredTo only move forward.
        foreach (var (busyFrom, busyTo) in busy.Where(b => b.From < stop && b.To > start).OrderBy(b => b.From))
        {
            var overlapFrom = Later(busyFrom, coveredTo);
            var overlapTo = Earlier(busyTo, stop);
            if (overlapTo > overlapFrom) free -= (overlapTo - overlapFrom).TotalHours;
            if (overlapTo > coveredTo) coveredTo = overlapTo;
        }
        return Math.Max(0, free);
    }

    /// The outcome of a whole shift: its own where it has one, otherwise the clients' where they
    /// all agree, otherwise none.
    public static VisitOutcome? WholeOutcome(VisitOutcome? shift, IReadOnlyList<VisitOutcome?> clients) =>
        shift ?? (clients.Count > 0 && clients.All(o => o == clients[0]) ? clients[0] : null);

    /// Whether an outcome is paid for without the work being done.
    public static bool PaidNotWorked(VisitOutcome? outcome) =>
        outcome is VisitOutcome.ClientNotHome or VisitOutcome.ClientRefused
            or VisitOutcome.CancelledShortNotice or VisitOutcome.StoodDown;

    /// Seconds of a day name: "sat".("28 Sep 2025"), the way the period panel's date presets
    /// are written.
    private static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// Where the 28-day periods are counted from when there is no pay calendar.
    public static readonly DateTime CalendarlessAnchor = new(2024, 1, 1);

    /// One paid stretch of a staff member's time: what it is worth ([PaidHours]), how long it
    /// spans, what happened to it and whether it was approved holiday.
    public sealed record StaffVisit(
        DateTime Start, bool Paid, double PaidHours, double SpanHours,
        VisitOutcome? Outcome, HolidayDecision? Holiday, bool Sleepover, bool AwaitsReview,
        bool OnTheDay = false);

    /// What a staff member has been paid for: time worked, time rostered and still to come,
    /// time paid for and not worked (a client not home, a short cancellation), and leave and
    /// public holidays taken.
    public sealed record StaffParts(double Worked, double Rostered, double PaidNotWorked, double LeaveAndPhTaken)
    {
        // Everything paid, whichever part it falls in.
        public double Paid => Worked + Rostered + PaidNotWorked + LeaveAndPhTaken;
    }

    /// Where a fortnight stood and whether the staff member was away, for one stretch of
    /// [HoursRules.Persistence].
    public sealed record FortnightStanding(StaffHoursStatus Status, bool OnLeave);

    /// Splits a staff member's paid time into its parts; [paidLeaveHours] is added to leave taken.
    public static StaffParts Parts(IEnumerable<StaffVisit> visits, double paidLeaveHours, DateTime now)
    {
        double worked = 0, rostered = 0, paidNotWorked = 0, leave = 0;
        foreach (var v in visits.Where(v => v.Paid))
        {
            // Each paid visit lands in exactly one part. Holiday is tested before paid-not-worked,
            // and both before the time test.
            if (v.Holiday == HolidayDecision.Taken) leave += v.PaidHours;
            else if (PaidNotWorked(v.Outcome)) paidNotWorked += v.PaidHours;
            else if (v.Start <= now) worked += v.PaidHours;
            else rostered += v.PaidHours;
        }
        return new(worked, rostered, paidNotWorked, leave + paidLeaveHours);
    }

    /// The public-holiday hours a salaried staff member is owed over a span: eight for each
    /// weekday holiday since they were employed, less what was already paid on that day.
    public static double SalariedHolidayHours(
        IEnumerable<DateTime> holidays, IEnumerable<StaffVisit> visits, DateTime from, DateTime to, DateTime? employedFrom)
    {
        // Paid hours are summed per calendar day across all visits that day.
        var paid = visits.Where(v => v.Paid).GroupBy(v => v.Start.Date).ToDictionary(g => g.Key, g => g.Sum(v => v.PaidHours));
        // Duplicate holiday dates count once. Five hours paid on a holiday leaves 3 owed; 8 or
        // more leaves none.
        return holidays.Select(h => h.Date).Distinct()
            .Where(d => d >= from.Date && d <= to.Date
                        && d.DayOfWeek is not (DayOfWeek.Sunday or DayOfWeek.Saturday)
                        && (employedFrom is not { } e || d >= e.Date))
            .Sum(d => Math.Max(0, 8d - paid.GetValueOrDefault(d)));
    }

    /// The days a staff member worked longer than [longMinutes], with the hours worked on each.
    public static IReadOnlyList<(DateTime Day, double Hours)> LongDays(IEnumerable<StaffVisit> visits, int longMinutes) =>
        visits.Where(v => v.Paid && v.Holiday != HolidayDecision.Taken && !PaidNotWorked(v.Outcome))
            .GroupBy(v => v.Start.Date)
            .Select(g => (Day: g.Key, Hours: g.Sum(v => v.PaidHours)))
            .Where(d => d.Hours * 60 > longMinutes + 1e-9)
            .OrderBy(d => d.Day)
            .ToList();

    /// What a whole day counts for: a fifth of the weekly hours, or the standard day without them.
    public static double WholeDayHours(double? weeklyHours) =>
        weeklyHours is > 0d ? weeklyHours.Value / 5 : StandardDayHours;

    /// Whether a span runs midnight to midnight.
    public static bool WholeDays(DateTime start, DateTime end) =>
        end > start && start.TimeOfDay == TimeSpan.Zero && end.TimeOfDay == TimeSpan.Zero;

    /// The leave hours a span of leave counts for within [from]–[toExclusive]: a whole weekday
    /// counts [dayHours], a whole weekend day nothing, a part day its own hours.
    public static double LeaveHours(DateTime start, DateTime end, DateTime from, DateTime toExclusive, double dayHours)
    {
        double hours = 0;
        // The loop stops at the earlier of the span's end and the exclusive end, so each day is
        // counted at most once.
        for (var day = Later(start.Date, from.Date); day < toExclusive && day < end; day = day.AddDays(1))
        {
            var partFrom = Later(start, day);
            var partTo = Earlier(end, day.AddDays(1));
            if (partTo <= partFrom) continue;
            // Only a full midnight-to-midnight day counts the day rate. A part day counts its own
            // hours, even at a weekend: 9:00–13:00 on Saturday counts 4.
            var wholeDay = partFrom == day && partTo == day.AddDays(1);
            hours += !wholeDay ? (partTo - partFrom).TotalHours
                : day.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday ? 0 : dayHours;
        }
        return hours;
    }

    /// A staff member's hours target over a span, from the weekly hours; none for salaried staff.
    public static double? Target(double? weeklyHours, PayBasis? basis, DateTime from, DateTime to) =>
        basis != PayBasis.Salary && weeklyHours is > 0d
            ? weeklyHours.Value * ((to.Date - from.Date).Days + 1) / 7d
            : null;

    /// Why a staff member has no target, or null where they have one.
    public static string? NoTargetReason(double? weeklyHours, PayBasis? basis) =>
        basis == PayBasis.Salary ? SalariedWords
        : weeklyHours is > 0d ? null
        : NoTargetSet;

    /// As above; without pay terms to show, a salaried staff member reads as having no target set.
    public static string? NoTargetReason(double? weeklyHours, PayBasis? basis, bool payTerms) =>
        payTerms ? NoTargetReason(weeklyHours, basis)
        : basis == PayBasis.Salary || weeklyHours is not > 0d ? NoTargetSet
        : null;

    /// The guaranteed hours over a span, from the weekly guarantee; none without one.
    public static double? Guaranteed(double? weeklyGuaranteed, DateTime from, DateTime to) =>
        weeklyGuaranteed is > 0d
            ? weeklyGuaranteed.Value * ((to.Date - from.Date).Days + 1) / 7d
            : null;

    /// How far paid hours fall short of the guarantee; null where they meet it.
    public static double? GuaranteeShortfall(double guaranteed, double paid) =>
        paid < guaranteed ? guaranteed - paid : null;

    /// How a missing guarantee reads: none at all where it is recorded as zero, not recorded otherwise.
    public static string GuaranteedWords(double? weeklyGuaranteed) =>
        weeklyGuaranteed == 0 ? NoGuarantee : GuaranteedNotRecorded;

    /// <summary>
    /// Paid hours less leave and public holidays, the hours actually rostered to work.
    /// </summary>
    public static double StaffRostered(double paid, double leaveAndPhTaken) =>
        paid - leaveAndPhTaken;

    /// <summary>
    /// Target less unpaid time and leave, never below zero. Target 76 with 15.2 of leave leaves
    /// 60.8 expected.
    /// </summary>
    public static double StaffExpected(double target, double unpaid, double leaveAndPhTaken) =>
        Math.Max(0, target - unpaid - leaveAndPhTaken);

    /// Where a staff member stands against what is expected of them, by the settings' percentages.
    public static StaffHoursStatus StaffStatus(double rostered, double expected, RosterSettings s)
    {
        // With nothing expected, any rostered hours read as over, and none as on target.
        if (expected <= 0) return rostered > 0 ? StaffHoursStatus.Over : StaffHoursStatus.OnTarget;
        var pct = rostered / expected * 100;
        // The small tolerance keeps a percentage landing exactly on a setting inside the on-target
        // band.
        return pct < s.StaffUnderPercent - 1e-9 ? StaffHoursStatus.Under
            : pct > s.StaffOverPercent + 1e-9 ? StaffHoursStatus.Over
            : StaffHoursStatus.OnTarget;
    }

    /// Whether a staff member was away for most of a period: less than half the target left.
    public static bool OnLeave(double target, double availableTarget) =>
        availableTarget < target / 2;

    /// Whether the latest fortnight's standing (under or over) has held: how many of the last four
    /// fortnights not on leave share it, out of how many. Null where the latest is on target, on
    /// leave, or fewer than [needed] share it.
    public static (StaffHoursStatus Status, int Matching, int Counted)? Persistence(
        IReadOnlyList<FortnightStanding> newestFirst, int needed)
    {
        // Only an under or over latest fortnight that was not on leave can persist.
        if (newestFirst.Count == 0 || newestFirst[0] is not { OnLeave: false } now
            || now.Status == StaffHoursStatus.OnTarget) return null;
        // The four newest are taken first and leave fortnights dropped after. Counted can
        // therefore be fewer than four, and the latest always counts itself.
        var counted = newestFirst.Take(4).OfType<FortnightStanding>().Where(f => !f.OnLeave).ToList();
        var matching = counted.Count(f => f.Status == now.Status);
        return matching < needed ? null : (now.Status, matching, counted.Count);
    }

    /// One appointment, for working a line's hours out: when it ran, what happened to it,
    /// whether it was billed and staffed, the minutes covered elsewhere, its kind, and why it
    /// was not claimed where it was not.
    public sealed record LineSlice(
        string Key, DateTime Start, DateTime End, DateTime? CutAt,
        VisitOutcome? Outcome, bool Billed, bool Staffed, bool AwaitsReview,
        int CoveredMinutes = 0, string? Kind = null, bool Agency = false,
        UnclaimedReason? Unclaimed = null, ApptCancelledBy? CancelledBy = null);

    /// The hours of unbilled appointments in the span that would otherwise count, grouped by
    /// the reason they were not claimed, and by kind where the kind itself is not claimed.
    public static IReadOnlyList<UnclaimedUse> Unclaimed(
        IEnumerable<LineSlice> slices, DateTime from, DateTime to, DateTime now)
    {
        var by = new Dictionary<(UnclaimedReason Reason, string? Kind), (double Hours, int Shifts)>();
        foreach (var v in slices.Where(v => !v.Billed && v.Start.Date >= from.Date && v.Start.Date <= to.Date))
        {
            // Only charged appointments that would have counted some hours are reported as
            // unclaimed.
            if (Counted(v, now) is not var (d, r, b)
                || d + r + b <= 0) continue;
            var reason = v.Unclaimed ?? UnclaimedReason.MarkedNotClaimed;
            // The kind is kept only for kinds not claimed. Every other reason folds into one row.
            var key = (reason, reason == UnclaimedReason.TypeNotClaimed ? v.Kind ?? "Shift" : null);
            var cur = by.GetValueOrDefault(key);
            by[key] = (cur.Hours + d + r + b, cur.Shifts + 1);
        }
        return [.. by.Select(p => new UnclaimedUse(p.Key.Reason, p.Key.Kind, p.Value.Hours, p.Value.Shifts))
                   .OrderBy(u => u.Reason).ThenByDescending(u => u.Hours).ThenBy(u => u.Kind, StringComparer.OrdinalIgnoreCase)];
    }

    /// A cancellation that stood on a line of hours: when, for how long, whether it was charged,
    /// and whether it came at short notice.
    public sealed record LineCancellation(string Key, DateTime Date, double Hours, bool Charged, bool Agency = false)
    {
        public bool Late { get; init; }
    }

    /// <summary>
    /// A line's hours over a span: delivered, awaiting review and booked, with the cancellations
    /// that stood on it.
    /// </summary>
    public sealed record LineUse(
        double Delivered,
        double ToReview,
        double Booked,
        IReadOnlyList<LineCancellation> Cancellations)
    {
        /// Everything counted against the line: delivered, awaiting review and booked.
        public double Used => Delivered + ToReview + Booked;

        /// Booked cover nobody has taken yet, so a clash check does not read those hours as free.
        public double Open { get; init; }

        /// The same use split by what the shifts were billed as; empty where a caller did not ask.
        public IReadOnlyList<KindUse> Kinds { get; init; } = [];
    }

    /// One line's use broken out by what each shift was billed as, so a chart can say what a
    /// line's hours were spent on. One line can be spent on more than one kind.
    public sealed record KindUse(string Kind, double Delivered, double ToReview, double Booked)
    {
        public double Used => Delivered + ToReview + Booked;
    }

    /// Case-managed hours nobody is being paid for, grouped by the reason they were not claimed.
    public sealed record UnclaimedUse(UnclaimedReason Reason, string? Kind, double Hours, int Shifts);

    /// Whether an appointment's outcome is charged.
    public static bool Charged(VisitOutcome? outcome, ApptCancelledBy? by = null) =>
        ShiftRules.OutcomeCharges(outcome, by);

    /// What decides a client's charge, from what happened to the shift and to the client. Where
    /// the shift has no outcome or a charged one, the client's outcome decides, falling back to
    /// the shift's; where the shift was given up on, the shift's outcome stands.
    public static VisitOutcome? ClientOutcome(VisitOutcome? shift, VisitOutcome? client) =>
        shift is null || Charged(shift)
            ? client ?? shift
            : shift;

    /// Why hours were not claimed: taken as holiday, a kind that is not claimed, or not
    /// invoiced. Null where they were claimed.
    public static UnclaimedReason? UnclaimedWhy(bool holidayTaken, bool kindBillable, bool notBilled) =>
        holidayTaken ? UnclaimedReason.PublicHolidayTaken
        : !kindBillable ? UnclaimedReason.TypeNotClaimed
        : notBilled ? UnclaimedReason.MarkedNotClaimed
        : null;

    /// <summary>
    /// Null is neither coordination nor support; every other category but Support and Sleepover
    /// counts as coordination.
    /// </summary>
    public static bool IsCoordination(WorkCategory? category) =>
        category is not null and not WorkCategory.Support and not WorkCategory.Sleepover;

    /// A line's use over a span from its billed appointments: delivered, awaiting review and
    /// booked hours, the cancellations on it, open cover and the split by kind.
    public static LineUse Use(
        IEnumerable<LineSlice> slices, DateTime from, DateTime to, DateTime now)
    {
        double delivered = 0, review = 0, booked = 0, open = 0;
        var cancellations = new List<LineCancellation>();
        var kinds = new Dictionary<string, KindUse>();
        void Add(LineSlice v, double d, double r, double b)
        {
            var key = v.Kind ?? "Shift";
            var cur = kinds.GetValueOrDefault(key) ?? new KindUse(key, 0, 0, 0);
            kinds[key] = cur with { Delivered = cur.Delivered + d, ToReview = cur.ToReview + r, Booked = cur.Booked + b };
            delivered += d; review += r; booked += b;
        }
        foreach (var v in slices.Where(v => v.Billed && v.Start.Date >= from.Date && v.Start.Date <= to.Date)
                                .OrderBy(v => v.Start))
        {
            // A cancellation's hours are read off the appointment's own times.
            var span = (v.End - v.Start).TotalHours;
            // Cancellations are listed before the charge check, so uncharged ones appear in the
            // list too. Their hours are not counted as use.
            if (v.Outcome is VisitOutcome.StoodDown or VisitOutcome.CancelledShortNotice)
                cancellations.Add(new(v.Key, v.Start.Date, span, Charged(v.Outcome, v.CancelledBy))
                    { Agency = v.Agency, Late = v.Outcome is VisitOutcome.CancelledShortNotice });

            if (Counted(v, now) is not var (deliv, rev, book)) continue;
            Add(v, deliv, rev, book);
            // Future cover that is booked but not yet staffed is open.
            if (v.Start > now && v.Outcome is not VisitOutcome.CancelledShortNotice && !v.Staffed)
                open += book;
        }
        return new(delivered, review, booked, cancellations)
        {
            Open = open,
            Kinds = [.. kinds.Values
                    .Where(k => k.Used > 0)
                    .OrderByDescending(k => k.Used).ThenBy(k => k.Kind, StringComparer.OrdinalIgnoreCase)],
        };
    }

    /// <summary>
    /// Splits a charged appointment into delivered, awaiting-review and booked hours. Null means it
    /// counts for nothing: uncharged, or past and never staffed. Minutes covered elsewhere come off
    /// every branch except the short-notice one.
    /// </summary>
    private static (double Delivered, double Review, double Booked)? Counted(LineSlice v, DateTime now)
    {
        // Uncharged outcomes never count, whatever the times say.
        if (!Charged(v.Outcome, v.CancelledBy)) return null;
        var span = (v.End - v.Start).TotalHours;
        var worked = (OutcomeRules.WorkedTo(v.Start, v.End, v.Outcome, v.CutAt) - v.Start).TotalHours;
        // Negative cover minutes are treated as none.
        var covered = Math.Max(0, v.CoveredMinutes) / 60d;
        // A charged short-notice cancellation counts its whole span as delivered.
        if (v.Outcome is VisitOutcome.CancelledShortNotice)
            return (span, 0, 0);
        // Anything still to come is booked for its full span less cover, whether or not it is
        // staffed.
        if (v.Start > now)
            return (0, 0, Math.Max(0, span - covered));
        // A past appointment nobody staffed delivered nothing.
        if (!v.Staffed) return null;
        // Past staffed time runs only to where the outcome cut it. It is held as awaiting review
        // until reviewed, then counted as delivered.
        return v.AwaitsReview
            ? (0, Math.Max(0, worked - covered), 0)
            : (Math.Max(0, worked - covered), 0, 0);
    }

    /// The authorisation in force on a given day: the one that starts on or before it and
    /// ends on or after it, the latest received if one re-states a period another covers.
    public sealed record Authorisation(DateTime Start, DateTime End, DateTime Received, double WeeklyHours, double AnnualAllocation = 0);

    /// A stretch during which a line's hours are not counted; an open end runs on.
    public sealed record Hold(DateTime Start, DateTime? End);

    /// All of the authorisations covering a day, newest received winning.
    public static Authorisation? InForce(IEnumerable<Authorisation> authorisations, DateTime day) =>
        authorisations.Where(a => a.Start.Date <= day.Date && a.End.Date >= day.Date)
            .OrderByDescending(a => a.Received).FirstOrDefault();

    /// What is authorised over a span, each day counting a seventh of the weekly hours in force
    /// on it and nothing on a day under a hold. Days after [lastDay] and before [firstDay] are
    /// not counted; [carryForward] lets the last ended authorisation cover a day nothing is in
    /// force on. Null where no authorisation with hours covers any day.
    public static double? Authorised(
        IReadOnlyCollection<Authorisation> authorisations, DateTime? lastDay,
        IReadOnlyCollection<Hold> holds, DateTime from, DateTime to,
        bool carryForward = false, DateTime? firstDay = null)
    {
        double total = 0; var any = false;
        // A hold runs while the plan is in force within it: the periods it stops are bounded
        // by the plan's end, since the plan does not carry on either.
        for (var day = from.Date; day <= to.Date; day = day.AddDays(1))
        {
            // Days run forward, so once past the last day nothing later can count.
            if (lastDay is { } l && day > l.Date) break;
            if (firstDay is { } f && day < f.Date) continue;
            // Carry-forward only fills days with no authorisation in force. An in-force one always
            // wins.
            if ((InForce(authorisations, day) ?? (carryForward ? LastBefore(authorisations, day) : null)) is not { } a
                || a.WeeklyHours <= 0)
                continue;
            // Any is set even on a held day, so a span entirely under hold gives 0 rather than
            // null.
            any = true;
            if (!holds.Any(h => h.Start.Date <= day && (h.End is { } e ? e.Date >= day : true)))
                total += a.WeeklyHours / 7d;
        }
        return any ? total : null;
    }

    /// Whether a day falls within a line's dates: on or after its start, and on or before its
    /// last day where it has one. A line with no last day simply runs on.
    public static bool OnLineDates(DateTime day, DateTime lineStart, DateTime? lastDay) =>
        day.Date >= lineStart.Date && (lastDay is { } l ? day.Date <= l.Date : true);

    /// How many days of the period a line ran, for a plain-English reason: "she joined 21 days
    /// in". Null where the line ran all of the span or none of it.
    public static int? DaysInPeriod(DateTime lineStart, DateTime? lastDay, DateTime from, DateTime to)
    {
        var start = Later(lineStart.Date, from.Date);
        var end = Earlier(lastDay is { } l ? l.Date : to.Date, to.Date);
        if (end < start) return null;
        var days = (end - start).Days + 1;
        // A line starting on day 22 of a 28-day span ran 7 days. A line covering all 28 gives
        // null.
        return days < (to.Date - from.Date).Days + 1 ? days : null;
    }

    /// A run of whole days as the length of a stretch of a roster: "1 week", or "15 days" where
    /// it does not come out in weeks.
    public static string DaysWords(int days) => days == 7 ? "1 week"
        : days % 7 == 0 ? $"{days / 7} weeks"
        : days == 1 ? "1 day" : $"{days} days";

    /// Whether a line's last day has passed for the span: before the span starts, or within it
    /// and already behind today.
    public static bool EndedBy(DateTime? lastDay, DateTime from, DateTime to, DateTime today) =>
        lastDay is { } l && (l.Date < from.Date || l.Date <= to.Date && l.Date < today.Date);

    /// The authorisation that ended most recently before [day], the latest received winning
    /// where two end on the same day.
    public static Authorisation? LastBefore(IEnumerable<Authorisation> authorisations, DateTime day) =>
        authorisations.Where(a => a.End.Date < day.Date)
            .OrderByDescending(a => a.End.Date).ThenByDescending(a => a.Received).FirstOrDefault();

    /// Whether a plan is open ended: an end in year 9999 stands for no end day.
    public static bool Ongoing(DateTime end) => end.Year >= 9999;

    /// Whether a booking takes a line over its hours, and if so whether the open shifts already
    /// on it are what tips it over, or staffed hours do.
    public enum BookingOver { Within, OpenShifts, Staffed }

    /// <summary>
    /// OpenShifts means the booking would fit if the open shifts already on the line were set
    /// aside. Authorised 20, with this booking 24, open 5: 24 − 5 = 19 fits, so OpenShifts. With
    /// open 3 it is Staffed.
    /// </summary>
    public static BookingOver OverCauseOf(double withThis, double openBefore, double authorised) =>
        withThis <= authorised + 0.001 ? BookingOver.Within
        : openBefore > 0.001 && withThis - openBefore <= authorised + 0.001 ? BookingOver.OpenShifts
        : BookingOver.Staffed;

    /// What of a line is left to cover: the authorised hours less what is used, open cover not
    /// counting as used, rounded to two places and never below zero.
    public static double LeftToCover(double used, double open, double authorised) =>
        Math.Max(0, Math.Round(authorised - (used - open), 2));

    /// Whether a seat's hours fit in what is left, with a small tolerance for rounding.
    public static bool CoverFits(double seatHours, double left) =>
        seatHours <= left + 0.001;

    /// Whether usage has passed a total: the one comparison every screen makes, so that the
    /// banner, the three counts and the date picker agree on when a line counts as over.
    public static bool IsOver(double used, double? authorised) =>
        authorised is { } a && used > a + 1e-6;

    /// The authorisation a hours count is judged against, given the span it counts over. What
    /// is in force at [asOf]; failing that the latest one that overlaps the span, so a span
    /// that has run its course still has a figure to count against.
    public static Authorisation? Covering(
        IReadOnlyCollection<Authorisation> authorisations, DateTime asOf, DateTime from, DateTime to) =>
        InForce(authorisations, asOf) ??
        authorisations.Where(a => a.Start.Date <= to && a.End.Date >= from).MaxBy(a => a.End);

    /// A line's standing over the span its figure counts over. A line with an authorisation in
    /// force but no hours figure reads as such; otherwise as [ClientStatus].
    public static ClientHoursStatus LineStatus(
        double? authorised, double used, bool ended, Authorisation? covering, RosterSettings s,
        double open = 0) =>
        !ended && authorised is null && covering is not null
            ? ClientHoursStatus.InForceNoHours
            : ClientStatus(authorised, used, ended, s, open);

    /// A count against the hours it is judged by: over, or how far short of the total usage is.
    /// An ended line reads as ended unless it went over.
    public static ClientHoursStatus ClientStatus(
        double? authorised, double used, bool ended, RosterSettings s, double open = 0)
    {
        // Ended is checked first, so an ended line is never reported as having no authorisation.
        if (ended)
            return authorised is double ea && IsOver(used - open, ea)
                ? ClientHoursStatus.Over
                : ClientHoursStatus.Ended;
        if (authorised is not double a) return ClientHoursStatus.NoAuthorisation;
        // Open cover is left out when judging over, but stays in used for how short the line is.
        if (IsOver(used - open, a)) return ClientHoursStatus.Over;
        // A zero authorisation not exceeded reads on track, and the division below never sees
        // zero.
        if (a <= 0) return ClientHoursStatus.OnTrack;
        // The share of the total still unused. Authorised 100, used 90 gives 10%, judged against
        // the on-track then short percentages.
        var pct = (a - used) / a * 100;
        return pct <= s.ClientOnTrackPercent + 1e-9 ? ClientHoursStatus.OnTrack
            : pct <= s.ClientShortPercent + 1e-9 ? ClientHoursStatus.Short
            : ClientHoursStatus.WellShort;
    }

    /// Whether a provision line is counted on hours: SIL lines are unless the line says
    /// otherwise; residential ones never are.
    public static bool CountsOnHours(bool? set, ServiceCategory category, bool isResidential) =>
        category != ServiceCategory.Residential && !isResidential
        && (set ?? category == ServiceCategory.SIL);

    /// <summary>
    /// Midpoints round away from zero: 2.345 becomes 2.35.
    /// </summary>
    public static double Round(double hours) => Math.Round(hours, 2, MidpointRounding.AwayFromZero);

    private static DateTime Later(DateTime a, DateTime b) => a > b ? a : b;
    private static DateTime Earlier(DateTime a, DateTime b) => a < b ? a : b;
}
