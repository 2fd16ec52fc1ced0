/*
 * Three editing workflows built on WfWorkflow: deciding on a funding claim, editing a contractor,
 * and editing the provider record. Each is built from an API client, a record or claim, and a
 * scope enum that picks which fields, texts and request apply. The constructor copies the stored
 * values into editable properties. Each setter stores a value and then calls Notify. CanNext,
 * IsDirty, Progress and Rule are worked out from the current values and the scope, and FinishAsync
 * sends one request through RunAsync, calling Done with the record's id only when RunAsync yields
 * true.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Hcss;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Funding.Workflows;

/// <summary>Hold, deny, correct or pay in advance, on one claim or on an IRD pair.</summary>
public sealed partial class ClaimDecisionWorkflow : WfWorkflow
{
    /// <summary>
    /// Used only by FinishAsync, to send the one request the scope selects.
    /// </summary>
    private readonly IRaldalioApiClient _api;

    /// <summary>
    /// Purpose, Start and End start as the claim's own values, with dates cut to midnight, so
    /// HasChanges is false until the user edits a correction field.
    /// </summary>
    public ClaimDecisionWorkflow(IRaldalioApiClient api, FundingClaimRowDto claim, ClaimDecisionScope scope)
    {
        _api = api;
        Claim = claim;
        Scope = scope;
        Purpose = claim.Purpose;
        Start = claim.ClaimStartDate.Date;
        End = claim.ClaimEndDate.Date;
        // Compares date parts only, so a claim running from 9:00 to 17:00 on one day shows as a
        // single day rather than a range.
        var period = claim.ClaimStartDate.Date == claim.ClaimEndDate.Date ? FundingText.Day(claim.ClaimStartDate) : FundingText.Range(claim.ClaimStartDate, claim.ClaimEndDate);
        // The subtitle joins the amount, the purpose label, the period and the payee text with
        // middle dots.
        Subtitle = $"{FundingText.Cents(claim.Amount)} · {claim.PurposeDisplay} · {period} · {PaidTo}";
    }

    public FundingClaimRowDto Claim { get; }
    public ClaimDecisionScope Scope { get; }

    /// <summary>
    /// Gets the "IRD — " prefix only when IrdClaim is set, and falls back to fixed text when
    /// PayeeName is null.
    /// </summary>
    string PaidTo => (Claim.IrdClaim ? "IRD — " : string.Empty) + (Claim.PayeeName ?? "no payee recorded");

    /// <summary>One half of an IRD pair: the other half is decided and corrected with it.</summary>
    public bool IsPair => Claim.PairClaimId != null;

    /// <summary>
    /// Any scope other than Hold, Deny or Advance gets the correction text; StepNames reuses this
    /// value as its only step.
    /// </summary>
    public override string Eyebrow => Scope switch
    {
        ClaimDecisionScope.Hold => "Hold a claim",
        ClaimDecisionScope.Deny => "Deny a claim",
        ClaimDecisionScope.Advance => "Pay in advance",
        _ => "Correct a claim"
    };

    public override string Title => ClaimRules.Name(Claim.ReferenceShown, Claim.Id) + " · " + Claim.ClientName;

    /// <summary>
    /// A single step, so the workflow is one page named after the eyebrow.
    /// </summary>
    public override IReadOnlyList<string> StepNames => [Eyebrow];

    public override bool Wide => false;

    /// <summary>
    /// Only denial is flagged as dangerous; hold, advance and correction are not.
    /// </summary>
    public override bool IsDanger => Scope == ClaimDecisionScope.Deny;

    public override string FinishLabel => Scope switch
    {
        ClaimDecisionScope.Hold => "Hold this claim",
        ClaimDecisionScope.Deny => "Deny this claim",
        ClaimDecisionScope.Advance => "Pay in advance",
        _ => "Save the correction"
    };

    /// <summary>
    /// Only the correction text is built per claim, naming the client whose log records it.
    /// </summary>
    public override string Rule => Scope switch
    {
        ClaimDecisionScope.Hold => "Sends it back to Funding › Review with this reason and note, for a manager to chase. It stays in the payments queue as On hold, keeps the stage it is at now, and nothing pays it until it is released — by payments, or by the manager clearing the review.",
        ClaimDecisionScope.Deny => "Final. It leaves the payments queue; the reason, your words and your name stay on the claim, read on the client's Funding tab.",
        ClaimDecisionScope.Advance => "It is confirmed now, by you, and the next direct credit takes it. The reason stays on the claim.",
        _ => "The correction is written against the claim and is in " + Claim.ClientName + "'s log, with who and when."
    };

    public string Reason { get; private set; } = string.Empty;

    public void SetReason(string value) { Reason = value; Notify(); }

    public string Note { get; private set; } = string.Empty;

    public void SetNote(string value) { Note = value; Notify(); }

    /// <summary>
    /// Defaults to seven days after the day the workflow is built; the setter drops any time of
    /// day.
    /// </summary>
    public DateTime LookAgain { get; private set; } = DateTime.Today.AddDays(7);

    public void SetLookAgain(DateTime value) { LookAgain = value.Date; Notify(); }

    /// <summary>
    /// Correction and any other unlisted scope fall through to the hold reasons, though
    /// correction's CanNext never reads Reason.
    /// </summary>
    public IReadOnlyList<string> Reasons => Scope switch
    {
        ClaimDecisionScope.Deny => PaymentQueueRules.DenyReasons,
        ClaimDecisionScope.Advance => PaymentQueueRules.AdvanceReasons,
        _ => PaymentQueueRules.HoldReasons
    };

    public string AdvanceWhen => "The service period ends " + FundingText.Day(Claim.ClaimEndDate) + ". Saving confirms it now, so the next direct credit pays it before then.";

    public string DenyWarning => "Denying is final. Nothing pays this claim and no direct credit takes it; a correction is entered as a new claim, with its own review. " + FundingText.Cents(Claim.Amount) + " goes back onto what " + Claim.ClientName + " has left to spend.";

    /// <summary>
    /// A correction shows no queue checks; every other scope shows the checks carried on the
    /// claim's payment.
    /// </summary>
    public IReadOnlyList<QueueCheck> Checks => Scope == ClaimDecisionScope.Correct ? [] : Claim.Payment.Checks;

    public FundingPurpose Purpose { get; private set; }
    public DateTime Start { get; private set; }
    public DateTime End { get; private set; }

    public void SetPurpose(FundingPurpose value) { Purpose = value; Notify(); }
    public void SetStart(DateTime value) { Start = value.Date; Notify(); }
    public void SetEnd(DateTime value) { End = value.Date; Notify(); }

    /// <summary>
    /// Built once for the type: every purpose except the two excluded values, sorted by display
    /// label.
    /// </summary>
    public static IReadOnlyList<FundingPurpose> Purposes { get; } = Enum.GetValues<FundingPurpose>()
        .Where(p => p != FundingPurpose.PleaseSelect && p != FundingPurpose.InfrastructureSetup)
        .OrderBy(p => FundingPurposeText.Label(p)).ToList();

    public string CorrectionFoot => "The amount, the payee and the invoice number are not corrected here — they come off the invoice, and a wrong one of those is a denial and a new claim." + (IsPair ? " This claim and its IRD claim carry the same period, so both are corrected." : string.Empty);

    /// <summary>
    /// Compares against the claim's dates cut to their date part, matching the constructor, so a
    /// time of day on the stored dates never counts as a change.
    /// </summary>
    bool HasChanges => Purpose != Claim.Purpose || Start != Claim.ClaimStartDate.Date || End != Claim.ClaimEndDate.Date;

    /// <summary>
    /// A correction needs a change and an end not before the start; a one-day period is allowed.
    /// Example: Start on the 10th and End on the 9th gives false even with a new purpose.
    /// </summary>
    public override bool CanNext => Scope switch
    {
        ClaimDecisionScope.Hold => PaymentQueueRules.HoldIsComplete(Reason, Note, LookAgain),
        ClaimDecisionScope.Deny => PaymentQueueRules.DenyIsComplete(Reason, Note),
        ClaimDecisionScope.Advance => PaymentQueueRules.AdvanceIsComplete(Reason, Note),
        _ => HasChanges && End >= Start
    };

    /// <summary>
    /// Here Deny is the fallback branch. For a correction the no-change message wins over the
    /// reversed-period message. Hold names its look-again day only once CanNext is true.
    /// </summary>
    public override string Progress => Scope switch
    {
        ClaimDecisionScope.Correct => !HasChanges ? "Nothing changed yet" : End < Start ? "The service period ends before it starts" : "Corrected by you, today",
        ClaimDecisionScope.Hold => CanNext ? "Held until " + FundingText.Day(LookAgain) : PaymentQueueRules.HoldGate(Reason, Note, LookAgain),
        ClaimDecisionScope.Advance => PaymentQueueRules.AdvanceGate(Reason, Note),
        _ => PaymentQueueRules.DenyGate(Reason, Note)
    };

    /// <summary>
    /// Any reason at all counts, but a note counts only if it is more than whitespace, so a note of
    /// spaces alone leaves the workflow clean.
    /// </summary>
    public override bool IsDirty => Scope == ClaimDecisionScope.Correct ? HasChanges : Reason.Length > 0 || Note.Trim().Length > 0;

    public override string DiscardLine => Scope == ClaimDecisionScope.Correct ? "The correction you started is not saved." : "The reason and the note you started are not saved, and the claim is left as it was.";

    /// <summary>
    /// The note is trimmed before sending and the reason is sent as chosen; a correction sends only
    /// purpose and dates. Done runs only when RunAsync reports success.
    /// </summary>
    protected override async Task FinishAsync()
    {
        if (await RunAsync(() => Scope switch
        {
            ClaimDecisionScope.Hold => _api.HoldClaimAsync(Claim.Id, new HoldClaimRequest { Reason = Reason, Note = Note.Trim(), LookAgainOn = LookAgain }),
            ClaimDecisionScope.Deny => _api.DenyClaimAsync(Claim.Id, new DenyClaimRequest { Reason = Reason, Note = Note.Trim() }),
            ClaimDecisionScope.Advance => _api.PayClaimInAdvanceAsync(Claim.Id, new AdvanceClaimRequest { Reason = Reason, Note = Note.Trim() }),
            _ => _api.CorrectClaimAsync(Claim.Id, new CorrectClaimRequest { Purpose = Purpose, Start = Start, End = End })
        })) Done(Claim.Id);
    }

    /// <summary>Whether a claim can take this decision, read from its payment state.</summary>
    public static bool Offers(ClaimDecisionScope scope, FundingClaimRowDto claim) => scope switch
    {
        ClaimDecisionScope.Hold => PaymentQueueRules.CanHold(claim.Payment.State),
        ClaimDecisionScope.Deny => claim.Payment.State is not (PaymentQueueState.PaidWithinCap or PaymentQueueState.Advance or PaymentQueueState.Credited),
        ClaimDecisionScope.Advance => claim.Payment.State == PaymentQueueState.InfoOnly && !claim.IrdClaim,
        _ => !claim.IrdClaim && !claim.AutoGenerated && claim.Payment.State is not (PaymentQueueState.PaidWithinCap or PaymentQueueState.Advance or PaymentQueueState.Credited)
    };
}

/// <summary>Edits to a contractor's name and IRD number, or to its contact and address, applied at once.</summary>
public sealed class ContractorEditWorkflow : WfWorkflow
{
    /// <summary>
    /// The record as loaded; it stays unchanged and is the baseline for IsDirty, the address rule
    /// and the id sent on save.
    /// </summary>
    private readonly IRaldalioApiClient _api;
    private readonly FundingContractorDto _record;

    /// <summary>
    /// Null stored values become empty strings so the text fields never hold null; with no address
    /// on record every address field starts empty.
    /// </summary>
    public ContractorEditWorkflow(IRaldalioApiClient api, FundingContractorDto record, ContractorScope scope)
    {
        _api = api;
        _record = record;
        Scope = scope;
        IsCompany = record.IsOrganisation;
        CompanyName = record.CompanyName ?? string.Empty;
        FirstName = record.ContactFirstName ?? string.Empty;
        LastName = record.ContactLastName ?? string.Empty;
        IrdNumber = record.IrdNumber ?? string.Empty;
        Mobile = record.Mobile ?? string.Empty;
        Email = record.Email ?? string.Empty;
        Line1 = record.Address?.Line1 ?? string.Empty;
        Line2 = record.Address?.Line2 ?? string.Empty;
        Suburb = record.Address?.Suburb ?? string.Empty;
        City = record.Address?.City ?? string.Empty;
        Postcode = record.Address?.Postcode ?? string.Empty;
        Subtitle = record.Name;
    }

    public ContractorScope Scope { get; }
    public bool IsCompany { get; }

    public override string Eyebrow => "Contractor";

    public override string Title => Scope == ContractorScope.Identity ? "Name and IRD number" : "Contact and address";

    /// <summary>
    /// One step, titled by the scope.
    /// </summary>
    public override IReadOnlyList<string> StepNames => [Title];
    public override string FinishLabel => "Save";
    public override bool Wide => false;

    public override string Rule => "Applies at once, with no review. Each field changed is a line on the contractor's History, under your name.";

    /// <summary>
    /// Counts only clients that are not archived before asking for the shared-record wording.
    /// </summary>
    public string SharedLine => ContractorEditRules.SharedLine(_record.Clients.Count(c => !c.IsArchived));

    public string CompanyName { get; private set; }
    public void SetCompanyName(string v) { CompanyName = v; Notify(); }

    public string FirstName { get; private set; }
    public void SetFirstName(string v) { FirstName = v; Notify(); }

    public string LastName { get; private set; }
    public void SetLastName(string v) { LastName = v; Notify(); }

    public string IrdNumber { get; private set; }
    public void SetIrdNumber(string v) { IrdNumber = v; Notify(); }

    public string Reason { get; private set; } = string.Empty;
    public void SetReason(string v) { Reason = v; Notify(); }

    /// <summary>
    /// A null result means the name is acceptable; CanNext treats any non-null text as a refusal.
    /// </summary>
    public string IdentityError => ContractorEditRules.IdentityRefusal(IsCompany, CompanyName, FirstName, LastName);
    /// <summary>
    /// The IRD check is given null as its second argument.
    /// </summary>
    public string IrdError => ContractorEditRules.IrdRefusal(IrdNumber, null);

    public string Mobile { get; private set; }
    public void SetMobile(string v) { Mobile = v; Notify(); }

    public string Email { get; private set; }
    public void SetEmail(string v) { Email = v; Notify(); }

    public string Line1 { get; private set; }
    public void SetLine1(string v) { Line1 = v; Notify(); }

    public string Line2 { get; private set; }
    public void SetLine2(string v) { Line2 = v; Notify(); }

    public string Suburb { get; private set; }
    public void SetSuburb(string v) { Suburb = v; Notify(); }

    public string City { get; private set; }
    public void SetCity(string v) { City = v; Notify(); }

    public string Postcode { get; private set; }
    public void SetPostcode(string v) { Postcode = v; Notify(); }

    public string EmailError => ContractorEditRules.ContactRefusal(Email);

    /// <summary>An address already on the record may not lose its first line.</summary>
    public string? AddressError => _record.Address is not null && Line1.Trim().Length == 0 ? "An address needs its first line." : null;

    /// <summary>
    /// Each scope checks only its own fields. An email error does not block an identity edit, and a
    /// name error does not block a contact edit.
    /// </summary>
    public override bool CanNext => Scope == ContractorScope.Identity
        ? IdentityError is null && IrdError is null
        : EmailError is null && AddressError is null;

    /// <summary>
    /// Compares through Differs, so trimming or adding spaces does not make the form dirty. The
    /// reason counts only for identity edits.
    /// </summary>
    public override bool IsDirty => Scope == ContractorScope.Identity
        ? Differs(CompanyName, _record.CompanyName) || Differs(FirstName, _record.ContactFirstName) || Differs(LastName, _record.ContactLastName) || Differs(IrdNumber, _record.IrdNumber) || Reason.Trim().Length > 0
        : Differs(Mobile, _record.Mobile) || Differs(Email, _record.Email) || Differs(Line1, _record.Address?.Line1) || Differs(Line2, _record.Address?.Line2)
            || Differs(Suburb, _record.Address?.Suburb) || Differs(City, _record.Address?.City) || Differs(Postcode, _record.Address?.Postcode);

    public override string DiscardLine => "Nothing on the contractor's record has changed.";

    /// <summary>
    /// Trims both sides, treats a null stored value as empty and compares case-sensitively.
    /// Example: " Smith " against "Smith" is no change, but "smith" against "Smith" is a change.
    /// </summary>
    static bool Differs(string typed, string? stored) => !string.Equals(typed.Trim(), stored?.Trim() ?? string.Empty, StringComparison.Ordinal);

    /// <summary>
    /// Identity sends null for the company name when the record is not an organisation, and sends
    /// null for a blank reason. Contact sends every field trimmed, empty strings included.
    /// </summary>
    protected override async Task FinishAsync()
    {
        if (await RunAsync(async () =>
        {
            if (Scope == ContractorScope.Identity)
            {
                await _api.UpdateContractorIdentityAsync(_record.Id, new UpdateContractorIdentityRequest
                {
                    CompanyName = IsCompany ? CompanyName.Trim() : null, FirstName = FirstName.Trim(), LastName = LastName.Trim(),
                    IrdNumber = IrdNumber.Trim(), Reason = Reason.Trim().Length > 0 ? Reason.Trim() : null
                });
            }
            else
            {
                await _api.UpdateContractorContactAsync(_record.Id, new UpdateContractorContactRequest
                {
                    Mobile = Mobile.Trim(), Email = Email.Trim(), AddressLine1 = Line1.Trim(), AddressLine2 = Line2.Trim(),
                    Suburb = Suburb.Trim(), City = City.Trim(), Postcode = Postcode.Trim()
                });
            }
        })) Done(_record.Id);
    }
}

/// <summary>Edits to the one provider record every client's Provider account points at.</summary>
public sealed class ProviderEditWorkflow : WfWorkflow
{
    public const string GstOn = "On means three twenty-thirds of every claim paid to the provider is GST, shown separately on the statement. Off means no GST on any of them.";

    private readonly IRaldalioApiClient _api;
    private readonly ProviderRecordDto _record;

    /// <summary>
    /// LegalName is copied as stored, while every other optional field falls back to an empty
    /// string. The subtitle text is chosen by scope.
    /// </summary>
    public ProviderEditWorkflow(IRaldalioApiClient api, ProviderRecordDto record, ProviderScope scope)
    {
        _api = api;
        _record = record;
        Scope = scope;
        LegalName = record.LegalName;
        TradingName = record.TradingName ?? string.Empty;
        Nzbn = record.Nzbn ?? string.Empty;
        IrdNumber = record.IrdNumber ?? string.Empty;
        GstRegistered = record.GstRegistered;
        RegisteredAddress = record.RegisteredAddress ?? string.Empty;
        AccountName = record.BankAccountName ?? string.Empty;
        AccountNumber = record.BankAccount ?? string.Empty;
        RemittanceEmail = record.RemittanceEmail ?? string.Empty;
        AccountsPhone = record.AccountsPhone ?? string.Empty;
        InvoiceReference = record.InvoiceReferenceTemplate ?? string.Empty;
        Subtitle = scope switch
        {
            ProviderScope.Legal => "Your organisation as a legal entity: what every client's Provider account reads.",
            ProviderScope.Bank => "The one account every client's provider money goes to.",
            _ => "Where payment advice is sent, and the reference printed on a claim paid to the provider."
        };
    }

    public ProviderScope Scope { get; }

    public override string Eyebrow => "Provider";

    public override string Title => Scope switch { ProviderScope.Legal => "Legal entity", ProviderScope.Bank => "Bank account", _ => "Payment advice contact" };

    /// <summary>
    /// The bank change has two steps, the account and then its effects; the other scopes have one.
    /// </summary>
    public override IReadOnlyList<string> StepNames => Scope == ProviderScope.Bank ? ["The account", "What changes"] : [Title];

    public override string FinishLabel => Scope == ProviderScope.Bank ? "Change the account" : "Save";
    public override bool Wide => false;

    /// <summary>
    /// For the bank scope the text depends on the current step: step 1 gets the verification text,
    /// any other step the comparison warning.
    /// </summary>
    public override string Rule => Scope switch
    {
        ProviderScope.Legal => "On save, the Provider account on every client's Funding tab reads the new name and registration. The change is logged against your name, field by field.",
        ProviderScope.Bank => Step == 1
            ? "Verified by and when are written by the person who confirms the account against the proof, on save. The bank is read from the account number."
            : "Compare the account name and number with the bank's confirmation attached, character by character. This is the one account every client's provider money goes to.",
        _ => "The reference printed on a claim paid to the provider: {client code} is replaced with the client's code."
    };

    public string LegalName { get; private set; }
    public void SetLegalName(string v) { LegalName = v; Notify(); }

    public string TradingName { get; private set; }
    public void SetTradingName(string v) { TradingName = v; Notify(); }

    public string Nzbn { get; private set; }
    public void SetNzbn(string v) { Nzbn = v; Notify(); }

    public string IrdNumber { get; private set; }
    public void SetIrdNumber(string v) { IrdNumber = v; Notify(); }

    public bool GstRegistered { get; private set; }
    public void ToggleGst() { GstRegistered = !GstRegistered; Notify(); }

    public string RegisteredAddress { get; private set; }
    public void SetRegisteredAddress(string v) { RegisteredAddress = v; Notify(); }

    /// <summary>
    /// Null means the IRD number is accepted; legal-entity CanNext requires null here.
    /// </summary>
    public string? IrdError => IrdNumberRules.Refusal(IrdNumber, null);

    public string AccountName { get; private set; }
    public void SetAccountName(string v) { AccountName = v; Notify(); }

    public string AccountNumber { get; private set; }
    public void SetAccountNumber(string v) { AccountNumber = v; Notify(); }

    /// <summary>
    /// Set only through AttachProof, which stores the file name and bytes together; the bytes stay
    /// in memory until FinishAsync uploads them.
    /// </summary>
    public string? ProofFileName { get; private set; }
    public byte[]? ProofBytes { get; private set; }
    public void AttachProof(string fileName, byte[] bytes) { ProofFileName = fileName; ProofBytes = bytes; Notify(); }

    /// <summary>
    /// The property pattern matches any non-null bank name returned for the typed account number.
    /// </summary>
    public string BankLine => ProviderRules.BankOf(AccountNumber) is { } bank ? "Read as " + bank : "The bank is read from the account number";

    /// <summary>What replacing the account does, read from the clients holding it and the claims
    /// pending against it.</summary>
    public IReadOnlyList<string> BankChangeLines => new[]
    {
        $"The Provider account on all {_record.ClientsHolding:N0} clients pays into the new account from now.",
        _record.PendingClaims != 0
            ? $"{_record.PendingClaims:N0} {(_record.PendingClaims == 1 ? "claim" : "claims")} pending against it {(_record.PendingClaims == 1 ? "is" : "are")} paid to the new account, not the old one."
            : "No claim is pending against it today; any entered from now is paid to the new account.",
        "Claims already paid keep the account they were paid to."
    };

    public string RemittanceEmail { get; private set; }
    public void SetRemittanceEmail(string v) { RemittanceEmail = v; Notify(); }

    public string AccountsPhone { get; private set; }
    public void SetAccountsPhone(string v) { AccountsPhone = v; Notify(); }

    public string InvoiceReference { get; private set; }
    public void SetInvoiceReference(string v) { InvoiceReference = v; Notify(); }

    /// <summary>
    /// The bank scope needs a name and a number, and proof on every step except step 1. The legal
    /// scope needs a legal name and an accepted IRD number. The contact scope needs only a
    /// remittance email.
    /// </summary>
    public override bool CanNext => Scope switch
    {
        ProviderScope.Legal => LegalName.Trim().Length > 0 && IrdError is null,
        ProviderScope.Bank => AccountName.Trim().Length > 0 && AccountNumber.Trim().Length > 0 && (ProofFileName is not null || Step == 1),
        _ => RemittanceEmail.Trim().Length > 0
    };

    /// <summary>
    /// Returns text only on bank step 1 while no proof is attached, which is the case where CanNext
    /// passes but leaving the step does not.
    /// </summary>
    public string? Gate => Scope == ProviderScope.Bank && Step == 1 && ProofFileName is null ? "Attach the bank's confirmation of the account before going on." : null;

    /// <summary>
    /// Leaving a bank step is refused until proof is attached; the other scopes can always leave.
    /// </summary>
    protected override Task<bool> LeavingStepAsync() => Task.FromResult(Scope != ProviderScope.Bank || ProofFileName is not null);

    /// <summary>
    /// Values are compared as typed, untrimmed, against stored values with null read as empty. In
    /// the bank scope, attaching proof alone makes the form dirty.
    /// </summary>
    public override bool IsDirty => Scope switch
    {
        ProviderScope.Legal => LegalName != _record.LegalName || TradingName != (_record.TradingName ?? "") || Nzbn != (_record.Nzbn ?? "")
            || IrdNumber != (_record.IrdNumber ?? "") || GstRegistered != _record.GstRegistered || RegisteredAddress != (_record.RegisteredAddress ?? ""),
        ProviderScope.Bank => AccountName != (_record.BankAccountName ?? "") || AccountNumber != (_record.BankAccount ?? "") || ProofFileName is not null,
        _ => RemittanceEmail != (_record.RemittanceEmail ?? "") || AccountsPhone != (_record.AccountsPhone ?? "") || InvoiceReference != (_record.InvoiceReferenceTemplate ?? "")
    };

    public override string DiscardLine => "Nothing on the provider record has changed.";

    /// <summary>
    /// Sends one request chosen by scope, with text trimmed, and calls Done with the record id only
    /// when RunAsync succeeds.
    /// </summary>
    protected override async Task FinishAsync()
    {
        if (await RunAsync(async () =>
        {
            switch (Scope)
            {
                case ProviderScope.Legal:
                    await _api.UpdateProviderLegalAsync(new UpdateProviderLegalRequest
                    {
                        LegalName = LegalName.Trim(), TradingName = TradingName.Trim(), Nzbn = Nzbn.Trim(),
                        IrdNumber = IrdNumber.Trim(), GstRegistered = GstRegistered, RegisteredAddress = RegisteredAddress.Trim()
                    });
                    break;
                case ProviderScope.Bank:
                    // HasProof tells the update whether a file name is attached; the file itself
                    // is sent separately afterwards.
                    await _api.UpdateProviderBankAsync(new UpdateProviderBankRequest { BankAccountName = AccountName.Trim(), BankAccount = AccountNumber.Trim(), HasProof = ProofFileName is not null });
                    // Runs only after the bank update completes, and only when both the file name
                    // and its bytes are present. The upload is filed against the provider record's
                    // id as a string, with a generic binary content type, inside a
                    // Continuation.Begin scope that is disposed once the upload ends.
                    if (ProofFileName is not null && ProofBytes is not null) using (Continuation.Begin()) await _api.UploadDocumentAsync("ProviderRecord", _record.Id.ToString(), "ProviderBankProof", ProofFileName, "application/octet-stream", ProofBytes);
                    break;
                default:
                    // The invoice reference template is sent trimmed, with its placeholder text
                    // left as typed.
                    await _api.UpdateProviderContactAsync(new UpdateProviderContactRequest
                    {
                        RemittanceEmail = RemittanceEmail.Trim(), AccountsPhone = AccountsPhone.Trim(), InvoiceReferenceTemplate = InvoiceReference.Trim()
                    });
                    break;
            }
        })) Done(_record.Id);
    }
}
