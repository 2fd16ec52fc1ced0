using System.Globalization;
using System.Net;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile;

/// <summary>
/// State behind the service-authorisation PDF import. It reads the file, checks
/// that it belongs to the client, and resolves the services on each page. It
/// then adds them as service lines, each with the file attached.
/// </summary>
public sealed partial class ServicesImportState(IRaldalioApiClient api, ServiceAuthorisationImporter? importer)
{
    private readonly IRaldalioApiClient _api = api;
    private readonly ServiceAuthorisationImporter? _importer = importer;
    private byte[] _bytes = [];
    private ServiceAuthorisationImportPreview? _preview;

    public bool CanRead => _importer != null;

    public ServicesImportState.Phase Current { get; private set; } = Phase.Drop;
    public string? FileName { get; private set; }
    public string? Refusal { get; private set; }
    public string? Summary { get; private set; }
    public string? NotInFile { get; private set; }
    public string? NotBroughtIn { get; private set; }
    public string? Failure { get; private set; }

    /// <summary>Every service the file asks for, one per page row.</summary>
    public IReadOnlyList<PageService> Services { get; private set; } = Array.Empty<PageService>();
    public IReadOnlyList<ServiceTypeDto> Types { get; private set; } = Array.Empty<ServiceTypeDto>();
    public IReadOnlyList<NascOptionDto> Nascs { get; private set; } = Array.Empty<NascOptionDto>();
    public int? NascId { get; private set; }
    public DateTime? ReferralDate { get; private set; }
    /// <summary>What the user has typed into the referral box, valid or not, so a bad date says so.</summary>
    public string ReferralText { get; private set; } = string.Empty;
    /// <summary>
    /// True while the box has text in it that is not a date — false when it is
    /// empty, because an empty box is not wrong, it is just not yet asked of.
    /// </summary>
    public bool ReferralBad => ReferralText.Length > 0 && ReferralDate == null;
    public string? Coordinator => _preview?.Source.ServiceCoordinator;
    public string AddLabel => AuthorisationPageRules.AddLabel(Services);
    public string FootNote
    {
        get
        {
            var lines = Services.Count(s => s.Outcome == PageServiceOutcome.NewLine);
            var basis = AuthorisationPageRules.FootNote(Services);
            // The extra note only appears past two new lines. For example, three pages resolved as
            // New give "brings the record to 3 live service lines".
            return lines <= 2
                ? basis
                : $"This Add brings the record to {lines} live service lines — more than the primary and secondary a client usually carries. {basis}";
        }
    }
    public bool AnyReady => Services.Any(s => s.IsReady);
    /// <summary>A read file with a service ready, and the NASC and referral date the page lacks given.</summary>
    public bool CanAdd => Current == Phase.Read && AnyReady && NascId != null && ReferralDate != null;
    /// <summary>
    /// Null means nothing to block, either because the modal is not showing a read file or because
    /// no service is ready. Otherwise the text names whichever of NASC and referral date is still
    /// missing.
    /// </summary>
    public string? AddBlocker => Current != Phase.Read || !AnyReady
        || NascId != null && ReferralDate != null
            ? null
            : NascId == null && ReferralDate == null
                ? "Pick the NASC that issued this service authorisation and give the referral date — neither is printed on the page."
                : NascId == null
                    ? "Pick the NASC that issued this service authorisation — it is not printed on the page."
                    : "Give the referral date — it is not printed on the page.";

    /// <summary>Raised when anything behind a modal the user can look away from moves.</summary>
    public event Action? Changed;

    /// <summary>
    /// A type without a code shows just its name. Otherwise the code follows a middle dot, as "Name
    /// · Code".
    /// </summary>
    public static string TypeLabel(ServiceTypeDto type) =>
        string.IsNullOrEmpty(type.Code) ? type.Name : $"{type.Name} · {type.Code}";

