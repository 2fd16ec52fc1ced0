/*
 * Builds the start-and-finish comparison shown at review. LineOf turns each end into a Line
 * holding the rostered place, the place that happened and how it was set, and Of gathers the two
 * ends.
 */
using System.Linq;

using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// <summary>The two ends at review, end by end.</summary>
public static class DetailPlaceCompare
{
    public sealed record Line(string End, string Rostered, string Happened, string How, bool Different);

    public const string DifferentWord = "Different";

    /// <summary>Each end, rostered against happened; nothing at all when neither end
    /// differs from the roster.</summary>
    public static IReadOnlyList<Line> Of(ApptKmOptionsDto? k)
    {
        if (k is null)
            return Array.Empty<Line>();
        // OfType drops an end whose data is missing, so the list can hold a single line.
        var lines = new[] { LineOf("Start", k.StartedAt), LineOf("Finish", k.FinishedAt) }
            .OfType<Line>()
            .ToList();
        // When neither end differs from the roster, the whole list is emptied rather than showing
        // two "As rostered" lines.
        return lines.Any(l => l.Different) ? lines : [];
    }

    private static Line? LineOf(string end, ApptPlaceAtDto? at)
    {
        if (at is null)
            return null;
        var rostered = string.IsNullOrEmpty(at.Booked) ? "Not shown" : at.Booked!;
        // No place set, or the same place as the booking, means the end went as rostered.
        if (at.PlaceId is null || at.PlaceId == at.BookedId)
            return new(end, rostered, rostered, "As rostered", false);
        // A standing tap spot shows its address, else the end's words, with the spot's own words
        // as the how; any other change reads "Set at review".
        return at.SaidStands && at.Said is { } said
            ? new(end, rostered, string.IsNullOrEmpty(said.Address) ? at.Words ?? "Another place" : said.Address!, said.Words, true)
            : new(end, rostered, at.Words ?? "Another place", "Set at review", true);
    }
}
