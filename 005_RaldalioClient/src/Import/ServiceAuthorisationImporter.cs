using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Import;

/// <summary>
/// Turns a funder's service authorisation into a preview, then into the calls that
/// create the data. It does not create anything while it is only building the preview.
///
/// The preview reads the file and the database and changes nothing. Showing it to a
/// care manager and letting them correct it is the whole point of having one step.
/// </summary>
public class ServiceAuthorisationImporter
{
    private readonly IServiceAuthorisationLookup _lookup;

    public ServiceAuthorisationImporter(IServiceAuthorisationLookup lookup)
    {
        _lookup = lookup;
    }

    /// <summary>Read a service authorisation and work out how it lands in the system.</summary>
    public virtual Task<ServiceAuthorisationImportPreview> PreviewAsync(
        Stream pdf, CancellationToken cancellationToken = default)
    {
        // The read and parse run synchronously before the preview is awaited; only the database
        // lookups that follow are asynchronous.
        var parsed = ServiceAuthorisationParser.Parse(ServiceAuthorisationPdfReader.Read(pdf));
        return PreviewAsync(parsed, cancellationToken);
    }

    /// <summary>Read a service authorisation against a client the care manager has chosen.</summary>
    public virtual Task<ServiceAuthorisationImportPreview> PreviewForClientAsync(
        Stream pdf, AuthorisationClient chosen, CancellationToken cancellationToken = default)
    {
        var parsed = ServiceAuthorisationParser.Parse(ServiceAuthorisationPdfReader.Read(pdf));
        return PreviewAsync(parsed, chosen, cancellationToken);
    }

    /// <summary>
    /// Without a chosen client, the client is found by NHI. This is the path the stream overload
    /// takes.
    /// </summary>
    public Task<ServiceAuthorisationImportPreview> PreviewAsync(
        ServiceAuthorisationPdf parsed, CancellationToken cancellationToken = default)
        => PreviewAsync(parsed, null, cancellationToken);

    public async Task<ServiceAuthorisationImportPreview> PreviewAsync(
        ServiceAuthorisationPdf parsed, AuthorisationClient? chosen,
        CancellationToken cancellationToken = default)
    {
        var preview = new ServiceAuthorisationImportPreview { Source = parsed };

        // A rejected file stops here with only its reason recorded. No client is matched and no
        // line is built, so the preview carries no lines at all.
        if (!parsed.IsServiceAuthorisation)
        {
            preview.Problems.Add(parsed.RejectionReason ?? "This file is not a Service Authorisation.");
            return preview;
        }

        // The care manager may have chosen the client outright — when the NHI is not
        // in the database, or matches two clients. The NHI then plays no part in this.
        var client = chosen is null
            ? await MatchClientAsync(parsed, preview, cancellationToken)
            : CompareWithRecord(parsed, preview, chosen);

        // This check comes after the client is resolved, so even a table with no rows still
        // reports the NHI, name and date-of-birth findings.
        if (parsed.Services.Count == 0)
        {
            preview.Problems.Add("The service authorisation lists no services.");
            return preview;
        }

        var serviceTypes = await _lookup.GetServiceTypesAsync(cancellationToken);
        // With no client there are no existing lines to join. Every row is still walked so that
        // each one is reported, and MatchLine then blocks it.
        var existingLines = client is null
            ? Array.Empty<ServiceLineListDto>()
            : await _lookup.GetServiceLinesAsync(client.Id, cancellationToken);

        foreach (var service in parsed.Services)
        {
            // Every row on the page yields exactly one preview line, in page order, blocked or
            // not.
            var line = MatchLine(service, parsed.IssuedDate,
                client?.Id, serviceTypes, existingLines);

            // The funder's purchase order is the one thing on the page that identifies
            // billable work, so it is carried onto every document it generates.
            if (line.Document is { } document && !string.IsNullOrWhiteSpace(parsed.PurchaseOrderNumber))
                document.PurchaseOrderNumber = parsed.PurchaseOrderNumber.Trim();

            preview.Lines.Add(line);
        }

        return preview;
    }

    // ── The client ────────────────────────────────────────────────────────────────

    /// <summary>Find the client by NHI, and say plainly when that cannot be done.</summary>
    private async Task<AuthorisationClient?> MatchClientAsync(
        ServiceAuthorisationPdf parsed, ServiceAuthorisationImportPreview preview,
        CancellationToken cancellationToken)
    {
        // An empty or whitespace NHI cannot be looked up, so it is reported here rather than sent
        // to the lookup.
        if (string.IsNullOrWhiteSpace(parsed.Nhi))
        {
            preview.Problems.Add("No NHI on the service authorisation, so the client cannot be identified.");
            return null;
        }

        var matched = await _lookup.FindClientsByNhiAsync(parsed.Nhi, cancellationToken);
        // These three outcomes are the reason PreviewForClientAsync exists: the care manager
        // chooses the client instead.
        if (matched.Count == 0)
        {
            preview.Problems.Add($"No client holds NHI {parsed.Nhi}.");
            return null;
        }

        if (matched.Count > 1)
        {
            // The same NHI on two client records is the duplicate problem showing itself.
            // Choosing one would file the authorisation against the wrong record, so the
            // import stops until the duplicate is resolved.
            preview.Problems.Add(
                $"{matched.Count} clients hold NHI {parsed.Nhi} — resolve the duplicate before importing.");
            return null;
        }

        return CompareWithRecord(parsed, preview, matched[0]);
    }

