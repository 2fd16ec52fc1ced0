/*
 * Turns clients' paid, not-yet-invoiced claims into draft lines and alerts on one InvoiceDraft.
 * Build walks each client, service line and document in turn. For each document it picks the
 * waiting claims and fixes the service week they settle against. It then hands them as one Group
 * to Settle, which weighs credits against the document's shortfall and positive claims and passes
 * any balance to Bill for units, rate and the funding cap. A key set shared across one Build call
 * stops repeat shortfall and exit notes. AddReconciliation reads the finished lines, so it is run
 * on the same draft after Build.
 */
using Raldalio.Core.Enums;
using System.Globalization;

namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// Builds the Community Integration invoice draft. Paid, not-yet-invoiced claims up to the cut-off are
/// settled against a whole Monday-to-Sunday service week: credits first pay any shortfall the funder
/// will not pay, then the week's claims, and what is left is billed in quarter units of $10 at the
/// contract rate, cut to the funding the service authorisation still holds. Claims that cannot be
/// invoiced yet are listed with the reason, and alerts flag exits, shortfalls, left-over credits and
/// over-funding.
/// </summary>
public static class QuavavanInvoiceCalculator
{
    /// <summary>Invoice dispositions: 8 excludes a claim permanently, 9 writes it off.</summary>
    public const int ExcludedPermanent = 8, WrittenOff = 9;

    /// <summary>
    /// Shared text for both kinds of over-funding line Bill writes: the whole balance when no
    /// funding is left, and the cut-off part when some is.
    /// </summary>
    private const string OverFundingWhy = "Claims past what the service authorisation holds are not invoiced";

