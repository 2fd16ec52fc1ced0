using System.Globalization;
using System.Linq;

namespace Raldalio.Core.Houses;

/// <summary>
/// Decides for a house's pool of funded hours: which row applies on a day, how many
/// minutes that funds across a period, and what is left of it. Arithmetic only.
/// </summary>
public static class HourPoolRules
{
    /// <summary>
    /// Most characters a note may hold.
    /// </summary>
    public const int NoteMax = 500;

    /// <summary>The most one week's figure can be.</summary>
    public const decimal HoursMax = 999;

    /// <summary>The figure is given to the quarter of an hour, as roster hours are.</summary>
    public const decimal HoursStep = 0.25m;

    /// <summary>
    /// One row: the hours a week that take effect from a day, or null for none from then.
    /// </summary>
    public sealed record HoursFrom(DateTime From, decimal? Hours);

    /// <summary>
    /// The hours a week in force on a day, or null while none has yet taken effect. The
    /// rows need not be in order.
    /// </summary>
    public static decimal? On(IEnumerable<HoursFrom> rows, DateTime day)
        => rows.Where(r => r.From.Date <= day.Date)
               .OrderByDescending(r => r.From)
               .Select(r => r.Hours)
               .FirstOrDefault();

    /// <summary>
    /// The minutes the figures in force across a period fund together: each day earns a
    /// seventh of its week's minutes, the figure in force on the day counted, and a day
    /// before any figure earns none. A change of figure midweek counts from its own day.
    /// </summary>
    public static int FundedMinutes(IReadOnlyList<HoursFrom> rows, DateTime from, DateTime end)
    {
        // No rows means no figure is ever in force, so nothing is funded.
        if (rows.Count == 0)
            return 0;
        decimal earned = 0;
        // The end day itself is not counted; from Monday to the next Monday is seven days.
        for (var day = from.Date; day < end; day = day.AddDays(1))
            if (On(rows, day) is { } hours)
                earned += hours * 60m / 7;
        // Fractions are summed across the period and rounded once, so 37.5 hours over seven days
        // gives exactly 2250 minutes, not seven rounded days.
        return (int)Math.Round(earned, MidpointRounding.AwayFromZero);
    }

    /// <summary>The same, for one figure that holds across the whole period.</summary>
    public static int FundedMinutes(int? weeklyHours, DateTime from, DateTime end)
        => weeklyHours is not > 0
            ? 0
            : (int)Math.Round(weeklyHours.Value * 60m / 7
                              * (end.Date - from.Date).Days,
                              MidpointRounding.AwayFromZero);

    /// <summary>The word for a figure's check: a quarter, and inside the most it can be.</summary>
    public static string? HoursProblem(decimal? hours)
        => hours is not { } h ? null
         : h < 0 || h > HoursMax
             ? $"Give the hours a week from 0 to {HoursMax:0}, or leave it empty."
         : h % HoursStep != 0
             ? "Give the hours a week to the quarter hour, as 37.5 or 37.25."
         : null;

    /// <summary>The day awake ratio as shown, or own staff when there is none.</summary>
    public static string Ratio(int dayAwake)
        => dayAwake <= 0 ? "Own staff" : $"{dayAwake}:1";

    /// <summary>What is left of the funded time, or how far the rostered time is over it.</summary>
    public static string LeftWords(int fundedMinutes, int usedMinutes)
    {
        var left = fundedMinutes - usedMinutes;
        // Over amounts are shown positive with the word over, so 90 minutes past gives 1.5h over.
        return left > 0 ? $"{Hours(left)} left"
             : left < 0 ? $"{Hours(-left)} over"
             : "None left";
    }

    /// <summary>
    /// Equal minutes are not over; LeftWords shows that case as none left.
    /// </summary>
    public static bool Over(int fundedMinutes, int usedMinutes) => usedMinutes > fundedMinutes;

    /// <summary>Minutes shown as hours: seven and a half, whole numbers as whole.</summary>
    public static string Hours(int minutes)
        => (minutes / 60.0).ToString("0.##", CultureInfo.InvariantCulture) + "h";

    /// <summary>A figure's hours without the unit, to place in a sentence.</summary>
    public static string Figure(decimal hours) => hours.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>The Monday a day falls in, which is how the pool's week is laid out.</summary>
    public static DateTime WeekOf(DateTime day) => day.Date.AddDays(-(((int)day.DayOfWeek + 6) % 7));
}
