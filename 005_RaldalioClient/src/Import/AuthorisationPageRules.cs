using System.Globalization;
using System.Text;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Time;

namespace Raldalio.Client.Import;

/// <summary>
/// The rules for bringing more than one service authorisation off a page, kept off the
/// form so they can be tested without a window.
///
/// A page carries one <see cref="ServiceAuthorisationPdf"/> line per service. Each service is
/// classified against the client's service lines, and the words shown for it are built here.
/// </summary>
public static class AuthorisationPageRules
{
    /// <summary>
    /// The date as a carer reads one — <c>1 Jul 2026</c>, with English month names.
    /// </summary>
    public static string Long(DateTime date) =>
        date.ToString("d MMM yyyy", CultureInfo.InvariantCulture);

    /// <summary>The period of one service as a carer reads it — 1 Jul 2026 – 30 Jun 2027.</summary>
    public static string Period(DateTime? start, DateTime? end) =>
        start is null ? "Not read" : end is null ? Long(start.Value) : Long(start.Value) + " – " + Long(end.Value);

    /// <summary>
    /// The page's services, each classified against the client's lines.
    ///
    /// When a service supersedes a service authorisation that a later service on the same page
    /// starts, with the same service type, its note points at that later service.
    /// </summary>
    public static List<PageService> Resolve(
        ServiceAuthorisationImportPreview preview,
        IReadOnlyList<ServiceLineListDto> lines,
        Func<int, IReadOnlyList<ServiceDocumentListDto>> documentsOn,
        Func<int, IReadOnlyList<ServiceLineHoldDto>>? holdsOn = null)
    {
        var services = new List<PageService>();
        for (var i = 0; i < preview.Lines.Count; i++)
        {
            var line = preview.Lines[i];
            var service = new PageService
            {
                Index = i,
                Count = preview.Lines.Count,
                Line = line,
                IssuedDate = preview.Source!.IssuedDate,
                ServiceTypeId = line.ServiceTypeId,
                ServiceTypeName = line.ServiceTypeName
            };
            // Each service is classified on its own against the client's lines, never against the
            // other services on the page, so two services of one type on the same page can both
            // come out as NewLine.
            Classify(service, lines, documentsOn, holdsOn);
            services.Add(service);
        }

        // This pass runs only after every service is classified, because it reads the Start of
        // services that come later on the page.
        foreach (var service in services)
        {
            // Only services whose supersede decision names a follow-on start date get a pointer.
            // The later service must sit further down the page, carry the same service type and
            // start on exactly that date; the first such match wins, and the note is left as
            // Classify wrote it when none is found.
            if (service.Supersede?.FollowOnFrom is not { } from)
                continue;
            var newer = services.FirstOrDefault(s =>
                s.Index > service.Index
                && s.ServiceTypeId == service.ServiceTypeId
                && s.Start?.Date == from.Date);
            if (newer is not null)
                service.OutcomeNote +=
                    $" Service {newer.Index + 1} on this page, {Period(newer.Start, newer.End)}, is that service authorisation and opens next.";
        }
        return services;
    }

    /// <summary>
    /// Sets the service type of one service and classifies it again; the others are not re-read.
    /// </summary>
    public static void PickType(
        PageService service,
        ServiceTypeDto type,
        IReadOnlyList<ServiceLineListDto> lines,
        Func<int, IReadOnlyList<ServiceDocumentListDto>> documentsOn,
        Func<int, IReadOnlyList<ServiceLineHoldDto>>? holdsOn = null)
    {
        service.ServiceTypeId = type.Id;
        service.ServiceTypeName = type.Name;
        // Only this service is classified again; a follow-on note added by Resolve is not re-added
        // here, and the other services keep their earlier outcomes even when this new type now
        // matches theirs.
        Classify(service, lines, documentsOn, holdsOn);
    }

