using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>One visit of a week projecting live across the funded service boundary.</summary>
/// <param name="Visit">The visit, its active staff merged — the same value the worker counts.</param>
/// <param name="HasWorker">Whether it has an active worker; a visit with none is carried, not counted.</param>
/// <param name="Approved">Whether its worker has approved the timesheet; only counted visits wait
/// for approval, because the roster (admin) shows the same week before it is approved.</param>
/// <param name="KmEstimated">Whether its kilometres are the participant's average rather than a
/// staff's actual trip — true only when the admit carried none and the projection estimated.</param>
/// <param name="KmRouted">Whether its kilometres are a HERE route — exact, not estimated.</param>
public readonly record struct RosterVisit(ProjectedVisit Visit, bool HasWorker, bool Approved,
    bool KmEstimated = false, bool KmRouted = false);

/// <summary>A fortnight's projected claim: what admitting the week would collect, the
/// countable time it would collect it for, and the breakdown that shows every rate and caveat.</summary>
/// <param name="Amount">The exact admit amount.</param>
/// <param name="Hours">The countable shift hours the amount is for (direct, review, coordination
/// and public holiday) — the projection adds nothing, so this is shift time, not a transport-backed bill line.</param>
/// <param name="Sleepovers">Sleepover nights the amount is for (standard and public holiday).</param>
/// <param name="Km">The mileage the amount is for, to one decimal.</param>
/// <param name="Visits">How many shifts the amount is for, so the admin never wonders what it counts.</param>
public readonly record struct ProjectedWeekPrice(decimal Amount, decimal Hours, decimal Sleepovers, decimal Km, int Visits,
    SupportBreakdown Breakdown = default);

/// <summary>One line of a projected breakdown, carrying its quantity for display
/// ("2.5 hours" x $76.22 = $190.55) but none of the backing transport a real bill line holds.</summary>
public sealed record ProjectedCost(string Label, string Quantity, decimal Amount);

/// <summary>The worker's week-to-roster-to-approved funnel, priced over the shared boundary.
/// This prices only what the admin roster folds — the lines a worker binds with an approved,
/// non-deleted staff object — so a worked visit still waiting for its timesheet is counted
/// separately and shown as carried, never dropped.</summary>
public static class SupportProjection
{
    /// <summary>Where a worked visit stands in the timesheet workflow — the one vocabulary the
    /// worker's report and the admin's page both speak.</summary>
    public enum Stage
    {
        /// <summary>Approved: the worker has approved the timesheet; it is invoiced, or ready to be.</summary>
        Approved,

        /// <summary>Rostered: the work is done on the roster, awaiting the timesheet.</summary>
        Rostered,

        /// <summary>Not approved yet: the worker has not approved the timesheet.</summary>
        NotApprovedYet,
    }

    /// <summary>What admitting the week's worked visits would collect, and what it is for.
    /// Every claimable counted visit is passed in — already priced or not — so the projection
    /// matches the bill once every worker has approved.</summary>
    /// <param name="gated">When true, the amount is the calculator's price, which is zero when the
    /// week is unclaimable. When false, the amount is the breakdown's total.</param>
    public static ProjectedWeekPrice PriceWeek(IEnumerable<ProjectedVisit> visits,
        System.Collections.Generic.IReadOnlySet<DateTime> publicHolidays,
        SupportRates rates, bool gated = true)
    {
        // Zero-length or reversed visits and visits without the Claimable flag are dropped before
        // folding, and the Visits count reflects only what remains.
        var counted = visits
            .Where(v => v.End > v.Start && v.Attributes.HasFlag(AppointmentAttributes.Claimable))
            .ToList();

        // With nothing counted the result is all zero with an empty breakdown, which Words turns
        // into an empty string.
        if (counted.Count == 0) return default;

        var appointments = counted.Select(v => new RosterAppointment(v.Start, v.End, v.Attributes,
            v.Km, v.StaffIsServiceLeader, v.CoveredHours));

        var work = SupportRoster.ToWork(SupportRoster.Fold(appointments, publicHolidays), 1);

        // The same breakdown the worker's worksheet renders, so the projection can never drift from
        // the bill. The gated amount is its total: an empty breakdown when the week is unclaimable.
        var breakdown = SupportClaimCalculator.Breakdown(work, rates);
        // The gated price is zero when the calculator returns no price, while the ungated total
        // still reports what the breakdown adds up to.
        var amount = gated
            ? SupportClaimCalculator.Price(work, rates)?.Amount ?? 0m
            : SupportClaimCalculator.Total(breakdown);

        return new ProjectedWeekPrice(
            amount,
            Math.Round(work.DirectHours + work.ReviewHours + work.CoordinationHours + work.PublicHolidayHours, 2),
            Math.Round((work.SleepoverHours + work.PublicHolidaySleepoverHours) / 8m, 2),
            // Rounded to one decimal, matching the admit, so a projection and its bill can never
            // disagree by a tenth over the same visits.
            Math.Round(work.MileageKm, 1),
            counted.Count,
            breakdown);
    }

