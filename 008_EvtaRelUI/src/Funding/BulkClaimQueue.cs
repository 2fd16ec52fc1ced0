using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;
using Raldalio.Core.People;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Funding;

/// <summary>
/// Drop a stack of invoices, then walk it.
/// <para>
/// The form opens one invoice at a time and has no stack to page through, so the batch was its problem.
/// This reads them all up front and settles what can be settled, so each form only has to show a single
/// remaining choice - which authorisation, or that there is none. What it could not settle is left for the
/// person, plainly, from the exact cause.
/// </para>
/// <para>
/// The client lookups are cached. Every document in a batch is usually for the same few people, and the
/// pause before each form’s lookups was the whole reason this exists.
/// </para>
/// </summary>
public sealed class BulkClaimQueue
{
    private readonly IRaldalioApiClient _api;
    private readonly IServiceAuthorisationLookup _lookup;
    private readonly IDocumentTextReader _ocr;
    private readonly IReadOnlyCollection<string> _ourNames;
    private readonly bool _managesClaims;
    private readonly bool _mayAddPayee;

    /// <summary>
    /// These caches are keyed by client id and live as long as this queue. A second invoice for the
    /// same client makes no further calls, and a client whose record could not be opened stays
    /// cached as null.
    /// </summary>
    private readonly Dictionary<int, UserDetailDto?> _users = new();
    private readonly Dictionary<int, IReadOnlyList<PaymentArrangementDto>> _payees = new();
    private readonly Dictionary<int, List<(ServiceLineListDto Line, IReadOnlyList<ServiceDocumentListDto> Documents)>> _lines = new();

    public BulkClaimQueue(IRaldalioApiClient api, IServiceAuthorisationLookup lookup, IDocumentTextReader ocr,
        IReadOnlyCollection<string> ourNames, bool managesClaims, bool mayAddPayee = true)
    {
        _api = api;
        _lookup = lookup;
        _ocr = ocr;
        _ourNames = ourNames;
        _managesClaims = managesClaims;
        _mayAddPayee = mayAddPayee;
    }

    /// <summary>
    /// Read every chosen file, in the order they were chosen.
    /// <para>
    /// What could not be read is said so and left out rather than faked up - a guessed amount is the one
    /// thing a claim cannot afford to be wrong about.
    /// </para>
    /// </summary>
    public async Task<List<BulkClaimRow>> ReadAsync(IReadOnlyList<(string FileName, byte[] Bytes)> files)
    {
        List<BulkClaimRow> rows = new();

        foreach (var (name, bytes) in files)
        {
            // One bad file must not stop the batch. Its row is kept in place as NotRead, so the
            // rows stay in the same order as the files.
            try
            {
                rows.Add(await ReadOneAsync(name, bytes));
            }
            catch (Exception ex)
            {
                rows.Add(new BulkClaimRow
                {
                    FileName = name,
                    Status = BulkClaimStatus.NotRead,
                    Note = $"This file could not be matched: {ex.ToUserMessage()} Match it to a client to go on.",
                });
            }
        }

        return rows;
    }

    /// <summary>
    /// Match a row to the client the person picked for it, reading its file again.
    /// </summary>
    public async Task<BulkClaimRow> RematchAsync(BulkClaimRow row, byte[] bytes, int clientId)
    {
        // A file that cannot be read still rematches, so the person's pick gives a row with
        // nothing parsed rather than a NotRead row.
        ClaimInvoicePdf? parsed = await ReadFileAsync(row.FileName, bytes);
        // The row's stored NHI is passed on, and handPicked keeps an OtherClient verdict from
        // overruling the person's choice.
        return await ForClientAsync(row.FileName, parsed, clientId, row.Nhi, handPicked: true);
    }

    /// <summary>
    /// Read the text of one file as an invoice. A file that cannot be read at all comes back as nothing.
    /// </summary>
    private async Task<ClaimInvoicePdf?> ReadFileAsync(string name, byte[] bytes)
    {
        try
        {
            // Any failure here, including OCR, becomes null. The caller treats that the same as a
            // file with no text.
            return await ClaimFileReading.ReadAsync(_ocr, _ourNames, name, bytes);
        }
        catch
        {
            return null;
        }
    }

