using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Profile;

/// <summary>
/// Whether a service authorisation being entered would leave a gap in the cover, or answer cover
/// that is already on file.
///
/// The two findings are not of a piece. A gap means no authorisation covers a day the line is
/// being provided: unless that day is a HOLD or an EXIT we are providing a service nobody has
/// authorised. A duplicate or an overlap means the same days are authorised twice, so the funder
/// can be asked for the same hours twice.
/// </summary>
public static class AuthorisationContinuity
{
    /// <summary>
    /// What entering <paramref name="start"/> to <paramref name="end"/> would leave wrong.
    /// </summary>
    /// <param name="lineDocuments">The line's documents. Other lines' cover is invisible to it — a
    /// client is routinely authorised under more than one service type in the same month.</param>
    /// <param name="holds">The line's hold and resume dates, so a gap that IS one is not reported:
    /// service is withheld there, and an authorisation over it would be the error.</param>
    /// <param name="ignoreDocumentId">The document being edited, so re-keying it with its own dates
    /// is not reported as a duplicate of itself.</param>
    public static IReadOnlyList<ContinuityProblem> Check(
        DateTime start, DateTime end,
        IEnumerable<ServiceDocumentListDto> lineDocuments,
        IEnumerable<ServiceLineHoldDto>? holds = null, int? ignoreDocumentId = null)
    {
        var documents = lineDocuments as IReadOnlyCollection<ServiceDocumentListDto> ?? lineDocuments.ToList();
        var authorised = Authorisations(documents, ignoreDocumentId);
        var problems = new List<ContinuityProblem>();
        var from = start.Date;
        var to = end.Date;
        // A reversed range yields no findings at all. Date validation is left to the caller.
        if (to < from)
        {
            return problems;
        }

        foreach (var (existingStart, existingEnd) in authorised)
        {
            // An exact match is reported only as a Duplicate, so the same pair never also produces
            // an Overlap.
            if (existingStart == from && existingEnd == to)
            {
                problems.Add(new ContinuityProblem(ContinuityProblemKind.Duplicate, from, to,
                    $"A service authorisation covering exactly {FundingText.Range(from, to)} is already on this line."));
                continue;
            }

            // Ranges are inclusive at both ends, so one shared day is enough to overlap.
            if (existingStart > to || existingEnd < from)
            {
                continue;
            }

            var overlapFrom = existingStart > from ? existingStart : from;
            var overlapTo = existingEnd < to ? existingEnd : to;
            problems.Add(new ContinuityProblem(ContinuityProblemKind.Overlap, overlapFrom, overlapTo,
                $"This period overlaps the service authorisation covering {FundingText.Range(existingStart, existingEnd)}, " +
                $"on {FundingText.Range(overlapFrom, overlapTo)} ({Days(overlapFrom, overlapTo)}). " +
                "Two service authorisations over one day authorise that day's hours twice and invoicing would claim both."));
        }

        // What would stand beside this period once it was entered, as if it already had been:
        // the nearest authorised ranges either side of it, and any days those leave uncovered.
        var before = authorised.Where(p => p.End < from).ToList();
        if (before.Count > 0)
        {
            var nearest = before.Max(p => p.End);
            // The nearest range ending the day before from is contiguous, so there is no gap.
            if (from > nearest.AddDays(1))
            {
                problems.AddRange(GapsIn(nearest.AddDays(1), from.AddDays(-1), documents, holds));
            }
        }

        var after = authorised.Where(p => p.Start > to).ToList();
        if (after.Count > 0)
        {
            var nearest = after.Min(p => p.Start);
            if (nearest > to.AddDays(1))
            {
                problems.AddRange(GapsIn(to.AddDays(1), nearest.AddDays(-1), documents, holds));
            }
        }

        return problems;
    }

