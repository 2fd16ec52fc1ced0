using Raldalio.Application.DTOs.Services;

namespace Raldalio.Client.Import;

/// <summary>
/// A claims file handed to a worker, and what Raldalio reads from it.
///
/// The invoice says who it is for and what it is for — never which service authorisation to put it
/// against, which is a choice, and never which of the client's approved payees is paid, which is read
/// off the invoice and left for the worker to confirm (it is never guessed).
///
/// Adding goes through the claim's own form, so a worker clears a queue without being sent at the rule
/// one claim at a time.
/// </summary>
public sealed class BulkClaimRow
{
    public required string FileName { get; init; }
    public BulkClaimStatus Status { get; set; }
    public required string Note { get; set; }

    /// <summary>Null when no name or NHI in the invoice held up. The same fields the claim form matches
    /// by, so the name reads the way the form reads it.</summary>
    public int? ClientId { get; set; }
    public string? ClientName { get; set; }
    public string? Nhi { get; set; }

    // The three things the form opens with, and what it carries of the rest.
    public string? PayeeName { get; init; }
    public int? PayeeId { get; init; }
    public string? InvoiceNumber { get; init; }
    public decimal? Amount { get; init; }
    public DateTime? PeriodStart { get; init; }
    public DateTime? PeriodEnd { get; init; }

    /// <summary>The service authorisation the invoice falls under, chosen from this client's own lines.</summary>
    public ClaimAuthorisation? Authorisation { get; set; }

    /// <summary>
    /// One date when there is no end or the end falls on the same day as the start, the range
    /// otherwise; null with no start even when an end is known. Start 1 Mar 24 and end 31 Mar 24
    /// read "1 Mar 24 – 31 Mar 24".
    /// </summary>
    public string? Period =>
        PeriodStart is { } start
            ? PeriodEnd is { } end && start.Date != end.Date
                ? $"{start:d MMM yy} – {end:d MMM yy}"
                : $"{start:d MMM yy}"
            : null;
    /// <summary>
    /// A client id alone is not enough: a row also needs a name that is not blank before it counts
    /// as matched.
    /// </summary>
    public bool HasClient => ClientId is not null && !string.IsNullOrWhiteSpace(ClientName);
    /// <summary>
    /// Every status other than the two named here reads "Nobody", including statuses that do have a
    /// client.
    /// </summary>
    public string NoClientReason => Status == BulkClaimStatus.TwoPossiblePeople
        ? "Two possible people" : Status == BulkClaimStatus.NotAnInvoice ? "Not an invoice" : "Nobody";
    public string StatusWord => BulkClaimRules.WordFor(Status);
    public string StatusTone => BulkClaimRules.ToneFor(Status);

    /// <summary>
    /// Worked out again on each read, so it follows any change to Status, ClientId or
    /// Authorisation.
    /// </summary>
    public BulkClaimOpens Opens => BulkClaimRules.Opens(this);

    /// <summary>The client's service authorisations, the choices a worker picks from.</summary>
    public List<ClaimAuthorisation> Choices { get; init; } = [];

    public List<int> CandidateIds { get; init; } = [];
}

/// <summary>
/// The pure rules of the claims utility, held apart from the page so the hardest one — which
/// authorisation a claim falls under — can be proved without a browser or a server.
/// </summary>
public static class BulkClaimRules
{
    public const string NotReadNote =
        "Nothing could be read from this file. If it is the invoice, match it to a client and the "
        + "form opens with it attached, to type by hand.";
    public const string NoClientNote =
        "The invoice names no client this organisation holds, by NHI or by name. Match it to a client to go on.";
    public const string TwoPeopleNote =
        "More than one client fits what the invoice prints. Pick which one it is for.";
    public const string ReadyNote =
        "Client, service authorisation and payee all matched. Open it to check the claim and add it.";
    public const string AddedNote = "Added. It is on the client's Funding tab now.";
    public const string QueueNote =
        "Reading the invoices adds nothing. Each claim is added from its own form, where it is checked "
        + "as it would be on the client's profile.";