    private async Task<BulkClaimRow> ReadOneAsync(string name, byte[] bytes)
    {
        ClaimInvoicePdf? parsed = await ReadFileAsync(name, bytes);

        // No text left to parse at all - covered paper the reader would not take, or one it could not place.
        if (parsed is null || !parsed.HasText)
        {
            return new BulkClaimRow
            {
                FileName = name,
                Status = BulkClaimStatus.NotRead,
                Note = "Nothing could be read from this file. If it is the invoice, match it to a client and the form opens with it attached, to type by hand.",
            };
        }

        // A receipt or a letter attached with the invoices. Same rule as the one-at-a-time form - do not
        // fill fields out of it, and do not claim another client's name from it either.
        if (!parsed.IsInvoice)
        {
            return new BulkClaimRow
            {
                FileName = name,
                Status = BulkClaimStatus.NotAnInvoice,
                Note = parsed.RejectionReason ?? "That file does not read as an invoice, so nothing was filled from it.",
            };
        }

        // The NHI is normalised before lookup, so spacing or case in the print does not miss a
        // client.
        string? nhi = TaxNumber.NormaliseNhi(parsed.NhiNumber);

        // The client, settled from our own register. A match only holds when exactly one client fits, so a
        // common name another client also carries goes to the person rather than being guessed at.
        List<int> candidates = await CandidatesAsync(nhi, parsed.ClientName);

        // Zero candidates and two or more take different statuses. Only an exact count of one goes
        // on to the per-client checks.
        if (candidates.Count != 1)
        {
            return Unmatched(name, parsed, nhi, candidates.Count > 1 ? BulkClaimStatus.Ambiguous : BulkClaimStatus.UnmatchedClient,
                candidates.Count > 1
                    ? "More than one client fits what the invoice prints. Pick which one it is for."
                    : "The invoice names no client this organisation holds, by NHI or by name. Match it to a client to go on.",
                candidates);
        }

        return await ForClientAsync(name, parsed, candidates[0], nhi);
    }

    /// <summary>
    /// The clients this organisation holds which the printed NHI number and name identify.
    /// <para>
    /// Many per identifier, and a name held by two people is both - the list is asked about rather than
    /// assumed to be a verdict, so the caller can stop there. The NHI is tried first; the name only when
    /// the NHI finds nobody.
    /// </para>
    /// </summary>
    public async Task<List<int>> CandidatesAsync(string? nhi, string? printedName)
    {
        if (nhi is not null)
        {
            IReadOnlyList<AuthorisationClient> found = await _lookup.FindClientsByNhiAsync(nhi);

            if (found.Count > 0)
            {
                // One NHI can return the same client more than once, so ids are de-duplicated
                // before the count decides between matched and ambiguous.
                return found.Select(h => h.Id).Distinct().ToList();
            }
        }

        // A name of one character or less is not searched. With no NHI hit that leaves no
        // candidates, and the row becomes UnmatchedClient.
        if (printedName is { Length: > 1 } name)
        {
            // Only service clients, searched by the printed name - those on record and those whose name is
            // reserved - and kept only where the name agrees.
            PagedResult<UserListDto> similar = await _api.GetUsersAsync(
                userTypes: new[] { UserType.ServiceClient },
                search: name);

            PagedResult<UserListDto> reserved = await _api.GetUsersAsync(
                userTypes: new[] { UserType.ServiceClient },
                status: UserStatus.ReservedName,
                search: name);

            // Both searches can return the same person, so a client found in both counts once. The
            // names-agree check drops loose search hits, so a partial match does not make a row
            // ambiguous.
            return similar.Items.Concat(reserved.Items)
                .Where(h => ClaimReadReportRules.NamesAgree(h.FullName, name) || ClaimReadReportRules.NamesAgree(h.LegalName, name))
                .Select(h => h.Id)
                .Distinct()
                .ToList();
        }

        return new List<int>();
    }

