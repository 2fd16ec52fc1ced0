/*
 * Covers several parts of the profile editor: the previous coordination figure, fields filled from
 * a file, the queue of services a drop still has to add, reading an invoice into a claim or a new
 * payee, and the identity block. Each file-filled value goes through a Seed overload, which keeps
 * the shown value and the value read from the file side by side. A claim read runs through
 * ReadClaimInvoiceAsync, which may hold the filling until the person agrees, then ApplyClaim. The
 * ClaimRead it keeps can be reported by ReportClaimReadAsync, and SendClaimReadAnswersAsync later
 * sends the saved values against that report. A payee read checks the IRD number, looks for the
 * holder on the register, then either links that holder or fills a new contractor. BuildIdentity
 * lays out the identity fields and leaves a closure in _apply that checks them and writes them
 * into the save request.
 */
using System.Text.Json;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Import;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Drafts;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    /// <summary>
    /// Picks the coordination hours of the newest non-exit document on the line that has hours
    /// above zero, by received date and then end date. It gives null when there is none, or when
    /// the hours typed into the authorisation form are a positive number below that figure. With a
    /// previous 10, typing 6 gives null, while typing 12, 0 or nothing gives 10.
    /// </summary>
    private decimal? PreviousCoordination(int lineId)
    {
        decimal? previous = DocumentsOn(lineId)
            .Where(d => !d.IsExit && d.CoordinationHours > 0)
            .OrderByDescending(d => d.ReceivedDate).ThenByDescending(d => d.EndDate)
            .Select(d => (decimal?)d.CoordinationHours).FirstOrDefault();
        if (previous is null)
        {
            return null;
        }

        // The authorisation form may not be open, in which case the hours read as unparsed and the
        // previous figure is kept.
        TextField? hours = _authForm?.Hours;
        return decimal.TryParse(hours?.Value, out decimal entered) && entered > 0 && previous > entered
            ? null
            : previous;
    }

    /// <summary>
    /// Every Seed overload writes the same value twice: as the field's value and as FromFileValue.
    /// The DateField, TextField and SelectField versions are alike.
    /// </summary>
    private static void Seed(DateField field, string value)
    {
        field.Set(value);
        field.FromFileValue = value;
    }

    private static void Seed(TextField field, string value)
    {
        field.Set(value);
        field.FromFileValue = value;
    }

    /// <summary>
    /// Lose the decisions taken for the drop that went wrong, and read the file again, so a resend is
    /// asked the questions of what happened this time rather than of what happened before.
    /// </summary>
    public void RestartImport()
    {
        // With no user loaded there is nothing to open again.
        if (_user is null)
        {
            return;
        }

        // The queue is dropped before Open so that the services worked out from the earlier drop
        // are not carried into the restart.
        _pageQueue = null;
        Open(_user, _scope);
    }

    /// <summary>Pages a drop would have added that have no hours available, so have been left out.</summary>
    public IReadOnlyList<PageService> PageNotAdded { get; private set; } = [];

    /// <summary>
    /// Put the next service in the drop's queue that has hours available, going behind any that are not
    /// ready yet until one is, or no more remain. A drop keeps asking for services after the first one
    /// instead of stopping at a service it cannot add.
    /// </summary>
    private void QueueNextService()
    {
        // Cleared first, so the list is only filled when the queue has run out of ready services.
        PageNotAdded = [];
        PageQueue? queue = _pageQueue;
        if (queue is null)
        {
            return;
        }

        // The search starts from the queue's current index. A hit moves the index to that
        // service's own Index and marks a question as waiting, which HasFollowUp reports and
        // OpenFollowUpAsync answers.
        PageService? next = AuthorisationPageRules.NextReady(queue.Services, queue.Index);
        if (next is not null)
        {
            queue.Index = next.Index;
            queue.Pending = true;
            return;
        }

        // With nothing ready, the left-out services are kept for display and the queue ends.
        // HasFollowUp then depends on the credential follow-up alone.
        PageNotAdded = AuthorisationPageRules.NotAdded(queue.Services);
        _pageQueue = null;
    }

    /// <summary>Whether a page of the drop or a credential still has a question waiting.</summary>
    public bool HasFollowUp
    {
        get
        {
            PageQueue? queue = _pageQueue;
            // True only when a queue exists and is Pending, or a credential question is open.
            return queue is { Pending: true } || _credentialFollowUp is not null;
        }
    }

    public async Task<bool> OpenFollowUpAsync(UserDetailDto user)
    {
        // A credential follow-up is asked before any page of the drop, and the page queue is left
        // as it is when one opens.
        if (OpenCredentialFollowUp(user))
        {
            return true;
        }

        PageQueue? queue = _pageQueue;
        if (queue is not { Pending: true })
        {
            return false;
        }

        // Pending is cleared before any awaiting, so the waiting question is taken once, whatever
        // the outcome below.
        queue.Pending = false;
        // The service's own Index is remembered, because the Services list is rebuilt below and is
        // then indexed by this number.
        int wanted = queue.Services[queue.Index].Index;
        // Each distinct service type in the preview has its live line's documents loaded if they
        // are not already in _lineDocuments. Resolve can then judge readiness on current documents
        // rather than on what had been loaded before.
        foreach (int typeId in queue.Preview.Lines
            .Where(line => line.ServiceTypeId.HasValue).Select(line => line.ServiceTypeId).Distinct())
        {
            ServiceLineListDto? existing = LiveLines().FirstOrDefault(l => l.ServiceTypeId == typeId);
            if (existing != null && !_lineDocuments.ContainsKey(existing.Id))
            {
                await EnsureLineDocumentsAsync(existing.Id);
            }
        }

        // Readiness is worked out again now that the documents are in.
        queue.Services = AuthorisationPageRules.Resolve(queue.Preview, _serviceLines, DocumentsOn, HoldsOn);
        // The wanted service is kept if it is still ready. Otherwise NextReady is asked from
        // wanted - 1, one before the position QueueNextService would pass for this service.
        PageService? next = queue.Services[wanted].IsReady
            ? queue.Services[wanted]
            : AuthorisationPageRules.NextReady(queue.Services, wanted - 1);
        // No ready service remains, so the drop ends the same way QueueNextService ends it.
        if (next is null)
        {
            PageNotAdded = AuthorisationPageRules.NotAdded(queue.Services);
            _pageQueue = null;
            return false;
        }

        // If the authorisation form does not open, false is returned and the queue stays, no
        // longer pending.
        if (!Open(user, "addauthorisation"))
        {
            return false;
        }

        // The form is filled from the chosen service and Changed is raised once that is done.
        ApplyService(queue, next.Index);
        Changed?.Invoke();
        return true;
    }

    /// <summary>The organisation's own names and roles, given to the invoice readers.</summary>
    public IReadOnlyCollection<string> OurNames { get; set; } = [];

    /// <summary>
    /// The file picker offers a PDF, and on a claim a photo of the invoice too.
    /// </summary>
    public string PrefillAccept => _claimForm == null ? ".pdf" : ".pdf,image/*";

    private void AddClaimPrefillBlock(
        SelectField purpose, IReadOnlyList<string> purposeLabels,
        SelectField payee, IReadOnlyList<ClaimPayee> payees, IReadOnlyList<string> payeeLabels,
        DateField from, DateField to, TextField amount, TextField reference, SelectField addressedTo,
        TextField bankOnInvoice, IReadOnlyList<int> payeeIds)
    {
        // The claim fields are held together so that ApplyClaim and the readers can reach them. A
        // non-null _claimForm also lets PrefillAccept take images.
        _claimForm = new ClaimForm(purpose, purposeLabels, payee, payees, payeeLabels, from, to, amount,
            reference, addressedTo, bankOnInvoice, payeeIds);
        _prefill = new PrefillBlock(
            true,
            "Drag a PDF of the invoice here. Raldalio reads as much as it can and fills the fields in. Anything it fills can be edited. A Word or Excel invoice cannot be read: save it as a PDF first, or fill the form in by hand.",
            "Yes, it is theirs — fill the form",
            "Start from an invoice");
        // A deferred fill left over from an earlier block would apply to fields it no longer
        // belongs to, so it is cleared.
        _pendingRead = null;
        // Inserted at the front, so the prefill block heads the items.
        Items.Insert(0, _prefill);
    }

    public async Task ReadClaimInvoiceAsync(string fileName, byte[] bytes)
    {
        // Nothing is read unless the claim block, its form and a user are all present.
        if (_prefill is null || _claimForm is null || _user is null)
        {
            return;
        }

        // The block is marked as reading, and the earlier report and read are dropped, so
        // ClaimReportState offers nothing about the previous file while this one is read.
        _prefill.Begin(fileName);
        _claimReport = null;
        _claimRead = null;
        Changed?.Invoke();

        string contentType = ClaimInvoiceImport.StoredType(fileName);
        // The agency lines are read from the same bytes before the invoice reading is awaited.
        ReadAgencyLines(fileName, bytes);
        ClaimInvoiceRead read = await ClaimInvoiceImport.ReadAsync(
            _textReader, OurNames, fileName, bytes, _user, _claimForm.Payees, _claimForm.PurposeLabels);

        // Every named step keeps a ClaimRead, so a refused or deferred reading can still be
        // reported. Any other step drops through to ApplyClaim at once.
        switch (read.Step)
        {
            case ClaimInvoiceStep.Unopenable:
            case ClaimInvoiceStep.NoText:
                // The file could not be opened or gave no text. Refusal still attaches it to the
                // claim and starts the agency roster loading, which is not awaited.
                _prefill.Refuse(fileName, read.Said, suggestImage: true);
                _claimRead = new ClaimRead(bytes, read);
                AttachFile(fileName, contentType, bytes);
                Changed?.Invoke();
                LoadAgencyRosterAsync();
                return;
            case ClaimInvoiceStep.NotAnInvoice:
                // A file that is not an invoice is refused and is not attached.
                _prefill.Refuse(fileName, read.Said, suggestImage: false);
                _claimRead = new ClaimRead(bytes, read);
                Changed?.Invoke();
                return;

            case ClaimInvoiceStep.WrongClient:
                // Another client's invoice blocks the form, not just the prefill.
                BlockForWrongClient(fileName, read.Said);
                _claimRead = new ClaimRead(bytes, read);
                Changed?.Invoke();
                return;

            case ClaimInvoiceStep.Ask:
                // The fill is held in a closure over this read until the person answers the
                // question the block asks.
                _pendingRead = new PendingRead(fileName, () => ApplyClaim(fileName, bytes, read));
                _prefill.Ask(fileName, read.Said);
                _claimRead = new ClaimRead(bytes, read);
                Changed?.Invoke();
                return;
        }

        ApplyClaim(fileName, bytes, read);
    }

    /// <summary>
    /// The line saying the file is an invoice for another client. Null while no file has been found to be.
    /// </summary>
    public string? WrongClientBlock { get; private set; }

    /// <summary>
    /// Whether the file has been found to be another client's invoice.
    /// </summary>
    public bool IsFileBlocked => WrongClientBlock is not null;

    private string BlockForWrongClient(string fileName, string said)
    {
        // Without a claim form the line is still returned, but nothing is blocked.
        if (_claimForm is null)
        {
            return said;
        }

        _prefill?.Refuse(fileName, said, suggestImage: false);
        // Setting this makes IsFileBlocked true. The failure line is cleared, and so is any draft
        // kept for this scope, so the blocked claim is not kept as a draft.
        WrongClientBlock = said;
        Failure = null;
        if (_draftScope is not null)
        {
            _drafts?.Clear(_draftScope);
        }

        return said;
    }

    /// <summary>
    /// Whether a file added to a claim is an invoice for another client. If it is, the file is blocked
    /// and the line saying so is returned.
    /// </summary>
    public async Task<string?> CheckClaimFileAsync(string fileName, byte[] bytes)
    {
        // Only scopes starting with "addclaim:" or "claim:" are checked. Without a claim form the
        // check runs with no payees and no purpose labels.
        if (_user is null || !(_scope.StartsWith("addclaim:", StringComparison.Ordinal)
            || _scope.StartsWith("claim:", StringComparison.Ordinal)))
        {
            return null;
        }

        ClaimInvoiceFit? fit = await ClaimInvoiceImport.AnotherClientsAsync(
            _textReader, OurNames, fileName, bytes, _user,
            _claimForm?.Payees ?? [], _claimForm?.PurposeLabels ?? []);
        // No fit found means the file is treated as this client's.
        if (fit is null)
        {
            return null;
        }

        string? blocked = BlockForWrongClient(fileName, ClaimInvoiceImport.WrongClientLine(fit));
        Changed?.Invoke();
        return blocked;
    }

    private void ApplyClaim(string fileName, byte[] bytes, ClaimInvoiceRead read)
    {
        // A reading with no seed fills nothing and attaches nothing.
        if (_prefill is null || _claimForm is null
            || read.Seed is not ClaimInvoiceSeed seed)
        {
            return;
        }

        // Each value the reading found is seeded. A value not found leaves its field as the person
        // left it.
        if (seed.Purpose is string purpose)
        {
            Seed(_claimForm.Purpose, purpose);
        }

        if (seed.PayeeIndex is int payeeIndex)
        {
            // PayeeIndex is a position in PayeeLabels, and the label at that position is what the
            // select is set to.
            Seed(_claimForm.Payee, _claimForm.PayeeLabels[payeeIndex]);
        }

        if (seed.From is DateTime from)
        {
            // Dates go into the date fields as year-month-day text.
            Seed(_claimForm.From, from.ToString("yyyy-MM-dd"));
        }

        if (seed.To is DateTime to)
        {
            Seed(_claimForm.To, to.ToString("yyyy-MM-dd"));
        }

        if (seed.AmountText is string amount)
        {
            Seed(_claimForm.Amount, amount);
        }

        if (seed.InvoiceNumber is string number)
        {
            Seed(_claimForm.Reference, number);
        }

        // Only an invoice addressed to the client changes the addressed-to field. Any other
        // reading leaves it alone.
        if (seed.AddressedToClient)
        {
            Seed(_claimForm.AddressedTo, ClaimRoutingRules.AddressedToLabelFor(InvoiceAddressedTo.Client, ReadsOwnRecord));
        }

        if (seed.BankAccount is string bankAccount)
        {
            Seed(_claimForm.BankOnInvoice, bankAccount);
        }

        // The outcome depends on whether payment information can be added and whether the record
        // is the reader's own.
        _prefill.Complete(fileName, read.OutcomeFor(CanAddPaymentInformation, ReadsOwnRecord));
        _claimRead = new ClaimRead(bytes, read);
        // The file is attached with a note that it was read to fill the form, using the reading's
        // own content type.
        AttachFile(fileName, ClaimFileReading.ContentType(fileName), bytes,
            "read to fill this form");
        Edited();
        // After the seed, and off the save's way: the check has to see what the invoice says and what
        // these dates now say they cover.
        _ = CheckSameInvoiceAsync();
        // Started without awaiting, after the fields are seeded.
        LoadAgencyRosterAsync();
    }

    /// <summary>
    /// Run the check that two claims for different periods are two bites at the same invoice.
    /// </summary>
    private async Task CheckSameInvoiceAsync()
    {
        // No check set up means nothing is run.
        if (_checkSameInvoice is not null)
        {
            try { await _checkSameInvoice(); }
            catch (Exception) { /* the check failing must not trouble the claim being added */ }
        }
    }

    /// <summary>
    /// Offered only when there is a claim form, a kept read and a block that is not busy. Reporting
    /// stays available until a report has an Id or is under way. After a failed report the Id is
    /// still null, so it is offered again alongside the failure line.
    /// </summary>
    public ClaimReportOffer? ClaimReportState =>
        _claimForm is not null && _claimRead is not null && _prefill is { IsBusy: false }
            ? new ClaimReportOffer(_claimReport?.Id is null && _claimReport?.Busy != true,
                _claimReport?.Busy == true, _claimReport?.Line)
            : null;

    public async Task ReportClaimReadAsync()
    {
        // A reading is reported at most once: a report under way or one that already has an Id
        // stops here.
        if (_claimRead is not { } kept || _prefill is null
            || _claimReport?.Busy == true || _claimReport?.Id is not null)
        {
            return;
        }

        // Busy is set and shown before the call, so ClaimReportState stops offering the action
        // while it runs.
        _claimReport = new ClaimReport { Busy = true };
        Changed?.Invoke();
        // Only the outcome the person is shown.
        List<string> summary = [_prefill.Summary];
        // The missing line is added only when it has text.
        if (_prefill.Outcome.MissingLine is { Length: > 0 } missing)
        {
            summary.Add(missing);
        }

        summary.AddRange(_prefill.Outcome.ExtraLines);
        try
        {
            int id = await _api.ReportClaimReadAsync(
                ClaimInvoiceImport.Report(kept.Read, _user?.Id, summary), kept.Bytes);
            // The Id kept here is what SendClaimReadAnswersAsync later reports against.
            _claimReport = new ClaimReport
            {
                Id = id,
                Line = "Reported, so the reader can be taught this invoice. When you add this claim, the values you save are sent with it as the right answers.",
            };
        }
        catch (Exception ex)
        {
            // The Id is left null, so the person can try the report again.
            _claimReport = new ClaimReport { Line = "The invoice was not reported. " + ex.ToUserMessage() };
        }

        Changed?.Invoke();
    }

    /// <summary>
    /// After the claim is added, send the values it was saved with as the answers to the reported reading.
    /// </summary>
    private async Task SendClaimReadAnswersAsync(int claimId, PaymentArrangementDto? paidTo,
        string? invoiceNumber, decimal amount, DateTime? from, DateTime? to, string? bankOnInvoice)
    {
        // Answers are sent only for a reading that was reported and for a known user.
        if (_claimReport?.Id is not int reportId || _user is null)
        {
            return;
        }

        // The answers join the parsed reading with the values the claim was saved with, including
        // the payment arrangement it was paid to.
        ClaimInvoiceValues answers = ClaimInvoiceImport.Answers(
            _claimRead?.Parsed, _user, paidTo, invoiceNumber, amount, from, to, bankOnInvoice);
        try
        {
            await _api.SetClaimReadAnswersFromClaimAsync(reportId, new ClaimReadAnswersFromClaimRequest
            {
                ServiceClaimId = claimId,
                Answers = answers,
            });
        }
        catch
        {
            // The claim is added either way.
        }
    }

    private static void Seed(SelectField field, string value)
    {
        field.Set(value);
        field.FromFileValue = value;
    }

    /// <summary>
    /// Offer to start the new payee from a copy of one of their invoices.
    /// </summary>
    private void AddPayeePrefillBlock(PayeeForm form, Func<bool> when)
    {
        // The payee form is kept for the read and seed steps. The block takes the given condition
        // as its When.
        _payeeForm = form;
        _prefill = new PrefillBlock(
            true,
            "Drag a copy of one of their invoices here. Raldalio reads as much as it can and fills the fields in. Anything it fills can be edited.",
            null,
            "Start from an invoice")
        {
            When = when,
        };
        _pendingRead = null;
        Items.Insert(0, _prefill);
    }

    public async Task ReadPayeeInvoiceAsync(string fileName, byte[] bytes)
    {
        // Nothing is read without the payee block and its form.
        if (_prefill is null || _payeeForm is null)
        {
            return;
        }

        _prefill.Begin(fileName);
        Changed?.Invoke();

        // A null reading means the file could not be opened at all.
        ClaimInvoicePdf? parsed = await ClaimFileReading.ReadAsync(_textReader, OurNames, fileName, bytes);
        if (parsed is null)
        {
            _prefill.Refuse(fileName, "That file could not be read. A PDF or a photo of the invoice can be; a Word or Excel file cannot.", suggestImage: false);
            Changed?.Invoke();
            return;
        }

        // A file with no text, or one that is not an invoice, is refused with the reader's reason
        // where it gives one.
        if (!parsed.HasText || !parsed.IsInvoice)
        {
            _prefill.Refuse(fileName, parsed.RejectionReason
                ?? "Nothing could be read from that file, so nothing was filled in.", suggestImage: false);
            Changed?.Invoke();
            return;
        }

        // Check the number before looking it up: nothing is searched for on a number that cannot be one.
        if (!IrdNumberRules.IsValid(parsed.GstNumber))
        {
            // The message depends on whether any number was read at all.
            _prefill.Refuse(fileName,
                parsed.GstNumber is { Length: > 0 }
                    ? "The IRD or GST number read from the invoice, " + parsed.GstNumber + ", does not pass its check digit, so it cannot find or create the payee. Check it against the invoice and enter their number above."
                    : "The invoice carries no IRD or GST number that could be read, so it cannot find or create the payee. Enter their number above.",
                suggestImage: false);
            Changed?.Invoke();
            return;
        }

        // A null holder means either no match or a failed search, and both lead on to a new
        // contractor.
        PayeeSearchResultDto? holder = await HolderOnRegisterAsync(parsed.GstNumber);
        // A holder already linked to this client is refused. The message points to the archived
        // arrangement when there is one.
        if (holder is { AlreadyLinkedToClient: true })
        {
            _prefill.Refuse(fileName, holder.ArchivedArrangementId is not null
                    ? $"The invoice is from {holder.Name}, who is already a payee for this client, archived. Bring that arrangement back rather than adding a second one."
                    : $"The invoice is from {holder.Name}, who is already a payee for this client. Open their arrangement rather than adding a second one.",
                suggestImage: false);
            Changed?.Invoke();
            return;
        }

        if (holder is not null)
        {
            // Someone this site knows already: take the payee over rather than filling the
            // new-contractor fields.
            _payeeForm.Lookup.LinkFromFile(holder);
            // The outcome names the linked holder.
            _prefill.Complete(fileName, PayeePrefillRules.Read(parsed, holder.Name));
            Edited();
            Changed?.Invoke();
            return;
        }

        ApplyNewParty(fileName, parsed);
    }

    private async Task<PayeeSearchResultDto?> HolderOnRegisterAsync(string number)
    {
        // The search uses the number's digits only. A match needs the same digits once leading
        // zeros are removed, so "012345678" and "12-345-678" both come to "12345678".
        string digits = IrdNumberRules.Digits(number);
        try
        {
            IReadOnlyList<PayeeSearchResultDto> matches =
                await _api.SearchPayeesAsync(_serviceClientId, digits);
            return matches.FirstOrDefault(p => IrdNumberRules.Digits(p.IRDNumber).TrimStart('0') == digits.TrimStart('0'));
        }
        catch (Exception)
        {
            return null; // an unreachable search must not stop the file being read
        }
    }

    private void ApplyNewParty(string fileName, ClaimInvoicePdf parsed)
    {
        if (_prefill is null || _payeeForm is null)
        {
            return;
        }

        PayeeForm form = _payeeForm;
        // A new contractor needs the create permission, so without it the read is refused and no
        // field is touched.
        if (!form.Lookup.CanCreate)
        {
            _prefill.Refuse(fileName,
                "Nobody on file holds this invoice's number, so its payee would be a new contractor, and adding contractors needs its own permission. Ask someone who can add contractors to add them first.",
                suggestImage: false);
            Changed?.Invoke();
            return;
        }

        NewParty party = form.Party;
        // The payee route decides which fields receive the name, phone and email.
        bool companyForm = form.Lookup.Route == PayeeRoute.HoldsPayments;
        // The lookup is switched to creating from the file's number before any field is filled.
        form.Lookup.CreateFromFile(parsed.GstNumber);

        if (parsed.PayeeName is { Length: > 0 } name)
        {
            if (companyForm)
            {
                Seed(party.CompanyName, name);
            }
            else
            {
                (string first, string last) = PayeePrefillRules.SplitPersonName(name);
                Seed(party.FirstName, first);
                Seed(party.LastName, last);
            }
        }

        if (parsed.Mobile is { Length: > 0 } mobile)
        {
            Seed(companyForm ? party.ContactPhone : party.Mobile, mobile);
        }

        if (parsed.Email is { Length: > 0 } email)
        {
            Seed(companyForm ? party.ContactEmail : party.Email, email);
        }

        if (parsed.Address is { Length: > 0 } address)
        {
            // The address goes in through SetText, so no FromFileValue is set for it here.
            party.Address.SetText(address);
        }

        SeedBank(parsed);
        // Null is passed where the linked path passes the holder's name.
        _prefill.Complete(fileName, PayeePrefillRules.Read(parsed, null));
        Edited();
        Changed?.Invoke();
    }

    private void SeedBank(ClaimInvoicePdf parsed)
    {
        if (_payeeForm is null)
        {
            return;
        }

        if (parsed.AccountName is { Length: > 0 } accountName)
        {
            Seed(_payeeForm.AccountName, accountName);
        }

        if (parsed.BankAccount is { Length: > 0 } account)
        {
            // The account is completed first, and the completed text is used for both the value
            // and FromFileValue, so the two match.
            string finished = BankAccountRules.Complete(account);
            _payeeForm.BankAccount.Set(finished);
            _payeeForm.BankAccount.FromFileValue = finished;
        }
    }

    // ---------- Identity ----------

    private bool BuildIdentity(UserDetailDto user)
    {
        // A client looking at their own record gets "Your details" as the head, staff get the note
        // about Human resources, and any other type gets neither.
        bool isOffice = user.UserType == UserType.Staff;
        bool isClient = user.UserType == UserType.ServiceClient;
        SetHead(isClient
            ? (ViewerUserId == user.Id ? "Your details" : "Identity & client details")
            : "Identity",
            isOffice ? "Name, personal details and office." : "Name and personal details.",
            isOffice ? "Employment facts are edited in Human resources." : null);

        // The company toggle and company name exist only when OffersCompany allows it. Later code
        // tests them for null rather than testing the user again.
        bool companyOffered = OffersCompany(user);
        ToggleField? company = companyOffered
            ? new ToggleField("This is a company", user.IsCompany,
                "Shown by the company name on every list, with the first and last name as its contact.")
            : null;
        TextField? companyName = companyOffered
            ? new TextField("Company name", user.CompanyName, false) : null;
        // The labels read as contact names when the record is already a company. They are fixed
        // here and do not follow the toggle.
        TextField first = new(user.IsCompany ? "Contact first name" : "First name", user.FirstName, true);
        TextField last = new(user.IsCompany ? "Contact last name" : "Last name", user.LastName, true);
        TextField middle = new("Middle name", user.MiddleName, false);
        TextField legal = new("Legal name", user.AlsoKnownAs, false);
        (SelectField title, Title?[] titleValues) = EnumSelect<Raldalio.Core.Enums.Title>(
            "Title", user.Title, false, "Not stated");
        DateField dob = new("Date of birth", user.DateOfBirth, isOffice);
        bool dobWithheld = user.DateOfBirthWithheld;
        // A withheld date of birth is shown locked, but the date field is still built for the
        // closure below.
        EditItem dobField = dobWithheld
            ? new LockedField("Date of birth", "Not open to you")
            : dob;
        (SelectField gender, Gender?[] genderValues) = EnumSelect<Gender>(
            "Gender", user.Gender, false, "Not stated");
        TextField otherGender = new("Gender, self-described", user.OtherGender, false,
            hint: "Used when Gender is Other.");
        // The NHI field is built for every user but is added and sent only for a client.
        TextField nhi = new("NHI", user.ServiceClientDetails?.NHINumber, isClient,
            hint: "Three letters and four digits.");
        // Only shown for a client whose record holds an answer, so nothing is sent for one never asked.
        ToggleField? totalMobility = isClient && user.ServiceClientDetails?.HasTotalMobilityCard is { } mobilityCard
            ? new ToggleField("Has a Total Mobility card", mobilityCard,
                "Said at the top of every taxi booking, and a taxi can then be booked on the card.")
            : null;

        Items.Add(new GroupHead("Name", null));
        if (company is not null && companyName is not null)
        {
            Items.Add(new FieldRow(company));
            Items.Add(new FieldRow(companyName));
        }

        Items.Add(new FieldRow(first, last));
        Items.Add(new FieldRow(middle, title));
        Items.Add(new FieldRow(legal));
        Items.Add(new GroupHead("Personal", null));
        Items.Add(new FieldRow(dobField, gender));
        Items.Add(new FieldRow(otherGender));
        if (isClient)
        {
            Items.Add(new FieldRow(nhi));
        }

        if (totalMobility is not null)
        {
            Items.Add(new FieldRow(totalMobility));
        }

        (SelectField officeSelect, int[] officeIds)? office = isOffice && _offices is not null
            ? OfficeSelect(_offices, user.OfficeId, user.OfficeName)
            : null;
        if (isOffice)
        {
            Items.Add(new GroupHead("Work", null));
            Items.Add(new FieldRow(office is { } o ? o.officeSelect : new LockedField("Office", "Not available.")));
        }

        // The closure runs at save time and reads the fields as they stand then. It returns a
        // message that stops the save, or null once the request is filled.
        _apply = request =>
        {
            // Parsed only where the date was shown.
            DateTime? date = null;
            // When the date is withheld it is not parsed and DateOfBirth goes out as null.
            if (!dobWithheld && !dob.TryParse(out date))
            {
                return "The date of birth does not read as a date.";
            }

            // The name is required only while the toggle is on, and Blank being null counts as
            // empty.
            if (company is not null && company.IsOn && companyName?.Blank is null)
            {
                return "Give the company's name.";
            }

            request.FirstName = first.Value.Trim();
            request.LastName = last.Value.Trim();
            request.MiddleName = middle.Blank;
            request.AlsoKnownAs = legal.Blank;
            // A select with nothing chosen has an index below zero and sends null. Otherwise the
            // value at the same position in the enum array is sent.
            request.Title = title.SelectedIndex < 0 ? null : titleValues[title.SelectedIndex];
            request.Gender = gender.SelectedIndex < 0 ? null : genderValues[gender.SelectedIndex];
            request.OtherGender = otherGender.Blank;
            request.DateOfBirth = date;
            if (isClient)
            {
                // The NHI is sent in upper case, and only for a client.
                request.NHINumber = nhi.Blank?.ToUpperInvariant();
            }

            if (totalMobility is not null)
            {
                request.HasTotalMobilityCard = totalMobility.IsOn;
            }

            if (company is not null)
            {
                request.IsCompany = company.IsOn;
                // The company name is sent only while the record is a company, and is cleared
                // otherwise.
                request.CompanyName = company.IsOn ? companyName?.Blank : null;
            }

            if (office.HasValue)
            {
                (SelectField sel, int[] ids) = office.Value;
                // Position 0 sends an OfficeId of 0 rather than ids[0]. Any later position sends
                // its id.
                request.OfficeId = sel.SelectedIndex > 0 ? ids[sel.SelectedIndex] : 0;
            }

            return null;
        };

        // This block is always built, so true is returned in every case.
        return true;
    }

    /// <summary>
    /// Whether a record can be recorded as a company at all. Never a client; office staff only where
    /// already a company or in a contractor role.
    /// </summary>
    public static bool OffersCompany(UserDetailDto user) => user.UserType switch
    {
        UserType.ServiceClient => false,
        UserType.Staff => user.IsCompany
            || user.RoleName is "Rostered Contractor" or "Client-funded Contractor",
        _ => true,
    };


}
