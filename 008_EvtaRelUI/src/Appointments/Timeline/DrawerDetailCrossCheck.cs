using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments.Timeline;

/// <summary>A shift's place as the chart shows it: a name and, where there is one, an
/// address line under it.</summary>
public static class ChartRoutePlace
{
    /// <summary>The shift's place name and address. Without a name, the address's first part
    /// is the name and the rest is the address; with neither, the name says whether the place
    /// is withheld or there is none.</summary>
    public static (string Name, string? Address) Address(ApptShiftCardDto c)
    {
        // With a name, the whole address stays the second line.
        if (!string.IsNullOrWhiteSpace(c.PlaceName))
            return (c.PlaceName, string.IsNullOrWhiteSpace(c.PlaceAddress) ? null : c.PlaceAddress);
        var first = FirstLine(c.PlaceAddress);
        // Example: no name and "12 High St, Leeds" gives ("12 High St", "Leeds"); "12 High St"
        // alone gives ("12 High St", null).
        return first is not null
            ? (first, Rest(c.PlaceAddress) is { Length: > 0 } rest ? rest : null)
            : (CoverBoard.PlaceWithheld(c) ? "Not shown" : "No place", null);
    }

    static string? FirstLine(string? address)
        => string.IsNullOrWhiteSpace(address)
            ? null
            : address.Split(',')[0].Trim();

    static string Rest(string? address)
        => string.Join(",", (address ?? "").Split(',').Skip(1)).Trim();
}


/// <summary>
/// The timesheet is fetched in pages and read whole. The first page carries the worker
/// count the other pages are taken from; those are fetched concurrently, a limited number at
/// a time, and a read the caller has moved on from is dropped rather than answered.
/// </summary>
public static class TimesheetPages
{
    public const int PageSize = 25;

    /// <summary>How many pages are fetched at once.</summary>
    public const int Parallel = 4;

    /// <summary>Every worker of the range, read page by page. Page zero comes first (it
    /// carries the count the rest are taken from); the remainder follow, at most
    /// <paramref name="parallel"/> at a time, and a page not yet started once
    /// <paramref name="current"/> says the read has moved on is not fetched. A page that
    /// comes back empty ends the range: the pages before it are kept.
    ///
    /// <paramref name="partial"/> is told the pages read so far, in order and without a gap,
    /// each time that run grows, while the sheet is still incomplete. It is not called on a
    /// sheet of one page, nor once <paramref name="current"/> says the read has moved on.
    ///
    /// A take of zero or below is <see cref="PageSize"/>; a parallel count of zero or below
    /// is one. Null once the read has moved on.
    /// </summary>
    public static async Task<ApptTimesheetsDto?> ReadAsync(Func<int, int, Task<ApptTimesheetsDto?>> page, Func<bool> current,
        int take = PageSize, int parallel = Parallel, Action<ApptTimesheetsDto>? partial = null)
    {
        // Out-of-range arguments are corrected rather than rejected. They match what Skips does
        // with take.
        if (take <= 0) take = PageSize;
        if (parallel <= 0) parallel = 1;
        var first = await page(0, take);
        if (!current()) return null;
        // Page zero is taken to be non-null. Example: 60 workers with a take of 25 give skips 25
        // and 50, which makes three pages in all.
        var skips = Skips(first!.WorkerCount, take);
        var rest = new ApptTimesheetsDto?[skips.Count];

        // The run of pages joined so far stops at the first page not yet back or empty.
        var joined = 0;
        var ended = false;
        // The first page is reported on its own only when more pages follow, so a one-page sheet
        // never calls partial.
        if (skips.Count > 0) partial?.Invoke(first!);

        using (var gate = new SemaphoreSlim(parallel))
        {
            await Task.WhenAll(skips.Select(async (skip, i) =>
            {
                // The semaphore keeps at most parallel fetches running. The rest wait here.
                await gate.WaitAsync();
                try
                {
                    // Checked after the gate is entered, so pages still queued when the read moves
                    // on are never fetched and stay null.
                    if (!current()) return;
                    var dto = await page(skip, take);
                    // Pages finish in any order. The lock serialises storing a page and extending
                    // the joined run.
                    lock (rest)
                    {
                        rest[i] = dto;
                        if (partial is null || ended) return;
                        var before = joined;
                        while (joined < rest.Length && rest[joined] is { } p)
                        {
                            // A page that held no worker ends the sheet.
                            if (p.Workers.Count == 0) { ended = true; break; }
                            joined++;
                        }
                        // A report is made only when the run grows and pages remain. A complete
                        // run is given by the return value instead.
                        if (joined > before && joined < rest.Length && !ended && current())
                            partial(Merge([first!, ..rest.Take(joined).Select(p => p!)]));
                    }
                }
                finally { gate.Release(); }
            }));
        }
        // A read that has moved on gets no answer, even though every page has come back.
        if (!current()) return null;

        // The answer is the pages up to the first one missing or empty.
        var answered = new List<ApptTimesheetsDto> { first! };
        foreach (var p in rest)
        {
            // A null slot is a page not fetched or a page that returned null. Either one ends the
            // answer, just as an empty page does.
            if (p is null || p.Workers.Count == 0) break;
            answered.Add(p);
        }
        return Merge(answered);
    }