    /// <summary>
    /// Where a line's authorised cover overlaps itself or leaves days uncovered, whatever this
    /// entry does — the whole truth rather than only what would change if one period were added.
    /// </summary>
    public static IReadOnlyList<ContinuityProblem> Audit(
        IEnumerable<ServiceDocumentListDto> lineDocuments,
        IEnumerable<ServiceLineHoldDto>? holds = null)
    {
        var documents = lineDocuments as IReadOnlyCollection<ServiceDocumentListDto> ?? lineDocuments.ToList();

        // ORDER BY start, end, NOT by creation time.
        var ordered = Authorisations(documents, null)
            .OrderBy(p => p.Start).ThenBy(p => p.End)
            .ToList();
        var findings = new List<ContinuityProblem>();
        // With fewer than two authorisations nothing can overlap and nothing lies between. Days
        // before the first or after the last are never reported as gaps.
        if (ordered.Count < 2)
        {
            return findings;
        }

        // covered is the furthest end reached so far, not the end of the previous range. A long
        // authorisation swallowing a short one still counts as cover for the ranges that follow.
        var covered = ordered[0].End;
        foreach (var (start, end) in ordered.Skip(1))
        {
            if (start <= covered)
            {
                // The overlap stops at whichever comes first, this range's end or the cover
                // already reached. Example: cover to 20 Mar and a range 10–15 Mar give an overlap
                // of 10–15 Mar.
                var overlapTo = end < covered ? end : covered;
                findings.Add(new ContinuityProblem(ContinuityProblemKind.Overlap, start, overlapTo,
                    $"Two service authorisations cover {FundingText.Range(start, overlapTo)} ({Days(start, overlapTo)}). " +
                    "That day's hours are authorised twice and invoicing would claim both."));
            }
            else if (start > covered.AddDays(1))
            {
                findings.AddRange(GapsIn(covered.AddDays(1), start.AddDays(-1), documents, holds));
            }

            if (end > covered)
            {
                covered = end;
            }
        }

        return findings;
    }

    /// <summary>
    /// Every finding in one sentence run, gaps after the rest and each group by start date.
    /// </summary>
    public static string? Warning(IReadOnlyList<ContinuityProblem> problems)
        => problems.Count == 0
            ? null
            : string.Join(" ", problems
                .OrderBy(p => p.Kind == ContinuityProblemKind.Gap ? 1 : 0)
                .ThenBy(p => p.StartDate)
                .Select(p => p.Message));

    /// <summary>
    /// The findings the entry just made, read against what it found to start with — so a warning
    /// is posed only when the form is the cause.
    /// </summary>
    public static IReadOnlyList<ContinuityProblem> Worsened(
        IReadOnlyList<ContinuityProblem> before, IReadOnlyList<ContinuityProblem> after)
    {
        var found = new List<ContinuityProblem>();
        // Overlaps and duplicates are new only if no earlier finding has the same kind and exactly
        // the same dates. A finding whose dates shift even by a day counts as new.
        found.AddRange(after
            .Where(p => p.Kind != ContinuityProblemKind.Gap)
            .Where(p => !before.Any(b => b.Kind == p.Kind && b.StartDate == p.StartDate && b.EndDate == p.EndDate)));

        var gapsBefore = before.Where(p => p.Kind == ContinuityProblemKind.Gap).Sum(p => p.Days);
        if (after.Where(p => p.Kind == ContinuityProblemKind.Gap).Sum(p => p.Days) > gapsBefore)
        {
            found.AddRange(after.Where(p => p.Kind == ContinuityProblemKind.Gap));
        }

        // A gap is only reported when the total uncovered days grow. When the count grows, every
        // current gap is returned, including gaps that were already there, so the warning shows
        // the whole picture rather than only the new piece. Example: gaps of 3 days before and 3 +
        // 2 days after gives 5 > 3, so both gaps come back.
        return found;
    }

    /// <summary>
    /// The findings followed by the sentence that says why the entry cannot be saved as it stands.
    /// </summary>
    public static string? Refusal(IReadOnlyList<ContinuityProblem> problems)
    {
        if (problems.Count == 0)
        {
            return null;
        }

        // Only one closing sentence is chosen, in the order duplicate, then overlap, then gap, so
        // the most serious finding sets the advice.
        var closing = problems.Any(p => p.Kind == ContinuityProblemKind.Duplicate)
            ? "This period is already recorded, so there is nothing to add."
            : problems.Any(p => p.Kind == ContinuityProblemKind.Overlap)
                ? "This cannot be saved over days that are already authorised: one of the two periods is wrong. " +
                  "Correct the dates, or — where the NASC has reissued the service authorisation — remove the one it replaces first."
                : "This cannot be saved with a gap in it. Get the service authorisation from the NASC that covers those days, " +
                  "or record the hold that explains them, and enter this one after.";

        return $"{Warning(problems)} {closing}";
    }