    /// <summary>
    /// Returns a fresh draft each call. Lines are appended in client, line and document order, so
    /// the draft keeps the input order.
    /// </summary>
    public static InvoiceDraft Build(IEnumerable<InvoiceClientInput> clients, DateTime invoiceDate, DateTime cutOff)
    {
        // Nothing but the stream is set here; PeriodStart and PeriodEnd are filled in once every
        // document has been walked.
        var draft = new InvoiceDraft { Stream = InvoiceStream.Quavavan };
        // Keys for shortfall and exit notes already written in this run, so the same document or
        // client week is not reported twice.
        var noted = new HashSet<string>();
        // The last tick of the cut-off day, so a claim paid at any time on that day still counts;
        // a cut-off at 14:00 still admits a claim paid at 23:00.
        var endOfCutOff = cutOff.Date.AddDays(1).AddTicks(-1);

        foreach (var client in clients)
        foreach (var line in client.ServiceLines)
        foreach (var document in line.Documents)
        {
            // A document that starts after the invoice date holds back every one of its claims,
            // not only the waiting ones, listed against the document's own dates.
            if (document.StartDate > invoiceDate)
            {
                NotEligible(draft, client, line, document, document.Claims, document.StartDate, document.EndDate,
                    $"The service authorisation starts {Day(document.StartDate)}, after the invoice date {Day(invoiceDate)}.");
                continue;
            }

            // Waiting claims are paid, paid no later than the cut-off day, not yet invoiced, and
            // neither excluded for good nor written off. Only these are settled below.
            var waiting = document.Claims
                .Where(c => c.Status == ServiceClaimStatus.Paid && c.DatePaid <= endOfCutOff &&
                            c.InvoiceStatus == ClaimInvoiceStatus.NotInvoiced &&
                            c.InvoiceDisposition is not (ExcludedPermanent or WrittenOff))
                .ToList();

            // Permanently excluded claims are listed, one line per decision and reason.
            foreach (var reason in document.Claims
                         .Where(c => !c.IsLeg &&
                                     c.InvoiceDisposition == ExcludedPermanent && c.InvoiceStatus == ClaimInvoiceStatus.NotInvoiced)
                         .GroupBy(c => (c.InvoiceDispositionById, c.InvoiceDispositionReason)))
            {
                // Every claim in the group shares the decider and reason by the grouping key, so
                // the first claim supplies them. The decision date is also taken from that first
                // claim. Legs are left out of this listing.
                var head = reason.First();
                draft.Lines.Add(new InvoiceDraftLine
                {
                    ClientId = client.Id, ClientName = client.FullName, Nhi = client.Nhi,
                    ServiceLineId = line.Id, ServiceDocumentId = document.Id, SubjectLabel = line.ServiceCode,
                    LineStart = document.StartDate, LineEnd = document.EndDate,
                    Amount = Money(reason.Sum(c => c.AmountExcludeGst)),
                    Disposition = InvoiceLineDisposition.Excluded,
                    Why = string.IsNullOrWhiteSpace(head.InvoiceDispositionReason) ? "Permanently excluded" : head.InvoiceDispositionReason!,
                    DecidedBy = head.InvoiceDispositionById, DecidedAt = head.InvoiceDispositionDate,
                    Claims = reason.Select(c => (c.Id, Money(c.AmountExcludeGst))).ToList()
                });
            }

            // With nothing to settle, a positive shortfall is still shown once per document id, as
            // an uncovered line and an alert.
            if (waiting.Count == 0)
            {
                if (document.Shortfall > 0 && noted.Add($"short:{document.Id}"))
                {
                    draft.Lines.Add(Uncovered(client, line, document, document.Shortfall));
                    draft.Alerts.Add(ShortfallAlert(client, document, document.Shortfall));
                }
                continue;
            }

            // Nothing of the week is invoiced while it is not yet a whole week, the exit came first,
            // or it lies outside the document. A week is not a week until Sunday.
            var runTo = document.EndDate < cutOff ? document.EndDate : cutOff;
            // runTo is the earliest of the document end, the cut-off and the client's exit, so no
            // week past any of them is settled.
            if (client.TerminationDate is { } exit && exit < runTo) runTo = exit;
            // The last whole week is the Monday-to-Sunday week ending on or before runTo. If runTo
            // falls on a Wednesday, lastWeek is the Sunday three days before it and firstWeek is
            // the Monday before that. All the waiting claims of the document settle as one group
            // under this week.
            var lastWeek = PreviousSunday(runTo);
            var firstWeek = lastWeek.AddDays(-6);
            // The document starts partway through that week, so the first whole week inside the
            // document is used instead.
            if (document.StartDate > firstWeek)
            {
                // Monday on or before the start; if the document starts on a Wednesday this is two
                // days early, so the following Monday is taken. A document starting on a Monday
                // keeps that day.
                firstWeek = Monday(document.StartDate);
                if (firstWeek < document.StartDate) firstWeek = firstWeek.AddDays(7);
                lastWeek = firstWeek.AddDays(6);
                // The first whole week of the document has not ended by runTo, so every waiting
                // claim waits for a later run.
                if (lastWeek > runTo)
                {
                    NotEligible(draft, client, line, document, waiting, firstWeek, lastWeek,
                        $"The service authorisation runs {Day(document.StartDate)} to {Day(document.EndDate)}; its first whole week ends {Day(lastWeek)}, after {Day(runTo)}. These claims go on the next invoice.");
                    continue;
                }
            }

            var settling = new List<InvoiceClaimInput>();
            foreach (var item in waiting)
                if (client.TerminationDate is { } end && lastWeek > end)
                    NotEligible(draft, client, line, document, new[] { item }, firstWeek, lastWeek,
                        $"The service week ends {Day(lastWeek)}, after {client.FullName} exited on {Day(end)}.");
                else
                    settling.Add(item);
            if (settling.Count == 0) continue;

            // One exit alert per client and week end, however many lines or documents of that
            // client settle the same week.
            if (client.TerminationDate is { } ended && noted.Add($"exit:{client.Id}:{lastWeek:yyyyMMdd}"))
                draft.Alerts.Add(new InvoiceDraftAlert(client.Id, client.FullName + " has exited",
                    $"Terminated {Day(ended)}. Their final claims are included up to the service week ending {Day(lastWeek)}. Worth a look before the funder is invoiced.", null));

            // The group's week bounds become the LineStart and LineEnd of the settled and billed
            // lines.
            var bucket = new Group(client, line, document, firstWeek, lastWeek, settling);
            Settle(draft, bucket, invoiceDate);
        }

        // The period spans the lines draft.OnInvoice yields; with none, both ends fall back to the
        // invoice date.
        var on = draft.OnInvoice.ToList();
        draft.PeriodStart = on.Count > 0 ? on.Min(l => l.LineStart) : invoiceDate.Date;
        draft.PeriodEnd = on.Count > 0 ? on.Max(l => l.LineEnd) : invoiceDate.Date;
        return draft;
    }

