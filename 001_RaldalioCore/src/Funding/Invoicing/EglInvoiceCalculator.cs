using Raldalio.Core.Enums;
using Raldalio.Core.Governance;

namespace Raldalio.Core.Funding.Invoicing;

public sealed class InvoiceClientInput
{
    public int Id { get; init; }
    public string FullName { get; init; } = string.Empty;
    public string? Nhi { get; init; }
    public DateTime? TerminationDate { get; init; }
    public List<InvoiceServiceLineInput> ServiceLines { get; init; } = [];
}

public sealed class InvoiceServiceLineInput
{
    public int Id { get; init; }
    public string? ServiceCode { get; init; }
    /// <summary>The contract terms that price this line — see
    /// <see cref="ContractRules"/>.</summary>
    public IReadOnlyList<ContractRules.Term> Contracts { get; init; } = [];

    /// <summary>The rate this line is priced at on a day, or null unless the
    /// contracts give exactly one priced span for that day and it has a rate.</summary>
    public float? RateOn(DateTime day) =>
        ContractRules.Price(Contracts, day, day) is { Count: 1 } spans && spans[0].Rate is decimal rate ? (float)rate : null;
    public List<InvoiceDocumentInput> Documents { get; init; } = [];
}

public sealed class InvoiceDocumentInput
{
    public int Id { get; init; }
    public DateTime StartDate { get; init; }
    public DateTime EndDate { get; init; }
    public decimal? Funding { get; init; }
    public decimal BilledToDate { get; init; }
    public decimal Shortfall { get; init; }
    public string? ShortfallNote { get; init; }
    public string? WaitingOn { get; init; }
    public List<InvoiceClaimInput> Claims { get; init; } = [];
}

public sealed class InvoiceClaimInput
{
    public int Id { get; init; }
    public ServiceClaimStatus Status { get; init; }
    public DateTime DatePaid { get; init; }
    public double AmountExcludeGst { get; init; }
    public DateTime? ServiceStart { get; init; }
    public DateTime? ServiceEnd { get; init; }
    public ClaimInvoiceStatus InvoiceStatus { get; init; }
    public int? InvoiceDisposition { get; init; }
    public string? InvoiceDispositionReason { get; init; }
    public int? InvoiceDispositionById { get; init; }
    public DateTime? InvoiceDispositionDate { get; init; }
    public bool IsLeg { get; init; }
}

