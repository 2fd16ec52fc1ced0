using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Time;

namespace Raldalio.Client.Appointments;

/// <summary>Which of a client's coming visits is the next one.</summary>
public static class ClientNextVisit
{
    /// <summary>The visit under way, else the soonest still to start; null when neither is listed.</summary>
    public static VisitDto? Of(IEnumerable<VisitDto> visits, DateTime now) =>
        visits.FirstOrDefault(v => v.IsNow) ?? visits.Where(v => v.Start >= now).OrderBy(v => v.Start).FirstOrDefault();

    /// <summary>The index of the next visit in <paramref name="visits"/> (see <see cref="Of"/>); -1 when none is.</summary>
    public static int NextRow(IReadOnlyList<VisitDto> visits) =>
        Of(visits, NzClock.Now) is { } next ? visits.ToList().IndexOf(next) : -1;

    /// <summary>The visit's lead word: "Now" under way, "Next" for the next one, else its day.</summary>
    public static string Word(VisitDto visit, bool isNext, string when) =>
        visit.IsNow ? "Now" : isNext ? "Next" : when;

    /// <summary>The visit's times; the next one, whose word is not its day, also names the day.</summary>
    public static string Line(VisitDto visit, bool isNext, string when)
    {
        var times = visit.Start.ToString("h:mmtt").ToLowerInvariant() + "–" + visit.End.ToString("h:mmtt").ToLowerInvariant();
        return isNext && !visit.IsNow ? when + ", " + times : times;
    }
}