    /// <summary>
    /// Record who the page says this is, then compare it with who the NHI says it is.
    ///
    /// The page never overwrites the record; disagreements are reported on the preview.
    /// </summary>
    private static AuthorisationClient CompareWithRecord(
        ServiceAuthorisationPdf parsed, ServiceAuthorisationImportPreview preview,
        AuthorisationClient client)
    {
        // The id and name are set before any comparison, so a mismatch still leaves the client
        // matched. The warnings only flag it.
        preview.ServiceClientId = client.Id;
        preview.MatchedClientName = client.DisplayName;

        // The page may carry a name the record has never held — the one risk worth
        // the comparison. The order of the words never mattered, so neither does it here.
        if (!string.IsNullOrWhiteSpace(parsed.ClientName))
        {
            var onPage = Normalise(parsed.ClientName);
            var known = client.KnownNames.Select(Normalise).ToList();

            // The names match as whole word sets. "SMITH, JOHN" equals "John Smith", but "John A
            // Smith" does not, because the extra word breaks equality.
            preview.ClientNameMismatch = !known.Any(k => k.SetEquals(onPage));
            // The legal name is the one the page uses when the record holds a
            // preferred name as well — so the care manager can verify the match.
            preview.MatchedName = preview.ClientNameMismatch
                ? null
                : client.LegalName is { } legal
                    && !Normalise(legal).SetEquals(Normalise(client.DisplayName))
                    && Normalise(legal).SetEquals(onPage)
                    ? legal
                    : null;

            if (preview.ClientNameMismatch)
            {
                preview.Warnings.Add(
                    $"The name on the service authorisation does not match the client holding that NHI " +
                    $"(page: \"{parsed.ClientName}\", record: {NamesOnRecord(client)}).");
            }
        }

        // Both dates must be present, and an unset record date is treated as unknown rather than
        // as a disagreement.
        if (parsed.DateOfBirth is { } pageDob && client.DateOfBirth is { } recordDob
                                              && recordDob != default)
        {
            // An NHI always identifies a date of birth, so a disagreement is never the
            // same person — this is the one case the comparison is a real error.
            preview.DateOfBirthMismatch = pageDob.Date != recordDob.Date;
            if (preview.DateOfBirthMismatch)
            {
                preview.Problems.Add(
                    "The date of birth on the service authorisation does not match the client record.");
            }
        }

        return client;
    }

    private static string NamesOnRecord(AuthorisationClient client) =>
        client.LegalName is { } legal && !Normalise(legal).SetEquals(Normalise(client.DisplayName))
            ? $"\"{client.DisplayName}\", legally \"{legal}\""
            : $"\"{client.DisplayName}\"";

