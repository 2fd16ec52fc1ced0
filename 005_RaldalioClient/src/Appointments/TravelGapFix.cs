using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// A fix for a travel gap that does not fit (<see cref="TravelFit.Long"/>), offered when someone
/// asks for a gap filler on a shift while it has one. Every fix is moves that are legal on
/// their own: each shift start is on a five-minute boundary, and the end of a previous shift is
/// its start plus its length, so a fix is offered only where an exact one exists.
/// </summary>
public static class TravelGapFix
{
    /// <summary>
    /// Five-minute steps, which is what the editor takes for a shift start.
    /// </summary>
    public const int StartStep = 5;

    /// <summary>When the previous shift ends.</summary>
    public static DateTime PrevEnd(ApptSpareDto g) => g.NextStart.AddMinutes(-g.GapMinutes);

    /// <summary>The drive and the rest, together: the larger of the two.</summary>
    public static int Needed(ApptSpareDto g) => Math.Max(g.TravelMinutes, g.MinimumGapMinutes);

    /// <summary>The ways out: start this shift from its start, or end the one before it earlier. Empty where neither is exact.</summary>
    public static IReadOnlyList<Fix> For(ApptSpareDto g, IReadOnlyList<ApptSpareDto> day, int lengthStep)
    {
        // No previous shift, or a next shift with no length, leaves nothing to move, so no fix is
        // offered.
        if (g.BeforeKey.Length == 0 || g.NextEnd <= g.NextStart) { return Array.Empty<Fix>(); }
        // The same rule the scan makes: TravelGapRules.
        var from = TravelGapRules.EarliestStart(PrevEnd(g), g.TravelMinutes, g.MinimumGapMinutes, StartStep);
        var fixes = new List<Fix>();
        // A Spare gap only offers pulling the start earlier, to the earliest start the drive and
        // rest allow.
        if (g.Fit == TravelFit.Spare && from < g.NextStart)
        {
            fixes.Add(MoveAfter(g, day, from, "Start at " + RosterView.Clock(from)));
        }
        if (g.Fit == TravelFit.Long)
        {
            // Only a later start can widen a Long gap; when the earliest start is not after the
            // current one, no move is offered.
            if (from > g.NextStart)
            {
                fixes.Add(MoveAfter(g, day, from, "Start the shift after at " + RosterView.Clock(from)));
            }
            var shorter = Shorten(g, lengthStep);
            if (shorter is { } end)
            {
                // Lengths in whole minutes from the previous start: its current end and the
                // proposed one, so the Ask can say how much is cut.
                var prevLength = (int)(PrevEnd(g) - g.PrevStart).TotalMinutes;
                var shortened = (int)(end - g.PrevStart).TotalMinutes;
                // Rounding the length down to the step can end the shift earlier than the drive
                // needs. With a 15 minute step and 40 minutes free, the length stops 10 minutes
                // short, and that surplus is worded.
                var left = (int)(g.NextStart - end).TotalMinutes - Needed(g);
                var extra = left > 0 ? $" Lengths move in {lengthStep} minute steps, so this leaves {DayChain.Minutes(left)} more than the drive needs." : "";
                fixes.Add(new Fix(g.BeforeKey, g.PrevStart, end, "End the shift before at " + RosterView.Clock(end),
                    Shortens: true,
                    Ask: $"This shortens the {RosterView.Clock(g.PrevStart)} shift by {DayChain.Minutes(prevLength - shortened)}, to {DayChain.Minutes(shortened)}.{extra}"));
            }
        }
        return fixes;
    }

    /// <summary>
    /// The longest the previous shift can be kept, <paramref name="lengthStep"/> by
    /// <paramref name="lengthStep"/> from its start, that still ends in time. Null when no such
    /// length exists.
    /// </summary>
    public static DateTime? Shorten(ApptSpareDto g, int lengthStep)
    {
        // A step of zero or less would divide by zero, so it is held at one minute.
        var step = Math.Max(1, lengthStep);
        // Integer division floors to a whole step. With a start at 9:00, 160 minutes before the
        // latest allowed end and a 30 minute step, this gives 150, ending at 11:30.
        var longest = (int)(g.NextStart.AddMinutes(-Needed(g)) - g.PrevStart).TotalMinutes / step * step;
        if (longest <= 0) { return null; }
        var end = g.PrevStart.AddMinutes(longest);
        // Only an end earlier than the current one counts as a fix.
        return end < PrevEnd(g) ? end : null; // already this short, so there is nothing to do
    }

    private static Fix MoveAfter(ApptSpareDto g, IReadOnlyList<ApptSpareDto> day, DateTime start, string label)
    {
        // Minutes the shift moves, negative for an earlier start; its end moves by the same
        // amount, so its length holds.
        var shift = (int)(start - g.NextStart).TotalMinutes;
        var end = g.NextEnd.AddMinutes(shift);
        // The shift after is the gap whose previous end is this shift's current end; it is matched
        // by time, not by key.
        var after = day.FirstOrDefault(d => d.Key != g.Key && PrevEnd(d) == g.NextEnd);
        if (after is null) { return new Fix(g.Key, start, end, label); }
        // Moving later eats into the next gap and moving earlier widens it, so the shift is
        // subtracted.
        var gap = after.GapMinutes - shift;
        var left = BookingRules.FitOf(gap, after.TravelMinutes, after.MinimumGapMinutes);
        var knock = "The drive to the " + RosterView.Clock(after.NextStart) + " shift becomes " + FitWords(gap, after.TravelMinutes, left);
        // A move that leaves the following drive too tight is still returned, but carries Refused
        // so it can be shown and not taken.
        return left == TravelFit.Long
            ? new Fix(g.Key, start, end, label, Knock: knock, Refused: knock + ", so the shift after cannot be moved there. Move the shift before, or open the shift after to change it.")
            : new Fix(g.Key, start, end, label, Knock: knock);
    }

    /// <summary>What a gap and its travel read as, in words.</summary>
    public static string FitWords(int gap, int travel, TravelFit? fit) => fit switch
    {
        TravelFit.Right => DayChain.Minutes(Math.Max(gap, 0)) + " gap for " + DayChain.Minutes(travel) + " travel · right",
        TravelFit.Spare => DayChain.Minutes(gap - travel) + " spare",
        TravelFit.Long => DayChain.Minutes(Math.Max(gap, 0)) + " gap for " + DayChain.Minutes(travel) + " travel · too tight",
        _ => "more than 30 min longer than the travel",
    };

    /// <summary>The <see cref="StartStep"/> grid: a moved start has to read back as a clean five-minute time.</summary>
    public static DateTime Up(DateTime t)
    {
        // Offset past the last five-minute mark in seconds. At 9:07:30 it is 150, so the time
        // rounds up to 9:10; milliseconds are dropped too.
        var off = t.Minute % StartStep * 60 + t.Second;
        return off == 0 && t.Millisecond == 0 ? t : t.AddSeconds(StartStep * 60 - off).AddMilliseconds(-t.Millisecond);
    }

    /// <param name="Shortens">This makes the previous shift shorter, which is a different row in the notice: read as a real shift, where the others read as gap times.</param>
    /// <param name="Ask">What the shortened previous shift comes to; shown while the fix is still being asked for.</param>
    /// <param name="Knock">What the drive to the shift after becomes when this one moves.</param>
    /// <param name="Refused">What that rules out, when it leaves that drive too tight.</param>
    public sealed record Fix(string Key, DateTime Start, DateTime End, string Label, bool Shortens = false, string? Ask = null, string? Knock = null, string? Refused = null);
}
