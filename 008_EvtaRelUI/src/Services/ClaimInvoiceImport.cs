using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Services;

/// <summary>
/// The import on <c>/claim</c>, and what is said about it - the words live here
/// rather than in the component, so they can be checked. The reading itself is
/// <c>ClaimFileReading</c>; this is what is decided from it.
/// </summary>
public static class ClaimInvoiceImport
{
    /// <summary>What the box is called, once an invoice has been read.</summary>
    public const string Heading = "Start from an invoice";

    /// <summary>What the box says before anything has been read.</summary>
    public const string DropPrompt =
        "Drag a PDF of the invoice here. Raldalio reads as much as it can and fills the fields in. " +
        "Anything it fills can be edited. A Word or Excel invoice cannot be read: save it as a PDF " +
        "first, or fill the form in by hand.";

    /// <summary>What has to be pressed for an invoice the form cannot read outright.</summary>
    public const string ConfirmLabel = "Yes, it is theirs — fill the form";

    /// <summary>Said when a chosen file cannot be opened at all.</summary>
    public const string Unopenable =
        "That file could not be read. A PDF of the invoice can be; a Word or Excel file cannot.";

    /// <summary>Said when there is nothing readable in the file.</summary>
    public const string NothingRead = "Nothing could be read from that file.";

    /// <summary>Said when what was read is not an invoice at all.</summary>
    public const string NotAnInvoice = "That file does not read as an invoice, so nothing was filled from it.";

    /// <summary>Said of the fields the invoice filled in.</summary>
    public const string FilledFromNote = "read to fill this form";

    /// <summary>Said once the invoice has been reported.</summary>
    public const string Reported =
        "Reported, so the reader can be taught this invoice. When you add this claim, the values " +
        "you save are sent with it as the right answers.";

    /// <summary>Said when the invoice was not reported.</summary>
    public const string NotReported = "The invoice was not reported. ";