    /// <summary>
    /// One service, against the client's lines. Sets the outcome and the words for it. A re-issue
    /// over a service authorisation already on the line is decided by the line's supersede setting;
    /// otherwise the service is refused when it is already recorded or overlaps what the line holds.
    /// </summary>
    private static void Classify(
        PageService service,
        IReadOnlyList<ServiceLineListDto> lines,
        Func<int, IReadOnlyList<ServiceDocumentListDto>> documentsOn,
        Func<int, IReadOnlyList<ServiceLineHoldDto>>? holdsOn)
    {
        // Cleared first so that a re-classify after PickType never keeps the line or the supersede
        // decision from the type picked before.
        service.ExistingLine = null;
        service.Supersede = null;

        if (service.ServiceTypeId is not { } typeId)
        {
            service.Outcome = PageServiceOutcome.LeftOut;
            service.OutcomeNote = service.Code.Length > 0
                ? "No service type in your organisation carries the code " + service.Code +
                  ", so no line can be created for it yet. Pick the type it belongs to, or add the code " +
                  "to a service type in Admin → Reference data and read the file again."
                : "This row names no service code, so no line can be created for it. Pick the type it belongs to.";
            return;
        }

        if (service.Start is not { } start || service.End is not { } end)
        {
            service.Outcome = PageServiceOutcome.LeftOut;
            service.OutcomeNote = "The service authorisation period could not be read from this row, so nothing can be " +
                                  "written for it. Add it by hand from the line.";
            return;
        }

        // The first line of the type that is not cancelled is taken; a cancelled line never
        // counts, so a type that has only cancelled lines is treated as a new line.
        var existing = lines.FirstOrDefault(l => l.ServiceTypeId == typeId && l.Status != ServiceLineStatus.Cancelled);
        if (existing is null)
        {
            service.Outcome = PageServiceOutcome.NewLine;
            service.OutcomeNote = $"No line on this record holds a service coded {service.Code}. " +
                                  $"Adding creates the line, Current from {Long(start)}, with this service authorisation on it.";
            return;
        }
        service.ExistingLine = existing;

        var documents = documentsOn(existing.Id);
        // The row's own figure (weekly hours, else annual allocation) is handed to the supersede
        // decision; a service with neither row kind passes SupersedeMeasure.None and a null
        // figure.
        var (rise, previous) = FigureOf(service.Line!);
        var documentResolution = ReissueSupersede.Decide(
            existing.SupersedeOnReissue, start, end, rise, previous,
            documents, NzClock.Today);
        // Only AlreadyRecorded and Supersedes end the decision here; any other kind falls through
        // to the coverage and overlap checks below.
        switch (documentResolution.Kind)
        {
            case SupersedeKind.AlreadyRecorded:
                service.Outcome = PageServiceOutcome.AlreadyRecorded;
                service.OutcomeNote = documentResolution.Message + " Not imported twice; the line is left as it is.";
                return;

            case SupersedeKind.Supersedes:
                // A page dated before the service authorisation already in force never supersedes
                // it, even when the line's supersede setting would allow it.
                if (ReissueSupersede.NewerThanPage(documentResolution, service.IssuedDate) is { } newerThere)
                {
                    service.Outcome = PageServiceOutcome.OlderThanRecorded;
                    // IssuedDate is read with ! here, on the assumption that NewerThanPage finds a
                    // newer document only when the page carries a date.
                    service.OutcomeNote =
                        $"This page is dated {Long(service.IssuedDate!.Value)}. The service authorisation on this line was received later, " +
                        $"on {Long(newerThere.ReceivedDate)}" +
                        (string.IsNullOrWhiteSpace(newerThere.PurchaseOrderNumber)
                            ? string.Empty
                            : " (PO " + newerThere.PurchaseOrderNumber!.Trim() + ")") +
                        ", so nothing is changed.";
                    return;
                }
                service.Outcome = PageServiceOutcome.Supersedes;
                service.Supersede = documentResolution;
                service.OutcomeNote = documentResolution.Message +
                                      (documentResolution.AdminRule is { } adminRule
                                          ? " " + adminRule
                                          : " Add asks before it changes anything.");
                return;
        }

        // Dates with a year of 1900 or earlier are taken as unset and never match. A recorded
        // service authorisation matches when it covers the whole new period; for example, 1 Jul
        // 2026 – 30 Jun 2027 on the line covers a service of 1 Aug 2026 – 31 Dec 2026.
        var recorded = documents.FirstOrDefault(d =>
            d.DocumentType == ServiceDocumentType.ServiceAuthorisation
            && d.StartDate.Year > 1900 && d.EndDate.Year > 1900
            && d.StartDate.Date <= start.Date && d.EndDate.Date >= end.Date);
        if (recorded is not null)
        {
            service.Outcome = PageServiceOutcome.AlreadyRecorded;
            service.OutcomeNote = $"The {existing.ServiceTypeName} line already holds a service authorisation for " +
                                  $"{Long(recorded.StartDate)} – {Long(recorded.EndDate)}" +
                                  ( recorded.ReceivedDate.Year > 1900 ? ", received " + Long(recorded.ReceivedDate) : string.Empty) +
                                  ". Not imported twice; the line is left as it is.";
            return;
        }

        // A service authorisation over days the line already holds would count them twice:
        // refused, not merged.
        var held = AuthorisationContinuity
            .Check(start, end, documents, holdsOn?.Invoke(existing.Id))
            .FirstOrDefault(p => p.Kind == ContinuityProblemKind.AlreadyHeld);
        if (held is not null)
        {
            service.Outcome = PageServiceOutcome.Overlaps;
            service.OutcomeNote =
                $"The {existing.ServiceTypeName} line already holds a service authorisation over " +
                $"{Long(held.StartDate)} – {Long(held.EndDate)}, which this one would double-count. " +
                "Refused, not merged — nothing is changed on this service.";
            return;
        }

        service.Outcome = PageServiceOutcome.AddsTo;
        // Every service authorisation on the line is counted, including those with unset dates.
        var held_count = documents.Count(d => d.DocumentType == ServiceDocumentType.ServiceAuthorisation);
        service.OutcomeNote = $"This record already holds a {existing.ServiceTypeName} line" +
                              (held_count > 0 ? $", {held_count} {(held_count == 1 ? "service authorisation" : "service authorisations")}" : ", with no service authorisation yet") +
                              ". The service authorisation is added to it — no overlap.";
    }

