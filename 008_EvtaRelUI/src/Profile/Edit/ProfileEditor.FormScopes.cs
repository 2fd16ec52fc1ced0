/*
 * Holds the state, checks and save calls behind several profile edit forms: resubmitting a journal
 * entry, withdrawing a termination request, adding a not-to-be-sent rule, describing a new payee
 * party and editing a payment arrangement. Each scope class keeps a reference to its ProfileEditor
 * plus the field objects of one form. Save methods validate those fields, return a message the
 * form can show, or null once the API call succeeds. The predicate methods read fields and Func
 * delegates at the moment they are called, so they always reflect the current input; the delegates
 * must be assigned before any predicate that invokes them runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Funding;
using PayeeRouteRules = Raldalio.Client.Funding.PayeeRouteRules;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
    private sealed partial class JournalResubmitScope
    {
        public ProfileEditor editor;
        public UserDetailDto user;
        public JournalReviewDetailDto entry;
        public SelectField type;
        public AreaField text;
        public AreaField note;

        /// <summary>
        /// Returns null on success and a message otherwise; an empty description stops the save
        /// before any request is made.
        /// </summary>
        internal async Task<string?> SaveAsync()
        {
            if (text.Blank == null) return "Write what happened.";
            // A negative SelectedIndex means nothing is picked, so no type is sent; otherwise the
            // index picks the same position in JournalTypes, e.g. index 2 sends
            // JournalTypes[2].Item1 as an int.
            int? typeId = type.SelectedIndex < 0 ? null : (int)ProfileEditor.JournalTypes[type.SelectedIndex].Item1;
            try
            {
                // A note that is empty or only whitespace is sent as null rather than as text.
                await editor._apiClient.ResubmitJournalAsync(user.Id, entry.JournalId, new ResubmitJournalRequest(text.Value, typeId, string.IsNullOrWhiteSpace(note.Value) ? null : note.Value));
                return null;
            }
            catch (Exception ex)
            {
                // Every exception becomes a message through editor.Said, so callers get a string
                // back instead of a throw.
                return editor.Said(ex);
            }
        }
    }

    private sealed class CancelTerminationScope
    {
        public SelectField reason;
        public AreaField note;
        public ProfileEditor editor;
        public UserDetailDto user;

        /// <summary>
        /// Relies on the select listing reasons in the same order as
        /// TerminationWithdrawalReasons.All, since the index is used directly; no selection gives
        /// null.
        /// </summary>
        internal TerminationWithdrawalReason? PickedReason() => reason.SelectedIndex < 0 ? null : TerminationWithdrawalReasons.All[reason.SelectedIndex];

        /// <summary>
        /// Checks run in order and only the first problem is reported: missing reason, then an
        /// Other reason without a note, then note length (500 characters pass, 501 fail).
        /// </summary>
        internal string? Problem()
        {
            var picked = PickedReason();
            if (picked == null) return "Pick why the request is being withdrawn.";
            if (picked == TerminationWithdrawalReason.Other && note.Blank == null) return "Other needs a note saying why.";
            return note.Blank is { Length: > 500 } ? "Keep the note to 500 characters." : null;
        }

        internal async Task<string?> SaveAsync()
        {
            // Validation is repeated here so a save cannot go out with input that Problem would
            // reject.
            if (Problem() is string problem) return problem;
            try
            {
                await editor._apiClient.CancelTerminationAsync(user.Id, new CancelTerminationRequest { Reason = PickedReason(), Note = note.Blank });
                return null;
            }
            catch (Exception ex) when (ex.IsRefusal())
            {
                return editor.Refused(ex);
            }
        }
    }

    /// <summary>
    /// Holds an id so Matches can be handed over as a predicate for finding a note.
    /// </summary>
    private sealed class NoteMatch
    {
        public int id;
        internal bool Matches(PersonNoteDto n) => n.Id == id;
    }

    /// <summary>
    /// IsSentCategory compares against the category in the outgoing request, while IsTier compares
    /// against the separate id field.
    /// </summary>
    private sealed class NoteSaveScope
    {
        public SavePersonNoteRequest send;
        public int id;
        internal bool IsSentCategory(NoteCategoryOptionDto c) => c.Id == send.CategoryId;
        internal bool IsTier(NoteTierOptionDto t) => t.Id == id;
    }

    /// <summary>
    /// Holds an id so Matches can be used as a predicate for finding a rule.
    /// </summary>
    private sealed class RuleMatch
    {
        public int id;
        internal bool Matches(NotToBeSentRuleDto r) => r.Id == id;
    }

    private sealed class NotToBeSentScope
    {
        public ProfileEditor editor;
        /// <summary>
        /// Ids of workers already listed, which the lookup leaves out.
        /// </summary>
        public HashSet<int> listed;
        public LookupField worker;
        public AreaField reason;
        public DateField starts;
        public UserDetailDto user;

        /// <summary>
        /// Matches are filtered by IsEligible; the option's detail line uses Position and falls
        /// back to TeamName when Position is null.
        /// </summary>
        internal async Task<IReadOnlyList<LookupOption>> FindWorkersAsync(string query) =>
            (await editor._apiClient.FindApptPeopleAsync(query, ApptPeopleKind.Staff)).Where(IsEligible)
                                                                            .Select(p => new LookupOption(p.Id, p.Name, p.Position ?? p.TeamName))
                                                                            .ToList();

        /// <summary>
        /// Excludes clients, the person doing the editing and anyone already listed.
        /// </summary>
        internal bool IsEligible(ApptPersonDto p) => !p.IsClient && p.Id != editor.ViewerUserId && !listed.Contains(p.Id);

        /// <summary>
        /// Changed may have no subscribers, hence the null-conditional call.
        /// </summary>
        internal void NotifyChanged() { editor.Changed?.Invoke(); }

        internal async Task<string?> SaveAsync()
        {
            if (worker.SelectedId is not int workerId) return "Pick the staff member from the matches.";
            if (reason.Blank is not string why) return "Say why they must not be sent.";
            // A value that fails to parse and one that parses to nothing get the same message.
            if (!starts.TryParse(out DateTime? startsOn) || startsOn == null) return "Give the day it starts.";
            // Only the date part is compared with NZ today, so today passes and tomorrow is
            // rejected.
            if (startsOn.Value.Date > NzClock.Today) return "Give today or a day already passed. The rule applies from the moment you add it.";
            try
            {
                await editor._apiClient.AddNotToBeSentAsync(user.Id, new AddNotToBeSentRequest { WorkerId = workerId, Reason = why, StartsOn = startsOn.Value });
                return null;
            }
            catch (Exception ex)
            {
                return editor.Said(ex);
            }
        }
    }

    private sealed class NewPartyScope
    {
        public ProfileEditor editor;
        public Func<bool> creating;
        public PayeeLookupField lookup;
        public Func<bool> person;
        public Func<bool> company;
        public ProfileEditor.NewParty party;
        /// <summary>
        /// Builds a fresh address field on each call; typing queries geocode autocomplete and
        /// picking a match fetches its details, both through the API client.
        /// </summary>
        internal AddressField AddressFieldFor(bool required) => new("Address", async query => await editor._apiClient.GeocodeAutocompleteAsync(query), async picked => await editor._apiClient.GeocodeDetailsAsync(picked), required, "Start typing and pick the match.");
        /// <summary>
        /// These route checks are false whenever creating() is false, whatever the lookup's route
        /// is.
        /// </summary>
        internal bool IsIndividualWithGst() => creating() && lookup.Route == PayeeRoute.IndividualWithGst;
        internal bool IsBureau() => creating() && lookup.Route == PayeeRoute.BureauAdministering;
        internal bool IsIndividual() => creating() && lookup.Route == PayeeRoute.Individual;
        internal string IrdPrint() => IrdNumberRules.AsIrdPrints(lookup.Query);
        internal bool IsPersonOrCompany() => person() || company();
        /// <summary>
        /// True only for a person whose police check choice is something other than "Not recorded".
        /// </summary>
        internal bool HasPoliceCheck() => person() && party.Police.Selected != "Not recorded";
    }

    private sealed partial class PaymentFormScope
    {
        public ProfileEditor editor;
        public UserDetailDto user;
        public PayeeLookupField lookup;
        public PaymentArrangementDto record;
        /// <summary>
        /// Many settings are delegates rather than values so each check sees the form's current
        /// state.
        /// </summary>
        public Func<bool> chosen;
        public Func<PayeeRoute> route;
        public bool isNew;
        public Func<bool> isSelf;
        public Func<bool> isBureau;
        public Func<bool> isContractor;
        public SelectField direct;
        public LockedField directRead;
        public Func<bool> showDirect;
        public Func<bool> showGst;
        public Func<bool> invoiceable;
        public SelectField invoiceAsReference;
        public TextField accountName;
        public BankAccountField account;
        public Func<bool> bankChanging;
        public Func<bool> invref;
        public SelectField reviewRule;
        public Func<bool> setsReview;
        public Func<bool> overLimit;
        public DateTime today;
        public Func<bool> withholds;
        public SelectField payIrd;
        public Func<bool> isMatch;
        public SelectField selfType;
        public Func<PaymentInformationType> chosenType;
        public Func<bool> anotherDefault;
        public Func<bool> creating;
        public Func<PayeeMode> mode;
        public Func<int?> payeeId;
        public SelectField purpose;
        public ProfileEditor.NewParty party;
        public Func<bool> rated;
        public TextField rate;
        public Func<bool> splitting;
        public TextField percentage;
        public TextField reviewLimit;
        public bool attachNow;
        public FilesField bankProof;
        public FilesField firstInvoice;
        public FilesField declaration;
        public string clientName;
        public TextField description;
        public TextField particulars;
        public TextField code;
        public TextField reference;
        public SelectField frequency;
        public List<FundingPurpose> purposes;
        public SelectField gstClaimed;
        public AreaField submitNote;
        public Func<bool> asksPhone;
        public ToggleField phoned;
        public SelectField reviewPeriod;
        public int? added;
        public SelectField state;
        /// <summary>
        /// Payee search and fetch are both scoped to the editor's service client.
        /// </summary>
        internal async Task<IReadOnlyList<PayeeSearchResultDto>> SearchPayeesAsync(string digits) => await editor._apiClient.SearchPayeesAsync(editor._serviceClientId, digits);
        internal async Task<PayeeSearchResultDto> GetPayeeAsync(int contractorId) => await editor._apiClient.GetPayeeAsync(editor._serviceClientId, contractorId);
        internal void NotifyChanged() { editor.Changed?.Invoke(); }
        /// <summary>
        /// Ordering by IsArchived puts unarchived arrangements (false) first, so an active one
        /// opens in preference to an archived one; nothing opens when the contractor has none.
        /// </summary>
        internal void OpenExisting(int contractorId) { var archived = editor._payments.Where(p => p.ContractorId == contractorId).OrderBy(p => p.IsArchived).FirstOrDefault(); if (archived != null) { editor.Open(user, $"payment:{archived.Id}"); } }
        internal Task BringBackAsync(int arrangementId) => editor.BringBackAsync(user, arrangementId);
        /// <summary>
        /// The route seed is stored before opening the add form so it can start on that route; the
        /// form is marked edited only when a real route was given.
        /// </summary>
        internal void StartAdding(PayeeRoute route) { editor._payeeRouteSeed = route; editor.Open(user, "addpayment"); if (route != PayeeRoute.Unknown) { editor.Edited(); } }
        /// <summary>
        /// With no lookup, as when editing an existing arrangement, the route comes from the saved
        /// record.
        /// </summary>
        internal PayeeRoute CurrentRoute() => lookup?.Route ?? editor.RouteOf(record);
        /// <summary>
        /// Without a lookup the payee counts as chosen, because the record already names it.
        /// </summary>
        internal bool IsChosen() => lookup is null || lookup.Chosen;
        internal PayeeMode CurrentMode() => lookup?.Mode ?? PayeeMode.Match;
        internal bool IsSelfRoute() => chosen() && route() == PayeeRoute.Self;
        internal bool IsIndividualRoute() => chosen() && route() == PayeeRoute.Individual;
        internal bool IsContractorRoute() => chosen() && PayeeRouteRules.IsContractor(route());
        internal bool IsNewPayee() => lookup is { Mode: PayeeMode.New };
        internal bool IsMatchedPayee() => lookup?.Mode == PayeeMode.Match;
        /// <summary>
        /// New arrangements decide from route rules; existing ones count as rated unless the payee
        /// is self or a bureau.
        /// </summary>
        internal bool IsRated() => chosen() && (isNew ? PayeeRouteRules.IsRated(route()) : !isSelf() && !isBureau());
        internal bool IsInvoiceable() => chosen() && (isNew ? PayeeRouteRules.IsInvoiceable(route()) : !isSelf() && !isBureau());
        /// <summary>
        /// For an existing record, splitting applies when the payee is a person or PayIRD is
        /// already set.
        /// </summary>
        internal bool SplitsToIrd() => chosen() && (isNew ? PayeeRouteRules.SplitsToIrd(route(), lookup.FoundIsPerson) : record.PayeeKind == PayeeKind.Person || record.PayIRD);
        internal bool ShowsContractorDetails() => isContractor() && !isBureau();
        internal bool IsChosenNotBureau() => chosen() && !isBureau();
        internal bool ShowsGstRegistered() => isContractor() && editor.CanSetGstRegistered;
        internal bool ShowsPaidDirect() => chosen() && (editor.CanChangePaidDirect || !isNew);
        /// <summary>
        /// Gives the editable select when the editor may change paid-direct, otherwise the
        /// read-only field.
        /// </summary>
        internal EditItem PaidDirectItem() => editor.CanChangePaidDirect ? direct : directRead;
        /// <summary>
        /// These three layouts are mutually exclusive, and none applies when both flags are false.
        /// </summary>
        internal bool ShowsDirectAndGst() => showDirect() && showGst();
        internal bool ShowsDirectOnly() => showDirect() && !showGst();
        internal bool ShowsGstOnly() => !showDirect() && showGst();
        internal bool InvoicesAsReference() => invoiceable() && invoiceAsReference.Selected == "Yes";
        /// <summary>
        /// A new arrangement has no record, so it never counts as a bank change.
        /// </summary>
        internal bool BankDetailsChanged() => record is not null && chosen() && MoneyCheckRules.BankDetailsChanged(record.BankAccountName, record.BankAccount, accountName.Value, account.Value);
        internal bool ShowsBankCheck() => editor.CanManageFunding && bankChanging();
        internal bool ShowsReference() => chosen() && !invref();
        internal bool ShowsReviewRule() => isContractor() && editor.CanChangeReviewRule;
        /// <summary>
        /// Compares the option's display text, so renaming "Claims over a limit" in the select
        /// would turn this off.
        /// </summary>
        internal bool SetsReviewLimit() => editor.CanChangeReviewRule && reviewRule.Selected == "Claims over a limit";
        internal bool IsOverReviewLimit() => setsReview() && overLimit();
        /// <summary>
        /// Returns an empty string rather than null when no IRD number is known.
        /// </summary>
        internal string ChosenIrd() => (isNew ? lookup.ChosenIrd : record.IRDNumber) ?? string.Empty;
        internal string ChosenIrdPrint() => ProfileEditor.PrintedOrNotRecorded(ChosenIrd());
        internal string TaxCode() => IrdNumberRules.IncomeTaxCode(today);
        internal bool PaysIrd() => withholds() && payIrd.Selected == "Yes";
        internal bool NeedsDeclaration() => isContractor() && (isNew ? PayeeRouteRules.NeedsDeclaration(route(), lookup.FoundIsPerson) : record?.PayeeKind == PayeeKind.Person);
        internal bool IsNotArchived() => chosen() && record?.IsArchived != true;
        internal bool ShowsPayeeDetails() => isMatch() || (lookup is null && !isSelf());
        /// <summary>
        /// While the lookup is still reading, the placeholder hides the value; afterwards a null
        /// value shows as "Not recorded".
        /// </summary>
        internal string WhileReading(string value) => lookup is { IsReading: true } ? "Reading their record…" : value ?? "Not recorded";
        /// <summary>
        /// Prefers the picked payee, then the record's LinkedTo when it is non-empty, then the
        /// record's own Name.
        /// </summary>
        internal string PayeeName() => lookup?.Picked?.Name ?? (string.IsNullOrEmpty(record.LinkedTo) ? record.Name : record.LinkedTo);
        internal string PayeeIrdPrint() => ProfileEditor.PrintedOrNotRecorded(lookup?.Picked?.IRDNumber ?? record?.IRDNumber);
        internal string PayeeMobile() => WhileReading(lookup?.Picked?.Mobile);
        internal string PayeeEmail() => WhileReading(lookup?.Picked?.Email);
        internal string PayeePoliceCheck() => WhileReading(lookup?.Picked?.PoliceCheck);
        internal bool InvoicesNewPayee() => PayeeRouteRules.IsInvoiceable(lookup.Route) && lookup.Mode != PayeeMode.Match;
        internal int? PayeeId() => isNew ? lookup.SelectedId : record.ContractorId;
        /// <summary>
        /// For self payees a negative index is clamped to 0, so the first SelfTypes entry is used;
        /// other payees keep the record's type, or ReimbursementAccount when there is no record.
        /// </summary>
        internal PaymentInformationType ChosenType() => isSelf() ? ProfileEditor.SelfTypes[Math.Max(0, selfType.SelectedIndex)] : record?.Type ?? PaymentInformationType.ReimbursementAccount;
        internal bool HasOtherDefault() => editor._payments.Any(IsOtherDefault);
        /// <summary>
        /// The arrangement being edited is excluded so it never counts as competing with itself for
        /// the default.
        /// </summary>
        internal bool IsOtherDefault(PaymentArrangementDto p) => p is { Type: PaymentInformationType.DefaultAccount, IsArchived: false } && p.Id != record?.Id;
        /// <summary>
        /// The demotion warning takes priority; otherwise the line depends on review status,
        /// whether this is a new entry and whether payees are approved on entry.
        /// </summary>
        internal string SaveLine() => PaymentTypeRules.WouldDemote(chosenType(), anotherDefault())
            ? "Replaces the current default account, which becomes a reimbursement account"
            : PaymentReviewRules.FormSaveLine(record?.ReviewStatus, creating(), editor.ApprovesPayeesOnEntry);
    }
}