    // The types they actually send from a work system, named for what they are.
    private static readonly Dictionary<string, string> OfficeTypes =
        new(StringComparer.OrdinalIgnoreCase)
        {
            [".doc"]  = "application/msword",
            [".docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            [".xls"]  = "application/vnd.ms-excel",
            [".xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
            [".csv"]  = "text/csv"
        };

    /// <summary>
    /// The type to store a claim's invoice as. A picture or a PDF says what it is,
    /// so it keeps that; an office file is named here by its extension.
    /// </summary>
    public static string StoredType(string fileName)
        => OfficeTypes.TryGetValue(Path.GetExtension(fileName), out var type) ? type : ClaimFileReading.ContentType(fileName);

    /// <summary>
    /// What to say about an invoice for somebody else's client - the name, and the
    /// NHI when there is one.
    /// </summary>
    public static string WrongClientLine(ClaimInvoiceFit? fit)
        => (fit?.OtherClientNhi is { Length: > 0 } nhi
            ? fit.OtherClientName is { Length: > 0 } name
                ? $"That invoice is for NHI {nhi} ({name}), which is not this client's."
                : $"That invoice is for NHI {nhi}, which is not this client's."
            : fit?.OtherClientName is { Length: > 0 } other
                ? $"That invoice reads as for {other}, not this client."
                : "That invoice names a client this profile is not.")
           + " Nothing can be added from it. Check you have the right invoice for this client, then press Start again.";

    /// <summary>
    /// What this client is called - the legal name, the preferred name, and any other
    /// name they are known by. What an invoice is compared with.
    /// </summary>
    public static IReadOnlyList<string> ClientNames(UserDetailDto user)
    {
        var names = new List<string>();
        // Trim covers a missing first or last name, so an empty first name with a last name gives
        // just the last name. A client with neither part has no legal name in the list.
        var legal = $"{user.FirstName} {user.LastName}".Trim();
        if (legal.Length > 0) names.Add(legal);
        // The preferred name is taken together with the last name. The list can be empty, and it
        // can hold the same name twice.
        if (!string.IsNullOrWhiteSpace(user.PreferredName))
            names.Add($"{user.PreferredName} {user.LastName}".Trim());
        if (!string.IsNullOrWhiteSpace(user.AlsoKnownAs)) names.Add(user.AlsoKnownAs.Trim());
        return names;
    }

    /// <summary>
    /// Everything this client may be paid by, as the reading names payees - with
    /// the purpose, where there is one.
    /// </summary>
    public static List<ClaimPayee> Payees(IEnumerable<PaymentArrangementDto> payees)
        => payees
            .Select(p => new ClaimPayee(
                p.Name,
                p.IRDNumber,
                p.FundingPurpose == default ? null : p.PurposeDisplay))
            .ToList();

    /// <summary>
    /// Read an invoice into what happens next - the reading, then the decision.
    /// </summary>
    public static async Task<ClaimInvoiceRead> ReadAsync(
        IDocumentTextReader ocr, IReadOnlyCollection<string> ourNames, string fileName,
        byte[] bytes, UserDetailDto client, IReadOnlyList<ClaimPayee> payees, IReadOnlyList<string> purposeLabels)
    {
        var parsed = await ClaimFileReading.ReadAsync(ocr, ourNames, fileName, bytes);
        // The NHI is null when the client has no service client details.
        return Decide(fileName, parsed, ClientNames(client), client.ServiceClientDetails?.NHINumber, payees, purposeLabels);
    }

    /// <summary>
    /// The decision, split out of the read so it can be checked on its own. In order:
    /// a file that could not be opened; a file with no text; not an invoice; an
    /// invoice for another client; then one that needs an answer before it fills,
    /// or one that fills.
    /// </summary>
    public static ClaimInvoiceRead Decide(string fileName, ClaimInvoicePdf? parsed, IReadOnlyList<string> clientNames,
        string? clientNhi, IReadOnlyList<ClaimPayee> payees, IReadOnlyList<string> purposeLabels)
    {
        // Null comes back only when neither the PDF text nor the scan produced a reading. The file
        // is then kept as it is, with nothing filled.
        if (parsed is null)
            return new ClaimInvoiceRead(fileName, ClaimInvoiceStep.Unopenable, null, null, Unopenable, ClaimReadOutcome.Unopenable);

        // The reader's own rejection reason, when it gives one, is said in place of the stock
        // line. The same holds for a file that is not an invoice.
        if (!parsed.HasText)
            return new ClaimInvoiceRead(fileName, ClaimInvoiceStep.NoText, parsed, null,
                parsed.RejectionReason ?? NothingRead, ClaimReadOutcome.NeedsOcr);

        // The fit is decided only once there is text, so every step after this one carries it.
        var fit = ClaimImportFit.Decide(parsed, clientNames, clientNhi, payees, purposeLabels);

        // This is worked out for every reading, but only Ask and Fill report it. The other steps
        // report a fixed outcome.
        var outcome = ClaimReadReportRules.OutcomeOfValues(ClaimReadReportRules.FromRead(parsed));

        switch (fit.Outcome)
        {
            case ClaimFitOutcome.NotAnInvoice:
                return new ClaimInvoiceRead(fileName, ClaimInvoiceStep.NotAnInvoice, parsed, fit,
                    parsed.RejectionReason ?? NotAnInvoice, ClaimReadOutcome.NotAnInvoice);
            case ClaimFitOutcome.OtherClient:
                return new ClaimInvoiceRead(fileName, ClaimInvoiceStep.WrongClient, parsed, fit,
                    WrongClientLine(fit), ClaimReadOutcome.WrongClient);
            default:
                // Every fit other than NotAnInvoice and OtherClient ends here. When an answer is
                // needed, the fit's warnings are joined with spaces and said. Fill says nothing.
                return fit.NeedsAnswer
                    ? new ClaimInvoiceRead(fileName, ClaimInvoiceStep.Ask, parsed, fit,
                        string.Join(" ", fit.Warnings), outcome)
                    : new ClaimInvoiceRead(fileName, ClaimInvoiceStep.Fill, parsed, fit, null, outcome);
        }
    }

    /// <summary>
    /// How the file fits, when it reads as an invoice for ANOTHER client; otherwise
    /// <c>null</c>, also when it cannot be read.
    /// </summary>
    public static async Task<ClaimInvoiceFit?> AnotherClientsAsync(
        IDocumentTextReader ocr, IReadOnlyCollection<string> ourNames, string fileName, byte[] bytes,
        UserDetailDto client, IReadOnlyList<ClaimPayee> payees, IReadOnlyList<string> purposeLabels)
    {
        ClaimInvoicePdf? parsed;
        // A failed read gives null here rather than an error, the same as a file that is this
        // client's.
        try { parsed = await ClaimFileReading.ReadAsync(ocr, ourNames, fileName, bytes); }
        catch { return null; }
        // With no reading, or one with no text, there is no other client to name.
        if (parsed is null || !parsed.HasText) return null;

        var fit = ClaimImportFit.Decide(parsed, ClientNames(client), client.ServiceClientDetails?.NHINumber,
            payees, purposeLabels);
        // Every other fit gives null, including one that still needs an answer.
        return fit.Outcome == ClaimFitOutcome.OtherClient ? fit : null;
    }

    /// <summary>
    /// The same invoice number on another claim of this client's - what the server
    /// finds for the typed number, said the way the form says it.
    /// </summary>
    public static async Task<SameInvoiceFinding?> FindSameInvoiceAsync(
        IRaldalioApiClient api, int clientId, int payeeId, string? typed)
    {
        // A null, empty or whitespace-only number never reaches the server.
        var number = typed?.Trim();
        if (number is not { Length: > 0 }) return null;

        var claims = await api.FindSameInvoiceAsync(clientId, payeeId, number);
        // The finding carries the payee it was asked for and the trimmed number.
        return new SameInvoiceFinding(payeeId, number, PayeeRouteRules.SameInvoiceLine(number, claims));
    }

    /// <summary>
    /// A claim already on this service period for the same amount as invoiced, the same From date and
    /// the same invoice number - read from the period's claims as the server holds them now. Null when
    /// there is none; the finding names who raised it.
    /// </summary>
    public static async Task<SameInvoiceFinding?> FindSameInvoiceAsync(
        IRaldalioApiClient api, int documentId, decimal amount, DateTime from, string? typed)
    {
        // A null, empty or whitespace-only number never reaches the server.
        var number = typed?.Trim();
        if (number is not { Length: > 0 }) return null;

        var doc = await api.GetClaimsForDocumentAsync(documentId);
        // The amount as invoiced is the one the claim form shows: with GST unsplit the stored amount
        // already is it.
        var found = doc.SupportClaims.Concat(doc.AdministrationClaims).FirstOrDefault(c =>
            (c.GstUnsplit ? c.AmountExcludingGst : c.AmountExcludingGst + c.Gst) == amount
            && c.ClaimStartDate.Date == from.Date
            && (c.Reference ?? string.Empty).Trim() == number);
        return found is null ? null
            : new SameInvoiceFinding(found.PaymentInformationId ?? 0, number, null) { EnteredBy = found.EnteredByName };
    }

    /// <summary>
    /// One invoice read, said to Raldalio as one report - what was read, what was
    /// made of it, and what the form was filled in with.
    /// </summary>
    public static CreateClaimReadReportRequest Report(ClaimInvoiceRead read, int? clientId,
        IEnumerable<string> formLines)
        => new()
        {
            Source = ClaimReadReportSource.Claims,
            Outcome = read.ReportOutcome,
            FileName = read.FileName,
            ClientId = clientId,
            Read = read.Parsed?.IsInvoice == true ? ClaimReadReportRules.FromRead(read.Parsed) : null,
            PageText = read.Parsed is not null ? ClaimReadReportRules.PageText(read.Parsed) : null,
            FormSummary = string.Join(" ", formLines.Where(l => !string.IsNullOrWhiteSpace(l))),
            AppVersion = ClaimInvoiceParser.VersionName
        };

    /// <summary>
    /// The invoice's answers for the form: what was entered, with the client's and
    /// the payee's names as the invoice writes them where they are the same people.
    /// </summary>
    public static ClaimInvoiceValues Answers(ClaimInvoicePdf? parsed, UserDetailDto client, PaymentArrangementDto paidTo,
        string invoiceNumber, decimal amount, DateTime? from, DateTime? to, string bankOnInvoice)
    {
        // The entered values and the names from the records come first. After that the reading may
        // replace only the client's name and the payee's name.
        var values = new ClaimInvoiceValues
        {
            InvoiceNumber = invoiceNumber,
            Amount = amount,
            From = from,
            To = to,
            GstShown = parsed?.GstShown,
            PayeeName = paidTo.Name,
            PayeeGstNumber = paidTo.IRDNumber,
            ClientName = $"{client.FirstName} {client.LastName}".Trim(),
            NhiNumber = client.ServiceClientDetails?.NHINumber,
            BankAccount = bankOnInvoice
        };
        if (parsed is not null)
        {
            // The client's name is taken as the invoice spells it only when it agrees with one of
            // ClientNames. Otherwise the legal name stays.
            if (parsed.ClientName is { Length: > 0 } read &&
                ClientNames(client).Any(n => ClaimReadReportRules.NamesAgree(n, read)))
                values.ClientName = read;
            if (parsed.PayeeName is { Length: > 0 } readPayee)
            {
                // The payee's name as read is taken when it agrees with the arrangement's,
                // or when the GST number on the invoice is the payee's own.
                var nameMatched = ClaimReadReportRules.NamesAgree(readPayee, values.PayeeName);
                // GST numbers are compared only when both are present. With either one missing,
                // only an agreeing name lets the read payee name in.
                if (nameMatched || (parsed.GstNumber is not null && values.PayeeGstNumber is not null
                    && TaxNumber.Same(parsed.GstNumber, values.PayeeGstNumber)))
                    values.PayeeName = readPayee;
            }
        }
        return values;
    }
}