    public static string WordFor(BulkClaimStatus status) => status switch
    {
        BulkClaimStatus.NotAnInvoice => "Not an invoice",
        BulkClaimStatus.NotRead => "Not read",
        BulkClaimStatus.NoClient => "No client matched",
        BulkClaimStatus.TwoPossiblePeople => "Two possible people",
        BulkClaimStatus.NoAuthorisation => "No service authorisation",
        BulkClaimStatus.ChooseAuthorisation => "Choose the service authorisation",
        BulkClaimStatus.AlreadyClaimed => "Already claimed",
        BulkClaimStatus.CheckPayee => "Check who is paid",
        BulkClaimStatus.Ready => "Ready to check",
        BulkClaimStatus.Added => "Added",
        _ => status.ToString(),
    };

    public static string ToneFor(BulkClaimStatus status) => status switch
    {
        BulkClaimStatus.NotAnInvoice or BulkClaimStatus.NotRead or BulkClaimStatus.NoClient
            or BulkClaimStatus.TwoPossiblePeople or BulkClaimStatus.NoAuthorisation => "bad",
        BulkClaimStatus.ChooseAuthorisation or BulkClaimStatus.AlreadyClaimed or BulkClaimStatus.CheckPayee
            => "warn",
        BulkClaimStatus.Ready => "good",
        _ => "muted",
    };

    public static string TallyFor(BulkClaimStatus status, int n) => $"{n} {WordFor(status).ToLowerInvariant()}";

    /// <summary>
    /// Where a status sits in the file list: the ones that stand between the queue and done
    /// read first, the ones that are finished last, and the order they were read in breaks ties — so a
    /// batch that reads back as it was filed reads back as it was filed.
    /// </summary>
    public static int Rank(BulkClaimStatus status) => (int)status;

    /// <summary>
    /// Rank is the enum's own value, so reordering the BulkClaimStatus members reorders the list.
    /// The index from Select breaks ties, keeping rows of one status in the order they came in.
    /// </summary>
    public static List<BulkClaimRow> InReadingOrder(IEnumerable<BulkClaimRow> rows) =>
        rows.Select((r, i) => (r, i)).OrderBy(p => Rank(p.r.Status)).ThenBy(p => p.i).Select(p => p.r).ToList();

    /// <summary>The line over the queue: how many invoices were read, and how many of them were added.</summary>
    public static string ReadLine(int files, int added) =>
        (files == 1 ? "1 invoice read" : $"{files} invoices read")
        + (added > 0 ? $" · {added} added" : string.Empty);

    /// <summary>
    /// What the row's button takes a worker to.
    ///
    /// A claim is added where a client's claims are kept, their profile's Funding tab. A row's
    /// button opens the form there with the invoice already matched to a client, to a service
    /// authorisation and to a payee, so the claim is checked exactly as it would be there. A row still
    /// without a client opens the matching, and a row with more than one service authorisation opens the
    /// choice.
    /// </summary>
    public static BulkClaimOpens Opens(BulkClaimRow row) => row.Status switch
    {
        BulkClaimStatus.NotRead or BulkClaimStatus.NoClient or BulkClaimStatus.TwoPossiblePeople
            => BulkClaimOpens.MatchClient,
        BulkClaimStatus.ChooseAuthorisation => BulkClaimOpens.ChooseAuthorisation,
        BulkClaimStatus.AlreadyClaimed or BulkClaimStatus.CheckPayee or BulkClaimStatus.Ready
            when row.ClientId is not null && row.Authorisation is not null => BulkClaimOpens.Form,
        BulkClaimStatus.NoAuthorisation or BulkClaimStatus.Added when row.ClientId is not null
            => BulkClaimOpens.Funding,
        _ => BulkClaimOpens.Nothing,
    };

    /// <summary>The Funding tab a client's claims are kept on, which the form opens over.
    /// </summary>
    public static string FundingRoute(int clientId) => $"/people/{clientId}?tab=funding";