    /// <summary>The estimate's lines in everyday words — what each is and what it costs — small
    /// priced lines only, never any transport detail, never a number to reconcile against the claim.</summary>
    public static List<ProjectedCost> Costs(ProjectedWeekPrice week)
    {
        var b = week.Breakdown;
        var costs = new List<ProjectedCost>();

        // The "0.##" format drops trailing zeros, so 2.50 shows as "2.5 hours" and exactly 1 takes
        // the singular.
        static string Quantity(decimal count, string one, string many)
            => $"{count:0.##} {(count == 1 ? one : many)}";

        // Zero-cost lines are skipped so the estimate lists only what is charged; a negative
        // amount would still be listed.
        void Add(string label, string quantity, decimal amount)
        { if (amount != 0) costs.Add(new ProjectedCost(label, quantity, amount)); }

        // Direct support and coordination are countable shift hours; sleepovers are nights off this
        // completed-shift roster, bounded by their shifts and week-capped — never overnight admissions.
        Add("Direct support", Quantity(b.DirectSupportHours, "hour", "hours"), b.DirectSupportCost);
        Add("Coordination", Quantity(b.CoordinationHours, "hour", "hours"), b.CoordinationCost);
        Add("Sleepovers", Quantity(b.SleepoverHours / 8m, "night", "nights"), b.SleepoverCost);
        Add("Public holiday", Quantity(b.PublicHolidayHours, "hour", "hours"), b.PublicHolidayCost);
        // The roster prices mileage to the tenth of a kilometre, so the estimate quotes the same
        // figure the claim collects for — noting the weekly limit when less is priced than was driven.
        Add("Mileage", $"{b.MileageKm:0.#} km" + (week.Km > Math.Round(b.MileageKm, 1) ? ", the weekly limit" : ""), b.MileageCost);
        Add("Consumables", "For the week", b.ConsumablesCost);

        return costs;
    }

    /// <summary>The counted visits from across the funded boundary, each cut to what it would
    /// actually collect: visits with a worker only, approved visits whole, and unapproved visits
    /// with the time already held by approved windows marked as covered.</summary>
    /// <remarks>An unapproved visit that the approved time already covers in full is left out,
    /// so the same time is never counted twice.</remarks>
    public static List<RosterVisit> Counted(IEnumerable<RosterVisit> roster,
        IEnumerable<(DateTime Start, DateTime End)> approved)
    {
        var covered = roster.Where(r => r.HasWorker).ToList();

        // Approved visits of this roster join the passed approved windows, so an unapproved visit
        // overlapping an approved one on the same roster is trimmed as well.
        var approvedWindows = Merge(approved.Concat(
            covered.Where(r => r.Approved)
                   .Select(r => (r.Visit.Start, r.Visit.End))));

        var counted = new List<RosterVisit>();

        foreach (var r in covered)
        {
            if (r.Approved) { counted.Add(r); continue; }

            // What this worker's approved time already holds over the visit, in hours. A visit the
            // worker already carries for is the projection's as well — admitting it would carry
            // it twice, so it is left out rather than counted.
            var heldHours = (decimal)approvedWindows
                .Where(w => w.Start < r.Visit.End && r.Visit.Start < w.End)
                .Sum(w => ((w.End < r.Visit.End ? w.End : r.Visit.End)
                         - (w.Start > r.Visit.Start ? w.Start : r.Visit.Start)).TotalHours);

            // If approved windows already hold the whole visit, adding it would count the same
            // time twice, so it is dropped; partial overlap only raises CoveredHours below.
            if (heldHours >= (decimal)(r.Visit.End - r.Visit.Start).TotalHours) continue;

            counted.Add(heldHours > 0
                ? r with { Visit = r.Visit with { CoveredHours = r.Visit.CoveredHours + Math.Round(heldHours, 4) } }
                : r);
        }

        return counted;
    }

