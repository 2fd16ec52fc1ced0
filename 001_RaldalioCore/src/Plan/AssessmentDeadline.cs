using Raldalio.Core.Enums;

namespace Raldalio.Core.Plan;

/// <summary>How hard a plan is pressed for an assessment.</summary>
public enum AssessmentClock
{
    None = 0, // nothing on the health record asks for one
    Due,      // in its window, or within the 14 days before it opens
    Overdue   // past it
}

/// <summary>What the weekly assessment panel is pointing at, and the number of days it is into that.</summary>
public sealed record AssessmentDeadline(AssessmentClock Clock, DateTime? Deadline, int DaysPastDeadline)
{
    /// <summary>No deadline, and the plan is not worth looking at.</summary>
    public static readonly AssessmentDeadline Nothing = new(AssessmentClock.None, null, 0);
}

/// <summary>
/// Works out the point a plan is checked against for its next assessment, from the dates on its line.
/// </summary>
public static class AssessmentDeadlineRules
{
    /// <summary>
    /// The window before a date a plan is still measured as coming due. Before it opens, <i>there is no deadline yet</i>.
    /// </summary>
    public const int WindowDays = 14;

    /// <summary>
    /// How many days apart a transfer exit that names no successor and the beginning of a line may be for the line to be
    /// taken as carrying on from it.
    /// </summary>
    public const int UnnamedMoveDays = 28;

    /// <summary>
    /// Checks run in a fixed order, and the first that applies wins: a line still on its first
    /// authorisation, then a previous authorisation that has run out, then the current one.
    /// </summary>
    public static AssessmentDeadline For(AssessmentDeadlineLine line, DateTime? lastDone, DateTime today)
    {
        // Both dates are cut to midnight, so the time of day never moves a comparison by a day.
        today = today.Date;
        var last = lastDone?.Date;

        // The date the period starts. A referral date, and failing that the first authorisation
        // received, so a line is never left without a date just because no referral was recorded.
        var referral = Set(line.ReferralDate) ?? Set(line.FirstAuthorisationReceived);

        // This applies only to a line with at most one authorisation and a referral date. Its
        // start is pulled back to an earlier line's clock start when that is sooner, so an
        // assessment done on the line it carried on from still counts.
        if (line.AuthorisationCount <= 1 && referral is { } since)
        {
            var start = line.CameInBeforeMove is { } cameInBefore && cameInBefore.Date < since ? cameInBefore.Date : since;
            if (last is null || last < start)
            {
                // The deadline is measured from the referral, not from the pulled-back start. For
                // example, a referral on 10 Mar gives a deadline of 24 Mar, and on 30 Mar that
                // reads Overdue by 6.
                return Measure(since.AddDays(WindowDays), today);
            }
        }

        // Otherwise the plan comes due within a fortnight of the authorisation it was written
        // against running out.
        if (line.PreviousAuthorisationEnd is { } previousEnd && IsSet(previousEnd) && previousEnd.Date < today
            && (last is null || last < previousEnd.Date.AddDays(-WindowDays)))
        {
            // This applies only once the previous end has passed and no assessment fell on or
            // after 14 days before it. An end of 1 Jun is satisfied by any assessment from 18 May.
            return Measure(previousEnd.Date, today);
        }

        if (line.CurrentAuthorisationEnd is not { } currentEnd || !IsSet(currentEnd))
        {
            return AssessmentDeadline.Nothing;
        }

        var deadline = currentEnd.Date;
        var windowOpens = deadline.AddDays(-WindowDays);

        if (today < windowOpens)
        {
            return AssessmentDeadline.Nothing; // not yet, and not a priority until it is
        }

        // An assessment on the day the window opens counts as inside it.
        if (last is { } done && done >= windowOpens)
        {
            return AssessmentDeadline.Nothing; // it was looked at inside the window
        }

        return Measure(deadline, today);
    }

    /// <summary>
    /// The earliest clock start among the lines the given line carries on from, through any number of moves;
    /// <c>null</c> when there is none.
    /// </summary>
    public static DateTime? CameInBeforeMove(int lineId, IReadOnlyCollection<ServiceMoveLine> clientLines)
    {
        // The starting line is marked seen at once, so links that loop back end the walk and the
        // line never counts as its own predecessor.
        var seen = new HashSet<int> { lineId };
        var chain = new List<ServiceMoveLine>();
        var reached = new Queue<int>([lineId]);

        while (reached.TryDequeue(out var id))
        {
            // Ids with no matching line are passed over, not treated as an error.
            if (clientLines.FirstOrDefault(l => l.Id == id) is not { } next)
            {
                continue;
            }

            // The matches are copied to a list before `seen` is changed inside the loop.
            foreach (var earlier in clientLines.Where(l => !seen.Contains(l.Id) && CarriesOn(next, l)).ToList())
            {
                seen.Add(earlier.Id);
                chain.Add(earlier);
                reached.Enqueue(earlier.Id);
            }
        }

        // Clock starts dated 1900 or earlier count as unset and are dropped. If none is left, the
        // result is null.
        var starts = chain.Select(l => Set(l.ClockStart)).Where(d => d is not null).ToList();

        return starts.Count == 0 ? null : starts.Min();
    }

    /// <summary>
    /// Whether a line carries on from an earlier one: it is named as the successor of one of its exits, it began close
    /// to a transfer exit that names no successor, or the earlier line is still open with no exits and points at its service type.
    /// </summary>
    private static bool CarriesOn(ServiceMoveLine line, ServiceMoveLine earlier)
    {
        if (earlier.Exits.Any(e => e.SuccessorLineId == line.Id))
        {
            return true;
        }

        // Exited by transfer without a successor being named, close to when this line began.
        if (earlier.Exits.Any(e => e.IsTransfer && e.SuccessorLineId is null && IsSet(e.EndDate) && IsSet(line.Began)
            && Math.Abs((line.Began.Date - e.EndDate.Date).Days) <= UnnamedMoveDays))
        {
            return true;
        }

        // An earlier line still open with no exits is joined by service type alone.
        return !earlier.Ended && earlier.Exits.Count == 0 && earlier.SuccessorTypeId == line.ServiceTypeId;
    }

    /// <summary>
    /// The single assessment box: the plan furthest overdue, or failing that the first one due.
    /// </summary>
    public static AssessmentDeadline Worst(IEnumerable<AssessmentDeadline> lines)
    {
        AssessmentDeadline worst = AssessmentDeadline.Nothing;

        foreach (var line in lines)
        {
            // None never replaces the starting value. On a tie the first line is kept, and every
            // Due has 0 days past, so the first Due in the sequence wins.
            if (line.Clock > worst.Clock || (line.Clock == worst.Clock && line.Clock != AssessmentClock.None
                && line.DaysPastDeadline > worst.DaysPastDeadline))
            {
                worst = line;
            }
        }

        return worst;
    }

    /// <summary>
    /// The deadline day itself is still Due. A deadline of 1 Jun read on 4 Jun is Overdue by 3.
    /// </summary>
    private static AssessmentDeadline Measure(DateTime deadline, DateTime today)
        => today > deadline
            ? new AssessmentDeadline(AssessmentClock.Overdue, deadline, (today - deadline).Days)
            : new AssessmentDeadline(AssessmentClock.Due, deadline, 0);

    /// <summary>
    /// Any date in 1900 or earlier, including the default DateTime, is read as "not set".
    /// </summary>
    private static bool IsSet(DateTime d) => d.Year > 1900;

    private static DateTime? Set(DateTime d) => IsSet(d) ? d.Date : null;
}