    /// <summary>The Add button's label, saying what it adds and which lines it creates.</summary>
    public static string AddLabel(IEnumerable<PageService> services)
    {
        // Services that are not ready are left out of both the count and the lines it creates;
        // with none ready, the label says nothing is ready instead of "Add 0".
        var ready = services.Where(s => s.IsReady).ToList();
        if (ready.Count == 0)
            return "Nothing ready to add";
        var creates = ready.Count(s => s.Outcome == PageServiceOutcome.NewLine);
        var label = $"Add {ready.Count} {(ready.Count == 1 ? "service authorisation" : "service authorisations")}";
        return creates > 0
            ? label + $" · creates {creates} {(creates == 1 ? "service line" : "service lines")}"
            : label;
    }

    /// <summary>What happens to the services on the page that are not added.</summary>
    public static string FootNote(IReadOnlyList<PageService> services)
    {
        var leftOut = services.Where(s => s.Outcome == PageServiceOutcome.LeftOut).Select(s => s.Index + 1).ToList();
        var already = services.Where(s => s.Outcome is PageServiceOutcome.AlreadyRecorded or PageServiceOutcome.Overlaps).Select(s => s.Index + 1).ToList();
        var older = services.Where(s => s.Outcome == PageServiceOutcome.OlderThanRecorded).Select(s => s.Index + 1).ToList();

        // Joins the numbers as "Services 1, 2 and 4 are"; a list of one gives "Service 3 is". It
        // is never called with an empty list.
        static string Named(List<int> numbers) => numbers.Count == 1
            ? $"Service {numbers[0]} is"
            : $"Services {string.Join(", ", numbers.Take(numbers.Count - 1))} and {numbers[^1]} are";

        // Each check returns as soon as it matches, so when any service is older than the one in
        // force, only that is reported and any left-out or already-recorded services go
        // unmentioned.
        if (older.Count > 0)
            return Named(older) + " older than the service authorisation in force and " + (older.Count == 1 ? "is" : "are") +
                   " not added.";
        if (leftOut.Count > 0 && already.Count == 0)
            return Named(leftOut) + $" left as {(leftOut.Count == 1 ? "it is" : "they are")} until {(leftOut.Count == 1 ? "it has" : "they have")} a type. " +
                   "Nothing is changed on a service that is not ready.";
        if (already.Count > 0 && leftOut.Count == 0)
            return Named(already) + " already on " + (already.Count == 1 ? "its line and is" : "their lines and are") +
                   " not touched. The file attaches to the service authorisation it fills.";
        if (already.Count > 0 && leftOut.Count > 0)
            return Named(already) + $" already recorded, and {Named(leftOut).ToLowerInvariant()} left out until {(leftOut.Count == 1 ? "it has" : "they have")} a type. " +
                   "Nothing is changed on a service that is not ready.";
        // This is reached when no service is left out, already recorded, overlapping or older: the
        // generic rule is shown in place of a list.
        return "A new service authorisation must not overlap one already on its line — refused, not merged. " +
               "The file attaches to each service authorisation it fills.";
    }

