/*
 * Limits, splits and describes a date span for reading timesheets: Refusal caps the span at
 * MaxDays, Chunks splits it into 56-day pieces, and ProgressWords reports how many weeks have been
 * read.
 */
using System.Globalization;

namespace Raldalio.Core.Roster;

public static class TimesheetSpanRules
{
    public const int MaxDays = 1827;
    public const string MaxWords = "5 years";
    public const int ChunkDays = 8 * 7;

    /// <summary>
    /// Counts days inclusively, ignoring time of day and order, so 1 Mar to 3 Mar, or the reverse,
    /// gives 3.
    /// </summary>
    public static int Days(DateTime from, DateTime to)
        => Math.Abs((to.Date - from.Date).Days) + 1;

    public static string? Refusal(DateTime from, DateTime to)
        => Days(from, to) > MaxDays
            ? $"A timesheet shows at most {MaxWords} at a time. Pick a shorter span."
            : null;

    public static IReadOnlyList<(DateTime From, DateTime To)> Chunks(DateTime from, DateTime to)
    {
        // The endpoints may arrive reversed, so they are put in order to make the chunks run
        // forward.
        var start = from.Date <= to.Date ? from.Date : to.Date;
        var end = from.Date <= to.Date ? to.Date : from.Date;
        var chunks = new List<(DateTime From, DateTime To)>();

        // Each chunk spans ChunkDays days and the last is clipped to end; a 60-day span yields 56
        // days, then 4.
        for (var cursor = start; cursor <= end; cursor = cursor.AddDays(ChunkDays))
        {
            var chunkEnd = cursor.AddDays(ChunkDays - 1);
            chunks.Add((cursor, chunkEnd > end ? end : chunkEnd));
        }

        return chunks;
    }

    private static CultureInfo En => NzCulture.Nz;

    public static string ReadingWords(DateTime from, DateTime to)
        => $"Reading {from.ToString("d MMM yyyy", En)} to {to.ToString("d MMM yyyy", En)}";

    public static string ProgressWords(DateTime from, DateTime to, DateTime? readTo)
    {
        var head = ReadingWords(from, to);

        if (Days(from, to) <= ChunkDays)
        {
            return $"{head}…";
        }

        // Weeks round up, so a 60-day span is 9 weeks, and reading to its 30th day shows 5 of 9.
        var totalWeeks = (int)Math.Ceiling(Days(from, to) / 7.0);
        var readWeeks = readTo is { } read
            ? Math.Min(totalWeeks, (int)Math.Ceiling(Days(from, read) / 7.0))
            : 0;

        return $"{head}: {readWeeks.ToString("N0", En)} of {totalWeeks.ToString("N0", En)} weeks read…";
    }
}