    /// <summary>
    /// What the import shows for one service: the file's own figures where the
    /// page has them, and an honest "nothing" where the page was blank.
    /// </summary>
    public IReadOnlyList<PageField> FieldsOf(PageService service)
    {
        var page = service.Line.Source;
        var received = _preview?.Source.IssuedDate;
        // Funding is judged from the picked type. A page with no type, or a type missing from the
        // loaded list, counts as unfunded.
        var funding = service.ServiceTypeId is int id && Types.FirstOrDefault(t => t.Id == id) is { UsesFunding: true };
        var fields = new List<PageField>
        {
            new("Period", AuthorisationPageRules.Period(page.StartDate, page.ReviewDate), "From the file", "file"),
            new(
                "Received",
                received is DateTime r ? AuthorisationPageRules.Long(r) : "—",
                received is null
                    ? "Not in the file. Required — supply it after Add, on the service authorisation."
                    : _preview?.Source.PurchaseOrderNumber is { Length: > 0 } po
                        ? $"From the file — the date beside purchase order {po}"
                        : "From the file",
                received is null ? "muted" : "file"),
        };
        if (AuthorisationPageRules.AnnualAllocationOf(page) is { } annual)
        {
            fields.Add(new(
                "Annual allocation",
                $"{annual:C0} / yr",
                $"From the file — {page.Units:N0} units allocated, {10m:C0} a unit",
                "file"));
        }
        else if (AuthorisationPageRules.WeeklyHoursOf(page) is { } hours)
        {
            // The same figure is shown twice at different precision: 7.5 reads "7.5 hrs / wk" in
            // the value and "7.50 units" in the tag.
            fields.Add(new("Weekly hours", $"{hours:0.##} hrs / wk", $"From the file — {hours:0.00} units, {page.Frequency.Trim().ToLowerInvariant()}", "file"));
        }
        else if (page.Units is decimal units)
        {
            // The page carried a figure that is neither weekly hours nor an
            // allocation; it is shown as written rather than guessed at.
            fields.Add(new(
                "Units",
                $"{units:0.##} {page.Frequency}".Trim(),
                "From the file — neither weekly hours nor an allocation; enter the figure by hand after Add",
                "muted"));
        }
        bool fundingUnknown = funding;
        // The blank allocation row is only added when the allocation branch above did not already
        // add one, so a funded page never shows two allocation rows.
        if (fundingUnknown && AuthorisationPageRules.AnnualAllocationOf(page) == null)
        {
            // A funded type, and the page left the allocation blank: shown as
            // empty, not zero.
            fields.Add(new("Annual allocation", "—", "Not in the file. Empty, not zero.", "muted"));
        }
        fields.Add(new(
            "NASC coordinator",
            Coordinator is { Length: > 0 } nasc ? nasc : "—",
            Coordinator is { Length: > 0 } ? "From the file" : "Not in the file",
            Coordinator is { Length: > 0 } ? "file" : "muted"));
        return fields;
    }

    public void Clear()
    {
        Current = Phase.Drop;
        // Clear resets the file and the user's choices. The loaded Types and Nascs lists are kept.
        FileName = Refusal = Summary = NotInFile = NotBroughtIn = Failure = null;
        _bytes = [];
        _preview = null;
        Services = Array.Empty<PageService>();
        NascId = null;
        ReferralDate = null;
        ReferralText = string.Empty;
        Changed?.Invoke();
    }