    /// <summary>
    /// The summing-up line once the file has read: what it found, then what the carer does next.
    /// </summary>
    public static string FileSummary(ServiceAuthorisationPdf page, string clientName, int serviceCount)
    {
        var found = new StringBuilder("Read cleanly. Service authorisation");
        if (page.PurchaseOrderNumber is { Length: > 0 } po)
            found.Append($", purchase order {po}");
        if (page.IssuedDate is { } issued)
            found.Append($", dated {Long(issued)}");
        found.Append($", for {clientName}");
        // The wording says the NHI matches; this method does no comparison of its own, so it
        // relies on the caller having already refused a page whose NHI differs (see NhiRefusal).
        if (page.Nhi is { Length: > 0 } nhi)
            found.Append($" (NHI {nhi}) — the NHI matches this record");
        found.Append(". ");

        found.Append(serviceCount == 1
            ? "1 service on it, filled in below. "
            : $"{serviceCount} services on it, each filled in below. ");

        found.Append("Check them against the file before you add.");
        return found.ToString();
    }

    /// <summary>
    /// The refusal line for a service authorisation that names someone else, in what the NHI on
    /// it and on this record say.
    /// </summary>
    public static string NhiRefusal(string? pageNhi, string? recordNhi, string? otherClientName)
    {
        var nhi = string.IsNullOrWhiteSpace(pageNhi) ? "no NHI" : "NHI " + pageNhi!.Trim();
        var saved = string.IsNullOrWhiteSpace(recordNhi) ? "no NHI recorded" : "NHI " + recordNhi!.Trim();
        var named = string.IsNullOrWhiteSpace(otherClientName) ? string.Empty : ", " + otherClientName!.Trim();
        return $"That service authorisation carries {nhi}{named}; this record is {saved}. " +
               "Nothing was filled in, and the file was not kept.";
    }

    /// <summary>
    /// What a carer is told when a service authorisation was added to a service and then left
    /// without its page: attaching the page failed and so did taking the service authorisation
    /// back out. When either write may have landed, the carer is told to look before adding again.
    /// </summary>
    public static string LeftWithoutItsPage(string done, string heading, Exception attach, Exception undo)
    {
        // When either write may have landed, the state of the line is unknown, so the carer is
        // sent to look. Only when neither can have landed is it certain the service authorisation
        // is on the line without its page.
        if (attach.MayHaveLanded() || undo.MayHaveLanded())
        {
            // The attach failure's hint of when to look takes precedence; the undo failure's hint
            // is used only when the attach gives none.
            var look = attach.LookWhen().Length > 0 ? attach.LookWhen() : undo.LookWhen();
            return $"{done} {heading} may be on their Services tab, with or without its page: {undo.ToClause()} " +
                   $"Look at their Services tab{look} before adding it again.";
        }
        return $"{done} {heading} is on their Services tab without its page, and taking it back out failed: {undo.ToClause()} " +
               "Attach the page from its Edit, or remove it, before adding it again.";
    }

    /// <summary>
    /// "Not in the file: …" — Coordination hours always, Annual allocation when the caller says so.
    /// The words say empty, not zero.
    /// </summary>
    public static string NotInFileLine(bool anyAllocationField)
    {
        var left = new List<string>();
        if (anyAllocationField)
            left.Add("Annual allocation");
        left.Add("Coordination hours");
        // Coordination hours is always listed, so the count is one or two; one gives the singular
        // sentence.
        return left.Count != 1
            ? "Not in the file: " + string.Join(", ", left) + ". These are empty, not zero."
            : "Not in the file: " + left[0] + ". That one is empty, not zero.";
    }

    /// <summary>
    /// The other fields the file carried that no field on this record holds, or null when there
    /// are none. A value of "N/A" counts as not carried.
    /// </summary>
    public static string? NotBroughtInLine(ServiceAuthorisationPdf page)
    {
        // A value that is only whitespace passes the length checks below and is listed with an
        // empty value.
        bool IsNone(string value) => value.Trim().Equals("N/A", StringComparison.OrdinalIgnoreCase);

        var present = new List<string>();
        if (page.SpaLevel is { Length: > 0 } spa && !IsNone(spa))
            present.Add("SPA level " + spa.Trim());
        if (page.HostTier is { Length: > 0 } host && !IsNone(host))
            present.Add("Host tier " + host.Trim());
        if (page.CscNumber is { Length: > 0 } csc && !IsNone(csc))
            present.Add("CSC number " + csc.Trim());
        if (page.CscExpiry is { } expiry)
            present.Add("CSC expiry " + Long(expiry));

        if (present.Count == 0)
            return null;
        var list = present.Count == 1
            ? present[0]
            : string.Join(", ", present.Take(present.Count - 1)) + " and " + present[present.Count - 1];
        return "The file also carried " + list + ", which no field on this record holds. " +
               "Not recorded, and not brought in.";
    }