    /// <summary>How a row names its client: the name, then the NHI when there is one.</summary>
    public static string ForClient(string name, string? nhi) =>
        string.IsNullOrEmpty(nhi) ? "For " + name : "For " + name + " · " + nhi;

    /// <summary>
    /// Which of the client's service authorisations an invoice can be claimed against: on
    /// lines that take claims and are switched on, leaving out exit notices. Those in force on the first
    /// day of the invoice's period come first; failing those, any that overlap the period. Latest first.
    /// </summary>
    public static List<ClaimAuthorisation> Covering(DateTime? start, DateTime? end, DateTime today,
        IEnumerable<(ServiceLineListDto Line, IReadOnlyList<ServiceDocumentListDto> Documents)> lines)
        => Covering(start, end, today, lines, switchedOff: false);

    /// <summary>
    /// The same, over the lines this organisation has switched off, so the page can say the
    /// funding is here but this organisation does not use it, not that there is nothing here to carry it.
    /// </summary>
    public static List<ClaimAuthorisation> CoveringWhileOff(DateTime? start, DateTime? end, DateTime today,
        IEnumerable<(ServiceLineListDto Line, IReadOnlyList<ServiceDocumentListDto> Documents)> lines)
        => Covering(start, end, today, lines, switchedOff: true);

    private static List<ClaimAuthorisation> Covering(DateTime? start, DateTime? end, DateTime today,
        IEnumerable<(ServiceLineListDto Line, IReadOnlyList<ServiceDocumentListDto> Documents)> lines,
        bool switchedOff)
    {
        // Only exit notices are left out. Lines that take no claims are dropped, and so are lines
        // whose SwitchedOff differs from what was asked for, so each public overload sees only its
        // own half.
        var all = lines.Where(l => l.Line.AllowsClaims && l.Line.SwitchedOff == switchedOff)
            .SelectMany(l => l.Documents.Where(d => !d.IsExitNotice)
                .Select(d => new ClaimAuthorisation(d.Id, l.Line.Id, l.Line.ServiceTypeName,
                    d.StartDate.Date, d.EndDate.Date)))
            .ToList();

        // A missing date borrows the other one, and today stands in when both are missing, so a
        // period that was never read is matched as one day, today.
        var from = (start ?? end ?? today).Date;
        var to = (end ?? start ?? today).Date;
        // A period read back to front is swapped, not refused. End 1 Mar with start 31 Mar is
        // matched as 1–31 Mar.
        if (to < from) (from, to) = (to, from);

        // Authorisations in force on the first day win outright. Overlap with the rest of the
        // period is only tried when none is in force that day, so a period that begins in one
        // authorisation and runs into the next matches the first one alone.
        var spanning = all.Where(a => a.Start <= from && from <= a.End).ToList();
        return spanning.Count > 0 ? Ordered(spanning) : Ordered(all.Where(a => a.Start <= to && from <= a.End));

        // Latest start first; two that start the same day fall back to line name, so the order
        // stays the same between runs.
        List<ClaimAuthorisation> Ordered(IEnumerable<ClaimAuthorisation> found) =>
            found.OrderByDescending(a => a.Start).ThenBy(a => a.LineName).ToList();
    }

    public static string NotThisClientNote(string clientName, string? printedNhi) =>
        string.IsNullOrEmpty(printedNhi)
            ? $"The invoice reads as for someone other than {clientName}. Match it to the right client to go on."
            : $"The name reads as {clientName}, but the invoice's NHI, {printedNhi}, is not theirs. Match it to the right client to go on.";

    /// <summary>What to say when the client holds no service authorisation taking claims, or holds them
    /// only on lines this organisation has not switched on.</summary>
    public static string NoAuthorisationNote(string? period, bool onlySwitchedOff = false) => !onlySwitchedOff
        ? $"This client holds no service authorisation taking claims "
          + (period is null ? "in force today" : $"for {period}") + ". Open their Funding tab to see what they hold."
        : "This part of Raldalio is not switched on for your organisation.";