    /// <summary>
    /// The name as a set of upper-case words, so neither the order of the words, their
    /// case nor stray commas and full stops make two spellings of one name differ.
    /// A hyphenated name stays one word.
    /// </summary>
    private static HashSet<string> Normalise(string name) =>
        name.Split(new[] { ' ', ',', '.' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(p => p.ToUpperInvariant()).ToHashSet();

    // ── Each service on the page ──────────────────────────────────────────────────

    private static ServiceAuthorisationImportLine MatchLine(
        ServiceAuthorisationLine service,
        DateTime? issuedDate,
        int? serviceClientId,
        IReadOnlyList<AuthorisationServiceType> serviceTypes,
        IReadOnlyList<ServiceLineListDto> existingLines)
    {
        var result = new ServiceAuthorisationImportLine { Source = service };

        // The code lookup is case-insensitive. The parser already upper-cases the code, so a
        // mixed-case code in the table also matches.
        var serviceType = string.IsNullOrWhiteSpace(service.ServiceId)
            ? null
            : serviceTypes.FirstOrDefault(t =>
                string.Equals(t.Code, service.ServiceId, StringComparison.OrdinalIgnoreCase));

        // The checks run in order: service type, then dates, then client. Only the first failure
        // is noted, even when a row fails several.
        if (serviceType is null)
        {
            result.Action = ImportLineAction.Blocked;
            result.Note =
                $"No service type has the code \"{service.ServiceId}\".";
            return result;
        }

        result.ServiceTypeId = serviceType.Id;
        result.ServiceTypeName = serviceType.Name;

        if (service.StartDate is null || service.ReviewDate is null)
        {
            result.Action = ImportLineAction.Blocked;
            result.Note = "The service authorisation period could not be read from this row.";
            return result;
        }

        if (serviceClientId is null)
        {
            result.Action = ImportLineAction.Blocked;
            result.Note = "The client is unresolved, so this row cannot be placed.";
            return result;
        }

        // A client holds one line per service type. A finished line takes no new
        // documents, so it stands aside rather than owning the service.
        var existing = existingLines.FirstOrDefault(l =>
            l.ServiceTypeId == serviceType.Id && l.Status != ServiceLineStatus.Finished);

        if (existing is not null)
        {
            result.ExistingServiceLineId = existing.Id;
            result.ExistingStatus = existing.Status;
            // The service type and date policies the line was created with stand —
            // the importer adds to the line, it never rewrites it.
            result.MondayizeStartDate = existing.MondayizeStartDate;
            result.SundayizeEndDate = existing.SundayizeEndDate;
            result.SupersedeOnReissue = existing.SupersedeOnReissue;
            result.Action = ImportLineAction.AddDocumentToExistingLine;
            result.Note = $"Adds this service authorisation to the client's {serviceType.Name} line.";
        }
        else
        {
            result.Action = ImportLineAction.CreateLineAndDocument;
            result.Note = $"Creates a {serviceType.Name} line and this service authorisation against it.";
        }

        var document = new CreateServiceDocumentRequest
        {
            ServiceLineId = existing?.Id ?? 0,

            // A service authorisation is always the funder's word for the service.
            DocumentType = ServiceDocumentType.ServiceAuthorisation,

            // The dates the funder published, left as published.
            StartDate = service.StartDate.Value,
            EndDate = service.ReviewDate.Value,

            // The receipt date is the issue date on the page.
            ReceivedDate = issuedDate ?? default,

            Notes = BuildNote(service),
        };

        switch (Kind(service.Frequency))
        {
            case UnitKind.WeeklyHours:
                // Missing units become 0 rather than leaving the field unset.
                document.WeeklyHours = service.Units ?? 0m;
                break;

            case UnitKind.AnnualAllocation:
                // Units are converted to dollars by AllocationUnits. BuildNote describes this as
                // ten dollars a unit, so 300 units would read as $3,000.
                document.AnnualAllocation = AllocationUnits.ToDollars(service.Units ?? 0);
                break;

            default:
                // When the unit kind is unknown but there are no units, nothing is added to the
                // note and no amount is set.
                if (service.Units is not null)
                {
                    // Said plainly rather than guessed at: the value is for the care
                    // manager to enter.
                    result.Note += $" Units are \"{service.Frequency}\" — enter the value by hand, " +
                                   $"it is neither weekly hours nor an annual allocation.";
                }
                break;
        }

        result.Document = document;
        return result;
    }

    // ── Units ─────────────────────────────────────────────────────────────────────

    /// <summary>How a funder states what a service is worth, in their own words.</summary>
    private enum UnitKind { Unknown, WeeklyHours, AnnualAllocation }

    /// <summary>
    /// Match the way a funder words a unit — "Weekly Hour", "Weekly Hours", "Allocated",
    /// "Allocated Annually" — and say no for anything that is neither.
    /// </summary>
    private static UnitKind Kind(string? frequency)
    {
        var f = frequency?.Trim();
        if (string.IsNullOrEmpty(f)) return UnitKind.Unknown;

        // Only the prefix is tested. "Weekly Hour" and "Weekly Hours" both match, and so would any
        // other word that starts with "Weekly".
        if (f.StartsWith("Weekly", StringComparison.OrdinalIgnoreCase))
            return UnitKind.WeeklyHours;

        if (f.StartsWith("Allocated", StringComparison.OrdinalIgnoreCase))
            return UnitKind.AnnualAllocation;

        return UnitKind.Unknown;
    }

    private static string BuildNote(ServiceAuthorisationLine service)
    {
        var parts = new List<string> { "Imported from the funder's Service Authorisation." };

        if (!string.IsNullOrWhiteSpace(service.Description))
            parts.Add($"Service: {service.Description}.");

        // The units and frequency are echoed as printed, whatever kind they turn out to be. This
        // keeps an unrecognised unit visible on the document.
        if (service.Units is not null)
            parts.Add($"Units: {service.Units} {service.Frequency}.");

        if (service.Units is { } units)
        {
            if (Kind(service.Frequency) == UnitKind.AnnualAllocation)
                parts.Add($"Annual allocation: {AllocationUnits.ToDollars(units):C0} " +
                          $"({10m:C0} a unit).");
        }

        return string.Join(" ", parts);
    }
}
