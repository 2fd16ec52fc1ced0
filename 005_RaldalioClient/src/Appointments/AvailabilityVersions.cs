using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// A weekly block and the later versions of it already set to follow: which one is in force on
/// a day, and the lines that say what changes when.
/// </summary>
public static class AvailabilityVersions
{
    /// <summary>The block as it stands on a day: the latest later version that has begun by then,
    /// else the block itself. With no day, the block itself.</summary>
    public static ApptWeeklyBlockDto On(ApptWeeklyBlockDto block, DateTime? day)
    {
        if (day is not { } d) return block;
        var v = block.Later.Where(l => l.From.Date <= d.Date).OrderBy(l => l.From).LastOrDefault();
        if (v is null) return block;
        return new ApptWeeklyBlockDto
        {
            SeriesId = block.SeriesId, NextKey = block.NextKey, Off = block.Off, Recorded = block.Recorded,
            BookedOver = block.BookedOver,
            Later = block.Later.Where(l => l.From > v.From).ToList(),
            Label = v.Label, Line = v.Line, From = v.From, Until = v.Until, ReasonId = v.ReasonId,
            Enforcement = v.Enforcement, WeekDays = v.WeekDays, Interval = v.Interval,
            StartTime = v.StartTime, EndTime = v.EndTime, Note = v.Note,
        };
    }

    /// <summary>The block's row line: its times, and from when it starts when that is still ahead.</summary>
    public static string RowLine(ApptWeeklyBlockDto block, DateTime today) =>
        (string.IsNullOrEmpty(block.Line) ? BlockRules.Span(block.StartTime, block.EndTime) : block.Line)
        + (block.From.Date > today.Date ? " · from " + AvailabilityWords.Day(block.From) : "");

    /// <summary>One line per later version: from when, and what it will be.</summary>
    public static IReadOnlyList<string> LaterLines(ApptWeeklyBlockDto block) =>
        block.Later.OrderBy(l => l.From)
            .Select(l => "From " + AvailabilityWords.Day(l.From) + ": " + l.Label + " · "
                         + (string.IsNullOrEmpty(l.Line) ? BlockRules.Span(l.StartTime, l.EndTime) : l.Line))
            .ToList();

    /// <summary>What a change made today replaces: the later versions it would take the place of.</summary>
    public static IReadOnlyList<string> Replaces(ApptWeeklyBlockDto block, DateTime today) =>
        block.Later.Where(l => l.Until is not { } u || u.Date >= today.Date).Any() ? LaterLines(block) : [];

    /// <summary>From when a change applies, when not today: the block's own start still ahead.</summary>
    public static string? AppliesFrom(ApptWeeklyBlockDto block, DateTime today) =>
        block.From.Date > today.Date ? "Applies from " + AvailabilityWords.Day(block.From) : null;
}