    private static BulkClaimRow Unmatched(
        string name,
        ClaimInvoicePdf? parsed,
        string? nhi,
        BulkClaimStatus status,
        string note,
        List<int>? candidates = null)
        => new()
        {
            FileName = name,
            Status = status,
            Note = note,
            Nhi = nhi,
            PayeeName = parsed?.PayeeName,
            InvoiceNumber = parsed?.Reference,
            Amount = parsed?.Total,
            PeriodStart = parsed?.PeriodStart,
            PeriodEnd = parsed?.PeriodEnd,
            CandidateIds = candidates ?? new(),
        };

    /// <summary>
    /// Settle one client's row - who their payees are, what is claimable for them, and whether the invoice
    /// is someone else's before any of it is acted on.
    /// </summary>
    private async Task<BulkClaimRow> ForClientAsync(string name, ClaimInvoicePdf? parsed, int clientId, string? nhi,
        bool handPicked = false)
    {
        if (!_users.TryGetValue(clientId, out UserDetailDto? user))
        {
            // The result is cached before the null check, so a missing or hidden record is asked
            // for once per batch and then stays a miss.
            _users[clientId] = user = await _api.GetUserByIdAsync(clientId);
        }

        if (user is null)
        {
            return Unmatched(name, parsed, nhi, BulkClaimStatus.UnmatchedClient,
                "The matched client's record could not be opened. It may have been removed, or your account cannot see it.");
        }

        string clientName = user.FullName;
        string? clientNhi = user.ServiceClientDetails?.NHINumber;

        if (!_payees.TryGetValue(clientId, out IReadOnlyList<PaymentArrangementDto>? payees))
        {
            // A null answer is stored as an empty list. The client then has no claimable payees
            // and no payee index can match.
            _payees[clientId] = payees = (await _api.GetPaymentArrangementsAsync(clientId)) ?? new();
        }

        // A payee that is a provider is claimable only for someone who manages claims. Everyone
        // else sees only the other claimable payees, so a provider's invoice comes back with no
        // payee known.
        List<PaymentArrangementDto> claimable = payees
            .Where(p => p.CanBeClaimed && (_managesClaims || !p.IsProvider))
            .ToList();

        // Which payee the invoice is from, and whether it is this client's at all, is read off the invoice
        // against the client's names, NHI and claimable payees.
        int? payeeIndex = null;
        string? printedPayee = parsed?.PayeeName;

        // The fit is only read from a parsed invoice with text. A hand-picked row whose file gave
        // nothing keeps no payee, and its period is empty.
        if (parsed is not null && parsed.HasText && parsed.IsInvoice)
        {
            ClaimInvoiceFit fit = ClaimImportFit.Decide(
                parsed,
                ClaimInvoiceImport.ClientNames(user),
                clientNhi,
                ClaimInvoiceImport.Payees(claimable),
                Array.Empty<string>());

            // Not this client's at all - unless the person picked the client by hand, in which case their
            // choice stands.
            if (fit.Outcome == ClaimFitOutcome.OtherClient && !handPicked)
            {
                return Unmatched(name, parsed, nhi, BulkClaimStatus.UnmatchedClient,
                    BulkClaimRules.NotThisClientNote(clientName, fit.OtherClientNhi));
            }

            payeeIndex = fit.MatchedPayeeIndex;
            // A payee name read by the fit but not matched replaces the raw printed one, so the
            // note names what the invoice means.
            printedPayee = fit.UnmatchedPayeeName ?? printedPayee;
        }

        // MatchedPayeeIndex indexes the filtered claimable list, not the full payee list, so the
        // filter above must stay the same list that was handed to Decide.
        PaymentArrangementDto? payee = payeeIndex is { } i ? claimable[i] : null;

        // The authorisations covering the invoice's period are read off the client's service lines.
        List<(ServiceLineListDto Line, IReadOnlyList<ServiceDocumentListDto> Documents)> lines = await LinesAsync(clientId);
        // The covering count drives the status. One covering authorisation is settled on the row,
        // more than one becomes choices, and none leaves it without an authorisation.
        List<ClaimAuthorisation> covering = BulkClaimRules.Covering(parsed?.PeriodStart, parsed?.PeriodEnd, DateTime.Today, lines);

        // Asked only about a payee and an invoice number, because that is keyed against the client and
        // the payee. Failing to find out is let stand as "not yet claimed", which is the lesser mistake -
        // the person is still shown the payee, the dates and the amount before they end up entering
        // anything.
        bool alreadyClaimed = false;

        // The duplicate check needs both a matched payee and a non-empty printed reference.
        // Without either, alreadyClaimed stays false and the row is never AlreadyClaimed.
        if (payee is not null && parsed?.Reference is { Length: > 0 } printed)
        {
            try
            {
                List<ServiceClaimListDto> trail = await _api.FindSameInvoiceAsync(clientId, payee.Id, printed);
                alreadyClaimed = trail.Count > 0;
            }
            catch
            {
                // Unknown is let stand as not claimed - see above.
            }
        }

        // Matches is always 1 here, because only a single settled client reaches this point.
        BulkClaimStatus status = BulkClaimRules.Classify(
            clients: 1,
            authorisations: covering.Count,
            payeeMatched: payee is not null,
            alreadyClaimed: alreadyClaimed);

        // Note starts empty because the no-authorisation note needs row.Period, which can only be
        // read once the row exists.
        BulkClaimRow row = new()
        {
            FileName = name,
            Status = status,
            Note = string.Empty,
            ClientId = clientId,
            ClientName = clientName,
            Nhi = clientNhi ?? nhi,
            PayeeName = payee?.Name ?? printedPayee,
            PayeeId = payee?.Id,
            InvoiceNumber = parsed?.Reference,
            Amount = parsed?.Total,
            PeriodStart = parsed?.PeriodStart,
            PeriodEnd = parsed?.PeriodEnd,
            Authorisation = covering.Count == 1 ? covering[0] : null,
            Choices = covering.Count > 1 ? covering : new(),
        };

        // Every branch that does not settle the row says exactly what happens at the form.
        row.Note = status switch
        {
            BulkClaimStatus.ReadyWithoutAuthorisation => BulkClaimRules.NoAuthorisationNote(row.Period,
                BulkClaimRules.CoveringWhileOff(parsed?.PeriodStart, parsed?.PeriodEnd, DateTime.Today, lines).Count > 0),
            BulkClaimStatus.NeedsChoice                => BulkClaimRules.ChooseNote(covering.Count),
            BulkClaimStatus.AlreadyClaimed             => BulkClaimRules.AlreadyClaimedNote(row.InvoiceNumber, row.PayeeName),
            BulkClaimStatus.WaitingForMatch            => parsed is not null && parsed.HasText
                ? BulkClaimRules.CheckPayeeNote(printedPayee, _mayAddPayee)
                : "Nothing could be read from this file, so the form opens with it attached, to type by hand.",
            _                                          => "Client, service authorisation and payee all matched. Open it to check the claim and add it.",
        };

        return row;
    }

    /// <summary>
    /// The client's service lines that allow claims, each with its own documents, fetched once per client.
    /// </summary>
    private async Task<List<(ServiceLineListDto Line, IReadOnlyList<ServiceDocumentListDto> Documents)>> LinesAsync(int clientId)
    {
        if (_lines.TryGetValue(clientId, out var cached))
        {
            return cached;
        }

        List<(ServiceLineListDto, IReadOnlyList<ServiceDocumentListDto>)> lines = new();

        // A null list of lines is taken as none. Only lines that allow claims are kept, and each
        // one costs a detail call, once per client.
        foreach (ServiceLineListDto line in ((await _api.GetServiceLinesForClientAsync(clientId)) ?? new()).Where(l => l.AllowsClaims))
        {
            ServiceLineDetailDto? detail = await _api.GetServiceLineByIdAsync(line.Id);
            // A line whose detail cannot be loaded is still kept, with no documents, so its
            // authorisation can still count as covering.
            lines.Add((line, detail?.Documents ?? (IReadOnlyList<ServiceDocumentListDto>)new List<ServiceDocumentListDto>()));
        }

        // The cache is written only after every detail has loaded. A failure part way through
        // caches nothing, and the next row for the client tries again.
        return _lines[clientId] = lines;
    }
}
