using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Profile;

// Keeping one current service authorisation when a service authorisation is reissued.
//
// When a service authorisation is reissued with the hours (or allocation) the client is
// approved for now, the page can carry that figure onto the service authorisations already
// on the file (supersede-on-reissue). The rule below decides what that does to
// them; the dialogue that asks about it shows the outcome this returns, unchanged.
//
// This class writes nothing: its output is a plain description of the change, decided
// before anything is saved, so the decision and the consequence of it are what the
// person can see before they commit.
//
// ---- What it counts as an equivalent service authorisation ----
//
// Any service authorisation on the line whose period overlaps the new one. If one of
// them starts after the new start, the reissue is left alone.
//
// ---- What it changes ----
//
//   * an equivalent service authorisation that starts on the new start: its service
//     authorisation period and figure are overwritten,
//   * otherwise the new service authorisation is added,
//   * an equivalent service authorisation that starts earlier is shortened so that it
//     ends the day before the new one begins, when the new one is added or when it
//     runs on past the new end.
//
// When the equivalents ran on past the new end and nothing else on file carries on
// from the day after it, a new service authorisation is flagged as required from then.
public static class ReissueSupersede
{
    /// <summary>Work out the change, from what is on the page now.</summary>
    /// <param name="supersedeOnReissue">Off means do nothing and let the page save the service authorisation as typed.</param>
    /// <param name="weeklyHours">Hours for a line the page carries hours on; null for cost only lines, which are left alone.</param>
    /// <param name="lineDocuments">The line's service documents already on the file. Only service authorisations with real dates take part.</param>
    public static SupersedePlan Decide(
        bool supersedeOnReissue,
        System.DateTime start,
        System.DateTime end,
        decimal? weeklyHours,
        System.Collections.Generic.IEnumerable<ServiceDocumentListDto> lineDocuments,
        System.DateTime today) =>
        Decide(supersedeOnReissue, start, end, SupersedeMeasure.WeeklyHours, weeklyHours, lineDocuments, today);