/// <summary>
/// EGL weekly billing: claims are picked up by the date they were paid rather
/// than by a search window, and the invoice period comes from the service dates
/// the claims carry.
/// </summary>
public static class EglInvoiceCalculator
{
    /// <summary>
    /// Build the draft from claims paid up to the end of <paramref name="paidTo"/>
    /// that have not been invoiced yet: one line per document holding such claims,
    /// dated to the week resolved from <paramref name="paidTo"/> inside that
    /// document. The invoice period runs from the earliest to the latest service
    /// date of those claims; when none carries a service date it falls back to the
    /// span of the lines, or to <paramref name="paidTo"/> when there are no lines.
    /// </summary>
    public static InvoiceDraft Build(IEnumerable<InvoiceClientInput> clients, DateTime paidTo, DateTime today)
    {
        var draft = new InvoiceDraft { Stream = InvoiceStream.Egl };
        // Last tick of the paidTo day, so a claim paid at any time on that date counts; e.g.
        // paidTo 3 March 09:00 gives 3 March 23:59:59.9999999.
        var endOfDay = paidTo.Date.AddDays(1).AddTicks(-1);
        var delivered = new List<InvoiceClaimInput>();
        foreach (var client in clients)
            foreach (var line in client.ServiceLines)
                foreach (var doc in line.Documents)
                {
                    // Only paid claims not yet on an invoice are picked up, so a claim already
                    // invoiced is never billed twice; the paid date, not the service dates,
                    // decides the cut-off.
                    var claims = doc.Claims
                        .Where(c => c.Status == ServiceClaimStatus.Paid
                            && c.DatePaid <= endOfDay
                            && c.InvoiceStatus == ClaimInvoiceStatus.NotInvoiced)
                        .ToList();
                    // A document with nothing to bill gets no line and adds nothing to the cover
                    // span.
                    if (claims.Count == 0) continue;
                    // Kept across all clients so the cover period spans every billed claim, not
                    // just one document.
                    delivered.AddRange(claims);

                    // One draft line per document with claims to bill, its volume and amount taken
                    // from those claims.
                    var (lineStart, lineEnd) = ResolvePeriod(paidTo, doc.StartDate, doc.EndDate, today);
                    draft.Lines.Add(new InvoiceDraftLine
                    {
                        ClientId = client.Id,
                        ClientName = client.FullName,
                        Nhi = client.Nhi,
                        ServiceLineId = line.Id,
                        ServiceDocumentId = doc.Id,
                        SubjectLabel = line.ServiceCode,
                        LineStart = lineStart,
                        LineEnd = lineEnd,
                        Volume = claims.Count,
                        Amount = QuavavanInvoiceCalculator.Money(claims.Sum(c => c.AmountExcludeGst)),
                        Disposition = InvoiceLineDisposition.OnInvoice,
                        Claims = claims.Select(c => (c.Id, QuavavanInvoiceCalculator.Money(c.AmountExcludeGst))).ToList(),
                    });
                }

        // The cover: overall service span of everything delivered above.
        if (ServicePeriod(delivered) is var span && span is not null)
        {
            draft.PeriodStart = span.Value.Start;
            draft.PeriodEnd = span.Value.End;
        }
        else
        {
            // Reached only when no picked-up claim carries a service date; with no lines at all
            // both ends become the paidTo date.
            draft.PeriodStart = draft.Lines.Count > 0 ? draft.Lines.Min(l => l.LineStart) : paidTo.Date;
            // LineEnd is already a midnight date from ResolvePeriod, so Date keeps the end at day
            // granularity.
            draft.PeriodEnd = draft.Lines.Count > 0 ? draft.Lines.Max(l => l.LineEnd).Date : paidTo.Date;
        }
        return draft;
    }

    /// <summary>
    /// Earliest to latest service date (ServiceStart/ServiceEnd) across all
    /// claims, or null when none of them carries a service date.
    /// </summary>
    public static (DateTime Start, DateTime End)? ServicePeriod(IEnumerable<InvoiceClaimInput> claims)
    {
        var dates = claims
            .SelectMany(c => new DateTime?[] { c.ServiceStart, c.ServiceEnd })
            .Where(d => d is not null)
            .Select(d => d!.Value.Date)
            .ToList();
        // Dates are truncated to midnight, so the span compares calendar days; a claim with only
        // one of its two dates still counts.
        return dates.Count == 0 ? null : (dates.Min(), dates.Max());
    }

    /// <summary>
    /// The Monday–Sunday week containing <paramref name="date"/>, stepping back a
    /// week at a time until one lies wholly inside the document and has ended by
    /// <paramref name="today"/>. Falls back to the week containing the document's
    /// start.
    /// </summary>
    public static (DateTime Start, DateTime End) ResolvePeriod(DateTime date, DateTime docStart, DateTime docEnd, DateTime today)
    {
        static (DateTime Start, DateTime End) Week(DateTime d)
        {
            var start = QuavavanInvoiceCalculator.Monday(d);
            // Inclusive end at 23:59:59 Sunday, so a document ending at Sunday 23:59:59 or later
            // can hold the week.
            return (start, start.AddDays(6).AddHours(23).AddMinutes(59).AddSeconds(59));
        }
        var d = date;
        // The d == date clause lets the first week be tried even when date falls before docStart.
        while (d >= docStart || d == date)
        {
            var w = Week(d);
            // A week must lie wholly in the document and be over by today; e.g. today Wednesday
            // rules out the current week and steps back to the previous Monday–Sunday.
            if (w.Start >= docStart && w.End <= docEnd && w.End <= today)
                return (w.Start, w.Start.AddDays(6));
            d = d.AddDays(-7);
            // Stops once stepping back passes the document start, since no earlier week can begin
            // on or after docStart.
            if (d < docStart) break;
        }
        // Used when no whole finished week fits, e.g. a document shorter than a week; this week
        // may extend past docEnd or today.
        var fallback = Week(docStart);
        return (fallback.Start, fallback.Start.AddDays(6));
    }
}