    /// <summary>
    /// Picks one of five outcomes: no credit; credit short of the shortfall; credit left over after
    /// shortfall and claims; credit meeting both to the cent; or a balance to bill.
    /// </summary>
    private static void Settle(InvoiceDraft draft, Group g, DateTime invoiceDate)
    {
        var debit = g.Debit;
        var credit = g.Credit;
        // Rounded to cents and floored at zero, so a negative shortfall counts as none.
        var shortfall = Math.Max(0m, Math.Round(g.Document.Shortfall, 2));

        // No credit: the shortfall, if any, stays uncovered, and the whole positive total is
        // billed.
        if (credit == 0)
        {
            if (shortfall > 0)
            {
                draft.Lines.Add(Uncovered(g.Client, g.Line, g.Document, shortfall));
                draft.Alerts.Add(ShortfallAlert(g.Client, g.Document, shortfall));
            }
            Bill(draft, g, g.Items, debit, 0m, 0m);
            return;
        }

        // With credit 30 and shortfall 50 the credit claims make a settled line of 30, 20 stays
        // uncovered, and the debits are billed at their full total.
        if (credit < shortfall)
        {
            // The credit cannot pay the shortfall, let alone the claims: it goes to the shortfall and the
            // rest is a balance the funder will not pay.
            var taken = g.Credits.ToList();
            draft.Lines.Add(Line(g, InvoiceLineDisposition.Settled, credit, taken) with
            {
                Why = $"The credit pays {Cents(credit)} of the {Cents(shortfall)} the funder will not pay{ShortfallFrom(g.Document)}; {Cents(shortfall - credit)} of it is still not covered",
                ShortfallSettled = credit, TakenFromCredit = credit
            });
            draft.Lines.Add(Uncovered(g.Client, g.Line, g.Document, shortfall - credit));
            draft.Alerts.Add(ShortfallAlert(g.Client, g.Document, shortfall - credit));
            var debits = g.Debits.ToList();
            // The debits are billed for the whole debit total, since none of the credit reached
            // them.
            if (debits.Count > 0) Bill(draft, g, debits, debit, 0m, 0m);
            return;
        }

        // Credit 80, shortfall 50 and debit 120 give afterShortfall 30 and remaining 90, which
        // goes to Bill. Credit 200 against the same gives remaining −30, a left-over credit of 30.
        var afterShortfall = credit - shortfall;
        var remaining = debit - afterShortfall;
        if (remaining < 0)
        {
            var left = -remaining;
            var reason = $"Credits {Cents(credit)} cover {Covered(g.Document, shortfall, debit)}, so {Cents(left)} of credit is left.";
            draft.Lines.Add(Line(g, InvoiceLineDisposition.PaidFromCredit, debit, g.Items) with
            {
                Rate = RateOf(g),
                Why = $"{reason} Nothing is invoiced for them this run.{WaitingNote(g.Document)}",
                TakenFromCredit = debit,
                CreditClaimIds = g.Credits.Where(c => !c.IsLeg).Select(c => c.Id).ToList()
            });
            // Once the period is over and nothing is waiting, the left-over credit can be carried on
            // to the next period.
            var periodOver = g.Document.EndDate.Date < invoiceDate.Date && g.Document.WaitingOn is null;
            // Carrying the credit on is offered only when the document ended before the invoice
            // date and WaitingOn is null. Otherwise the credit is flagged as carried.
            draft.Alerts.Add(periodOver
                ? new InvoiceDraftAlert(g.Client.Id, g.Client.FullName + " has a credit nothing on this period can use",
                    $"{Cents(left)} is left on {Period(g.Document)} after {Covered(g.Document, shortfall, debit)}. Carrying it on to the next period keeps it with their funding.", left)
                    { ServiceDocumentId = g.Document.Id, Action = InvoiceAlertAction.CarryOn }
                : new InvoiceDraftAlert(g.Client.Id, g.Client.FullName + " carries a credit",
                    $"Credits {Cents(credit)} against {Covered(g.Document, shortfall, debit)}: {Cents(left)} is left, so nothing is invoiced for them.{WaitingNote(g.Document)}",
                    left) { ServiceDocumentId = g.Document.Id });
            return;
        }

        // Credit 170, shortfall 50 and debit 120 land here: the credit meets both exactly.
        if (remaining == 0)
        {
            if (g.Document.WaitingOn is not null)
            {
                // The balance fits, but the document is still waiting, so the claims are only
                // paid from credit and not yet settled.
                draft.Lines.Add(Line(g, InvoiceLineDisposition.PaidFromCredit, debit, g.Items) with
                {
                    Rate = RateOf(g),
                    Why = $"Credits {Cents(credit)} cover {Covered(g.Document, shortfall, debit)} to the cent.{WaitingNote(g.Document)}",
                    TakenFromCredit = debit,
                    CreditClaimIds = g.Credits.Where(c => !c.IsLeg).Select(c => c.Id).ToList()
                });
                return;
            }
            draft.Lines.Add(Line(g, InvoiceLineDisposition.Settled, debit, g.Items) with
            {
                Rate = RateOf(g),
                Why = shortfall > 0 ? "The credit pays the shortfall" + ShortfallFrom(g.Document) + " and the claims to the cent" : "The credit pays the claims to the cent",
                ShortfallSettled = shortfall > 0 ? shortfall : null, TakenFromCredit = credit
            });
            return;
        }

        // The shortfall paid and the credit left after it travel on to Bill so its lines can show
        // them.
        Bill(draft, g, g.Items, remaining, shortfall, afterShortfall);
    }

