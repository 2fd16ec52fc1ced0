using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Raldalio.Core.Roster;

/// <summary>
/// The rules for a planned shift that someone is down as worked during approved
/// leave. A person can be rostered a shift they are also on leave in, and the
/// two then disagree, so someone chooses what happens to the shift. Choosing to
/// work it keeps it, turns that part of the leave off, and shows it on the
/// person's own page as work that took the place of leave.
///
/// This file holds what is decided with nothing to do with a database or the
/// time zone these are shown in: how shifts are turned into the part that is
/// now the timesheet's and the part that is still leave, how long that is, and
/// the words that are said.
/// </summary>
public static class LeaveWorkedRules
{
    // What the choice is called. The label is a noun ("works this"), because it
    // is read where someone chooses what to do with a day, and those read as
    // things to do ("Work this shift", "Keep on leave"). The blurb steps outside
    // the choice so it is written as a sentence.
    public const string ActLabel = "Work this shift";
    public const string ActSub = "Back to a normal shift; the rest of the leave stays";
    public const string BookLabel = "Works this during leave";
    /// <summary>
    /// What it is called in the history of the shift, on the person's own page
    /// and in the log, so that the two say the same thing.
    /// </summary>
    public const string HistoryAction = "Worked during leave";

    /// <summary>
    /// The words, for what it did and for why it did nothing: the shift was not
    /// taken by approved leave, it has changed since the leave took it, it is in
    /// a pay period payroll has closed, the leave is the person's own, or the
    /// leave is no longer approved.
    /// </summary>
    public const string TakeWords = "Worked during leave";
    public const string NotTakenWords = "That shift was not taken by approved leave.";
    public const string ChangedSinceWords = "That shift has changed since the leave took it, so it stays as it is.";
    public const string LockedWords = "That shift is in a pay period payroll has closed. Ask payroll to correct it in the pay run.";
    public const string OwnWords = "Your own leave is changed by someone else.";
    public const string NotApprovedWords = "That leave is no longer approved.";

    // A repeat is a category, and choosing to work during one is working during
    // a type of leave that can come back at every one of its days. The band says
    // so, and says it can be all of them at once.
    public const string SeriesActLabel = "Work every one of these";

    /// <summary>
    /// The fewest shifts of the same repeat for it to be offered as one action:
    /// two of the same shift is already enough to be a repeat.
    /// </summary>
    public const int SeriesFewest = 2;

    /// <summary>
    /// The band's line for working every shift of a repeat at once.
    /// </summary>
    public static string SeriesActSub(int count) =>
        $"All {count} shifts of this repeat in the leave; the rest of the leave stays";

    /// <summary>
    /// What one pass over the repeat is said to have done, when there was one:
    /// how many shifts are normal shifts again, how many stay with the leave, and
    /// the first reason one stayed. Nothing is returned when nothing was worked.
    /// </summary>
    public static string SeriesDoneWords(int worked, int notWorked, string firstReason)
    {
        // Returning null when nothing was worked lets the caller show a refusal instead.
        if (worked == 0)
        {
            return null;
        }

        // The count is spelled singular only for exactly one.
        var did = worked == 1
            ? "1 shift is a normal shift again"
            : $"{worked} shifts are normal shifts again";
        if (notWorked == 0)
        {
            return did + ", and the rest of the leave stays";
        }

        var stayed = notWorked == 1 ? "1 stays with the leave" : $"{notWorked} stay with the leave";
        // With no reason given, the line ends after the count of shifts that stayed.
        if (firstReason == null || firstReason.Length == 0)
        {
            return did + "; " + stayed;
        }

        // The reason strings end in a full stop. It is trimmed so the reason closes the sentence
        // without a second stop after the colon.
        return $"{did}; {stayed}: {firstReason.TrimEnd('.')}";
    }

    /// <summary>
    /// How part of the leave is taken off: the whole piece, the part that is
    /// kept on one side of the shift, or the part before the shift and the part
    /// after it.
    /// </summary>
    public enum CutHow
    {
        /// <summary>
        /// Cancel is zero, so a Cut left at its default value means cancel.
        /// </summary>
        Cancel = 0,
        Shorten,
        Split,
    }

    /// <summary>
    /// One part of the leave, for working out what going ahead with a shift does
    /// to it.
    /// </summary>
    public sealed record Piece(int Id, DateTime Start, DateTime End)
    {
        /// <summary>
        /// This is negative if End is before Start.
        /// </summary>
        public double Hours => (End - Start).TotalHours;
    }

    /// <summary>
    /// What has to be done to one part of the leave to leave it not covering the
    /// whole of the shift. Only the times are kept, because those are what are
    /// changed and what is shown; everything else about a piece stays as it is.
    /// The rest is set only when a piece is split.
    /// </summary>
    public sealed record Cut(
        int Id,
        CutHow How,
        DateTime Start,
        DateTime End,
        DateTime? RestStart = null,
        DateTime? RestEnd = null)
    {
        /// <summary>
        /// A cancelled piece keeps nothing whatever its times. A split piece keeps both of its
        /// parts.
        /// </summary>
        public double HoursKept => How == CutHow.Cancel
            ? 0
            : (End - Start).TotalHours + (RestEnd != null && RestStart != null
                ? (RestEnd.Value - RestStart.Value).TotalHours
                : 0);
    }

