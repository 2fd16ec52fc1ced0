namespace Raldalio.Core.StaffReviews;

/// <summary>Which reviews fall due, and when, under the 90 day programme.</summary>
public static class StaffReviewCadence
{
    /// <summary>Probation length at the standard 90 day programme.</summary>
    public const int ProbationDays = 90;

    /// <summary>How far ahead the colleague is asked for comments: 14 calendar days before the last day,
    /// so the people who know them can write properly.</summary>
    public const int FinalLeadDays = 14;

    /// <summary>Days an edit to live evidence stands unchallenged before the manager is told.</summary>
    public const int EscalateDays = 7;

    /// <summary>
    /// These are compared with a final review's OutcomeKey. Only Ongoing leads to an appraisal, and
    /// only Extended with a new end date leads to another final.
    /// </summary>
    public const string Ongoing = "ongoing";      // the role continues - only then does the annual review start
    public const string Extended = "extended";    // probation carries on without an appraisal
    public const string Ended = "ended";

    /// <summary>
    /// Self assessments and any other type are left out of the schedule entirely.
    /// </summary>
    public static bool IsScheduled(string typeKey) => typeKey is "review30" or "review60" or "reviewfinal" or "appraisal";

    /// <summary>What is due next, and from when. <paramref name="timing"/> is the period in force when that
    /// review was signed, which is what keeps a term change from re-dating the reviews already done.</summary>
    public static IReadOnlyList<Due> Next(DateTime startDate, IReadOnlyList<Row> rows, DateTime today,
        StaffReviewTiming? timing = null)
    {
        // Without a timing, the reviews use the default period. This is how rows signed before any
        // term change keep their original dates.
        var t = timing ?? StaffReviewTiming.Default;
        // Both dates are cut to midnight, so a time of day never tips the comparisons with today
        // or a last day by one.
        var start = startDate.Date;
        today = today.Date;

        // Brought-over and withdrawn reviews are past, or void, and never decide what comes next.
        // Otherwise an import restores reviews the record already has, and the next one here would be due
        // before the last one.
        var live = rows.Where(r => !r.Imported && IsScheduled(r.TypeKey)).ToList();

        // Anyone still mid-review resolves first.
        if (live.Any(r => r.SignedAt is null && !r.Removed))
        {
            // Nothing is offered while a review is raised but unsigned and not withdrawn.
            // Withdrawn open rows do not block.
            return Array.Empty<Due>();
        }

        // First view: show what the manager should expect to do (the 30, the 60, the final), so they see the
        // shape of the review.
        if (live.Count == 0)
        {
            // Only imported or unscheduled rows, such as self assessments, leave this empty. They
            // get the same view as a new starter.
            return FirstSight(start, today, t);
        }

        // By position, not by date: withdrawing a review uncertifies it, and that is what moves the
        // schedule on. Judging by the latest sign would leave a withdrawn review electing its own successor.
        var latest = live.OrderBy(r => Stage(r.TypeKey)).ThenBy(r => r.DueOn).ThenBy(r => r.SignedAt).Last();

        // An appraisal stands in a year's time whether it was raised, withdrawn or signed, exactly as at the
        // final: this is what picks it up once the final has been withdrawn.
        if (latest is { Removed: true, TypeKey: "reviewfinal" })
        {
            // The appraisal is never earlier than the first anniversary, nor before today.
            // Example: start 2024-01-10 and today 2024-06-01 gives 2025-01-10.
            return new[] { new Due("appraisal", NextAnniversary(start, Max(start.AddYears(1), today))) };
        }

        // An appraisal steps a year from its own due date, not from when it was signed. A 30 or 60
        // review leads to the final while probation lasts, or to the appraisal once it is over. An
        // "ended" outcome, or an extension with no new end date, gives nothing further.
        return latest.TypeKey == "reviewfinal"
            ? latest.OutcomeKey switch
            {
                Ongoing => new[] { new Due("appraisal", NextAnniversary(start, Max(start.AddYears(1), today))) },
                Extended when latest.NewProbationEnd is { } p => new[] { Final(p.Date, today, t) },
                _ => Array.Empty<Due>(),
            }
            : latest.TypeKey == "appraisal"
                ? new[] { new Due("appraisal", latest.DueOn.Date.AddYears(1)) }
                : today <= LastDay(start, t)
                    ? new[] { Final(LastDay(start, t), today, t) }
                    : new[] { new Due("appraisal", NextAnniversary(start, today)) };
    }