    /// <summary>The contract rate of the service line in the group's week, if any.</summary>
    private static decimal? RateOf(Group g) => g.Line.RateOn(g.WeekStart) is { } rate ? (decimal)rate : null;

    /// <summary>Bills what is left of a week's rate for these claims, working out the units, the
    /// over-funding cut and the week's rounding.</summary>
    private static void Bill(InvoiceDraft draft, Group g, List<InvoiceClaimInput> items, decimal net, decimal shortfallSettled, decimal creditUsed)
    {
        // Units of $10 are rounded to the nearest quarter. A net of 87.40 is 8.74 units, which
        // rounds to 8.75. A net of 1.25 is 0.125 units; the half-quarter rounds to even, giving 0.
        var volume = (decimal)RoundToQuarter((double)net / 10d);
        // Zero units, or a negative net, leave every claim of the group for a later invoice.
        if (volume <= 0)
        {
            NotEligible(draft, g.Client, g.Line, g.Document, items, g.WeekStart, g.WeekEnd,
                $"{Cents((double)net)} rounds to no units to invoice at $10 a unit. The claims go on a later invoice.");
            return;
        }

        decimal rate;
        if (RateOf(g) is { } r) rate = r; else
        {
            NotEligible(draft, g.Client, g.Line, g.Document, items, g.WeekStart, g.WeekEnd, "No contract covers these dates, so they have no rate.");
            return;
        }

        // The billed amount is units times the contract rate, not the claims' own dollar total.
        var amount = volume * rate;
        decimal? overFunding = null;
        if (g.Document.Funding is { } funding)
        {
            var left = funding - g.Document.BilledToDate;
            // held is the whole quarter units the remaining funding pays at this rate. With 500
            // left at a rate of 60, 500 / 60 × 4 is 33.33, floored to 33, so 8.25 units.
            var held = left <= 0 || rate <= 0 ? 0m : Math.Floor(left / rate * 4) / 4;
            if (volume > held)
            {
                // No funding is left, so the whole balance goes to an over-funding line and
                // nothing reaches the invoice.
                if (held <= 0)
                {
                    draft.Lines.Add(Line(g, InvoiceLineDisposition.OverFunding, net, items) with
                    {
                        Rate = rate, Why = OverFundingWhy, OverFunding = net,
                        ShortfallSettled = shortfallSettled > 0 ? shortfallSettled : null,
                        TakenFromCredit = creditUsed > 0 ? creditUsed : null
                    });
                    draft.Alerts.Add(new InvoiceDraftAlert(g.Client.Id, g.Client.FullName + " is over the service authorisation's funding",
                        $"Nothing is left of the {Cents(funding)} on {Period(g.Document)}, so {Cents(net)} of claims waits in Left out; " +
                        "bringing it forward from the next period settles it.", net)
                    { ServiceDocumentId = g.Document.Id, Action = InvoiceAlertAction.BringForward });
                    return;
                }
                // Some funding is left: the units are cut to what it holds. overFunding is the net
                // less the cut amount, shown on its own line and on the invoice line.
                volume = held;
                amount = volume * rate;
                overFunding = net - amount;

                draft.Lines.Add(new InvoiceDraftLine
                {
                    ClientId = g.Client.Id, ClientName = g.Client.FullName, Nhi = g.Client.Nhi,
                    ServiceLineId = g.Line.Id, ServiceDocumentId = g.Document.Id, SubjectLabel = g.Line.ServiceCode,
                    LineStart = g.WeekStart, LineEnd = g.WeekEnd,
                    Amount = overFunding.Value, Disposition = InvoiceLineDisposition.OverFunding,
                    Why = OverFundingWhy
                });
                draft.Alerts.Add(new InvoiceDraftAlert(g.Client.Id, g.Client.FullName + "'s line is cut to the funding left",
                    $"Claims of {Cents(net)} against {Cents(left)} left on {Period(g.Document)}. The {Cents(overFunding.Value)} over waits in Left out; " +
                    "bringing it forward from the next period settles it.", overFunding) { ServiceDocumentId = g.Document.Id, Action = InvoiceAlertAction.BringForward });
            }
        }

        // The invoice line keeps the (possibly cut) units, the rate and any shortfall the credit
        // paid.
        draft.Lines.Add(Line(g, InvoiceLineDisposition.OnInvoice, amount, items) with
        {
            Volume = volume, Rate = rate, OverFunding = overFunding,
            ShortfallSettled = shortfallSettled > 0 ? shortfallSettled : null
        });

        // When credit was used, a second line records that the positive claims were settled partly
        // from credit. It carries the non-negative claim total and no claim list.
        if (creditUsed > 0 || shortfallSettled > 0)
        {
            var settled = Money(items.Where(c => c.AmountExcludeGst >= 0).Sum(c => c.AmountExcludeGst));
            var note = shortfallSettled > 0
                ? $"The credit is used up: it paid the {Cents(shortfallSettled)} the funder will not pay{ShortfallFrom(g.Document)}, {Cents(creditUsed)} of claims were settled against it, and the remaining {Cents(net)} is on the invoice."
                : $"The credit is used up: {Cents(creditUsed)} of claims were settled against it and the remaining {Cents(net)} is on the invoice.";
            draft.Lines.Add(new InvoiceDraftLine
            {
                ClientId = g.Client.Id, ClientName = g.Client.FullName, Nhi = g.Client.Nhi,
                ServiceLineId = g.Line.Id, ServiceDocumentId = g.Document.Id, SubjectLabel = g.Line.ServiceCode,
                LineStart = g.WeekStart, LineEnd = g.WeekEnd,
                Amount = settled, Disposition = InvoiceLineDisposition.PaidFromCredit,
                Why = note, TakenFromCredit = creditUsed
            });
        }
    }

