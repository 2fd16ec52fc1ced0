using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Funding;
using PayeeRouteRules = Raldalio.Client.Funding.PayeeRouteRules;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    #region Notes, Alerts and Ratings of Risk

    /// <summary>
    /// Saves the alert BuildAlert drew, with the fields as they stand when it runs: its form
    /// (<see cref="AlertForm"/>) reads them again.
    /// </summary>
    private Task<string?> SaveAlertAsync(UserDetailDto user, ServiceClientDetailsDto client, UserAlertDto? current,
        SelectField kind, AreaField headline, TextField planLabel, AreaField plan, AreaField forStaff, DateField expires)
        => new AlertForm
        {
            editor = this, user = user, client = client, current = current, kind = kind, headline = headline,
            planLabel = planLabel, plan = plan, forStaff = forStaff, expires = expires,
        }.SaveAsync();

    /// <summary>An alert being added or edited: the fields BuildAlert builds, read by its save.</summary>
    private sealed partial class AlertForm
    {
    public Task<string?> SaveAsync() => SaveAlertAsync();

    private Raldalio.Client.IRaldalioApiClient _apiClient => editor._apiClient;
    private string Said(Exception ex) => editor.Said(ex);

    /// <summary>The expiry rule, told whether the alert is on file already (and so has Remove).</summary>
    private static string? AlertExpiryRefusal(DateTime? expires, DateTime today, bool isEditing)
        => ProfileEditor.AlertExpiryRefusal(expires, today, canRemove: isEditing);

    /// <summary>Saves the client's alerts.</summary>
    private async Task<string?> SaveAlertAsync()
    {
        if (kind.SelectedIndex < 0) return "Pick the kind of alert.";
        if (headline.Blank is null) return "Give the alert a headline — the action to take.";
        if (!expires.TryParse(out DateTime? until)) return "The expiry does not read as a date.";
        // Keep the expiry the file carries unless the officer has actually moved
        // its date.
        DateTime? refreshedUntil = until.HasValue && until.Value.Date == current?.ExpiresAt?.Date
            ? current.ExpiresAt
            : until;
        // The expiry rule is asked only when the expiry differs from the one on file. An alert
        // saved again with its old date, even one already past, is not refused for it. isEditing
        // tells the rule whether an alert already exists.
        if (!Equals(refreshedUntil, current?.ExpiresAt)
            && AlertExpiryRefusal(refreshedUntil, Raldalio.Core.Time.NzClock.Today,
                isEditing: current != null) is { } refusal) return refusal;

        List<UserAlertItemRequest> items = AlertItems(client.Alerts);
        // On an edit, the record with the current alert's Id must be among the items read from the
        // client. First throws if it is not.
        UserAlertItemRequest record = current is not null
            ? items.First(i => i.Id == current.Id)
            : new UserAlertItemRequest { IsActive = true };
        // A new alert is added to the list before its fields are filled in. The list holds the
        // same object, so the assignments below still reach what is sent.
        if (current is null) items.Add(record);

        record.AlertType = AlertKinds[kind.SelectedIndex];
        record.Note = headline.Blank;
        record.PlanLabel = planLabel.Blank;
        record.PlanSteps = plan.Blank;
        record.StaffDirective = forStaff.Blank;
        record.ExpiresAt = refreshedUntil;

        try
        {
            // The whole alert list goes to the server, not just this one. That way the other
            // alerts are sent back as they were read, and this record is changed among them.
            await _apiClient.UpdateUserAlertsAsync(user.Id,
                new UpdateUserAlertsRequest { Alerts = items });
            return null;
        }
        catch (Exception ex) { return Said(ex); }
    }
    }
    #endregion

    #region For the client side's own record
    /// <summary>The claim form's own state: the fields BuildClaimForm builds, read
    /// again by the checks and the save below.</summary>
    private sealed partial class ClaimFormScope
    {
    public ProfileEditor editor;
    public int documentId;
    public ServiceDocumentClaimsDto doc;
    public ServiceClaimListDto? claim;
    public ServiceLineListDto? line;
    public string lineLabel;
    public bool isNew, readOnly;
    public decimal left;
    public DateTime today;
    public int? pid, created;
    public List<PaymentArrangementDto> payees;
    public List<FundingPurpose> purposes;
    public SelectField payee, purpose, addressedTo;
    public DateField from, to;
    public TextField amount, reference, bankOnInvoice;
    public ToggleField advance;
    public AreaField note, adminNote;
    public FilesField invoices, proof;

    /// <summary>This payee's invoice number found on another of the client's claims
    /// (<see cref="ReadSameInvoiceAsync"/>), kept apart from the editor's finding of the same
    /// amount on the same date.</summary>
    private SameInvoiceFinding? _sameInvoice;

    // What the checks read of the editor.
    private bool ManagesClaims => editor.ManagesClaims;
    private bool ReadsOwnRecord => editor.ReadsOwnRecord;
    private UserDetailDto _user => editor._user;
    private Raldalio.Client.IRaldalioApiClient _apiClient => editor._apiClient;
    private Action? Changed => editor.Changed;
    private string? Rule(string? refusal) => editor.Rule(refusal);

    // What the editor's builder reads of the form.
    internal bool Offers(PaymentArrangementDto p) => OffersPayee(p);
    internal string? Refusal() => ClaimMissing();
    internal MoneyCheck? Check() => ClaimMoneyCheck();
    internal Task<IReadOnlyList<QueueCheck>> SheetChecksAsync() => QueueChecksAsync();
    internal string Status() => DerivedStatus();
    internal string? Footnote() => AccrualNote();
    internal string? SameInvoiceNote() => ReferenceDuplicate();
    internal string? ReferenceNote() => ReferenceFinding();
    internal Task CheckSameInvoiceAsync() => ReadSameInvoiceAsync();

    /// <summary>
    /// A read-only claim shows each field the builder marked <see cref="DoneFields.Done"/> as
    /// the text it was given there.
    /// </summary>
    internal void LockDone(List<EditItem> items)
    {
        for (int i = 0; i < items.Count; i++)
            if (items[i] is FieldRow row)
                items[i] = new FieldRow(Locked(row.Left), row.Right is null ? null : Locked(row.Right)) { When = row.When };
    }

    private EditItem Locked(EditItem item)
        => item is EditField field && field.DoneText is { } shown ? Lockable(field, shown) : item;


    /// <summary>Whether a payee is offered in the picker: one that can be claimed
    /// (a provider only where claims are managed here), or the one the claim
    /// already points at.</summary>
    private bool OffersPayee(PaymentArrangementDto p)
        => p.CanBeClaimed && (ManagesClaims || !p.IsProvider)
           || p.Id == claim?.PaymentInformationId;

    /// <summary>Whether a payee is kept out of the picker although it is not
    /// archived — one that cannot be claimed and is not the claim's own.</summary>
    private bool WithheldPayee(PaymentArrangementDto p)
        => !p.IsArchived && !p.CanBeClaimed && p.Id != claim?.PaymentInformationId;

    /// <summary>Whether this is the payee the claim points at.</summary>
    private bool IsPointedAt(PaymentArrangementDto p) => p.Id == pid;

    /// <summary>The payee picked, or null while none is.</summary>
    internal PaymentArrangementDto? PaidTo()
        => payee.SelectedIndex < 0 || payee.SelectedIndex >= payees.Count
            ? null
            : payees[payee.SelectedIndex];

    /// <summary>Whether a funding purpose is offered: a provider purpose only where
    /// claims are managed here, or when it is the claim's own.</summary>
    private bool OffersPurpose(FundingPurpose p)
        => ManagesClaims || !ClaimRules.IsProviderPurpose(p) || p == claim?.FundingPurpose;

    /// <summary>The funding purpose picked, or null while none is.</summary>
    internal FundingPurpose? SelectedPurpose()
        => purpose.SelectedIndex < 0 || purpose.SelectedIndex >= purposes.Count
            ? null
            : purposes[purpose.SelectedIndex];

    /// <summary>Shows who the officer thinks they would be paying, in their own
    /// words — the client side does not speak of an arrangement.</summary>
    private string? WhereTheMoneyGoes()
        => ClientFundingRules.WhereTheMoneyGoes(PaidTo(), ReadsOwnRecord);

    /// <summary>
    /// Reads what the officer typed as an amount — a plain number, no symbol or
    /// commas. An amount that cannot be read is reported as one, not taken as
    /// nothing.
    /// </summary>
    private bool TryAmount(out decimal value)
        => TryDecimal(amount.Value, out value) && amount.Value.Trim().Length > 0;

    /// <summary>Words who the invoice is addressed to — in the client's words when
    /// the officer reads the client's own record.</summary>
    private string Addressed(InvoiceAddressedTo addressedTo)
        => ClaimRoutingRules.AddressedToLabelFor(addressedTo, ReadsOwnRecord);

    /// <summary>
    /// Reads the choice made on the addressed field as the enum it offers, so a
    /// same-entity rule can ask about it. A still-unanswered choice reads as no
    /// answer.
    /// </summary>
    private InvoiceAddressedTo SelectedAddressedTo()
        => addressedTo.SelectedIndex < 0
            ? InvoiceAddressedTo.Unknown
            : ClaimRoutingRules.AddressedToChoices[addressedTo.SelectedIndex];

    /// <summary>
    /// Whether GST is split out for the selected payee, given who the invoice is
    /// addressed to.
    /// </summary>
    private bool SelectedPayeeGst()
    {
        // PaidTo is read once here so the payee and the GST rule below see the same pick.
        PaymentArrangementDto? payee = PaidTo();
        InvoiceAddressedTo answer = SelectedAddressedTo();
        // While the addressed choice is unanswered, GST is never split, whatever the payee's
        // registration.
        return payee is not null && answer != InvoiceAddressedTo.Unknown
            && ClaimRules.SplitsGst(payee.GSTRegistered, answer);
    }

    /// <summary>The GST exclusive amount of this claim, to the cent. A dash when the
    /// amount does not read.</summary>
    private string? ClaimExclusive()
        => TryAmount(out decimal total)
            ? FundingText.Cents(ClaimRules.ExcludingGst(total, true))
            : "—";

    /// <summary>The GST itself on this claim, same rule. A dash when it does not read.</summary>
    private string? ClaimGst()
        => TryAmount(out decimal total)
            ? FundingText.Cents(ClaimRules.Gst(total, true))
            : "—";

    /// <summary>
    /// Reads the invoice number against the identities the system holds, as the
    /// officer types it, so the worker who keys their own name in the wrong order
    /// sees it before the claim reaches the payer's desk.
    /// </summary>
    private string? ReferenceFinding()
        => ClaimReferenceRules.Finding(reference.Value,
            _user?.FirstName, _user?.LastName,
            PaidTo()?.Name,
            purpose.Selected, ReadsOwnRecord);

    /// <summary>
    /// Names the same invoice already on file for the selected payee, as the
    /// officer types the invoice number.
    /// </summary>
    private string? ReferenceDuplicate()
        => _sameInvoice?.LineFor(PaidTo()?.Id, reference.Value);

    /// <summary>
    /// Asks the server whether this invoice number is already on file for the
    /// selected payee, and keeps what it finds.
    /// </summary>
    private async Task ReadSameInvoiceAsync()
    {
        PaymentArrangementDto? payee = PaidTo();
        // With no payee picked there is nothing to look the invoice up against, so the server is
        // not asked.
        if (payee is null) return;
        SameInvoiceFinding? finding = await ClaimInvoiceImport.FindSameInvoiceAsync(
            _apiClient, payee.ServiceClientId, payee.Id, reference.Value);
        // A null finding leaves any earlier finding in place, and the drawer is not redrawn for
        // it.
        if (finding is null) return;
        _sameInvoice = finding;
        Changed?.Invoke();
    }

    /// <summary>Reads the payee and the service dates as the officer typed them; a
    /// date that does not read as a date counts as nothing yet.</summary>
    private (int? PaidToId, DateTime? From, DateTime? To, string? Invoice) ClaimWindow()
    {
        int? payeeId = PaidTo()?.ContractorId;
        // A date that does not read becomes null here rather than blocking. This window is a
        // reading of the drawer, not a check.
        DateTime? from = this.from.TryParse(out DateTime? a) ? a : null;
        DateTime? to = this.to.TryParse(out DateTime? b) ? b : null;
        return (payeeId, from, to, reference.Blank);
    }

    /// <summary>
    /// Whether the claim as the officer has drawn it has a service period on which
    /// payment in advance is offered, or is a claim already in history.
    /// </summary>
    private bool HasEnded()
    {
        // Either an end date on which pay in advance is offered, or a claim already in History,
        // counts as ended. A History claim counts even when the end date does not read.
        if (to.TryParse(out DateTime? end) && end is { } e
            && ClaimRules.OffersPayInAdvance(e, today)) return true;
        return claim is { Status: ServiceClaimStatus.History };
    }

    /// <summary>Whether the officer took that offer for this edit — pays it before
    /// the duration completes. Only meaningful once HasEnded is true.</summary>
    private bool PaidInAdvance() => HasEnded() && advance.IsOn;

    /// <summary>The refusal for a claim paid in advance without a reason note.
    /// Null once the note is there, and to a claim that is not one paid in
    /// advance.</summary>
    private string? ClaimAdvanceNote()
        => PaidInAdvance() && note.Blank is null
            ? "Enter a note if payment has been requested in advance. The claim cannot be added without one."
            : null;

    /// <summary>
    /// Whether the bank account printed on the claim's own invoice is the payee's
    /// account — read from each as the officer types it. Null while no payee is
    /// picked.
    /// </summary>
    private string? ClaimBankFinding()
    {
        // A missing payee gives null rather than a refusal. The missing payee is named earlier in
        // ClaimMissing.
        PaymentArrangementDto? payee = PaidTo();
        return payee is null ? null
            : ClaimRoutingRules.BankMismatchRefusal(bankOnInvoice.Blank, payee.BankAccount, payee.Name);
    }

    /// <summary>
    /// Whether the selected payee must be paid on proof of payment, unless the
    /// purpose is one the rule waives (see
    /// <see cref="ClaimRoutingRules.WaivesProofOfPayment"/>).
    /// </summary>
    private bool ProofRequired(PaymentArrangementDto paidTo)
        => paidTo.ProofOfPaymentRequired
           && (SelectedPurpose() is not { } purposeId
               || !ClaimRoutingRules.WaivesProofOfPayment(paidTo.Type, purposeId));

    /// <summary>Whether the selected payee is one that must be paid on proof.</summary>
    private bool ProofRequired()
        => PaidTo() is { } paidTo && ProofRequired(paidTo);

    /// <summary>The status the derivation gives as the drawer stands — the one an
    /// edit shows, and a claim added takes — on the service period's end, NEXT's
    /// own "today", payment in advance and the amount. A claim shown read-only, or
    /// one already held or paid, stays where it is.</summary>
    private string DerivedStatus()
    {
        // A read-only drawer, or a claim already Held or Paid, keeps the status it carries rather
        // than a derived one. Editing the dates or the amount cannot move it.
        if (claim is { } current
            && (readOnly || current.Status is ServiceClaimStatus.Held or ServiceClaimStatus.Paid))
            return current.StatusDisplay;
        // An end date that does not read, or is empty, is taken as today. The status then still
        // derives while the drawer is half filled in.
        DateTime ends = to.TryParse(out DateTime? e) && e is { } end ? end : today;
        // An amount that does not read counts as zero for the status only. It is not written
        // anywhere.
        decimal amountBilled = TryAmount(out decimal billed) ? billed : 0;
        return ClaimStatusText.Label(ClaimRules.DeriveStatus(
            ends, PaidInAdvance(), amountBilled, today));
    }

    /// <summary>
    /// The payee's review outcome and the service line's accrual line as the
    /// drawer stands, joined by a space. Null while no payee is picked.
    /// </summary>
    private string? AccrualNote()
    {
        if (PaidTo() is not { } paidTo) return null;
        string?[] parts =
        {
            PayeeRouteRules.ClaimOutcome(paidTo.Name, paidTo.ReviewRule, paidTo.ReviewLimit, paidTo.ReviewPeriod),
            PayeeRouteRules.AccrualLine(
                SelectedPurpose().GetValueOrDefault(),
                TryAmount(out decimal total) ? total : null,
                line?.AccrualPercentage),
        };
        // Null parts are dropped before joining. With both parts null the result is an empty
        // string, not null.
        return string.Join(" ", parts.Where(s => s != null));
    }

    /// <summary>
    /// Names what is blocking save on the drawer being edited; null once it is
    /// complete.
    /// </summary>
    private string? ClaimMissing()
    {
        // The checks run in this order and only the first failure is named. A drawer missing
        // several things shows them one at a time.
        if (purpose.SelectedIndex < 0) return "Pick the funding purpose.";
        if (PaidTo() is not { } paidTo) return "Pick who this is paid to.";
        if (!from.TryParse(out DateTime? start) || start is null) return "Give the service period a start date.";
        if (!to.TryParse(out DateTime? end) || end is null) return "Give the service period an end date.";
        // A period that starts and ends on the same day passes; only an end strictly before the
        // start is refused.
        if (start is { } s && end is { } en && en < s) return "The service period ends before it starts.";
        // The sample amount shows the form expected: plain digits with a decimal point, no symbol
        // or commas.
        if (!TryAmount(out decimal total)) return "The amount as invoiced reads like 1840.00.";
        if (addressedTo.SelectedIndex < 0) return "Say who the invoice is addressed to.";
        if (reference.Blank is null) return "A claim needs the invoice number it is claimed against.";
        // The invoice's bank account is compared with the payee's only for a new claim. An edit
        // keeps whatever account it was added with.
        if (isNew && ClaimBankFinding() is { } routing) return routing;
        if (ClaimAdvanceNote() is { } advanceNote) return advanceNote;
        // A claim for more than the authorisation has left is refused, except a
        // top-up, which covers the shortfall.
        if (purposes[purpose.SelectedIndex] != FundingPurpose.CoveragePayInAddition
            && ClaimRules.Exceeds(ClaimRules.ExcludingGst(total, SelectedPayeeGst()), left))
            return $"A claim for more than this service authorisation has left is refused — {FundingText.Cents(left)} is left.";
        string? file = FileRefusal(invoices, isNew, ClaimFileRequired);
        // For a new claim the file refusal goes through Rule. For an edit it is returned as
        // FileRefusal gives it.
        if ((isNew ? Rule(file) : file) is { } fileRefusal) return fileRefusal;
        // Proof of payment is asked for only when adding, and only for a payee whose rule requires
        // it and whose purpose does not waive it.
        if (isNew && ProofRequired(paidTo) && !proof.HasAny)
        {
            // The same refusal is worded for the officer reading someone else's record ("the
            // client") or their own ("you").
            if (!ReadsOwnRecord)
                return "Proof of payment is required for this payee. The client has paid this already, so the claim pays them back. Attach a copy of the bank transaction showing the client's name and the payment, or a receipt showing it was paid.";
            return "Proof of payment is required for this payee. You have paid this already, so the claim pays you back. Attach a copy of the bank transaction showing your name and the payment, or a receipt showing it was paid.";
        }
        return null;
    }

    /// <summary>What the worker sees while checking a new claim's payee against
    /// their own records — who is paid, into which account, how much, for what
    /// purpose and against which invoice.</summary>
    private MoneyCheck? ClaimMoneyCheck()
        => isNew
            ? new MoneyCheck("Check who is being paid",
                MoneyCheckRules.ClaimRows(PaidTo()?.Name, PaidTo()?.BankAccount,
                    TryAmount(out decimal amount) ? FundingText.Cents(amount) : null,
                    purpose.Selected, reference.Blank))
            : null;

    /// <summary>Shows the field as it is, or locked with the given text while the
    /// drawer is read-only.</summary>
    private EditItem Lockable(EditField editField, string shown)
        => readOnly ? new LockedField(editField.Label, shown, null) : editField;

    /// <summary>Asks the server's queue checks about the claim as drawn.</summary>
    private async Task<IReadOnlyList<QueueCheck>> QueueChecksAsync()
    {
        // The results of these reads are ignored on purpose. An unreadable start or end is sent as
        // today, and an unreadable purpose is sent as the enum's default. The check can therefore
        // run on a drawer that would not yet save.
        from.TryParse(out DateTime? start);
        to.TryParse(out DateTime? end);
        TryAmount(out decimal total);
        return await _apiClient.CheckDraftClaimAsync(new Raldalio.Application.DTOs.Funding.DraftClaimCheckRequest
        {
            ServiceDocumentId = documentId,
            PaymentInformationId = PaidTo()?.Id,
            PayeeName = PaidTo()?.Name,
            ClaimStartDate = start ?? today,
            ClaimEndDate = end ?? today,
            Amount = total,
            FundingPurpose = SelectedPurpose() ?? default,
            Reference = reference.Blank,
            HasDocument = invoices.HasAny,
            InvoiceAddressedTo = SelectedAddressedTo(),
        });
    }

    }
    #endregion
}