    // The programme runs in order, so the review that follows is the next one along, whatever its name is
    // and whether it landed early or late. Judging by the date alone moved the follow-on review the moment
    // the last one slipped by a day.
    private static int Stage(string typeKey) => typeKey switch
    {
        "review30" => 0,
        "review60" => 1,
        "reviewfinal" => 2,
        _ => 3,
    };

    // The last day of the probation, counting the start date as day 1.
    public static DateTime LastDay(DateTime start, StaffReviewTiming? timing = null) =>
        DayOf(start, (timing ?? StaffReviewTiming.Default).ProbationDays);

    // Day n of the probation, counting the start date as day 1.
    public static DateTime DayOf(DateTime start, int n) => start.Date.AddDays(n - 1);

    // First view of the schedule: everything still ahead, the reviews the manager has not yet done and the
    // appraisal they will owe after the last day - so they see the whole shape. After probation ends with
    // no review held, the only thing left is the appraisal, stepping year to year from the start.
    private static IReadOnlyList<Due> FirstSight(DateTime start, DateTime today, StaffReviewTiming t)
    {
        var ends = LastDay(start, t);
        if (today > ends)
        {
            return new[] { new Due("appraisal", NextAnniversary(start, today)) };
        }

        var list = new List<Due>();
        // Day 30 is the start plus 29 days, because the start counts as day 1. Example: 2024-01-01
        // gives 2024-01-30.
        var d30 = DayOf(start, 30);
        var d60 = DayOf(start, 60);
        // A review whose day is today is still offered. Only days already gone are dropped.
        if (d30 >= today)
        {
            list.Add(new Due("review30", d30));
        }
        if (d60 >= today)
        {
            list.Add(new Due("review60", d60));
        }

        // The final is always listed while today is on or before the last day.
        list.Add(Final(ends, today, t));

        return list;
    }

    /// <summary>
    /// The final is asked for FinalLeadDays before the end, but never dated in the past. Example:
    /// start 2024-01-01 ends 2024-03-30, so the final is due 2024-03-16. From 2024-03-20 it is due
    /// today. The end date travels with it.
    /// </summary>
    private static Due Final(DateTime probationEnd, DateTime today, StaffReviewTiming t) =>
        new("reviewfinal", Max(probationEnd.AddDays(-t.FinalLeadDays), today), probationEnd);

    // The start date's anniversary (and every year after): always a whole number of years on, never
    // re-derived from how late the previous review was signed.
    public static DateTime NextAnniversary(DateTime start, DateTime from)
    {
        // The search starts at the year gap, but at least one year on. It then steps a whole year
        // at a time until the date reaches from. Example: start 2020-03-15. From 2024-01-10 gives
        // 2024-03-15. From 2024-06-01 gives 2025-03-15. A 29 February start falls on 28 February
        // in other years, because AddYears works that way.
        var n = Math.Max(1, from.Year - start.Year);

        var d = start.AddYears(n);
        while (d < from.Date)
        {
            // Each step adds years to start again, rather than to d. So a 28 February clamp never
            // carries into leap years.
            d = start.AddYears(++n);
        }

        return d;
    }

    private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;

    /// <summary>The default name of a review type, before the organisation's own words (see
    /// <see cref="StaffPeriodWords"/>) are applied. Used where the period terms have not been applied,
    /// for example to text built from a raw review row.</summary>
    public static string ShortName(string typeKey) => typeKey switch
    {
        "review30" => "30 day review",
        "review60" => "60 day review",
        "reviewfinal" => "Final probation review",
        "appraisal" => "Annual review",
        "selfassess" => "Self assessment",
        _ => "Review",
    };

    /// <param name="Removed">Withdrawn: a review the manager started and then dropped (raised by mistake,
    /// found to post-date the end of employment).  A withdrawn review is uncertified, so it passes no rights;
    /// but unlike an imported one it was STARTED - it was a review - so it still counts when deciding what
    /// comes next.</param>
    public sealed record Row(string TypeKey, DateTime DueOn, DateTime? SignedAt, string? OutcomeKey = null,
        DateTime? ProbationEndsOn = null, bool Imported = false, DateTime? NewProbationEnd = null,
        bool Removed = false);

    /// <summary>
    /// ProbationEndsOn is set only on a final, to show the last day it leads up to.
    /// </summary>
    public sealed record Due(string TypeKey, DateTime DueOn, DateTime? ProbationEndsOn = null);
}
