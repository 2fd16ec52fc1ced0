using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Services.SaveStatus;

using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Import;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>Whether this record may record a hold against a line on its account.</summary>
    public bool CanHoldServices { get; set; }

    /// <summary>Closes the optimistic window a save has had, whatever it ended with. A no-op when nothing was in flight.</summary>
    private Task EndFailedAsync(SaveStatusHandle? status) => status is null ? Task.CompletedTask
        : FailureIsOutage && Keeping == DraftKeeping.NotKept ? status.NotKeptAsync(PillWhy ?? "it could not be written", PillCopy)
        : FailureIsOutage && FailureMayHaveLanded ? status.NotConfirmedAsync(Failure ?? string.Empty)
        : status.FailedAsync(Failure ?? string.Empty);

    /// <summary>
    /// Everything typed that nothing yet acknowledges, as plain text, one field per
    /// paragraph with its label in front.
    /// </summary>
    public string TypedText()
    {
        var lines = new List<string>();
        {
            foreach (var (field, value) in TypedFields(withNeverList: true))
                lines.Add(value.Contains('\n') ? $"{field.Label}:\n{value}" : $"{field.Label}: {value}");
        }
        // Fields are joined with a blank line between them, so a multi-line value (its label on a
        // line of its own) still reads as one paragraph.
        return string.Join("\n\n", lines);
    }

    /// <summary>
    /// Every text, area and date field holding a value that differs from what it was
    /// opened with. Fields marked never-offline are left out unless asked for.
    /// </summary>
    private IEnumerable<(EditField Field, string Value)> TypedFields(bool withNeverList = false)
    {
        // The `or` pattern binds before `&&`, so this reads as (text, area or date field) and
        // (asked for the never-offline fields, or this field is not one).
        foreach (var field in DraftFields().Where(f => f is TextField or AreaField or DateField && (withNeverList || !f.NeverOffline)))
        {
            var value = field.Raw;
            // An empty field is never held, even if it was opened with a value, so clearing a
            // field does not count as typed work here.
            if (value.Length == 0) continue;

            // Skip a field that still shows exactly what it was opened with — the person
            // never changed it. A field with no opened record at all is kept.
            if (_opened is not null && _opened.TryGetValue(field, out var was) && was.Base == value) continue;

            yield return (field, value);
        }
    }

    private void ListHeld()
    {
        if (HeldWork is null || _draftScope is null || _user is null) return;

        // With no custom description supplied, the entry is listed as plain changes under the page
        // title, and its first line is the first non-blank typed value.
        var as_ = _heldAs?.Invoke() ?? new HeldAs(HeldWorkKind.Changes, Title, null, FirstTyped());
        // Falls back to the full name when the shown name is null or empty.
        var holder = _user.ShownName() is { Length: > 0 } shown ? shown : _user.FullName;
        // The id comes from the draft scope alone, so listing again for the same scope replaces
        // the entry rather than adding a second one.
        HeldWork.Hold(new HeldWorkEntry(HeldId(_draftScope), as_.Kind, as_.What, holder, DateTime.UtcNow, as_.Detail, as_.FirstLine, false, _heldItem), _heldFor);
    }

    private string? FirstTyped() => TypedFields().Select(t => t.Value).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v));

    private void UnlistHeld()
    {
        // The held item is cleared even when there is no held-work service or scope to release
        // from.
        _heldItem = null;
        if (HeldWork is not null && _draftScope is not null)
            HeldWork.Release(HeldId(_draftScope), _heldFor);
    }

    /// <summary>
    /// The held-work entry's id, read straight off <see cref="DraftScope.CompositeKey"/>.
    /// </summary>
    private static string HeldId(DraftScope scope) => $"profile:{scope.CompositeKey}";

    private bool BuildAddHold(int lineId)
    {
        if (!CanHoldServices || _buildingFor is null) return false;
        var line = ServiceLine(lineId);
        if (line is null) return false;
        if (!ServiceHoldRules.CanPlace(line.Status, line.IsExitPending)) return false;
        // Only one active hold per line: a line that already has one is not offered another.
        if (ServiceHoldRules.Active(HoldsOn(line.Id)) is not null) return false;

        MarkAdd(true);
        Eyebrow = "Hold";
        SaveLabel = "Put on hold";
        // The preferred name is used only when it is non-empty; otherwise the first name is used.
        var who = _buildingFor.PreferredName is { Length: > 0 } p ? p : _buildingFor.FirstName;

        SetHead("Service hold",
                $"{LineLabel(line)} pauses from the date below until somebody resumes it.",
                "Nothing lifts the hold on the planned end. Resume it when the service starts again.");
        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line))));
        var from = new DateField("From", DateTime.Today, required: true);
        var until = new DateField("Planned end", null, hint: "Optional");
        Items.Add(new FieldRow(from, until));
        var why = new AreaField("Why", null, $"Kept word for word. It explains the pause on {who}'s history.", false, "Required");
        Items.Add(new FieldRow(why, null));

        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("The line", "Reads On hold from the start date"), null));
        Items.Add(new FieldRow(new LockedField("Authorised hours", "Count none on the roster while it is on hold"), null));
        Items.Add(new FieldRow(new LockedField("Claims and invoices", "Carry on as before"), null));
        Items.Add(new FieldRow(new LockedField("This person's History", "Records the hold, the reason and who placed it"), null));

        _commit = async () =>
        {
            // The start must both parse and be present. TryParse alone can succeed on a blank
            // field and give null.
            if (!from.TryParse(out var start) || start is null) return "Give the day the hold starts.";
            // The planned end may be blank, which gives null, but text that does not parse is
            // refused.
            if (!until.TryParse(out var finish)) return "The planned end does not read as a date.";
            // Dates are compared by day, so an end on the same day as the start is allowed.
            if (finish is not null && finish.Value.Date < start.Value.Date) return "The planned end is before the start.";
            // Blank is non-null when the reason is empty, so a missing reason stops the save
            // before any call is made.
            if (why.Blank is null) return "Say why the service is on hold. It explains the pause on the record, in your words.";

            try
            {
                await _apiClient.PlaceServiceLineHoldAsync(line.Id, new PlaceHoldRequest
                {
                    StartDate = start.Value.Date,
                    EndDate = finish?.Date,
                    Notes = why.Value.Trim()
                });
                // Null means success. Any other return value is the message shown to the person.
                return null;
            }
            catch (Exception ex) { return Refused(ex); }
        };
        return true;
    }

    private bool BuildResume(int lineId)
    {
        if (!CanHoldServices) return false;
        var line = ServiceLine(lineId);
        if (line is null) return false;
        var hold = ServiceHoldRules.Active(HoldsOn(line.Id));
        // Resume is offered when either a hold record is active or the line's status says On hold,
        // so a line left On hold with no hold record can still be resumed.
        if (hold is null && line.Status != ServiceLineStatus.OnHold) return false;

        Confirm("Resume", "Resume the service", false);
        SetHead("Service hold",
                hold is null ? $"{LineLabel(line)} reads On hold."
                    : $"{LineLabel(line)} has been on hold since {ServiceHoldRules.Day(hold.StartDate)}.");
        Items.Add(new FieldRow(new LockedField("Service line", LineLabel(line))));
        if (hold is null)
            Items.Add(new FieldRow(new LockedField("On hold", "No hold is recorded against this line")));
        else
        {
            var who = hold.CreatedByName;
            Items.Add(new FieldRow(new LockedField("On hold",
                who is { Length: > 0 } ? $"{ServiceHoldRules.Span(hold, DateTime.Today)} · placed by {who}" : ServiceHoldRules.Span(hold, DateTime.Today))));
            Items.Add(new FieldRow(new LockedField("Why it was held", ServiceHoldRules.Why(hold))));
        }

        var from = new DateField("Resume from", DateTime.Today, required: true,
            hint: "The first day the service runs again.");
        Items.Add(new FieldRow(from, null));

        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("The line", "Reads Current again from that day"), null));
        Items.Add(new FieldRow(new LockedField("Authorised hours", "Count on the roster again from that day"), null));
        Items.Add(new FieldRow(new LockedField("This person's History", "Records the resume and who did it"), null));

        _commit = async () =>
        {
            if (!from.TryParse(out var day) || day is null) return "Give the first day the service runs again.";
            // A resume on the same day the hold started is allowed. With no hold record there is
            // no lower bound.
            if (hold is not null && day.Value.Date < hold.StartDate.Date)
                return "The service cannot resume before the hold started.";
            try
            {
                await _apiClient.ResumeServiceLineAsync(line.Id, new ResumeServiceRequest { ResumeDate = day.Value.Date });
                return null;
            }
            catch (Exception ex) { return Refused(ex); }
        };
        return true;
    }

    /// <summary>
    /// Binds what a profile drops on an authorisation page to the service line that
    /// page is for, and to the client the import names when one was chosen.
    /// </summary>
    public void ForQueue(string? forLine, AuthorisationClient? chosen = null) =>
        _queueRow = forLine is null ? null : new QueueRow(forLine, chosen);

    /// <summary>
    /// Shows the dropped file dialogue at the top of an authorisation page, so a
    /// person can add the funded lines from the document they were given rather than
    /// keying each one by hand.
    /// </summary>
    private void AddPrefillBlock(AuthorisationForm form)
    {
        _authForm = form;
        _prefill = new PrefillBlock(_importer is not null,
            "Drag a copy of the NASC email or the service authorisation here. Raldalio reads as much as it can and fills the fields in. Anything it fills can be edited.",
            null, "Start from the service authorisation");
        _pendingRead = null;
        Items.Insert(0, _prefill);
    }

    /// <summary>
    /// Imports a dropped service authorisation into the open page. The document is
    /// attached to the form for the save to file, whether or not the read succeeded.
    /// </summary>
    public async Task ReadAuthorisationFileAsync(string fileName, byte[] bytes)
    {
        if (_prefill is null || _authForm is null || _importer is null || _user is null) return;

        _prefill.Begin(fileName);
        PageNotAdded = [];
        Changed?.Invoke();

        ServiceAuthorisationImportPreview preview;
        try
        {
            using var stream = new MemoryStream(bytes);
            preview = _queueRow?.Chosen is { } chosen
                ? await _importer.PreviewForClientAsync(stream, chosen)
                : await _importer.PreviewAsync(stream);
        }
        catch (Exception ex) when (ex is HttpRequestException or ApiException)
        {
            // The status code is taken from whichever of the two exception types was thrown. It
            // may be null, for example when no response came back.
            HttpStatusCode? code = (ex as ApiException)?.StatusCode ?? (ex as HttpRequestException)?.StatusCode;
            _prefill.Refuse(fileName, code switch
            {
                HttpStatusCode.Unauthorized =>
                    "Your session has ended, so nothing was read from the file. "
                    + "The document is fine — sign in again and try the import again.",
                HttpStatusCode.Forbidden =>
                    "Your account cannot read everything this import needs, so nothing was read "
                    + "from the file. The document is fine — this is a permission on your account. "
                    + "Ask an administrator for access to services.",
                _ =>
                    "The server could not be reached, so nothing was read from the file. "
                    + "The document is fine — the file is kept, and you can try the import again."
                    + (code is { } c && ex is not ConnectivityException ? $" ({(int)c}: {ex.Message})" : string.Empty),
            }, retryable: true);
            // The document is still good even though the read failed — keep it
            // attached so the following save does not silently drop it.
            AttachFile(fileName, DroppedFileType(fileName), bytes);
            Changed?.Invoke();
            return;
        }
        catch (Exception ex)
        {
            // Any other failure is treated as the file not being readable. The file is still
            // attached, as in the transport case.
            _prefill.Refuse(fileName,
                $"That file could not be read as a PDF. If it is a scan rather than a generated " +
                $"service authorisation, there is no text in it to read. The reader said: " +
                $"{ex.GetType().Name}: {ex.Message}", retryable: true);
            AttachFile(fileName, DroppedFileType(fileName), bytes);
            Changed?.Invoke();
            return;
        }

        // A form that picks its own line reads the file page by page.
        if (_authForm.PickLine)
        {
            await ReadPageAsync(fileName, bytes, preview);
            return;
        }

        // Without a picker the form is expected to be sitting on a line, so Line is dereferenced
        // without a check.
        var line = _authForm.Line!;
        var fit = AuthorisationImportFit.Decide(preview, _user.Id, line.ServiceTypeId);
        switch (fit.Outcome)
        {
            case ImportFitOutcome.NotUsable:
                // The transport reports problems as well as a not-authorisation read, so
                // the text leads with the problems when there are any.
                _prefill.Refuse(fileName, preview.Problems.Count > 0
                    ? string.Join(" ", preview.Problems.Concat(preview.Warnings))
                    : "That file is not a service authorisation, so nothing could be read from it.");
                Changed?.Invoke();
                return;

            case ImportFitOutcome.WrongClient:
                _prefill.Refuse(fileName, fit.OtherClientName is { Length: > 0 } other
                    ? $"That service authorisation belongs to {other}, not this client. Nothing was changed."
                    : "That service authorisation names a client this profile is not. Nothing was changed.");
                Changed?.Invoke();
                return;

            case ImportFitOutcome.WrongService:
                var others = fit.ServicesOnPage is { Count: > 0 } p ? string.Join(", ", p) : "other services";
                _prefill.Refuse(fileName,
                    $"That service authorisation covers {others}, not {line.ServiceTypeName}. Select that line and read it there.");
                Changed?.Invoke();
                return;
        }

        // The apply is kept as a closure over the bytes and the fitted line, so ConfirmImport can
        // run it later with no second read.
        if (fit.NeedsAnswer)
        {
            _pendingRead = new PendingRead(fileName, () => Apply(fileName, bytes, fit.Line!));
            _prefill.Ask(fileName, string.Join(" ", fit.Warnings));
            Changed?.Invoke();
            return;
        }

        Apply(fileName, bytes, fit.Line!);
    }

    /// <summary>
    /// Reads a whole page of the dropped authorisation and drives the one-at-a-time
    /// queue that fills the form across its pages.
    /// </summary>
    private async Task ReadPageAsync(string fileName, byte[] bytes, ServiceAuthorisationImportPreview preview)
    {
        if (_prefill is null || _user is null) return;

        if (preview.Problems.Count > 0 || !preview.Source.IsServiceAuthorisation)
        {
            _prefill.Refuse(fileName, preview.Problems.Count > 0
                ? string.Join(" ", preview.Problems.Concat(preview.Warnings))
                : "That file is not a service authorisation, so nothing could be read from it.");
            Changed?.Invoke();
            return;
        }

        // The page must be THIS client's. The same file can never resolve to this
        // client on a retry, so the refusal is not retryable.
        if (preview.ServiceClientId != _user.Id)
        {
            _prefill.Refuse(fileName,
                AuthorisationPageRules.NhiRefusal(preview.Source.Nhi,
                    _user.ServiceClientDetails?.NHINumber, preview.MatchedClientName));
            Changed?.Invoke();
            return;
        }

        // Every service on the page is judged against what is already on this
        // client's record. Each held line a page names has its documents read into
        // the per-line cache first.
        foreach (var typeId in preview.Lines.Where(l => l.ServiceTypeId is not null).Select(l => l.ServiceTypeId!.Value).Distinct())
        {
            var line = LiveLines().FirstOrDefault(l => l.ServiceTypeId == typeId);
            if (line is not null && !_lineDocuments.ContainsKey(line.Id))
                await EnsureLineDocumentsAsync(line.Id);
        }
        // Resolve judges every service on the page against the loaded lines, their documents and
        // their holds.
        var services = AuthorisationPageRules.Resolve(preview, _serviceLines, DocumentsOn, HoldsOn);

        var queue = new PageQueue(fileName, bytes, preview, services);
        // Warnings hold the whole queue back until "Import anyway". Nothing is filled in before
        // then.
        if (preview.Warnings.Count > 0)
        {
            _pendingRead = new PendingRead(fileName, () => ApplyPage(queue));
            _prefill.Ask(fileName, string.Join(" ", preview.Warnings));
            Changed?.Invoke();
            return;
        }

        ApplyPage(queue);
    }

    /// <summary>
    /// Opens the first service with something to add, or refuses when the whole page
    /// is already on record.
    /// </summary>
    private void ApplyPage(PageQueue queue)
    {
        if (_prefill is null) return;
        var first = AuthorisationPageRules.FirstToOpen(queue.Services);
        if (first is null)
        {
            // Every service on the page is already on record — there is nothing in
            // the page to add. Refused, not offered to be applied anyway.
            _prefill.Refuse(queue.FileName,
                "Every service on that page is already recorded on this record, so there is " +
                "nothing to add from it. " + string.Join(" ", queue.Services.Select(s => $"{s.Heading}: {s.OutcomeNote}")));
            // Clearing the queue means a later step cannot go on from a page that was refused.
            _pageQueue = null;
            Changed?.Invoke();
            return;
        }

        _pageQueue = queue;
        ApplyService(queue, first.Index);
    }

    /// <summary>
    /// Fills the form with one service of the dropped authorisation and shows it for
    /// confirmation, choosing the line that service names on this client or offering
    /// a new one.
    /// </summary>
    private void ApplyService(PageQueue queue, int index)
    {
        if (_prefill is null || _authForm is null || !_authForm.PickLine) return;
        // The queue remembers which service is open, so the next step can move on from it.
        queue.Index = index;
        var service = queue.Services[index];
        var page = service.Line.Source;
        var issued = queue.Preview.Source.IssuedDate;

        string? pageNote = null;
        ServiceLineListDto? existing = null;
        switch (service.Outcome)
        {
            case PageServiceOutcome.NewLine:
                if (service.ServiceTypeId is { } typeId)
                {
                    // A person who cannot manage services is never offered a new line.
                    if (!CanManageServices)
                    {
                        // The picker is cleared both ways, the shown value and the from-file
                        // value, so nothing from an earlier service is left behind.
                        _authForm.Picker.Set(null);
                        _authForm.Picker.FromFileValue = null;
                        pageNote = NewLineNotOffered(service.ServiceTypeName ?? service.Name);
                        break;
                    }
                    // A type that is not in the loaded list is built from the page itself and
                    // assumed to use funding.
                    var type = _serviceTypes!.FirstOrDefault(t => t.Id == typeId)
                        ?? new ServiceTypeDto { Id = typeId, Name = service.ServiceTypeName ?? service.Name,
                            Code = service.Code, UsesFunding = true };
                    var label = NewLineLabel(type);
                    // The option is added only once, so repeated services of the same type do not
                    // duplicate it. The type map entry is overwritten each time.
                    if (!_authForm.PickerOptions.Contains(label)) _authForm.PickerOptions.Add(label);
                    _authForm.PickerTypes[label] = type;
                    Seed(_authForm.Picker, label);
                    // An existing line of this type, if any, decides below whether the figures are
                    // funded ones.
                    existing = LineFor(type);
                    // The NASC coordinator is seeded only when the form has that field and the
                    // page names a non-empty coordinator.
                    if (_authForm.NascCoordinator is { } coordinator
                        && queue.Preview.Source.ServiceCoordinator is { Length: > 0 } adviser)
                        Seed(coordinator, adviser);
                    break;
                }
                _authForm.Picker.Set(null);
                _authForm.Picker.FromFileValue = null;
                pageNote = service.OutcomeNote;
                break;
            case PageServiceOutcome.Supersedes:
            case PageServiceOutcome.AddsTo:
                if (service.ExistingLine is { } line)
                {
                    existing = line;
                    Seed(_authForm.Picker, LineLabel(line));
                }
                else
                {
                    _authForm.Picker.Set(null);
                    _authForm.Picker.FromFileValue = null;
                    pageNote = service.OutcomeNote;
                }
                break;
            default:
                _authForm.Picker.Set(null);
                _authForm.Picker.FromFileValue = null;
                pageNote = service.OutcomeNote;
                break;
        }

        // With no existing line, the page is read as funded.
        var funded = existing?.UsesFunding ?? true;
        var outcome = AuthorisationPrefillRules.Read(page, funded, issued);
        SeedFigures(_authForm, page, issued, outcome);
        _prefill.Complete(queue.FileName, outcome);
        _prefill.DefaultsLine = Defaults(page);
        // Blank parts are left out, so the joined line never has doubled spaces or a stray note.
        _prefill.PageLine = string.Join(" ",
            new[] { AuthorisationPageRules.OneAtATimeLine(queue.Services, index), pageNote,
                AuthorisationPageRules.NotBroughtInLine(queue.Preview.Source) }
                .Where(s => !string.IsNullOrWhiteSpace(s)));

        // The file that funded the line rides with it.
        AttachFile(queue.FileName, "application/pdf", queue.Bytes, "read from the file you dropped");
        Edited();
    }

    internal static string DroppedFileType(string fileName) =>
        DroppedTypes.TryGetValue(Path.GetExtension(fileName.Trim()), out var type) ? type : "application/octet-stream";

    internal static string NewLineNotOffered(string service) =>
        $"{service} is not a service this client holds yet, and your position does not include " +
        @"adding service lines. Ask someone who manages services to add the line, then drop the " +
        "file again.";

    /// <summary>
    /// Reads whatever a profile file dialogue was handed with the reader that the
    /// open belongs to: a taxi booking, a payee invoice, a claim invoice, a new
    /// referral's return, and otherwise a service authorisation.
    /// </summary>
    public Task ReadPrefillFileAsync(string fileName, byte[] bytes)
    {
        // The first open reader wins, in this order. A service authorisation is the fallback.
        if (_taxiRead is not null) return _taxiRead(fileName, bytes);
        if (_payeeForm is not null) return ReadPayeeInvoiceAsync(fileName, bytes);
        if (_claimForm is not null) return ReadClaimInvoiceAsync(fileName, bytes);
        // This is an ordinal prefix test on the scope, and it also needs a loaded user.
        if (_scope.StartsWith("newreferral", StringComparison.Ordinal) && _user is not null)
            return OpenReturnFromFileAsync(_user, fileName, bytes);
        return ReadAuthorisationFileAsync(fileName, bytes);
    }

    /// <summary>
    /// The answer "Import anyway" gives on the prefill dialogue, named so the footer
    /// can adopt it without knowing what was read. Does nothing with no read waiting.
    /// </summary>
    public void ConfirmImport()
    {
        if (_pendingRead is not { } pending) return;
        // The pending read is cleared before it runs, so a second confirm, or one made while it
        // runs, cannot apply it twice.
        _pendingRead = null;
        pending.Apply();
    }

    /// <summary>
    /// Nothing was read and nothing was changed.
    /// </summary>
    public void DiscardImport()
    {
        if (_prefill is null) return;
        _pendingRead = null;
        // Dropping the queue as well means a discarded multi-service page cannot be resumed.
        _pageQueue = null;
        _prefill.Clear();
        Changed?.Invoke();
    }

    /// <summary>
    /// Fills the open form from a service authorisation that matched this client and
    /// whose service names the line being worked on, shows exactly what was taken,
    /// and attaches the source file.
    /// </summary>
    private void Apply(string fileName, byte[] bytes, ServiceAuthorisationImportLine read)
    {
        if (_prefill is null || _authForm is null) return;

        var page = read.Source;
        // A default (zero) received date counts as no date.
        var issued = read.Document?.ReceivedDate is { } d && d != default ? d : (DateTime?)null;

        // The existing line is the funded one only when the form is sitting on one.
        var outcome = AuthorisationPrefillRules.Read(page, _authForm.Line?.UsesFunding ?? true, issued);
        SeedFigures(_authForm, page, issued, outcome);

        // The purchase order number, offered exactly as the document states it.
        if (_authForm.PurchaseOrder is { } reference && read.Document?.PurchaseOrderNumber is { Length: > 0 } order)
            Seed(reference, order);

        _prefill.Complete(fileName, outcome);
        _prefill.DefaultsLine = Defaults(page);

        // The file that funded the line rides with it.
        AttachFile(fileName, "application/pdf", bytes, "read from the file you dropped");

        Edited();
    }

    private static void SeedFigures(AuthorisationForm form, ServiceAuthorisationLine page, DateTime? issued,
                                    PrefillOutcome outcome)
    {
        // Dates are seeded in ISO form, for example 2024-03-01, whatever the display culture.
        if (page.StartDate is { } start) Seed(form.From, start.ToString("yyyy-MM-dd"));
        if (page.ReviewDate is { } review) Seed(form.To, review.ToString("yyyy-MM-dd"));
        if (issued is { } date) Seed(form.Received, date.ToString("yyyy-MM-dd"));
        else form.Received.Set(null);

        foreach (var filled in outcome.Filled)
        {
            // Both figures come from page.Units. Which one is filled depends on the label the
            // prefill rules put in Filled. For example, 7.5 units seeds "7.5", and 7 seeds "7".
            if (filled == "Weekly hours" && form.Hours is { } hours && page.Units is { } hoursUnits)
                Seed(hours, hoursUnits.ToString("0.##"));
            if (filled == "Allocation units" && form.Units is { } units && page.Units is { } allocation)
                Seed(units, allocation.ToString("0.##"));
        }
    }

    /// <summary>
    /// States the two figures a page comes without — the effective date, taken from the
    /// start of the period, and coordination hours carried forward from the previous
    /// authorisation — each offered as a default to be changed. Null when neither applies.
    /// </summary>
    private string? Defaults(ServiceAuthorisationLine page)
    {
        if (_authForm is null) return null;

        var taken = new List<string>();
        if (page.StartDate is { } start)
        {
            // Set directly, not seeded, and always taken from the period start when there is one.
            _authForm.Effective.Set(start.ToString("yyyy-MM-dd"));
            taken.Add("Effective is the start of the period");
        }
        if (_authForm.Coordination is { } coordination)
        {
            // Carried forward from the line this one continues.
            if (_authForm.Current?.Id is { } currentId && currentId > 0
                && PreviousCoordination(currentId) is { } carried)
            {
                coordination.Set(carried.ToString("0.##"));
                taken.Add($"coordination hours carried forward from the previous service authorisation ({carried:0.##})");
            }
        }

        // Null when neither default was applied, so no line is shown.
        return taken.Count is 0 ? null : $"Not on the file — {string.Join(", ", taken)}. Change either before you add.";
    }
}