    /// <summary>
    /// The status the findings deserve. A gap is advice, a warning; an overlap counts the same
    /// days twice, so it is a fault. Neither is "success".
    /// </summary>
    public static string? Tone(IReadOnlyList<ContinuityProblem> problems)
        => problems.Count == 0
            ? null
            : problems.Any(p => p.Kind != ContinuityProblemKind.Gap)
                ? "bad"
                : "warn";

    private static IEnumerable<ContinuityProblem> GapsIn(
        DateTime start, DateTime end,
        IEnumerable<ServiceDocumentListDto> documents,
        IEnumerable<ServiceLineHoldDto>? holds)
    {
        // A suspension starting in the gap, or on the day before it, is the line stopping service rather than missing authorisation — a suspended line needs no service authorisation. Comparison is by day.
        if (documents.Any(d => d.DocumentType == ServiceDocumentType.Suspension
            && Real(d.StartDate) && d.StartDate.Date >= start.AddDays(-1) && d.StartDate.Date <= end))
        {
            yield break;
        }

        var pending = new List<(DateTime Start, DateTime End)> { (start, end) };
        // Each hold cuts the remaining uncovered pieces, possibly splitting one piece into two.
        // The days a hold covers are never reported.
        foreach (var (holdStart, holdEnd) in HoldPeriods(holds))
        {
            var next = new List<(DateTime, DateTime)>();
            foreach (var period in pending)
            {
                if (holdEnd < period.Start || holdStart > period.End)
                {
                    next.Add(period);
                    continue;
                }

                if (holdStart > period.Start)
                {
                    next.Add((period.Start, holdStart.AddDays(-1)));
                }

                if (holdEnd < period.End)
                {
                    next.Add((holdEnd.AddDays(1), period.End));
                }
            }

            pending = next;
            // If the holds explain every day, the method stops early and reports nothing.
            if (pending.Count == 0)
            {
                yield break;
            }
        }

        foreach (var (gapStart, gapEnd) in pending.OrderBy(s => s.Start))
        {
            yield return new ContinuityProblem(ContinuityProblemKind.Gap, gapStart, gapEnd,
                $"No service authorisation covers {FundingText.Range(gapStart, gapEnd)} " +
                $"({Days(gapStart, gapEnd)}). Unless the line is on hold or exited we are providing the " +
                "service through that stretch, and nothing authorises it.");
        }
    }

    private static IEnumerable<(DateTime Start, DateTime End)> HoldPeriods(IEnumerable<ServiceLineHoldDto>? holds)
    {
        foreach (var hold in holds ?? Array.Empty<ServiceLineHoldDto>())
        {
            if (!Real(hold.StartDate))
            {
                continue;
            }

            var resumed = hold.EndDate ?? hold.ResumedDate;
            // A hold with no end or resume date, or only a placeholder date, is treated as
            // open-ended and runs to the last representable day.
            yield return (hold.StartDate.Date, resumed is { } r && Real(r) ? r.Date : DateTime.MaxValue.Date);
        }
    }

    /// <summary>
    /// Authorisations with a placeholder date or an end before their start are dropped, so they
    /// neither cover nor overlap anything.
    /// </summary>
    private static List<(DateTime Start, DateTime End)> Authorisations(
        IEnumerable<ServiceDocumentListDto> documents, int? ignoreDocumentId)
        => documents
            .Where(d => d.DocumentType == ServiceDocumentType.ServiceAuthorisation)
            .Where(d => ignoreDocumentId == null || d.Id != ignoreDocumentId)
            .Where(d => Real(d.StartDate) && Real(d.EndDate) && d.EndDate.Date >= d.StartDate.Date)
            .Select(d => (d.StartDate.Date, d.EndDate.Date))
            .ToList();

    /// <summary>
    /// Years 1900 and earlier are read as "no date entered", which covers a default DateTime.
    /// </summary>
    private static bool Real(DateTime date) => date.Year > 1900;

    private static string Days(DateTime start, DateTime end)
        => FundingText.Plural(Math.Max(0, (int)(end.Date - start.Date).TotalDays + 1), "day", "days");
}

/// <summary>
/// One finding about a service authorisation's cover.
/// </summary>
public sealed record ContinuityProblem(
    ContinuityProblemKind Kind,
    DateTime StartDate,
    DateTime EndDate,
    string Message)
{
    /// <summary>
    /// Inclusive lengths, so a single day reads as 1 day rather than 0.
    /// </summary>
    public int Days => Math.Max(0, (int)(EndDate.Date - StartDate.Date).TotalDays + 1);
}