    public async Task ReadAsync(int clientId, string? recordNhi, string? clientName, string? fileName, byte[] bytes)
    {
        // Without an importer the call does nothing: the phase stays where it was and no refusal
        // is raised. CanRead lets the UI hide the drop zone instead.
        if (_importer == null) return;
        Current = Phase.Reading;
        FileName = fileName;
        Failure = null;
        Changed?.Invoke();

        ServiceAuthorisationImportPreview preview;
        try
        {
            using var stream = new MemoryStream(bytes);
            preview = await _importer.PreviewAsync(stream);

            // These run after the preview, so a file the reader cannot open never costs a server
            // round trip.
            var typesTask = Types.Count == 0 ? _api.GetServiceLineTypesAsync(includeInactive: false) : null;
            var nascsTask = Nascs.Count == 0 ? _api.GetServiceLineNascsAsync() : null;
            // Only the lookups that are actually missing are awaited. Types and NASCs fetched once
            // are reused on every later read, and Clear keeps them too.
            await Task.WhenAll([.. new Task?[] { typesTask, nascsTask }.OfType<Task>()]);
            if (typesTask is not null)
            {
                Types = await typesTask ?? [];
            }
            if (nascsTask is not null)
            {
                Nascs = await nascsTask ?? [];
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or ApiException)
        {
            // A refused or ended session is not a corrupt file; say which it was.
            var status = (ex as ApiException)?.StatusCode ?? (ex as HttpRequestException)?.StatusCode;
            // Only 401 and 403 get their own wording. Any other HTTP status falls to the generic
            // message, which adds the code and the exception message unless it is a
            // ConnectivityException.
            var reason = status switch
            {
                HttpStatusCode.Unauthorized =>
                    "Your session has ended, so nothing was read from the file. The document is fine — sign in again and try again.",
                HttpStatusCode.Forbidden =>
                    "Your account cannot read everything this import needs, so nothing was read from the file. The document is fine — this is a permission on your account. Ask an administrator for access to services.",
                _ =>
                    "The server could not be reached, so nothing was read from the file. The document is fine — try again."
                        + (status is { } code && ex is not ConnectivityException ? $" ({(int)code}: {ex.Message})" : string.Empty),
            };
            Refuse(reason);
            return;
        }
        catch (Exception ex)
        {
            Refuse("That file could not be read as a PDF. If it is a scan rather than a generated service authorisation, there is no text in it to read. The reader said: " + ex.GetType().Name + ": " + ex.Message);
            return;
        }

        // Reader problems take precedence over the "not a Service Authorisation" message. Any
        // warnings are appended to the problems so the user sees everything the reader reported.
        if (preview.Problems.Count > 0 || !preview.Source.IsServiceAuthorisation)
        {
            Refuse(preview.Problems.Count > 0
                ? string.Join(' ', preview.Problems.Concat(preview.Warnings))
                : "That file is not a Service Authorisation, so nothing could be read from it.");
            return;
        }
        // The file must name the client whose record is open, or nothing from it is kept. The
        // refusal text is built from the NHI on the file, the record's NHI and the matched name.
        if (preview.ServiceClientId != clientId)
        {
            Refuse(AuthorisationPageRules.NhiRefusal(preview.Source.Nhi, recordNhi, preview.MatchedClientName));
            return;
        }

        // Bytes and preview are only kept once every check has passed. The upload in AddAsync
        // sends exactly these bytes.
        _bytes = bytes;
        _preview = preview;
        // Resolve gets no existing lines here, so every page is worked out against an empty
        // record.
        Services = AuthorisationPageRules.Resolve(preview, [], _ => [], null);
        Summary = AuthorisationPageRules.FileSummary(preview.Source, clientName, Services.Count)
            + (preview.Warnings.Count > 0 ? " " + string.Join(' ', preview.Warnings) : string.Empty);
        NotInFile = AuthorisationPageRules.NotInFileLine(Services.Any(s =>
            s.ServiceTypeId is int id && Types.FirstOrDefault(t => t.Id == id)?.UsesFunding is true));
        NotBroughtIn = AuthorisationPageRules.NotBroughtInLine(preview.Source);
        Current = Phase.Read;
        Changed?.Invoke();
    }

    public void SetReferral(string? text)
    {
        // Whitespace is trimmed first, so a box holding only spaces counts as empty rather than
        // bad.
        ReferralText = text?.Trim() ?? string.Empty;
        // Only the exact yyyy-MM-dd form under the invariant culture counts. A single-digit month
        // or day, or a time, leaves ReferralDate null, and ReferralBad then reports it.
        ReferralDate = DateTime.TryParseExact(ReferralText, "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var date) ? date : null;
        Changed?.Invoke();
    }

    /// <summary>
    /// The file did not pass the import's own test — not a service authorisation,
    /// or too large — and the modal should say so rather than stay on Read.
    /// </summary>
    public void RefuseFile(string fileName, string reason)
    {
        FileName = fileName;
        Refuse(reason);
    }

    private void Refuse(string reason)
    {
        Current = Phase.Refused;
        Refusal = reason;
        // A refusal drops the kept bytes and preview, so an Add can never attach a file that
        // failed its checks.
        _bytes = [];
        _preview = null;
        Services = Array.Empty<PageService>();
        Changed?.Invoke();
    }

    public void PickType(PageService service, int? typeId)
    {
        var type = typeId is int id ? Types.FirstOrDefault(t => t.Id == id) : null;
        if (type is not null)
        {
            AuthorisationPageRules.PickType(service, type, [], _ => [], null);
        }
        else
        {
            // Clearing the type blocks the row rather than leaving the old pick in place, so it
            // drops out of the Add.
            service.ServiceTypeId = null;
            service.ServiceTypeName = null;
            service.Outcome = PageServiceOutcome.LeftOut;
            service.OutcomeNote =
                $"No service type in your organisation carries the code {service.Code}, so no line can be created for it yet. Pick the type it belongs to, or add the code to a service type in Admin → Reference data and read the file again.";
        }
        // The not-in-file line depends on whether any picked type uses funding, so it is rebuilt
        // after every pick.
        NotInFile = AuthorisationPageRules.NotInFileLine(Services.Any(s =>
            s.ServiceTypeId is int sid && Types.FirstOrDefault(t => t.Id == sid)?.UsesFunding is true));
        Changed?.Invoke();
    }

    public void PickNasc(int? nascId)
    {
        NascId = nascId;
        Changed?.Invoke();
    }

    public async Task<bool> AddAsync(int clientId)
    {
        // Every precondition is checked again here rather than trusted from the UI. A NASC and a
        // referral date must both be chosen, because every line created below needs them.
        if (!CanAdd || _preview is not { } preview || NascId is not { } nascId || ReferralDate is not { } referred)
        {
            return false;
        }

        Current = Phase.Adding;
        Failure = null;
        Changed?.Invoke();
        var written = new List<string>();
        var createdByType = new Dictionary<int, int>();
        var issued = preview.Source.IssuedDate;
        // Only ready services are written. Blocked ones, such as a code with no matching type, are
        // skipped without a message.
        foreach (var service in Services.Where(s => s.IsReady))
        {
            var page = service.Line.Source;
            // IsReady is taken to mean a type has been picked; the non-null assertion relies on
            // that.
            var typeId = service.ServiceTypeId!.Value;
            try
            {
                var lineCreatedNow = false;
                int lineId;
                // A page matched to a line already on the record reuses it. No new line is
                // created, so no NASC or referral is written for it.
                if (service.Outcome == PageServiceOutcome.AddsTo && service.ExistingLine is { } existing)
                {
                    lineId = existing.Id;
                }
                else if (createdByType.TryGetValue(typeId, out var shared))
                {
                    lineId = shared;
                }
                else
                {
                    lineId = await _api.CreateServiceLineAsync(new CreateServiceLineRequest
                    {
                        ServiceClientId = clientId,
                        ServiceTypeId = typeId,
                        NascId = nascId,
                        NascCoordinator = Coordinator,
                        ReferralDate = referred,
                    });
                    // Recorded so later pages of this type in the same Add reuse the line.
                    createdByType[typeId] = lineId;
                    lineCreatedNow = true;
                }

                // Where the page brought no document of its own, one is shaped from
                // the page's dates; the effective date and purchase order are filled
                // from the file where the document left them blank.
                var document = service.Line.Document ?? new CreateServiceDocumentRequest
                {
                    DocumentType = ServiceDocumentType.ServiceAuthorisation,
                    StartDate = page.StartDate ?? default,
                    EndDate = page.ReviewDate ?? default,
                    ReceivedDate = issued ?? default,
                };
                document.ServiceLineId = lineId;
                document.EffectiveDate ??= page.StartDate;
                // ??= keeps any value the page's own document carried. The file-level purchase
                // order is trimmed and only fills a gap.
                document.PurchaseOrderNumber ??= preview.Source.PurchaseOrderNumber?.Trim();
                int documentId;
                try
                {
                    documentId = await _api.CreateServiceDocumentAsync(document);
                }
                catch (Exception) when (lineCreatedNow)
                {
                    // A line created in this pass has nothing on it yet, so it is taken off again
                    // before the failure is reported.
                    try
                    {
                        using (Continuation.Begin())
                        {
                            await _api.DeleteServiceLineAsync(lineId);
                            createdByType.Remove(typeId);
                        }
                    }
                    catch (Exception)
                    {
                        // The original failure is the one reported below.
                    }
                    throw;
                }
                try
                {
                    using (Continuation.Begin())
                    {
                        await _api.UploadDocumentAsync(
                            "ServiceDocument",
                            documentId.ToString(),
                            "ServiceAuthorisation",
                            FileName ?? "Service authorisation.pdf",
                            "application/pdf",
                            _bytes);
                    }
                }
                catch (Exception attachEx)
                {
                    // Passing 0 when the line already existed, or was created earlier in this Add
                    // for another page of the same type, keeps the roll back from deleting a line
                    // that other documents may hang off. Only a line created in this pass is
                    // removed.
                    Failure = await RollBackAsync(service, documentId, lineCreatedNow ? lineId : 0,
                        typeId, createdByType, written, attachEx);
                    Current = Phase.Read;
                    Changed?.Invoke();
                    // The Add stops at the first failed attachment. Later ready services are left
                    // unwritten, and the state returns to Read so the user can try again.
                    return false;
                }
                written.Add(service.Heading);
            }
            catch (Exception ex)
            {
                // Services added earlier in the loop are kept, not undone. The message names them,
                // so the user knows what is already on the record before trying again.
                Failure = (written.Count == 0 ? "Nothing was added. " : "Added " + string.Join(", ", written) + ". ")
                    + $"{service.Heading} could not be added: {ex.ToUserMessage()}"
                    + (written.Count > 0 ? " Reload the profile to see what landed, and add the rest from the line." : string.Empty);
                Current = Phase.Read;
                Changed?.Invoke();
                return false;
            }
        }

        Current = Phase.Read;
        Changed?.Invoke();
        return true;
    }

    // Undoes what an Add wrote when its file could not be attached: the service
    // authorisation, and the line too where this Add created it. Where removing
    // fails, say so rather than claim a clean roll back.
    private async Task<string> RollBackAsync(
        PageService service,
        int documentId,
        int createdLineId,
        int typeId,
        Dictionary<int, int> createdByType,
        List<string> written,
        Exception attachEx)
    {
        var landed = written.Count == 0 ? "Nothing was added. " : "Added " + string.Join(", ", written) + ". ";
        try
        {
            using (Continuation.Begin())
            {
                // The document goes first, because it hangs off the line. A line is only deleted
                // once nothing this Add wrote still points at it.
                await _api.DeleteServiceDocumentAsync(documentId);
                if (createdLineId > 0)
                {
                    await _api.DeleteServiceLineAsync(createdLineId);
                    createdByType.Remove(typeId); // Rebuilt on a retry, not left pointing at a deleted row.
                }
            }
        }
        catch (Exception delEx)
        {
            return landed + $"{service.Heading} was added, but its file could not be attached ("
                + attachEx.ToUserMessage() + ") — and the service authorisation could not be removed again, so it is on the line without its paperwork. Removing it failed with: "
                + delEx.ToUserMessage() + " Reload the profile, then take that service authorisation off the line by hand before adding it again.";
        }
        return landed + $"{service.Heading} was not added: its file could not be attached, so nothing was kept for it. "
            + attachEx.ToUserMessage()
            + (written.Count > 0 ? " Reload the profile to see what landed, and add the rest from the line." : string.Empty);
    }

    /// <summary>One labelled value shown for a page service, and what the file said it is from.</summary>
    public sealed record PageField(string Label, string Value, string Tag, string TagTone);
    public enum Phase { Drop, Reading, Read, Refused, Adding }
}
