using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// One wording for paid and unpaid leave on a <see cref="LayoutVisit"/>, used by every hover over a held day:
/// <see cref="Rows"/> gives the same two rows in the same order, and <see cref="Tip"/> the same label.</summary>
public static class LeaveWords
{
    public const string PaidLabel = "Paid";
    public const string UnpaidLabel = "Unpaid";

    /// <summary>Paid leave, the remainder Unpaid, one leave broken where the boundary falls.</summary>
    public static IReadOnlyList<RosterHover.Row> Rows(LayoutVisit v)
    {
        // Fully paid leave gives no rows, so the hover shows no split.
        if (!v.LeaveUnpaid) return Array.Empty<RosterHover.Row>();
        var rest = UnpaidName(v);
        // With no boundary inside the shift, the whole shift is unpaid and a single row is given.
        if (v.UnpaidFromWithin is not DateTime from) return new[] { new RosterHover.Row(UnpaidLabel, rest + " · " + RosterView.Span(v.Start, v.End) + ", the whole shift") };
        return new[]
        {
            new RosterHover.Row(PaidLabel, v.Leave + " · " + Part(v.Start, from)),
            new RosterHover.Row(UnpaidLabel, rest + " · " + Part(from, v.End)),
        };
    }

    public static string Tip(LayoutVisit v)
    {
        if (!v.LeaveUnpaid) return null;
        return v.UnpaidFromWithin is not DateTime from
            ? UnpaidName(v) + ", none of it paid"
            : v.Leave + " to " + RosterView.Clock(from) + ", then " + UnpaidName(v) + " to " + RosterView.Clock(v.End);
    }

    public static string KeyLine(LayoutVisit v) => v.LeaveUnpaid
        ? (v.UnpaidFromWithin is DateTime from ? "Dark grey: unpaid from " + RosterView.Clock(from) : "Dark grey: unpaid leave")
        : null;

    /// <summary>" · unpaid from HH:mm", with the day prefixed when the leave runs over more than one day.</summary>
    public static string UnpaidSuffix(DateTime leaveStart, DateTime leaveEnd, DateTime unpaidFrom)
    {
        // As in leave joining, an end at midnight counts toward the day before, so one-day leave
        // shows only the clock.
        var lastDay = (leaveEnd.TimeOfDay == TimeSpan.Zero && leaveEnd > leaveStart ? leaveEnd.AddDays(-1) : leaveEnd).Date;
        var when = leaveStart.Date == lastDay ? RosterView.Clock(unpaidFrom) : unpaidFrom.ToString("d MMM", RosterView.En) + " " + RosterView.Clock(unpaidFrom);
        return " · unpaid from " + when;
    }

    private static string UnpaidName(LayoutVisit v) =>
        string.IsNullOrWhiteSpace(v.LeaveUnpaidName) ? (v.LeaveWhollyUnpaid ? v.Leave ?? "Unpaid leave" : "Unpaid leave") : v.LeaveUnpaidName.Trim();

    private static string Part(DateTime start, DateTime end) => RosterView.Span(start, end) + " (" + RosterView.HoursText(RosterView.Hours(start, end)) + ")";
}
