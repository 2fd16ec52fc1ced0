using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Where a care staff member started at another place from (or finished at another place to) the one the appointment was rostered to.
/// </summary>
public static class RosterTwoPlaces
{
    public const string Words = "Finishes somewhere else";
    public const string OffRosterWords = "Not where it was rostered";

    /// <summary>
    /// Any null id on either side makes this false.
    /// </summary>
    public static bool BookedApart(LayoutVisit v) => v.PlaceId is { } a && v.EndPlaceId is { } b && b != a;
    public static bool StartedElsewhere(LayoutVisit v) => v.PlaceId is { } a && v.StartedAtPlaceId is { } b && b != a;
    public static bool FinishedElsewhere(LayoutVisit v) => BookedFinish(v) is { } a && v.FinishedAtPlaceId is { } b && b != a;

    /// <summary>
    /// Leave never shows the mark, whatever its place ids.
    /// </summary>
    public static bool Differs(LayoutVisit v) => !v.IsLeave && (BookedApart(v) || StartedElsewhere(v) || FinishedElsewhere(v));

    public static bool Shows(RosterCardModel.Content c) => !c.StandsIn && c.Members.Count == 1
        && c.Kind is RosterCardModel.CardKind.Visit or RosterCardModel.CardKind.Transport && Differs(c.Members[0]);

    public static string MarkWords(LayoutVisit v)
    {
        var start = v.StartedAtPlaceId ?? v.PlaceId;
        var end = v.FinishedAtPlaceId ?? BookedFinish(v);
        // Example: booked 5→7, started at 5, finished at 5 gives start 5 and end 5, so
        // OffRosterWords. Started at 3 and finished at 7 gives Words.
        return start == end ? OffRosterWords : Words;
    }

    public static IReadOnlyList<RosterHover.Row> Rows(LayoutVisit v)
    {
        var rows = new List<RosterHover.Row>();
        var start = RosterView.PlaceLine(v.Place, v.Suburb);
        // With no booked end place, the finish row repeats the start line.
        var end = v.EndPlaceId is null ? start : RosterView.PlaceLine(v.EndPlace, v.EndSuburb);

        // A mismatch with empty actual-place text falls back to the rostered row; a null rostered
        // line drops the suffix.
        if (StartedElsewhere(v) && v.StartedAtWords is { Length: > 0 } started)
            rows.Add(new RosterHover.Row("Started at", started + (start is null ? "" : " · rostered to start at " + start)));
        else if (start is not null)
            rows.Add(new RosterHover.Row("Starts at", start));

        if (FinishedElsewhere(v) && v.FinishedAtWords is { Length: > 0 } finished)
            rows.Add(new RosterHover.Row("Finished at", finished + (end is null ? "" : " · rostered to finish at " + end)));
        else if (end is not null)
            rows.Add(new RosterHover.Row("Finishes at", end));

        return rows;
    }

    // The mark, then its rows, as one line.
    public static string? Spoken(RosterCardModel.Content c) => Shows(c)
        ? string.Join(" · ", new[] { MarkWords(c.Members[0]) }.Concat(Rows(c.Members[0]).Select(r => r.Label + " " + r.Value)))
        : null;

    // A booked visit ends at its end place, or else where it started.
    private static int? BookedFinish(LayoutVisit v) => v.EndPlaceId ?? v.PlaceId;
}