    /// <summary>
    /// The general form; the hours-only overload above passes WeeklyHours as the measure.
    /// </summary>
    public static SupersedePlan Decide(
        bool supersedeOnReissue,
        System.DateTime start,
        System.DateTime end,
        SupersedeMeasure measure,
        decimal? figure,
        System.Collections.Generic.IEnumerable<ServiceDocumentListDto> lineDocuments,
        System.DateTime today)
    {
        // Times of day are dropped so every comparison below is by calendar day.
        start = start.Date;
        end = end.Date;

        // Switched off, no figure, or a period that ends before it starts: the page saves as
        // typed.
        if (!supersedeOnReissue || figure is null || end < start)
        {
            return SupersedePlan.NotApplicable;
        }

        // Called hours throughout, but under AnnualAmount it holds the allocation.
        decimal hours = figure.Value;

        // Service authorisations only. The server also returns claims in this list, and a reissue
        // never supersedes one of those.
        System.Collections.Generic.IReadOnlyList<ServiceDocumentListDto> documents = System.Linq.Enumerable.ToList(
            System.Linq.Enumerable.Where(
                System.Linq.Enumerable.Where(lineDocuments, (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.DocumentType == ServiceDocumentType.ServiceAuthorisation),
                (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => IsReal(d.StartDate) && IsReal(d.EndDate) && d.EndDate.Date >= d.StartDate.Date));

        // Equivalent service authorisations are the ones whose period overlaps the new one.
        System.Collections.Generic.IReadOnlyList<ServiceDocumentListDto> equivalent = System.Linq.Enumerable.ToList<ServiceDocumentListDto>(System.Linq.Enumerable.Where<ServiceDocumentListDto>(documents, (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.StartDate.Date <= end && d.EndDate.Date >= start));

        // With nothing overlapping on the line, there is nothing to supersede and the reissue is a
        // plain addition.
        if (equivalent.Count == 0)
        {
            return SupersedePlan.NotApplicable;
        }

        // One that starts after the new start is a later decision, not one this reissue supersedes.
        if (System.Linq.Enumerable.Any<ServiceDocumentListDto>(equivalent, (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.StartDate.Date > start))
        {
            // Any equivalent starting later than the new start stops the whole plan, even if
            // others start earlier.
            return SupersedePlan.NotApplicable;
        }

        // The original to anchor from, taken before anything below rewrites one.
        //
        // The one the reissue resubmits is the equivalent created MOST RECENTLY, not the
        // one with the latest END. ReceivedDate orders the newest-created equivalent
        // first, and the Id settles a tie.
        ServiceDocumentListDto template = System.Linq.Enumerable.First<ServiceDocumentListDto>(
            System.Linq.Enumerable.ThenByDescending(
                System.Linq.Enumerable.OrderByDescending(equivalent, (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.ReceivedDate),
                (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.Id));

        // An equivalent already carries what we are about to apply, at the same service
        // authorisation period. Then this is a re-submission, and nothing changes.
        if (System.Linq.Enumerable.Any<ServiceDocumentListDto>(equivalent, (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.StartDate.Date == start && d.EndDate.Date == end && FigureOf(measure, d) == hours))
        {
            // An exact match on both dates and the figure is a re-submission: no edits, no new
            // authorisation and no follow-on.
            return new SupersedePlan(SupersedeKind.Unchanged, template, System.Array.Empty<SupersedeEdit>(), false, null, null,
                $"A service authorisation for {Long(template.StartDate)} – {Long(template.EndDate)} at {Figure(measure, FigureOf(measure, template))} "
                + $"already covers this period at the same {(measure == SupersedeMeasure.WeeklyHours ? "hours" : "allocation")}. Nothing changes.")
            { Measure = measure };
        }

        // Edits are built as a plan only; nothing here writes to the file.
        System.Collections.Generic.List<SupersedeEdit> edits = new System.Collections.Generic.List<SupersedeEdit>();

        // Changed first, and in Id order, so the notice and the confirmation describe a
        // decision that is the same every time it is asked for.
        foreach (ServiceDocumentListDto other in System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(equivalent, (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.StartDate.Date == start), (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.Id))
        {
            // Same start: rewritten in place to the new period and figure, so no separate
            // authorisation is added.
            edits.Add(new SupersedeEdit(other, start, end, hours, InPlace: true) { Measure = measure });
        }

        // A new authorisation is added only when none started on the new start day to be
        // rewritten.
        bool createsNew = edits.Count == 0;

        // Earlier starters are visited in Id order too, after the in-place edits, keeping the edit
        // list stable between calls.
        foreach (ServiceDocumentListDto other2 in System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Where(equivalent, (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.StartDate.Date < start), (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.Id))
        {
            // A service authorisation covering the new start is shortened to end the day
            // before it begins, when the new one is added or when it runs on past the new end.
            if (createsNew || other2.EndDate.Date > end)
            {
                // Keeps its own figure; only the end moves, e.g. a new start of 1 Jul gives an end
                // of 30 Jun.
                edits.Add(new SupersedeEdit(other2, other2.StartDate.Date, start.AddDays(-1), FigureOf(measure, other2), InPlace: false) { Measure = measure });
            }
        }

        // The furthest any overlapping authorisation reached before the change, used to tell
        // whether the new end leaves a gap after it.
        System.DateTime coveredTo = System.Linq.Enumerable.Max<ServiceDocumentListDto, System.DateTime>(equivalent, (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.EndDate.Date);

        // Ids being edited; those are excluded from the follow-on check because their end dates
        // are about to change.
        System.Collections.Generic.HashSet<int> changed = System.Linq.Enumerable.ToHashSet<int>(System.Linq.Enumerable.Select<SupersedeEdit, int>(edits, (SupersedeEdit e) => e.Original.Id));

        // An unchanged service authorisation that carries on from the day after the new end
        // already covers what follows, so no new one is needed.
        bool someoneElseStartsTheDay = System.Linq.Enumerable.Any(documents, (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => !changed.Contains(d.Id) && d.StartDate.Date <= end.AddDays(1) && d.EndDate.Date > end);

        // Example: equivalents reached 30 Jun, the new end is 31 Mar and no other authorisation
        // runs past it, so a follow-on is flagged from 1 Apr.
        System.DateTime? followOn = coveredTo > end && !someoneElseStartsTheDay ? end.AddDays(1) : null;

        // This measure only asks about hours. An allocation being smaller is not something
        // the client can be short of. A reduction in hours is of concern only when it
        // reaches back to today or earlier.
        string? attention =
            measure == SupersedeMeasure.WeeklyHours && hours < FigureOf(measure, template) && start <= today.Date
                ? $"This reduces the weekly hours from {Hours(template.WeeklyHours)} to {Hours(hours)} from {Long(start)}, "
                  + "which is today or earlier. Refer it to an administrator: the hours already rostered since then have to be checked against the reduced figure before it is added."
                : null;

        // The template is the most recently received equivalent, not necessarily the one being
        // rewritten.
        return new SupersedePlan(SupersedeKind.Supersedes, template, edits, createsNew, followOn, attention, Describe(measure, template, start, end, hours, edits, createsNew, followOn, coveredTo)) { Measure = measure };
    }

    /// <summary>The change in prose: what is superseded, what each service authorisation becomes, and what is added.</summary>
    private static string Describe(
        SupersedeMeasure measure,
        ServiceDocumentListDto current,
        System.DateTime start,
        System.DateTime end,
        decimal hours,
        System.Collections.Generic.IReadOnlyList<SupersedeEdit> edits,
        bool createsNew,
        System.DateTime? followOn,
        System.DateTime coveredTo)
    {
        // The opening sentence always names the template as the authorisation in force.
        System.Collections.Generic.List<string> sentences = new System.Collections.Generic.List<string>
        {
            $"This supersedes the service authorisation in force, {Long(current.StartDate)} – {Long(current.EndDate)} "
            + $"at {Figure(measure, FigureOf(measure, current))}."
        };

        foreach (SupersedeEdit e in edits)
        {
            string was = $"{Long(e.Original.StartDate)} – {Long(e.Original.EndDate)}";

            // Shortened ones keep their figure, so only their new end is stated.
            if (!e.InPlace)
            {
                sentences.Add($"{was} at {e.Say(e.OriginalFigure)} " + $"now ends {Long(e.NewEnd)}.");
            }
            else if (e.OriginalFigure == e.NewFigure)
            {
                // In place with an unchanged figure, only the end differs; the start is already
                // the new start.
                sentences.Add($"{was} now ends {Long(e.NewEnd)}.");
            }
            else
            {
                sentences.Add($"{was} at {e.Say(e.OriginalFigure)} " + $"becomes {Long(e.NewStart)} – {Long(e.NewEnd)} at {e.Say(e.NewFigure)}.");
            }
        }

        if (createsNew)
        {
            sentences.Add($"{Long(start)} – {Long(end)} at {Figure(measure, hours)} is added from {Long(start)}.");
        }

        // Only set when the old cover ran past the new end and nothing else picks up the next day.
        if (followOn is System.DateTime from)
        {
            sentences.Add($"A new service authorisation will be required from {Long(from)}, as the original ran to {Long(coveredTo)}.");
        }

        sentences.Add("What each one was is kept on its notes.");

        return string.Join(" ", sentences);
    }

    /// <summary>
    /// The lines of the confirmation: one for each changed service authorisation, in order
    /// of its start, then the one being added and the follow-on that will be needed.
    /// Hours and allocations are formatted as on the page.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<string> QuestionLines(
        SupersedePlan plan,
        System.DateTime start,
        System.DateTime end,
        decimal hours,
        string? purchaseOrder
    )
    {
        // The page's purchase order, if any, is used for in-place rows and the added row;
        // shortened rows keep their own.
        string po = string.IsNullOrWhiteSpace(purchaseOrder) ? string.Empty : "PO " + purchaseOrder!.Trim() + " · ";

        // Ordered by original start, then Id, so the confirmation lists changes chronologically
        // and the same way every time.
        System.Collections.Generic.List<string> lines =
            System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Select<SupersedeEdit, string>(
                System.Linq.Enumerable.ThenBy(
                    System.Linq.Enumerable.OrderBy(
                        plan.Edits,
                        (SupersedeEdit e) => e.Original.StartDate),
                    (SupersedeEdit e) => e.Original.Id),
                (SupersedeEdit e) =>
                    (e.InPlace && po.Length > 0 ? po : Po(e.Original.PurchaseOrderNumber))
                    + Long(e.Original.StartDate) + " – " + Long(e.Original.EndDate)
                    + " "
                    + "→ "
                    + (e.OriginalFigure == e.NewFigure ? string.Empty : e.Say(e.NewFigure) + ", ")
                    + "ends "
                    + Long(e.NewEnd)));

        // The added authorisation comes after every changed one.
        if (plan.CreatesNew)
        {
            lines.Add(po + "Adds " + Long(start.Date) + " – " + Long(end.Date) + " at " + Figure(plan.Measure, hours));
        }

        if (plan.FollowOnFrom is System.DateTime followOn)
        {
            lines.Add("A new service authorisation will be required from " + Long(followOn));
        }

        return lines;
    }

    private static string Po(string? number)
    {
        return string.IsNullOrWhiteSpace(number) ? string.Empty : "PO " + number!.Trim() + " · ";
    }

    /// <summary>
    /// Of the service authorisations this plan changes, the most recently received one
    /// that was received after the given date; null when there is none or the date is unset.
    /// </summary>
    public static ServiceDocumentListDto? NewerThanPage(SupersedePlan plan, System.DateTime? issued)
    {
        // Without a real issued date there is nothing to compare against, so no newer one is
        // reported.
        if (issued is not System.DateTime current || !IsReal(current))
        {
            return null;
        }

        // Only authorisations this plan edits are considered; the most recently received one after
        // the page's date wins.
        return System.Linq.Enumerable.FirstOrDefault<ServiceDocumentListDto>(
            System.Linq.Enumerable.OrderByDescending(
                System.Linq.Enumerable.Where(
                    System.Linq.Enumerable.Select(plan.Edits, (SupersedeEdit e) => e.Original),
                    (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => IsReal(d.ReceivedDate) && d.ReceivedDate.Date > current.Date),
                (Raldalio.Application.DTOs.Services.ServiceDocumentListDto d) => d.ReceivedDate));
    }

    // ---- display ------------------------------------------------------------

    public static string Long(System.DateTime date) => date.ToString("d MMM yyyy", CultureInfo.InvariantCulture);

    /// <summary>
    /// Up to two decimals and trailing zeros dropped, e.g. 7.50 shows "7.5 hours a week".
    /// </summary>
    public static string Hours(decimal hours) => $"{hours:0.##} hours a week";

    public static string Money(decimal dollars) =>
        dollars.ToString(dollars == decimal.Truncate(dollars) ? "$#,##0" : "$#,##0.00", CultureInfo.InvariantCulture);

    public static string Figure(SupersedeMeasure measure, decimal value) =>
        measure == SupersedeMeasure.AnnualAmount ? Money(value) : Hours(value);

    /// <summary>The value a service document carries on the measure being applied.</summary>
    public static decimal FigureOf(SupersedeMeasure measure, ServiceDocumentListDto document) =>
        measure == SupersedeMeasure.AnnualAmount ? document.AnnualAllocation : document.WeeklyHours;

    // An unset date comes back as 1 January 0001; anything up to 1900 is treated as unset.
    private static bool IsReal(System.DateTime date) => date.Year > 1900;
}