    /// <summary>The offsets of the pages after the first, a page's length apart, below the
    /// worker count. A take of zero or below is <see cref="PageSize"/>.</summary>
    public static IReadOnlyList<int> Skips(int workerCount, int take)
    {
        if (take <= 0) take = PageSize;
        var offsets = new List<int>();
        // Offsets start at take, because page zero covers 0 to take-1. A count of take or less
        // gives no offsets.
        for (var skip = take; skip < workerCount; skip += take) offsets.Add(skip);
        return offsets;
    }

    /// <summary>Several pages as one answer: the first page's range and header, the counts
    /// added after the file summed, the workers once each by id and ordered by name, and the
    /// rows, days and absences of every page in time order. One page is answered as it is;
    /// none is an empty sheet.</summary>
    public static ApptTimesheetsDto Merge(IReadOnlyList<ApptTimesheetsDto> pages)
    {
        if (pages.Count == 0) return new ApptTimesheetsDto();
        var first = pages[0];
        // One page comes back as the same instance, not a copy.
        if (pages.Count == 1) return first;
        return new ApptTimesheetsDto
        {
            From = first.From, To = first.To, TeamId = first.TeamId,
            PayRuns = first.PayRuns, LeftOut = first.LeftOut,
            WorkerCount = first.WorkerCount,
            AddedAfterFile = pages.Sum(p => p.AddedAfterFile),
            FileMadeAt = first.FileMadeAt,
            Workers = pages.SelectMany(p => p.Workers)
                .GroupBy(w => w.Id).Select(g => g.First())
                .OrderBy(w => w.Name, StringComparer.OrdinalIgnoreCase).ThenBy(w => w.Id)
                .ToList(),
            Rows = pages.SelectMany(p => p.Rows)
                .OrderBy(r => r.Shift.Card.Start).ThenBy(r => r.Shift.Card.WorkerName, StringComparer.OrdinalIgnoreCase).ToList(),
            Days = pages.SelectMany(p => p.Days)
                .OrderBy(d => d.Date).ThenBy(d => d.WorkerId).ToList(),
            Absences = pages.SelectMany(p => p.Absences)
                .OrderBy(a => a.Start).ToList()
        };
    }
}


/// <summary>What a timesheet fetch is for: its range and team.</summary>
public sealed record TimesheetShown(DateTime From, DateTime To, int? TeamId)
{
    /// <summary>True while a load is in flight for a range other than the one picked.
    /// Record equality compares the range and team by value.</summary>
    public static bool IsStale(bool loading, TimesheetShown? shown, TimesheetShown? picked)
        => loading && shown is not null && shown != picked;
}
