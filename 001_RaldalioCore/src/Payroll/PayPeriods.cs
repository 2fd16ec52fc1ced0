using System.Globalization;

namespace Raldalio.Core.Payroll;

/// <summary>
/// Twenty-eight-day pay periods counted from a cycle's start, and the fortnights cut from them.
/// </summary>
public static class PayPeriods
{
    /// <summary>
    /// Fortnights are cut as two halves of fourteen days, so this must stay twice fourteen.
    /// </summary>
    public const int PeriodDays = 28;

    /// <summary>
    /// Every pay period from the cycle's start through the period holding the given date.
    /// </summary>
    public static IReadOnlyList<(DateTime Start, DateTime End)> Cycle(DateTime cycleStart, DateTime through)
    {
        var periods = new List<(DateTime Start, DateTime End)>();
        // A period starting on the through date is included, so the list always ends with the
        // period holding it; an empty list only when the through date falls before the cycle
        // start.
        for (var start = cycleStart.Date; start <= through.Date; start = start.AddDays(PeriodDays))
            periods.Add((start, start.AddDays(PeriodDays).AddSeconds(-1)));
        return periods;
    }

    /// <summary>
    /// The period holding a date, by whole periods counted from the cycle's start. Null before the
    /// cycle begins.
    /// </summary>
    public static (DateTime Start, DateTime End)? PeriodOf(DateTime cycleStart, DateTime date)
    {
        if (date.Date < cycleStart.Date)
            return null;
        // Integer division rounds down to whole periods: 30 days after the start gives 30 / 28 =
        // 1, so the period starts on day 28.
        var start = cycleStart.Date.AddDays((date.Date - cycleStart.Date).Days / PeriodDays * PeriodDays);
        return (start, start.AddDays(PeriodDays).AddSeconds(-1));
    }

    /// <summary>
    /// Each period split into two fortnights: the first fourteen days, ending at 23:59:59, and
    /// the rest of the period.
    /// </summary>
    public static IReadOnlyList<PayFortnight> Fortnights(IEnumerable<(DateTime Start, DateTime End)> periods)
        => periods.OrderBy(p => p.Start).SelectMany(p => new[]
        {
            new PayFortnight(p.Start,
                p.Start.AddDays(13).AddHours(23).AddMinutes(59).AddSeconds(59), p.Start, p.End, 1),
            new PayFortnight(p.Start.AddDays(14), p.End, p.Start, p.End, 2),
        }).ToList();

    /// <summary>The latest fortnight that ended before today.</summary>
    public static PayFortnight? LastEnded(IReadOnlyList<PayFortnight> fortnights, DateTime today)
        => fortnights.Where(f => f.End < today.Date).MaxBy(f => f.End);

    /// <summary>
    /// Matches on the day only; a start with a time of day still finds its fortnight.
    /// </summary>
    public static PayFortnight? Starting(IReadOnlyList<PayFortnight> fortnights, DateTime start)
        => fortnights.FirstOrDefault(f => f.Start == start.Date);

    /// <summary>
    /// The first fortnight holding a date. When none does, a fortnight counted in whole fortnights
    /// from the nearest one, with Half 0.
    /// </summary>
    public static PayFortnight? Containing(IReadOnlyList<PayFortnight> fortnights, DateTime date)
    {
        var day = date.Date;
        // Comparing the end's date lets a date with any time of day on the last day match.
        var hit = fortnights.FirstOrDefault(f => f.Start <= day && f.End.Date >= day);
        if (hit is not null) return hit;
        var near = fortnights.OrderBy(f => Math.Abs((f.Start - day).TotalDays)).FirstOrDefault();
        if (near is null) return null;
        // Floor keeps days before the nearest fortnight counting backward: 3 days earlier gives -3
        // / 14, floored to -1, one fortnight back.
        var k = (int)Math.Floor((day - near.Start).TotalDays / 14);
        var s = near.Start.AddDays(k * 14);
        var e = s.AddDays(13).AddHours(23).AddMinutes(59).AddSeconds(59);
        // An invented fortnight stands as its own period, so period start and end equal its own.
        return new PayFortnight(s, e, s, e, 0);
    }
}

/// <param name="PeriodStart">Start of the period this fortnight is cut from.</param>
/// <param name="PeriodEnd">Same period's end.</param>
/// <param name="Half">1 or 2 for a half of a period; 0 for a fortnight counted outside the known ones.</param>
/// <param name="Start">First day of the fortnight.</param>
/// <param name="End">Last second of the fortnight.</param>
public sealed record PayFortnight(DateTime Start, DateTime End, DateTime PeriodStart, DateTime PeriodEnd, int Half)
{
    /// <summary>Two days after the fortnight's last day.</summary>
    public DateTime PayDay => End.Date.AddDays(2);

    /// <summary>"2 – 15 Dec" when the fortnight doesn't cross a month, "30 Nov – 13 Dec" when it does.</summary>
    public string Label => Start.Month == End.Month
        ? $"{Start.Day} – {End.ToString("d MMM", CultureInfo.InvariantCulture)}"
        : $"{Start.ToString("d MMM", CultureInfo.InvariantCulture)} – {End.ToString("d MMM", CultureInfo.InvariantCulture)}";
}