    /// <summary>
    /// Splits the items into claims and legs, each with its amount rounded to cents; the callers
    /// set rate, reason and credit fields afterwards with `with`.
    /// </summary>
    private static InvoiceDraftLine Line(Group g, InvoiceLineDisposition disposition, decimal amount, IEnumerable<InvoiceClaimInput> items)
    {
        var list = items.ToList();
        return new InvoiceDraftLine
        {
            ClientId = g.Client.Id, ClientName = g.Client.FullName, Nhi = g.Client.Nhi,
            ServiceLineId = g.Line.Id, ServiceDocumentId = g.Document.Id, SubjectLabel = g.Line.ServiceCode,
            LineStart = g.WeekStart, LineEnd = g.WeekEnd,
            Amount = amount, Disposition = disposition,
            Claims = list.Where(c => !c.IsLeg).Select(c => (c.Id, Money(c.AmountExcludeGst))).ToList(),
            Legs = list.Where(c => c.IsLeg).Select(c => (c.Id, Money(c.AmountExcludeGst))).ToList()
        };
    }

    /// <summary>The part of the shortfall that nothing on this run covers.</summary>
    private static InvoiceDraftLine Uncovered(InvoiceClientInput client, InvoiceServiceLineInput line, InvoiceDocumentInput document, decimal amount) => new()
    {
        ClientId = client.Id, ClientName = client.FullName, Nhi = client.Nhi,
        ServiceLineId = line.Id, ServiceDocumentId = document.Id, SubjectLabel = line.ServiceCode,
        LineStart = document.StartDate, LineEnd = document.EndDate,
        Amount = amount, Disposition = InvoiceLineDisposition.OverFunding,
        Why = (string.IsNullOrWhiteSpace(document.ShortfallNote) ? "Not paid by the funder" : Capital(document.ShortfallNote!)) +
              " and not recoverable on this service authorisation"
    };