    /// <summary>
    /// Called only when the count is above one, which is the only case that gives
    /// ChooseAuthorisation.
    /// </summary>
    public static string ChooseNote(int count) =>
        $"{count} of this client's service authorisations cover the invoice's period. Choose the one it is claimed against.";

    /// <summary>Two claims on one invoice number for one client + payee is the same claim
    /// twice.</summary>
    public static string AlreadyClaimedNote(string invoiceNumber, string payee) =>
        $"{payee} already has a claim on invoice {invoiceNumber}. The form names it; add this one only if it is a different invoice.";

    /// <summary>
    /// Two rows in the queue that are one claim, twice: the same client, payee and invoice number.
    /// The duplicate check proper lives on the server, so the queue marks the pair itself
    /// rather than leaving both to read as ready.
    /// </summary>
    public static string DuplicateInQueueNote(string invoiceNumber, string otherFile) =>
        $"Invoice {invoiceNumber} is also {otherFile}, further up this queue. Add only one of them.";

    /// <summary>What to say when who the invoice is from matched none of the client's approved payees:
    /// the form still says who is paid. A worker who may not add payees is sent
    /// to their manager.</summary>
    public static string CheckPayeeNote(string? printed, bool mayAddPayee = true) =>
        string.IsNullOrEmpty(printed)
            ? "Who the invoice is from could not be matched to one of this client's approved payees. "
              + "Pick who is paid on the form."
            : $"The invoice is from {printed}, who is none of this client's approved payees. "
              + "Pick who is paid on the form, "
              + (mayAddPayee ? "or add their payment information first." : "or ask your manager to add their payment information.");

    /// <summary>
    /// Which status a row carries, from what the matching found. One client is the only reason
    /// to go on; a second service authorisation is a choice for the worker, never made here.
    /// </summary>
    public static BulkClaimStatus Classify(int clients, int authorisations, bool payeeMatched,
        bool alreadyClaimed) =>
        clients == 0 ? BulkClaimStatus.NoClient :
        clients > 1 ? BulkClaimStatus.TwoPossiblePeople :
        authorisations == 0 ? BulkClaimStatus.NoAuthorisation :
        authorisations > 1 ? BulkClaimStatus.ChooseAuthorisation :
        alreadyClaimed ? BulkClaimStatus.AlreadyClaimed :
        payeeMatched ? BulkClaimStatus.Ready : BulkClaimStatus.CheckPayee;

    /// <summary>
    /// The duplicates of this one queue, run in the order the invoices were read in:
    /// the first of a claim is the one it continues, and the claims later in the stack name it.
    /// </summary>
    public static void MarkRepeats(IReadOnlyList<BulkClaimRow> rows)
    {
        // Holds the first row seen for each client, payee and invoice number. Later rows compare
        // against these, so a third copy names the first file and not the second.
        var first = new List<BulkClaimRow>();
        foreach (var row in rows)
        {
            // A row with no client, no payee or an empty invoice number is never a repeat, and
            // never the first of one either.
            if (row is not { ClientId: { } client, PayeeId: { } payee, InvoiceNumber: { Length: > 0 } number })
                continue;
            var prior = first.FirstOrDefault(s => s.ClientId == client && s.PayeeId == payee
                && ClaimReadReportRules.SameInvoiceNumber(s.InvoiceNumber, number));
            // Invoice numbers are compared with SameInvoiceNumber, not ==, so two that differ only
            // in how they are written still pair up.
            if (prior is null) { first.Add(row); continue; }

            // Over the statuses that say a claim is to be added — and never over Added, where the
            // invoice is already in.
            if (row.Status is BulkClaimStatus.Ready or BulkClaimStatus.CheckPayee)
            {
                // The status changes with the note, so the pair drops out of Ready and Rank moves
                // it up among the rows that still need a worker.
                row.Status = BulkClaimStatus.AlreadyClaimed;
                row.Note = DuplicateInQueueNote(number, prior.FileName);
            }
        }
    }
}