    /// <summary>
    /// One service at a time — shown when more than one service is on the page: which one this
    /// form is, which opens next, and what happens to those that are not ready. Returns null when
    /// the page carries one service.
    /// </summary>
    public static string? OneAtATimeLine(IReadOnlyList<PageService> services, int index)
    {
        // With one service on the page there is no other to point at, so no line is shown.
        if (services.Count < 2)
            return null;

        var page = services[index];
        var said = new StringBuilder(services.Count + " services on the page: this form is the " +
                                     Ordinal(index + 1) + ", " + page.Heading + ".");
        // The next ready service is looked for only below this one; a ready service earlier on the
        // page is never named as opening next.
        var next = services.Skip(index + 1).FirstOrDefault(s => s.IsReady);
        if (next is not null)
            said.Append(" " + next.Heading + " opens next, after Add.");
        else
            said.Append(" Nothing else on the page is ready to add.");

        // A Supersedes outcome counts as not ready here, so it is listed among the others with its
        // own wording.
        foreach (var other in services.Where(s => !s.IsReady && s.Index != index).ToList())
            said.Append(other.Outcome switch
            {
                PageServiceOutcome.AlreadyRecorded => " " + other.Heading + " is already recorded and is skipped.",
                PageServiceOutcome.Overlaps => " " + other.Heading + " overlaps a service authorisation already on its line and is skipped.",
                PageServiceOutcome.Supersedes => " " + other.Heading + " supersedes the service authorisation in force.",
                PageServiceOutcome.OlderThanRecorded => " " + other.Heading + " is older than the service authorisation in force and is skipped.",
                _ => " " + other.Heading + " is left out: " +
                     (other.ServiceTypeId is null ? "no service type carries its code" : "its row could not be read") + "."
            });
        return said.ToString();
    }

    /// <summary>The next service on the page that is ready to be brought, or null.</summary>
    public static PageService? NextReady(IReadOnlyList<PageService> services, int index) =>
        services.Skip(index + 1).FirstOrDefault(s => s.IsReady);

    /// <summary>The services that are not ready and not already recorded.</summary>
    public static List<PageService> NotAdded(IEnumerable<PageService> services) =>
        services.Where(s => !s.IsReady && s.Outcome != PageServiceOutcome.AlreadyRecorded).ToList();

    /// <summary>
    /// The service the preview opens on: the first one that is ready, or else the first one
    /// left out.
    /// </summary>
    public static PageService? FirstToOpen(IReadOnlyList<PageService> services) =>
        services.FirstOrDefault(s => s.IsReady) ?? services.FirstOrDefault(s => s.Outcome == PageServiceOutcome.LeftOut);

    /// <summary>
    /// What this service authorisation is measured against: weekly hours if its row has them,
    /// otherwise its annual allocation, otherwise nothing.
    /// </summary>
    private static (SupersedeMeasure Measure, decimal? Previous) FigureOf(ServiceAuthorisationImportLine line)
    {
        if (WeeklyHoursOf(line.Source) is { } hours)
            return (SupersedeMeasure.WeeklyHours, hours);
        if (AnnualAllocationOf(line.Source) is { } allocation)
            return (SupersedeMeasure.AnnualAllocation, allocation);
        return (SupersedeMeasure.None, null);
    }

    /// <summary>
    /// The weekly hours a service authorisation row yields, or null when it is not a weekly row.
    /// </summary>
    public static decimal? WeeklyHoursOf(ServiceAuthorisationLine row) =>
        (row.Frequency?.Trim() ?? string.Empty).StartsWith("Weekly", StringComparison.OrdinalIgnoreCase)
            ? row.Units
            : null;

    /// <summary>
    /// The annual allocation a service authorisation row yields, in dollars, or null when it is
    /// not an allocation row.
    /// </summary>
    public static decimal? AnnualAllocationOf(ServiceAuthorisationLine row) =>
        (row.Frequency?.Trim() ?? string.Empty).StartsWith("Allocated", StringComparison.OrdinalIgnoreCase) &&
        row.Units is { } dollars
            ? AllocationUnits.ToDollars(dollars)
            : null;

    /// <summary>
    /// Past six this gives "7th" and also "11th"; numbers such as 21 come out as "21th".
    /// </summary>
    private static string Ordinal(int n) => n switch
    {
        1 => "first", 2 => "second", 3 => "third", 4 => "fourth", 5 => "fifth", 6 => "sixth",
        _ => $"{n}th"
    };
}