    /// <summary>
    /// A span whose end year is the next year and which runs at most 366 days is labelled as the
    /// start year, a slash and the end year's last two digits. Any other span shows both days, with
    /// a year only on the end.
    /// </summary>
    internal static string Period(InvoiceDocumentInput document)
    {
        var start = document.StartDate.Date;
        var end = document.EndDate.Date;
        return end.Year == start.Year + 1 && (end - start).TotalDays <= 366
            ? start.Year + "/" + (end.Year % 100).ToString("00")
            : start.ToString("d MMM", CultureInfo.InvariantCulture) + " – " + Day(end);
    }

    /// <summary>
    /// Wording for what the credit was set against, naming the shortfall only when there is one.
    /// </summary>
    private static string Covered(InvoiceDocumentInput document, decimal shortfall, decimal debit) =>
        shortfall > 0 ? $"the {Cents(shortfall)} the funder will not pay{ShortfallFrom(document)} and {Cents(debit)} of claims" : "claims of " + Cents(debit);

    /// <summary>
    /// Empty when there is no shortfall note, so the sentences it is spliced into still read.
    /// </summary>
    private static string ShortfallFrom(InvoiceDocumentInput document) =>
        string.IsNullOrWhiteSpace(document.ShortfallNote) ? string.Empty : " (" + document.ShortfallNote + ")";

    /// <summary>
    /// Empty when nothing is waited on; otherwise a sentence naming what the document waits for.
    /// </summary>
    private static string WaitingNote(InvoiceDocumentInput document) =>
        string.IsNullOrEmpty(document.WaitingOn) ? string.Empty : " It cannot close yet: " + document.WaitingOn + ".";