    /// <summary>
    /// The work taken off the leave, worked out from the times: each piece that
    /// overlaps the shift is cancelled when the shift covers it, shortened when
    /// the shift covers one end of it, and split when the shift lies inside it.
    /// </summary>
    public static List<Cut> CutsByTime(
        IEnumerable<Piece> pieces,
        DateTime start,
        DateTime end)
    {
        var cuts = new List<Cut>();
        // Only pieces that overlap the shift by more than an instant are taken. A piece that ends
        // exactly when the shift starts, or starts exactly when it ends, is left alone. Sorting by
        // start and then by id keeps the cuts in a fixed order when two pieces start together.
        foreach (var p in pieces
                     .Where(p => p.Start < end && p.End > start)
                     .OrderBy(p => p.Start)
                     .ThenBy(p => p.Id))
        {
            var before = p.Start < start;
            var after = p.End > end;
            // The keep is whatever lies outside the shift. For a piece 08:00–17:00 and a shift
            // 12:00–14:00, the split keeps 08:00–12:00 and 14:00–17:00. A shift of 06:00–12:00
            // shortens it to 12:00–17:00, and a shift of 07:00–18:00 cancels it.
            cuts.Add(
                !before && !after
                    ? new Cut(p.Id, CutHow.Cancel, p.Start, p.End)
                    : before && !after
                        ? new Cut(p.Id, CutHow.Shorten, p.Start, start)
                        : !before
                            ? new Cut(p.Id, CutHow.Shorten, end, p.End)
                            : new Cut(p.Id, CutHow.Split, p.Start, start, end, p.End));
        }

        return cuts;
    }

    /// <summary>
    /// The work taken off the leave, for a plan in hours that has no time in it:
    /// one calendar day at a time, with the part of the shift that falls on that
    /// day taken off the day's hours, or the whole day cancelled when it covers
    /// them.
    /// </summary>
    public static List<Cut> CutsByHours(IEnumerable<Piece> days, DateTime start, DateTime end)
    {
        var cuts = new List<Cut>();
        // Each day is only measured by its length, not its times. A shift that crosses midnight is
        // clipped to each calendar day, so each day loses only its own part.
        foreach (var d in days.OrderBy(p => p.Start).ThenBy(p => p.Id))
        {
            var day = d.Start.Date;
            var from = start > day ? start : day;
            var until = end < day.AddDays(1) ? end : day.AddDays(1);
            // Days the shift does not reach give no cut at all.
            if (until <= from)
            {
                continue;
            }

            // For an 8-hour day and a shift 14:00–18:00 on that day, 4 hours are worked. The day
            // keeps its start and ends 4 hours earlier. If the part worked is 8 hours or more, the
            // day is cancelled.
            var worked = until - from;
            cuts.Add(
                worked >= d.End - d.Start
                    ? new Cut(d.Id, CutHow.Cancel, d.Start, d.End)
                    : new Cut(d.Id, CutHow.Shorten, d.Start, d.End - worked));
        }

        return cuts;
    }

    public static double HoursOff(IEnumerable<Piece> pieces, IEnumerable<Cut> cuts)
    {
        // Piece ids must be unique, or building the dictionary throws.
        var byId = pieces.ToDictionary(p => p.Id);
        // A cut whose id has no piece adds nothing. The total is rounded to two places: a piece of
        // 8 hours shortened to 5 counts as 3.
        return Math.Round(
            cuts.Sum(c => byId.TryGetValue(c.Id, out var p) ? p.Hours - c.HoursKept : 0d),
            2);
    }

    /// <summary>
    /// Zero or less reads as nothing taken. The comparison with 1 is exact, so 1.004 hours, which
    /// HoursOff rounds to 1, reads as "1 hour". A value of 2.5 reads as "2.5 hours" in every
    /// culture.
    /// </summary>
    public static string HoursWords(double hours) =>
        hours <= 0
            ? "no leave hours were over it"
            : (hours == 1 ? "1 hour" : hours.ToString("0.##", CultureInfo.InvariantCulture) + " hours")
            + " off the leave";

    /// <summary>
    /// A line in the history of a piece of leave that had a shift taken off it,
    /// for everyone who can see the leave and not only the person who chose it.
    /// </summary>
    public static string TimelineLine(string span) =>
        "worked a shift during the leave" + (string.IsNullOrWhiteSpace(span) ? "" : ": " + span);

    /// <summary>
    /// A null type reads as "away"; an empty one reads as "on ".
    /// </summary>
    public static string BookWords(string name, string type, string span) =>
        $"{name} is {(type == null ? "away" : "on " + type)} {span} then. {BookLabel}: the shift is theirs, and the leave over its time is taken off.";
}
