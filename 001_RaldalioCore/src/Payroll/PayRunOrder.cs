namespace Raldalio.Core.Payroll;

/// <summary>
/// Carrying one pay run into the next. The files are consecutive, so a second file made
/// before the first is ended would claim all of its approved expenses again.
/// Refused at the query, not assumed of the screen.
/// </summary>
public static class PayRunOrder
{
    /// <summary>
    /// Gives the fortnight the next file should cover: the one the earliest open file starts in,
    /// else the one after the latest ended file, else the last ended fortnight as of today.
    /// </summary>
    public static PayFortnight? Open(IReadOnlyList<File> files, IReadOnlyList<PayFortnight> fortnights, DateTime today)
    {
        // An open file is the one in progress, whatever its dates say.
        var open = files.Where(f => !f.Ended).OrderBy(f => f.Start).FirstOrDefault();
        if (open is not null)
        {
            // A hand-typed start may fall inside a fortnight and not on its first day, so
            // Containing is the fallback.
            return PayPeriods.Starting(fortnights, open.Start) ?? PayPeriods.Containing(fortnights, open.Start);
        }

        var ended = files.Where(f => f.Ended).MaxBy(f => f.End);
        // The day after the last ended file lies in the next fortnight; only the date counts, as
        // End may carry a time.
        return ended is not null ? PayPeriods.Containing(fortnights, ended.End.Date.AddDays(1)) : PayPeriods.LastEnded(fortnights, today);
    }

    /// <summary>The sentence to show, or null when the run may be made.</summary>
    public static string? FileRefusal(IReadOnlyList<File> files, DateTime start)
    {
        // Dates alone are compared, because a hand-typed Start carries a time. The earliest open
        // file is named, so runs end in order.
        var earlier = files.Where(f => !f.Ended && f.Start.Date < start.Date).OrderBy(f => f.Start).FirstOrDefault();
        if (earlier is not null)
        {
            return $"The pay run for {Label(earlier)} has not ended yet. End it first, so the expense claims "
                + "its file carried are marked paid and not paid again in this one.";
        }

        // An open file for the same start is not refused, so it can be made again until it is
        // ended.
        var made = files.FirstOrDefault(f => f.Ended && f.Start.Date == start.Date);
        if (made is not null)
        {
            return $"The pay run for {Label(made)} has ended, so its file cannot be made again. A correction now is made in PaySauce.";
        }

        return null;
    }

    private static string Label(File f) => new PayFortnight(f.Start, f.End, f.Start, f.End, 0).Label;

    /// <summary>A file this run knows of, reduced to what carrying it needs: the dates it covers, and
    /// whether it was ended. <see cref="Start"/> carries a time when the row was typed by hand.</summary>
    public sealed record File(DateTime Start, DateTime End, bool Ended);
}