    /// <summary>Fills kilometres for not-yet-done visits with no mileage entered, from the participant's
    /// average mileage over claimable visits that are done or routed. With no such mileage, nothing is filled.</summary>
    public static List<RosterVisit> WithEstimatedKm(IReadOnlyList<RosterVisit> counted, DateTime today)
    {
        // Only visits already started by today, or routed ones, feed the average, so earlier
        // estimates never feed later ones. Three such visits at 10, 0 and 5 km average 5.0 km;
        // zero-km visits pull the average down.
        var fillable = counted.Where(v => (v.KmRouted || v.Visit.Start.Date <= today.Date)
                                       && v.Visit.Attributes.HasFlag(AppointmentAttributes.Claimable)).ToList();
        var average = fillable.Count == 0 ? 0m
            : Math.Round(fillable.Sum(v => v.Visit.Km) / fillable.Count, 1);

        // With no usable mileage the list is returned as a copy, and no visit is marked
        // KmEstimated.
        if (average <= 0) return counted.ToList();

        // Only future, unapproved, unrouted visits with no km entered receive the average;
        // everything else keeps its own figure.
        return counted.Select(v => v.Approved || v.KmRouted || v.Visit.Km != 0 || v.Visit.Start.Date <= today.Date
            ? v
            : v with { Visit = v.Visit with { Km = average }, KmEstimated = true }).ToList();
    }

    /// <summary>Disjoint, ordered intervals covering the input's span.</summary>
    private static List<(DateTime Start, DateTime End)> Merge(
        IEnumerable<(DateTime Start, DateTime End)> intervals)
    {
        var merged = new List<(DateTime Start, DateTime End)>();

        // Empty or reversed intervals are dropped before sorting, so they can neither extend a
        // window nor count as held time.
        foreach (var i in intervals.Where(i => i.End > i.Start).OrderBy(i => i.Start))
        {
            // Start-sorted input lets each interval extend only the last merged one; touching
            // intervals (start equal to end) merge too, so 9–11 and 11–12 become 9–12.
            if (merged.Count > 0 && i.Start <= merged[^1].End)
                merged[^1] = (merged[^1].Start, i.End > merged[^1].End ? i.End : merged[^1].End);
            else
                merged.Add(i);
        }

        return merged;
    }

    /// <summary>The week containing the given day: from its Monday to the next Monday.</summary>
    public static (DateTime From, DateTime To) ThisWeek(DateTime today)
    {
        var from = GenerationRules.MondayOf(today.Date);

        return (from, from.AddDays(7));
    }

    /// <summary>The displayed roster window — the fortnight awaiting review: last week and this one.
    /// Two weeks, not one, so the whole unreviewed fortnight is on screen.</summary>
    public static (DateTime From, DateTime To) RosterWindow(DateTime today)
    {
        var (from, to) = ThisWeek(today);

        // Starting a week before this Monday gives a fourteen-day window ending at next Monday,
        // exclusive.
        return (from.AddDays(-7), to);
    }

    /// <summary>The worker's projection in plain words — what is claimable and how far its approval has got.</summary>
    public static string Words(ProjectedWeekPrice week, Stage stage, int approved = 0)
    {
        // A week with no counted visits has nothing to say, so callers get an empty string rather
        // than "0 shifts".
        if (week.Visits == 0) return string.Empty;

        // Once every rostered visit is approved the amount is final, whatever stage was passed in.
        if (stage != Stage.Approved && approved >= week.Visits) stage = Stage.Approved;

        // The quantity behind the amount, in the vocabulary the grid and the admin use — without it
        // the estimate is a number the eye has nothing to check against the breakdown below it.
        var claimable = new List<string> { $"{week.Visits} {(week.Visits == 1 ? "shift" : "shifts")}" };

        if (week.Hours > 0) claimable.Add($"{week.Hours:0.##} {(week.Hours == 1 ? "hour" : "hours")}");

        if (week.Sleepovers > 0) claimable.Add($"{week.Sleepovers:0.##} {(week.Sleepovers == 1 ? "night" : "nights")}");

        // Lists of two or three parts read as "3 shifts and 7.5 hours" or "3 shifts, 7.5 hours and
        // 1 night".
        var what = claimable.Count == 1 ? claimable[0]
            : string.Join(", ", claimable.Take(claimable.Count - 1)) + " and " + claimable[^1];

        // Mileage and consumables are listed on the estimate below with their own prices — there is
        // no separate figure to mention here.
        return what + stage switch
        {
            Stage.Approved => " worked and approved",
            _ when approved > 0 => $" on the roster, {approved} of them approved",
            Stage.NotApprovedYet => " on the roster, not approved yet",
            _ => " on the roster",
        };
    }
}
