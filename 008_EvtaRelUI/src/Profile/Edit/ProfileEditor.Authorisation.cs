using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>
    /// The documents of one loaded line, and its holds where they are given. Holds already known stay when none are.
    /// </summary>
    public void SetServiceDocuments(int lineId,
        System.Collections.Generic.IReadOnlyList<ServiceDocumentListDto> documents,
        System.Collections.Generic.IReadOnlyList<ServiceLineHoldDto>? holds = null)
    {
        // Documents are replaced whole on every call, so a reload never keeps a row the server has
        // since dropped.
        _lineDocuments[lineId] = documents;
        // A null list of holds leaves the line's known holds as they were. An empty list replaces
        // them, so that line then has none.
        if (holds is not null)
            _lineHolds[lineId] = holds;
    }

    /// <summary>
    /// Drops every line's documents and holds the page was given.
    /// </summary>
    public void ForgetServiceDocuments()
    {
        _lineDocuments.Clear();
        _lineHolds.Clear();
    }

    /// <summary>
    /// A line the page was never given reads as having no documents, so the continuity check sees
    /// nothing to clash with rather than failing.
    /// </summary>
    private System.Collections.Generic.IReadOnlyList<ServiceDocumentListDto> DocumentsOn(int lineId) =>
        _lineDocuments.TryGetValue(lineId, out var documents) ? documents : [];

    private System.Collections.Generic.IReadOnlyList<ServiceLineHoldDto> HoldsOn(int lineId) =>
        _lineHolds.TryGetValue(lineId, out var holds) ? holds : [];

    /// <summary>
    /// The continuity problems the period as typed would leave on the line, with the given document left out.
    /// Nothing until both dates read and the period runs forwards.
    /// </summary>
    private System.Collections.Generic.IReadOnlyList<ContinuityProblem> Continuity(
        int lineId, DateField from, DateField to, int? ignoreDocumentId = null)
    {
        // A date that cannot be read, or is blank, yields no problems here. The save itself still
        // refuses the missing date.
        if (!from.TryParse(out var start) || start is null)
            return [];
        // A backwards period gives no continuity problems. The save refuses it on its own terms.
        if (!to.TryParse(out var end) || end is null || end < start)
            return [];
        return AuthorisationContinuity.Check(start.Value, end.Value, DocumentsOn(lineId),
            HoldsOn(lineId), ignoreDocumentId);
    }

    /// <summary>
    /// The note beneath a period's two dates — the refusal the save would give, so it can be seen before the save.
    /// Its tone is the week rule's where that rule refuses, and continuity's otherwise.
    /// </summary>
    private LiveNote ContinuityNote(int lineId, DateField from, DateField to, int? ignoreDocumentId = null,
        System.Collections.Generic.IReadOnlyList<ContinuityProblem>? alreadyThere = null,
        DateTime? wasStart = null, DateTime? wasEnd = null) =>
        new(
            read: () => RuleNote(PeriodRefusal(lineId, from, to, ignoreDocumentId, alreadyThere, wasStart, wasEnd)),
            tone: () => WeekRefusal(lineId, from, to, wasStart, wasEnd) is { } tooSoon
                ? AuthorisationWeek.Tone(tooSoon)
                : AuthorisationContinuity.Tone(Refusals(lineId, from, to, ignoreDocumentId, alreadyThere)));

    /// <summary>
    /// The refusal the period as typed would meet — the week rule's first, then continuity's.
    /// </summary>
    private string? PeriodRefusal(int lineId, DateField from, DateField to, int? ignoreDocumentId,
        System.Collections.Generic.IReadOnlyList<ContinuityProblem>? alreadyThere, DateTime? wasStart, DateTime? wasEnd) =>
        WeekRefusal(lineId, from, to, wasStart, wasEnd)
        ?? AuthorisationContinuity.Refusal(Refusals(lineId, from, to, ignoreDocumentId, alreadyThere));

    /// <summary>
    /// The week rule's refusal for the period as typed, measured against what the document began as.
    /// Nothing until the line is known, both dates read and the period runs forwards.
    /// </summary>
    private string? WeekRefusal(int lineId, DateField from, DateField to, DateTime? wasStart, DateTime? wasEnd)
    {
        // Where the line is not among those loaded, the week rule says nothing, and continuity
        // alone sets the note.
        if (ServiceLine(lineId) is not { } line)
            return null;
        if (!from.TryParse(out var day) || day is null)
            return null;
        if (!to.TryParse(out var until) || until is null || until < day)
            return null;
        return AuthorisationWeek.Refusal(line, day.Value, until.Value, wasStart, wasEnd);
    }

    /// <summary>
    /// The problems as they stand, less whatever was already true when the page opened — so an edit is not
    /// refused over time it never touched. For a new document there is nothing already true and the full list stands.
    /// </summary>
    private System.Collections.Generic.IReadOnlyList<ContinuityProblem> Refusals(int lineId, DateField from, DateField to,
        int? ignoreDocumentId = null, System.Collections.Generic.IReadOnlyList<ContinuityProblem>? alreadyThere = null) =>
        alreadyThere is null ? Continuity(lineId, from, to, ignoreDocumentId) : AuthorisationContinuity.Worsened(alreadyThere, Continuity(lineId, from, to, ignoreDocumentId));

    // ─── One service authorisation ───

    /// <summary>
    /// The document on a loaded line. It is read back off the lines the page already holds rather than sent for,
    /// because the list is the same list the page draws from — turning a row over does not refetch it.
    /// </summary>
    private ServiceDocumentListDto? ServiceDocument(int documentId) =>
        _lineDocuments.Values.SelectMany(d => d).FirstOrDefault(d => d.Id == documentId);

    /// <summary>
    /// The day it was entered — or the day it was received, where no entry date was recorded — and who entered it.
    /// </summary>
    private static LockedField EnteredField(ServiceDocumentListDto document) =>
        new("Entered", WithName(Stamp(document.EnteredOn.Year > 1900 ? document.EnteredOn : document.ReceivedDate),
            document.EnteredByName));

    /// <summary>
    /// With no name recorded the day stands alone, with no trailing separator.
    /// </summary>
    private static string WithName(string day, string? name) =>
        string.IsNullOrWhiteSpace(name) ? day : day + " · " + name;

    /// <summary>
    /// The day it was received, and from which NASC. Read-only.
    /// </summary>
    private static LockedField ReceivedFromNasc(ServiceDocumentListDto document, ServiceLineListDto line) =>
        new("Received", document.HasReceivedDate
            ? FundingText.Day(document.ReceivedDate) + (string.IsNullOrEmpty(line.NascName) ? string.Empty : " · " + line.NascName)
            : "Not recorded");

    /// <summary>
    /// Where a document sits in time for somebody scanning more than one — received once there is a date, and
    /// entered before it.
    /// </summary>
    private static string ReceivedOrEntered(ServiceDocumentListDto document) =>
        document.HasReceivedDate ? "received " + FundingText.Day(document.ReceivedDate) : "entered " + Stamp(document.EnteredOn.Year > 1900 ? document.EnteredOn : document.ReceivedDate);

    /// <summary>
    /// A service authorisation — the window, how it arrived, and the figures read off it.
    /// </summary>
    private bool BuildAuthorisation(int documentId)
    {
        // Both the document and its line have to be among those loaded. Otherwise the editor is
        // not built, and false goes back to the caller.
        if (ServiceDocument(documentId) is not { } document || ServiceLine(document.ServiceLineId) is not { } line)
            return false;
        // Exit documents are not edited through this form, so nothing is built for them.
        if (document.IsExit)
            return false;

        SetHead("Service authorisation", $"{line.ServiceTypeName} · {line.ServiceTypeCode} · {ReceivedOrEntered(document)}",
            document.IsEditable ? null
                : "Its period ended more than 6 months ago, so it is locked as a historical record. An administrator can still correct it.");

        // The line's shape decides which of the fields below exist. Every later use of hours,
        // band, units or allocation tests for null, not the shape again.
        var shape = ClientServicesRules.Shape(line);

        DateField from = new("Period from", document.StartDate, true);
        DateField to = new("Period to", document.EndDate, true);
        DateField received = new("Received", document.HasReceivedDate ? document.ReceivedDate : null, false, "The date beside the purchase order.");
        DateField effective = new("Effective", OrNull(document.EffectiveDate), false, "Only where backdated.");

        // A zero figure shows as blank rather than 0, so an empty field means nothing was set.
        TextField? hours = shape.Hours
            ? new TextField("Weekly hours", document.WeeklyHours > 0 ? document.WeeklyHours.ToString("0.##", CultureInfo.InvariantCulture) : null) : null;
        (SelectField? band, ResidentialBand?[] bandValues) = shape.Band
            ? EnumSelect("Residential band", document.Band, true)
            : (null, []);
        ExceptionRateFields exception = NewExceptionRateFields(document);
        DisabilityTypeField disability = NewDisabilityTypeField(document.DisabilityType);
        // The rate reads the band and line lazily, so it follows the band as it is picked. With no
        // band field it has no line to look up.
        DerivedField rate = ResidentialRateField(
            () => band is null ? null : line.Id, from, documentId,
            () => band is null || band.SelectedIndex < 0 ? null : bandValues[band.SelectedIndex],
            disability, exception);
        // Units and a dollar allocation never both appear. Units win when the shape asks for both,
        // and the dollar figure is derived from them.
        TextField? units = shape.AllocationInUnits
            ? new TextField("Allocation units", document.AnnualAllocation > 0 ? AllocationUnits.FromDollars(document.AnnualAllocation).ToString("0.##", CultureInfo.InvariantCulture) : null, false, null, "As printed on the service authorisation.") : null;
        TextField? allocation = shape.Allocation && !shape.AllocationInUnits
            ? new TextField("Annual allocation", document.AnnualAllocation > 0 ? document.AnnualAllocation.ToString("0.##", CultureInfo.InvariantCulture) : null) : null;
        // Only lines measured in units show the dollar figure derived at 10 a unit. For example,
        // 52 units show as 520.
        DerivedField? allotted = units is null ? null : new("Annual allocation", () => AllocationText(units), $"{10m:C0} a unit.");
        TextField? coordination = shape.Hours
            ? new TextField("Coordination hours", document.CoordinationHours > 0 ? document.CoordinationHours.ToString("0.##", CultureInfo.InvariantCulture) : null, false, null, "Within the weekly hours.") : null;
        TextField purchaseOrder = new("PO number", document.PurchaseOrderNumber, false, null, "As printed on the service authorisation. Optional.",
            value => value.Trim().Length > 40 ? $"At most {40} characters." : null);
        AreaField notes = new("Notes", document.Notes);

        Items.Add(new FieldRow(new LockedField("Document type", "Service authorisation")));
        Items.Add(new FieldRow(from, to));
        // Measured against the other documents and holds on this same line. The note forgives this document's
        // own row, and whatever was already true of it when the page opened.
        var cameInWith = AuthorisationContinuity.Check(document.StartDate, document.EndDate, DocumentsOn(document.ServiceLineId),
            HoldsOn(document.ServiceLineId), ignoreDocumentId: documentId);
        Items.Add(ContinuityNote(document.ServiceLineId, from, to, documentId,
            cameInWith, wasStart: document.StartDate, wasEnd: document.EndDate));
        Items.Add(new FieldRow(received));
        Items.Add(new FieldRow(EnteredField(document)));
        Items.Add(new FieldRow(effective));
        if (band is not null)
        {
            Items.Add(new FieldRow(band));
            Items.Add(new FieldRow(disability.Field));
            Items.Add(new FieldRow(rate));
            AddExceptionRateRows(exception, () => true);
        }
        if (hours is not null) Items.Add(new FieldRow(hours));
        if (coordination is not null) Items.Add(new FieldRow(coordination));
        if (allocation is not null) Items.Add(new FieldRow(allocation));
        if (units is not null) Items.Add(new FieldRow(units, allotted));
        Items.Add(new FieldRow(purchaseOrder));
        Items.Add(new FieldRow(notes));

        // The file the figures above were read off, attached to this document.
        FilesField files = AddFilesItem(documentId, ServiceDocumentEntity, ServiceDocumentCategory);
        // Checks run in the order the user is expected to fix things: file, dates, week rule,
        // continuity, then figures, and only then the allocation claim check, which calls the
        // server.
        _commit = async () =>
        {
            // Half the document: no file, no authorisation.
            if (Rule(FileRefusal(files, false, AuthorisationFileRequired)) is { } missingFile)
                return missingFile;

            if (!from.TryParse(out var start) || start is null)
                return "Give the period a start date.";
            if (!to.TryParse(out var end) || end is null)
                return "Give the period an end date.";
            if (end < start)
                return "The period ends before it starts.";
            // Measured against the document's original start and end, so an unchanged period is
            // judged as it was when loaded.
            if (Rule(AuthorisationWeek.Refusal(line, start.Value, end.Value, document.StartDate, document.EndDate)) is { } tooSoon)
                return tooSoon;

            // Continuity re-checked with this document excluded, refused only where the edit made it worse than
            // it already was.
            if (Rule(AuthorisationContinuity.Refusal(AuthorisationContinuity.Worsened(cameInWith,
                AuthorisationContinuity.Check(start.Value, end.Value, DocumentsOn(document.ServiceLineId), HoldsOn(document.ServiceLineId),
                    ignoreDocumentId: documentId)))) is { } gap)
                return gap;

            // A blank received date parses with no value, and the update below sends its default.
            if (!received.TryParse(out var receivedOn))
                return "The received date does not read as a date.";
            if (!effective.TryParse(out var effectiveOn))
                return "The effective date does not read as a date.";
            decimal weekly = 0;
            if (hours is not null && !TryDecimal(hours.Value, out weekly))
                return "Weekly hours reads like 12 or 12.5.";
            decimal coord = 0;
            if (coordination is not null && !TryDecimal(coordination.Value, out coord))
                return "Coordination hours reads like 1.5.";
            // Coordination is a part of the weekly hours. For example, 2 coordination hours within
            // 12 weekly is allowed, but 13 within 12 is refused.
            if (hours is not null && coord > weekly)
                return "Coordination hours are part of the weekly hours, not on top of them.";
            if (band is not null && band.SelectedIndex < 0)
                return "Pick the residential band.";
            if (band is not null && disability.Picked is not { } editDisability)
                return "Pick the disability type: with the band, it sets the daily rate.";
            if (ReadExceptionRate(exception, band is not null, out var exceptionRate, out var exceptionReason) is { } before)
                return before;
            if (!TryAllocation(allocation, units, out decimal money, out var noMoney))
                return noMoney;

            // The allocation as it stood when the page opened, against the one typed now.
            if (await ReductionRuleAsync(documentId, document.AnnualAllocation, money, end.Value) is { } claim)
                return claim;

            // While an override is pending this returns the held message, and the save waits until
            // it is confirmed.
            if (HoldForOverride() is { } withheld)
                return withheld;

            try
            {
                // Fields the form did not show, such as type, processed date, and a band or
                // disability on a line without a band, go back unchanged from the loaded document.
                await _apiClient.UpdateServiceDocumentAsync(documentId, new()
                {
                    ServiceLineId = document.ServiceLineId,
                    DocumentType = document.DocumentType,
                    StartDate = start.Value,
                    EndDate = end.Value,
                    ReceivedDate = receivedOn.GetValueOrDefault(),
                    EffectiveDate = effectiveOn,
                    ProcessedDate = document.ProcessedDate,
                    WeeklyHours = weekly,
                    CoordinationHours = coord,
                    Band = band is not null && band.SelectedIndex >= 0 ? bandValues[band.SelectedIndex] : document.Band,
                    DisabilityType = band is null ? document.DisabilityType : disability.Picked ?? document.DisabilityType,
                    ExceptionRate = exceptionRate,
                    ExceptionRateReason = exceptionReason,
                    AnnualAllocation = money,
                    PurchaseOrderNumber = purchaseOrder.Blank ?? string.Empty,
                    Notes = notes.Blank,
                    OverrideRules = Overriding,
                });
                // Files go up only after the document update succeeds. Their result becomes the
                // save's result.
                return await FlushFilesAsync(documentId);
            }
            catch (Exception ex) { return Refused(ex); }
        };
        return true;
    }

    /// <summary>
    /// Adds a service authorisation: onto the line given, or onto a line picked here, which is
    /// either one the client holds or a new line of an offered type, created with it. A dropped
    /// file fills the form in.
    /// </summary>
    private bool BuildAddAuthorisation(int? lineId)
    {
        if (!CanAddAuthorisation) return false;
        ServiceLineListDto? fixedLine = lineId is { } id ? ServiceLine(id) : null;
        if (lineId is not null && fixedLine is null) return false;

        var drawer = new ServicePeriodDrawer
        {
            editor = this, fixedLine = fixedLine, clientId = _serviceClientId,
            nascs = (_nascs ?? []).ToList(), pickerLines = new(), pickerTypes = new(),
        };
        var options = new List<string>();
        if (fixedLine is null)
        {
            foreach (var line in LiveLines())
            {
                options.Add(LineLabel(line));
                drawer.pickerLines[LineLabel(line)] = line;
            }
            // A new line is offered only to someone who may manage services, one per type the
            // client does not hold yet.
            if (CanManageServices)
                foreach (var type in (_serviceTypes ?? []).Where(t => !t.SwitchedOff && LiveLines().All(l => l.ServiceTypeId != t.Id)))
                {
                    options.Add(NewLineLabel(type));
                    drawer.pickerTypes[NewLineLabel(type)] = type;
                }
            drawer.picker = new SelectField("Service line", options, null, true, null, "A line this client holds, or a new one.");
        }

        drawer.from = new DateField("Period from", null, true);
        drawer.to = new DateField("Period to", null, true);
        drawer.received = new DateField("Received", null, false, "The date beside the purchase order.");
        drawer.effective = new DateField("Effective", null, false, "Only where backdated.");
        drawer.hours = new TextField("Weekly hours");
        drawer.coordination = new TextField("Coordination hours", null, false, null, "Within the weekly hours.");
        (drawer.band, drawer.bandValues) = EnumSelect<ResidentialBand>("Residential band", null, true);
        drawer.disability = NewDisabilityTypeField(null);
        drawer.exception = NewExceptionRateFields(null);
        drawer.units = new TextField("Allocation units", null, false, null, "As printed on the service authorisation.");
        drawer.allocation = new TextField("Annual allocation");
        drawer.purchaseOrder = new("PO number", null, false, null, "As printed on the service authorisation. Optional.",
            value => value.Trim().Length > 40 ? $"At most {40} characters." : null);
        drawer.notes = new AreaField("Notes");
        drawer.nasc = new SelectField("NASC", drawer.nascs.Select(NascLabel).ToList(), null, true);
        drawer.coordinator = new TextField("NASC coordinator", null, false, null, "The named person at the NASC. Free text — they are not a user of this system.");
        drawer.referral = new DateField("Referral date", null, true, "When the referral arrived from the NASC.");
        drawer.returningTeam = ReturningTeamField(_buildingFor);

        MarkAdd(true);
        SetHead("Service authorisation", fixedLine is null ? "Onto a line this client holds, or a new one." : LineLabel(fixedLine));
        if (drawer.picker is not null) Items.Add(new FieldRow(drawer.picker));
        Items.Add(new LiveNote(drawer.AddsLineNote));
        Items.Add(new FieldRow(drawer.nasc) { When = drawer.AddsLine });
        Items.Add(new FieldRow(drawer.coordinator) { When = drawer.AddsLine });
        Items.Add(new FieldRow(drawer.referral) { When = drawer.AddsLine });
        if (drawer.returningTeam is { } team) Items.Add(new FieldRow(team.Field) { When = drawer.AddsLine });
        Items.Add(new FieldRow(drawer.from, drawer.to));
        Items.Add(new LiveNote(drawer.PeriodNote, drawer.PeriodTone));
        Items.Add(new FieldRow(drawer.received));
        Items.Add(new FieldRow(drawer.effective));
        Items.Add(new FieldRow(drawer.band) { When = drawer.ShowsBand });
        Items.Add(new FieldRow(drawer.disability.Field) { When = drawer.ShowsBand });
        AddExceptionRateRows(drawer.exception, drawer.ShowsBand);
        Items.Add(new FieldRow(drawer.hours) { When = drawer.ShowsHours });
        Items.Add(new FieldRow(drawer.coordination) { When = drawer.ShowsHours });
        Items.Add(new FieldRow(drawer.allocation) { When = drawer.ShowsAllocation });
        Items.Add(new FieldRow(drawer.units, new DerivedField("Annual allocation", drawer.UnitsText, $"{10m:C0} a unit."))
            { When = drawer.ShowsAllocationUnits });
        Items.Add(new FieldRow(drawer.purchaseOrder));
        Items.Add(new FieldRow(drawer.notes));
        drawer.authorisationFiles = AddFilesItem(null, ServiceDocumentEntity, ServiceDocumentCategory);
        AddPrefillBlock(new AuthorisationForm(fixedLine, drawer.from, drawer.to, drawer.received, drawer.hours, drawer.units,
            drawer.effective, drawer.coordination, drawer.picker, options, drawer.pickerLines, drawer.pickerTypes,
            drawer.coordinator, drawer.CurrentLine, drawer.purchaseOrder));
        // Picking a line loads its documents, which the period checks read.
        if (drawer.picker is not null) _afterWire.Add(new PickWiring { pick = drawer.picker, drawer = drawer }.Wire);
        _confirmSave = drawer.SupersedeQuestion;
        _commit = drawer.SaveAuthorisationAsync;
        return true;
    }

    /// <summary>
    /// Delete one service authorisation: the document goes, and the line's period is re-derived from what remains.
    /// Refused while anything hangs off the document; reverse or reassign claims on the Funding tab first.
    /// </summary>
    private bool BuildDeleteAuthorisation(int documentId)
    {
        if (ServiceDocument(documentId) is not { } document || ServiceLine(document.ServiceLineId) is not { } line)
            return false;

        // The delete form is still built when the delete is blocked, so the user can see what
        // blocks it.
        var blocked = !document.IsDeletable;

        Eyebrow = "Delete";
        SaveLabel = "Delete this service authorisation";
        // A delete has no fields to edit, so the button works untouched, but only when nothing
        // blocks it.
        _savesWithoutEdits = !blocked;
        SetHead(document.DocumentTypeDisplay,
            $"{line.ServiceTypeName} · {line.ServiceTypeCode} · {FundingText.Range(document.StartDate, document.EndDate)}",
            blocked ? BlockedReason(document) : "Any attached file goes with it.");

        Items.Add(new FieldRow(new LockedField("Period", FundingText.Range(document.StartDate, document.EndDate))));
        Items.Add(new FieldRow(
            new LockedField("Received", document.HasReceivedDate ? FundingText.Day(document.ReceivedDate) : "Not recorded"),
            EnteredField(document)));
        var deleteShape = ClientServicesRules.Shape(line);
        if (deleteShape.Band) Items.Add(new FieldRow(new LockedField("Residential band", ClientServicesRules.Band(document))));
        if (deleteShape.Hours) Items.Add(new FieldRow(new LockedField("Weekly hours", ClientServicesRules.WeeklyHours(document))));
        if (deleteShape.Allocation) Items.Add(new FieldRow(new LockedField("Annual allocation", ClientServicesRules.Allocation(document, line.UsesFunding), ClientServicesRules.AllocationSub(document, line.UsesFunding))));
        Items.Add(new GroupHead("What hangs off it"));
        Items.Add(new FieldRow(new LockedField("Claims", Blocker(document.ClaimCount, "claim", "claims"))));
        Items.Add(new FieldRow(new LockedField("Invoiced", Blocker(document.InvoicedLineCount, "invoice line", "invoice lines"))));
        Items.Add(new FieldRow(new LockedField("Files",
            document.FileCount == 0 ? "None" : FundingText.Plural(document.FileCount, "file", "files") + " — deleted with it")));

        if (blocked)
        {
            var refusal = BlockedReason(document);
            // The refusal is fixed when the form is built, and the save returns it without calling
            // the server.
            _commit = () => Task.FromResult<string?>(refusal);
            return true;
        }

        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("The line's period", "Re-derived from the service authorisations that remain")));
        Items.Add(new FieldRow(new LockedField("This person's History", "Records the deletion")));

        // Said before the save, so the button does not promise a delete the rule then holds up.
        var outsideWindow = IsAdministrator && !document.IsWithinDeleteWindow;
        if (outsideWindow)
            Items.Add(new NoteLine(RuleNote(DeleteWindowRule), "warn"));

        _commit = async () =>
        {
            if (Rule(outsideWindow ? DeleteWindowRule : null) is { } late)
                return late;
            if (HoldForOverride() is { } withheld)
                return withheld;
            try
            {
                await _apiClient.DeleteServiceDocumentAsync(documentId);
                return null;
            }
            catch (Exception ex) { return Refused(ex); }
        };
        return true;
    }

    /// <summary>
    /// The words a refused delete is explained with.
    /// </summary>
    private static string BlockedReason(ServiceDocumentListDto document)
    {
        // The combined case is tested first. Otherwise a document with both claims and invoices
        // would be explained by the invoice text alone.
        if (document.ClaimCount > 0 && document.InvoicedLineCount > 0)
            return "Claims are settled against this service authorisation and it has been invoiced, so it stays. "
                 + "Reverse or reassign the claims on the Funding tab, and correct the invoicing, before it can go.";

        return document.InvoicedLineCount > 0
            ? $"This service authorisation has been invoiced — {FundingText.Plural(document.InvoicedLineCount, "invoice line bills", "invoice lines bill")} "
            + "against it, so it stays. Correct it through invoicing rather than by deleting it."
            : "Claims are settled against this service authorisation, so it stays. "
            + "Money has moved against it — reverse or reassign those claims first, on the Funding tab.";
    }

    private static string Blocker(int count, string one, string many) =>
        count == 0 ? "None" : FundingText.Plural(count, one, many) + " — this blocks the delete";

    /// <summary>
    /// Delete one service line — allowed only while nothing hangs off it. Use exit for a line that ended.
    /// </summary>
    private bool BuildDeleteLine(int lineId)
    {
        if (ServiceLine(lineId) is not { } line)
            return false;

        // The count decides the delete without calling the server. Documents are not fetched for
        // it.
        var hasDocuments = line.DocumentCount > 0;

        Eyebrow = "Delete";
        SaveLabel = "Delete this line";
        _savesWithoutEdits = !hasDocuments;
        SetHead(line.ServiceTypeName, $"{line.ServiceTypeCode} · {line.StatusDisplay}",
            hasDocuments
                ? "Documents hang off this line, so it stays. Delete them first, or leave the line Exited — an "
                + "exited line is the record of a service that ended, which is not the same as one entered by mistake."
                : null);

        Items.Add(new FieldRow(new LockedField("Service type", $"{line.ServiceTypeName} · {line.ServiceTypeCode}")));
        Items.Add(new FieldRow(new LockedField("Status", line.StatusDisplay)));
        Items.Add(new GroupHead("What hangs off it"));
        Items.Add(new FieldRow(new LockedField("Documents",
            line.DocumentCount == 0 ? "None" : FundingText.Plural(line.DocumentCount, "document", "documents") + " — this blocks the delete")));

        if (hasDocuments)
        {
            _commit = () => Task.FromResult<string?>("This service line has documents against it and cannot be deleted.");
            return true;
        }

        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("This person's History", "Records the deletion")));

        _commit = async () =>
        {
            try
            {
                await _apiClient.DeleteServiceLineAsync(lineId);
                return null;
            }
            catch (Exception ex) { return Said(ex); }
        };
        return true;
    }
}
