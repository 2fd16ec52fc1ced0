using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>Pulling one or more chunks of the timesheet or the review queue apart.</summary>
public static class TimesheetRead
{
    /// <summary>Reads the review queue chunk by chunk, merges the shifts, the pay runs
    /// (once per run, not once per chunk), the figures and absences.
    ///
    /// Returns null if the navigation moved on before the next chunk was asked for.</summary>
    public static async Task<ApptReviewListDto?> ListAsync(
        DateTime from,
        DateTime to,
        Func<DateTime, DateTime, Task<ApptReviewListDto>> chunk,
        Func<bool> current,
        Action<DateTime>? progress = null)
    {
        var parts = new List<ApptReviewListDto>();

        // The span check runs here, before the first chunk is asked for, so a span that is too
        // long throws without any request being made.
        foreach (var (cut, stop) in Chunks(from, to))
        {
            // Checked before each request, so a read the user has left behind asks for nothing
            // more.
            if (!current())
                return null;

            var part = await chunk(cut, stop);
            // Checked again after the await, since navigation can move on while the chunk is in
            // flight; a stale chunk is dropped, not merged.
            if (!current())
                return null;

            // Throws rather than returning null, so a chunk that stopped short surfaces as an
            // error instead of as a partial list.
            Whole(part.Cut, part.To, stop);
            parts.Add(part);
            progress?.Invoke(stop);
        }

        return MergeLists(parts);
    }

    /// <summary>Reads a team's timesheet chunk by chunk. A chunk that comes back null
    /// ends the read and returns null, as does the navigation moving on.
    ///
    /// Can show the part already read, so you see something move on a long run.</summary>
    public static async Task<ApptTimesheetsDto?> SheetAsync(
        DateTime from,
        DateTime to,
        Func<DateTime, DateTime, Task<ApptTimesheetsDto?>> chunk,
        Func<bool> current,
        Action<DateTime>? progress = null,
        Action<ApptTimesheetsDto>? partial = null)
    {
        var spans = Chunks(from, to);
        var parts = new List<ApptTimesheetsDto>();

        for (var i = 0; i < spans.Count; i++)
        {
            var (cut, stop) = spans[i];

            if (!current())
                return null;

            var part = await chunk(cut, stop);
            // A null chunk ends the whole read; the chunks already gathered are discarded, not
            // returned.
            if (part is null || !current())
                return null;

            Whole(part.Cut, part.To, stop);
            parts.Add(part);
            progress?.Invoke(stop);

            // Skipped on the last chunk, because the full merge is returned just below and would
            // otherwise be built twice.
            if (i < spans.Count - 1)
                partial?.Invoke(MergeSheets(parts));
        }

        return MergeSheets(parts);
    }

    /// <summary>Splits the span into chunks. A span that is too long is refused before
    /// anything goes over the wire, so the screen can say why rather than that it failed.</summary>
    public static IReadOnlyList<(DateTime Cut, DateTime To)> Chunks(DateTime from, DateTime to)
    {
        if (TimesheetSpanRules.Refusal(from, to) is { } refusal)
            throw new TimesheetSpanTooLongException(refusal);

        return TimesheetSpanRules.Chunks(from, to);
    }

    /// <summary>A chunk that stopped short, or ran to now instead of to the point asked,
    /// has not been read. Raised rather than spliced over — a few weeks read and
    /// presented as the whole run is the error this is here to end.</summary>
    private static void Whole(bool cut, DateTime readTo, DateTime asked)
    {
        // Dates only: a chunk read up to any time on the asked day counts as whole.
        if (cut || readTo.Date < asked.Date)
            throw new InvalidOperationException(
                $"The timesheet stopped at {readTo:d MMM yyyy} instead of {asked:d MMM yyyy}, "
                + "so it is not shown. Try again, or pick a shorter span.");
    }

    /// <summary>Shifts joined by their key, so a shift read in two chunks comes back as
    /// one card. Pay runs once, at their own start: a run spanning the point a chunk
    /// stopped at comes back with both chunks, and would otherwise be kept twice.</summary>
    public static ApptReviewListDto MergeLists(IReadOnlyList<ApptReviewListDto> parts)
    {
        // No chunks gives an empty list rather than null, so callers can bind it as it is.
        if (parts.Count == 0)
            return new ApptReviewListDto();
        // A single chunk is returned as is, with no regrouping or re-sorting.
        if (parts.Count == 1)
            return parts[0];

        var first = parts[0];

        return new ApptReviewListDto
        {
            From = first.From,
            To = parts[^1].To,
            CanReview = first.CanReview,
            ClientId = first.ClientId,
            PayRuns = parts.SelectMany(p => p.PayRuns).GroupBy(r => r.Start).Select(g => g.First()).OrderBy(r => r.Start).ToList(),
            Rows = parts.SelectMany(p => p.Rows).GroupBy(r => r.Shift.Card.Key).Select(g => g.First())
                .OrderBy(r => r.Shift.Card.Start).ThenBy(r => r.Shift.Card.WorkerName, StringComparer.OrdinalIgnoreCase).ToList(),
            Days = parts.SelectMany(p => p.Days).OrderBy(d => d.Date).ThenBy(d => d.WorkerId).ToList(),
            Absences = Leave(parts.SelectMany(p => p.Absences)),
        };
    }

    /// <summary>As MergeLists, with one extra step: a worker comes back once per chunk,
    /// so they are joined by id and their counts to check summed. Unjoined, a worker
    /// would show once for every chunk.</summary>
    public static ApptTimesheetsDto MergeSheets(IReadOnlyList<ApptTimesheetsDto> parts)
    {
        if (parts.Count == 0)
            return new ApptTimesheetsDto();
        if (parts.Count == 1)
            return parts[0];

        var first = parts[0];

        return new ApptTimesheetsDto
        {
            From = first.From,
            To = parts[^1].To,
            TeamId = first.TeamId,
            LeftOut = first.LeftOut,
            WorkerCount = first.WorkerCount,
            PayRuns = parts.SelectMany(p => p.PayRuns).GroupBy(r => r.Start).Select(g => g.First()).OrderBy(r => r.Start).ToList(),
            Workers = parts.SelectMany(p => p.Workers).GroupBy(w => w.Id)
                .Select(g => { var last = g.Last(); return new ApptTimesheetWorkerDto
                {
                    Id = last.Id, Name = last.Name, TeamId = last.TeamId, TeamName = last.TeamName,
                    ManagerName = last.ManagerName, ToCheck = g.Sum(x => x.ToCheck),
                }; })
                .OrderBy(w => w.Name, StringComparer.OrdinalIgnoreCase).ThenBy(w => w.Id).ToList(),
            Rows = parts.SelectMany(p => p.Rows).GroupBy(r => r.Shift.Card.Key).Select(g => g.First())
                .OrderBy(r => r.Shift.Card.Start).ThenBy(r => r.Shift.Card.WorkerName, StringComparer.OrdinalIgnoreCase).ToList(),
            Days = parts.SelectMany(p => p.Days).OrderBy(d => d.Date).ThenBy(d => d.WorkerId).ToList(),
            Absences = Leave(parts.SelectMany(p => p.Absences)),
        };
    }

    /// <summary>A span touched twice comes back twice. The key is the absence's key and
    /// the person.</summary>
    private static List<ApptAbsenceDto> Leave(IEnumerable<ApptAbsenceDto> absences) =>
        absences.GroupBy(a => (a.Key, a.PersonId)).Select(g => g.First()).OrderBy(a => a.Start).ToList();
}