    /// <summary>
    /// Alert for an uncovered shortfall, offering to bring funding forward; the amount it carries
    /// is the uncovered part.
    /// </summary>
    private static InvoiceDraftAlert ShortfallAlert(InvoiceClientInput client, InvoiceDocumentInput document, decimal uncovered) => new(
        client.Id,
        client.FullName + ": " + Cents(uncovered) + " the funder will not pay is not covered",
        (string.IsNullOrWhiteSpace(document.ShortfallNote) ? string.Empty : Capital(document.ShortfallNote!) + ". ") +
        "Bring it forward from the next period, or write it off, with Adjust funding.",
        uncovered)
    { ServiceDocumentId = document.Id, Action = InvoiceAlertAction.BringForward };

    /// <summary>
    /// Checks the paid, not-yet-invoiced claims up to the cut-off against the claims this run accounts
    /// for, one person at a time, and raises an alert for each person where the two differ by a cent or
    /// more, the largest gap first.
    /// </summary>
    public static void AddReconciliation(InvoiceDraft draft, IEnumerable<(int ClientId, string Name, double Amount)> paidNotInvoiced)
    {
        // Only settled, credit-paid and on-invoice lines count as accounted for. Excluded,
        // not-eligible and over-funding lines are left out.
        var counted = draft.Lines
            .Where(l => l.Disposition is InvoiceLineDisposition.OnInvoice or InvoiceLineDisposition.Settled or InvoiceLineDisposition.PaidFromCredit)
            .ToList();
        // Per client, the ServiceItems values of the claim entries on those lines, rounded to
        // cents; legs are not summed.
        var invoiced = counted
            .GroupBy(l => l.ClientId)
            .ToDictionary(g => g.Key, g => Math.Round(g.Sum(l => l.Claims.Sum(c => (double)c.ServiceItems)), 2));
        // Names come first from the draft lines; TryAdd below only fills in clients the draft has
        // no line for.
        var names = counted.GroupBy(l => l.ClientId).ToDictionary(g => g.Key, g => g.First().ClientName ?? string.Empty);
        var paid = paidNotInvoiced.GroupBy(p => p.ClientId)
            .ToDictionary(g => g.Key, g => Math.Round(g.Sum(p => p.Amount), 2));
        foreach (var p in paidNotInvoiced) names.TryAdd(p.ClientId, p.Name);

        // Every client on either side is compared. A missing side counts as zero, so paid 120.00
        // against 119.50 accounted gives a diff of 0.50 and an alert.
        var divergence = invoiced.Keys.Union(paid.Keys)
            .Select(id => (id,
                inputs: paid.GetValueOrDefault(id), invoice: invoiced.GetValueOrDefault(id)))
            .Select(x => (x.id, x.inputs, x.invoice, diff: Math.Round(x.inputs - x.invoice, 2)))
            .Where(x => Math.Abs(x.diff) >= 0.01)
            .ToList();
        // Largest gaps first, whatever the sign; a negative diff means the run accounts for more
        // than was paid.
        foreach (var (id, inputs, invoice, diff) in divergence.OrderByDescending(x => Math.Abs(x.diff)))
            draft.Alerts.Add(new InvoiceDraftAlert(id, names.GetValueOrDefault(id) + ": paid claims and this invoice differ by " + Cents(diff),
                $"This run accounts for {Cents(invoice)} of claims; {Cents(inputs)} is paid and not yet invoiced up to the cut-off. " +
                "Usually a claim on a document that is not a service authorisation, or one this run held back.",
                Money(diff)));
    }

    // ---- helpers --------------------------------------------------------

    private static void NotEligible(InvoiceDraft draft, InvoiceClientInput client, InvoiceServiceLineInput line, InvoiceDocumentInput document,
        IReadOnlyCollection<InvoiceClaimInput> claims, DateTime start, DateTime end, string why)
    {
        // With no claims no line is written, so a late document with no claims leaves no trace.
        if (claims.Count == 0) return;
        draft.Lines.Add(new InvoiceDraftLine
        {
            ClientId = client.Id, ClientName = client.FullName, Nhi = client.Nhi,
            ServiceLineId = line.Id, ServiceDocumentId = document.Id, SubjectLabel = line.ServiceCode,
            LineStart = start, LineEnd = end, Amount = Money(claims.Sum(c => c.AmountExcludeGst)),
            Disposition = InvoiceLineDisposition.NotEligible, Why = why,
            Claims = claims.Where(c => !c.IsLeg).Select(c => (c.Id, Money(c.AmountExcludeGst))).ToList(),
            Legs = claims.Where(c => c.IsLeg).Select(c => (c.Id, Money(c.AmountExcludeGst))).ToList()
        });
    }

    /// <summary>3.25 -> 3.25, 3.126 -> 3.25: to the nearest quarter, midpoints to even.</summary>
    public static double RoundToQuarter(double value) => Math.Round(value * 4, MidpointRounding.ToEven) / 4;

    /// <summary>
    /// Walks back to the Monday of the date's week: a Sunday goes back 6 days, a Wednesday 2, a
    /// Monday none. The time of day is dropped.
    /// </summary>
    public static DateTime Monday(DateTime date)
    {
        date = date.Date;
        return date.AddDays(-((7 + ((int)date.DayOfWeek - (int)DayOfWeek.Monday)) % 7));
    }

    /// <summary>
    /// A Sunday returns itself; any other day goes back by its DayOfWeek number, so a Saturday goes
    /// back 6 days.
    /// </summary>
    public static DateTime PreviousSunday(DateTime date)
    {
        date = date.Date;
        return date.DayOfWeek == DayOfWeek.Sunday ? date : date.AddDays(-(int)date.DayOfWeek);
    }

    /// <summary>
    /// Rounds to cents with Math.Round's default midpoint-to-even rule, then converts to decimal.
    /// </summary>
    internal static decimal Money(double amount) => (decimal)Math.Round(amount, 2);
    /// <summary>
    /// Day, abbreviated month and two-digit year, fixed to the invariant culture whatever the
    /// machine's settings.
    /// </summary>
    internal static string Day(DateTime date) => date.ToString("d MMM yy", CultureInfo.InvariantCulture);
    /// <summary>
    /// Two decimals with thousand separators; a negative amount is written with a minus sign before
    /// the dollar sign.
    /// </summary>
    internal static string Cents(double amount) => (amount < 0 ? "−$" : "$") + Math.Abs(amount).ToString("N2", CultureInfo.InvariantCulture);
    internal static string Cents(decimal amount) => Cents((double)amount);

    /// <summary>
    /// Upper-cases only the first character and leaves the rest as it is.
    /// </summary>
    private static string Capital(string text) => text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];

    /// <summary>
    /// One document's settling claims for one service week; positive and negative claims are split
    /// by sign each time a property is read.
    /// </summary>
    private sealed record Group(InvoiceClientInput Client, InvoiceServiceLineInput Line, InvoiceDocumentInput Document,
        DateTime WeekStart, DateTime WeekEnd, List<InvoiceClaimInput> Items)
    {
        /// <summary>
        /// Zero-amount claims count as debits, adding nothing to the total.
        /// </summary>
        public decimal Debit => Money(Items.Where(c => c.AmountExcludeGst >= 0).Sum(c => c.AmountExcludeGst));
        /// <summary>
        /// Negated, so Credit is the positive size of the credits; Settle compares it straight with
        /// the shortfall and the debit.
        /// </summary>
        public decimal Credit => -Money(Items.Where(c => c.AmountExcludeGst < 0).Sum(c => c.AmountExcludeGst));
        public IEnumerable<InvoiceClaimInput> Debits => Items.Where(c => c.AmountExcludeGst >= 0);
        public IEnumerable<InvoiceClaimInput> Credits => Items.Where(c => c.AmountExcludeGst < 0);
    }
}
