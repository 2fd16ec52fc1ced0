using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Import;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Services.Drafts;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// One of the editing pages, built one call at a time. The Edit tab, the page a worker
/// reaches from an add menu and the page a manager opens from a request each pick the calls
/// they need; what a call asks about lives in one place, here.
/// </summary>
public sealed partial class ProfileEditor
{
    private AgencyRosterItem _agencyItem;
    private List<AgencyDto> _agencies;
    private Func<(int? PayeeId, DateTime? From, DateTime? To, string NursesRequired)> _agencyInputs;
    private string _agencyLoadedKey;
    private int? _agencyClaimId;
    private AgencyRosterCheckDto _agencySaved;
    private bool _agencySavedRead;
    /// <summary>
    /// What the last file the user added said about staffing, read on this device.
    /// </summary>
    private AgencyInvoiceReading _agencyReading;
    #region helpers
    /// <summary>The thing a cheque or a claim is recorded against, and where such files live.</summary>
    public const string ClaimEntity = "ServiceClaim";
    public const string ClaimInvoiceCategory = "ClaimInvoice";
    public const string ClaimProofCategory = "ClaimProofOfPayment";

    /// <summary>Set once the arrangements are known, which is the only honest time to say 'not on file'.</summary>
    private IReadOnlyList<PaymentArrangementDto> _payments = Array.Empty<PaymentArrangementDto>();
    private bool _paymentsRead;

    /// <summary>What the client has agreed to, on the Consents card.</summary>
    private ClientConsentsDto _consents;

    /// <summary>The qualification being entered or changed, on the Employment page.</summary>
    private CredentialForm _credentialForm;
    /// <summary>Used on the save a question was answered for; the file-saving save takes it next.</summary>
    private CredentialFollowUp _followUpOnSave;
    private CredentialFollowUp _credentialFollowUp;
    private FilesField _credentialFiles;
    private string _credentialCategory;
    private int? _creditRecorded;
    #endregion
    private readonly IRaldalioApiClient _api = api;
    #region A user record (site user or service client)

    /// <summary>The tab an item was added from reads the whole record and edits one part of it.</summary>
    private UserDetailDto _user;
    private Func<UpdateUserRequest, string> _apply;
    private Func<Task<string>> _commit;

    private List<LanguageDto> _languages;
    private List<EthnicityDto> _ethnicities;
    private List<RoleDto> _assignableRoles;
    private List<DisabilityDto> _disabilities;
    private List<TeamListDto> _teams;

    private List<RegionDto> _regions;
    private List<DistrictDto> _districts;
    private List<PropertyOfficeDto> _offices;

    /// <summary>
    /// The places a session can be run at — only ones their organisation has on its books.
    /// </summary>
    private IReadOnlyList<MeetingPlaceDto> _places;

    private string _footnote;
    private Func<string> _footnoteRead;
    private ProfileFailure _caught;
    private bool _caughtMayHaveLanded;
    private Func<string> _saveLabelRead;
    private bool _savesWithoutEdits;
    private Func<string> _confirmSave;
    private bool _questionAnswered;
    private Func<string> _refuse;
    private Func<MoneyCheck> _moneyCheck;
    private Func<Task<IReadOnlyList<QueueCheck>>> _sheetChecks;
    private bool _checkConfirmed;
    private Func<string> _addStatus;
    private ClientDepositDto _deposit;
    private DepositFigures _depositFigures;
    private readonly Dictionary<int, IReadOnlyList<ServiceDocumentListDto>> _lineDocuments = new();
    private readonly Dictionary<int, IReadOnlyList<ServiceLineHoldDto>> _lineHolds = new();
    private const string DeleteWindowRule = "This was added more than 7 days ago. Only entries added in the last 7 days are removed — older ones are the record.";
    private IDraftStore _drafts;
    private Guid? _draftTenant;
    private DraftScope _draftScope;
    private const string OutcomesHint = "What the person achieved while the service ran. Their own words where they gave them, verbatim.";

    internal const string OutcomesBeforeApproval = "Needed before approval";

    private const string VerbatimHint = "Recorded verbatim — never tidied or paraphrased.";

    internal const string ExitBranchEnding = "Ending — no further service";
    internal const string ExitBranchTransfer = "Transferring to another service";

    /// <summary>
    /// Someone keyed the service in against the wrong client.
    /// </summary>
    internal const string ExitBranchError = "Added in error";

    internal const string EndingFootnote = "The general manager approves it and records the exit letter to the NASC.";

    #endregion

    #region A service document

    /// <summary>The things a service document is saved against.</summary>
    public const string ServiceDocumentEntity = "ServiceDocument";

    /// <summary>The funding organisation issues the authorisation; the reference the disability organisation sees before it.</summary>
    public const string ServiceDocumentCategory = "ServiceAuthorisation";

    /// <summary>
    /// A service authorisation is a document on the client's file, so a record saved without one
    /// is a record nobody can open. Refused before the call: the figures in it are the document's,
    /// and a value or a period entered without their file is one nobody can check.
    /// </summary>
    public const string AuthorisationFileRequired =
        "Attach the service authorisation before adding it — the NASC's email or the funder's page these figures come from.";

    /// <summary>
    /// A claim pays against a cost shown on the document it names — a cost a person keyed in from a
    /// page somewhere is one nobody can check. Refused before the call, for the same reason as the
    /// authorisation's: a claim can't be checked against itself.
    /// </summary>
    public const string ClaimFileRequired =
        "Attach the invoice or receipt before adding this claim — a claim is paid against the document it is for.";

    public const string LastFileRemoved = "This record needs a file attached. Attach the replacement before removing the last one.";

    #endregion

    #region Payee files

    /// <summary>
    /// A payee's agreement, terms and card serve the same funding and claim flow the core payment
    /// fields do, and that flow is for the people who work on funding.
    /// </summary>
    public const string PayeeFilesNotRead = "The files on a payee are seen by the staff who work client funding.";

    internal const string NotAttached =
        "The document was saved, but a file could not be attached. ";

    internal const string MayNotBeAttached =
        "The document was saved, but a file may not have been attached: ";

    internal const string LookBeforeAddingAgain = " Look at its files before adding it again.";

    internal const string LookLaterBeforeAddingAgain =
        " It may still arrive, so look at its files in a few minutes before adding it again.";

    private FilesField _files;
    private readonly List<FilesField> _fileGroups = new();

    #endregion

    #region A user record

    /// <summary>
    /// What the files held back from the last save said when it was attempted: whether they
    /// were handled offline (for the right wording) and whether any failed (so a queued cheque
    /// isn't passed off as a saved one).
    /// </summary>
    private (bool Offline, bool Failed) _flushOutcome;
    private bool _flushWasOutage;

    /// <summary>True when the saved control threw somewhere critical and the records list may have
    /// changed.</summary>
    private bool _commitMayHaveLanded;

    private FunderBillingDto _funderBilling;
    #endregion

    #region Disability

    private const string PrimaryYes = "Yes - this is the primary disability";

    private const string PrimaryNo = "No";
    #endregion

    #region service_authorisation_amendments

    /// <summary>The word the loss warning uses for this kind of work, named once.</summary>
    public const string HeldWord = "Held";

    /// <summary>
    /// Where work that could not reach the server is kept on this device.
    /// </summary>
    private EvtaRel.UI.Services.Connectivity.HeldWorkLedger _heldWork;
    private string _heldFor;
    private bool _draftRefused;
    private Guid? _heldItem;
    private Func<HeldAs> _heldAs;
    #endregion

    #region Authorisations with previously stored figures

    private PrefillBlock _prefill;

    #endregion

    #region Service authorisations

    private AuthorisationForm _authForm;
    private PendingRead _pendingRead;
    private QueueRow _queueRow;
    /// <summary>
    /// Actions that only make sense once the fields above hold their final items.
    /// </summary>
    private readonly List<Action> _afterWire = new();
    private PageQueue _pageQueue;

    #endregion

    #region Claims

    private ClaimForm _claimForm;

    /// <summary>
    /// What the chosen file matched, recorded as the file comes in and chosen only if the
    /// user keeps it.
    /// </summary>
    private Services.SameInvoiceFinding _sameInvoice;

    /// <summary>
    /// Asks the same question at the point a worker fills the cost in rather than at save.
    /// </summary>
    private Func<Task> _checkSameInvoice;

    #endregion

    #region Claims

    /// <summary>What each claim of this authorisation has been paid — read only, alongside it.</summary>
    private ClaimRead _claimRead;
    private ClaimReport _claimReport;

    #endregion

    #region Payees

    /// <summary>What is on a payee line that the ordinary form doesn't show and must not lose.</summary>
    private PayeeForm _payeeForm;

    #endregion

    #region Plan journal

    /// <summary>What is filled in from when no worker-facing word has been set.</summary>
    public const string NotRecordedOffice = "Not recorded";

    private JournalComposerDto _journalComposer;
    private JournalReviewDetailDto _journalReturn;
    private Guid _journalKey;

    public const string JournalPhotosOwed =
        "Your entry was saved, but its photos were not. Send again to add them to the entry as it "
        + "was sent; nothing is written twice. Close the form to leave it without them.";

    #endregion

    #region Service lifecycle

    /// <summary>What the Lifecycle facts tab shows, loaded with it.</summary>
    private LifecycleFactsDto _lifecycle;
    private int _lifecycleFor;

    /// <summary>
    /// How many documents are on this person's file — NASC letters, plans, paperwork.
    /// </summary>
    private int? _documentCount;

    #endregion

    #region Notes

    /// <summary>
    /// What the people you asked for said, and the notes your own subject area falls under,
    /// each with its writing for it — the Notes tab's list.
    /// </summary>
    private PersonNotesDto _notes;

    public const string EditNoteAfterResendSetting = "Offline:EditNoteAfterResend";

    /// <summary>The one-shot key of the note being sent, and the request that went into it.</summary>
    private string _noteKey;
    private SavePersonNoteRequest _noteSent;
    private bool _noteMayHaveLanded;
    private int? _noteLanded;

    /// <summary>Whether the sent request was put away with its one-shot key in it.</summary>
    private bool _noteKeyUsed;
    private const string NoteKeyHeld = "\x01note:key";
    private const string NoteSentHeld = "\x01note:sent";
    private const string NoteLandedHeld = "\x01note:landed";
    private const string NoteKeyUsedHeld = "\x01note:used";
    private const string NoteForHeld = "\x01note:for";
    private bool _buildingNoteView;

    #endregion

    private NotToBeSentListDto _notToBeSent;
    private int? _ownInvoiceId;

    public const string OwnInvoiceNote = "The contractor's invoice, sent and approved in Raldalio.";

    public const string PaperworkRemovedLine = "The file is removed when you save. Cancel keeps it.";

    /// <summary>What the Police check card shows when nothing has been recorded, and what saving nothing keeps the fields at.</summary>
    private const string PoliceCheckNotRecorded = "Not recorded";

    public const string PaymentEntity = "PaymentInformation";
    public const string PaymentAgreementCategory = "PayeeAgreement";
    private PayeeRoute _payeeRouteSeed;

    private IReadOnlyList<PersonDocumentRow> _personDocuments;
    private IReadOnlyList<PlannedPurchaseDto> _plannedPurchases;
    private readonly Dictionary<int, ServiceLineFundingDto> _lineFundings = new();

    private bool _returning;
    private UserDetailDto _buildingFor;
    private const string ReturningTeamNote = "This client's service has ended. Adding this brings them back as a current client on this team.";

    private readonly Dictionary<(int, DateTime, int?), ResidentialRateCardDto> _rateCards = new();
    private readonly HashSet<(int, DateTime, int?)> _rateCardsLoading = new();

    private const string OverrideAsked = "\u0001override-asked";
    private readonly List<string> _ruleBreaks = new();
    private bool _overrideConfirmed;
    private bool _askingOverride;
    private bool _askingMove;
    private bool _moveConfirmed;
    private string _saveQuestionTitle;
    private string _saveQuestionBack;
    private string _saveQuestionConfirm;

    public const int MaxLiveServiceLines = 2;

    private int _serviceClientId;

    private IReadOnlyList<ServiceLineListDto> _serviceLines = [];
    private IReadOnlyList<ServiceTypeDto> _serviceTypes = [];
    private IReadOnlyList<NascOptionDto> _nascs = [];
    private bool _typesUnreadable;
    private bool _activeTypesSwitchedOff;
    private bool _nascsUnreadable;
    private bool _referenceLoading;

    private ClientTaxisDto _taxis;
    private IReadOnlyList<TaxiCompanyDto> _taxiCompanies;
    private Func<string, byte[], Task> _taxiRead;
    private Func<Task<string>> _viewAct;
    private string _viewActScope;

    private const string NotRecorded = "Not recorded";

    public const string InWindowLine = "A form is open in its own window. Finish it or close that window, then try again.";

    private Dictionary<EditField, OpenedField> _opened = new();
    private string _openedShape;

    /// <summary>
    /// True while the editor is putting a saved draft back in, so changing a page does not
    /// set the values being read back in aside.
    /// </summary>
    private bool _restoring;

    /// <summary>Fields whose office type had no answer to return to — shown in the refusal, counted in the badge.</summary>
    private List<HeldField> _notRestored;

    /// <summary>
    /// Whether the record actually holds a bank account before anyone has edited anything,
    /// which gives the equal to compare against.
    /// </summary>
    private bool _holdsBankAccount;

    /// <summary>Extra fields to hold, added by the file handlers so each holds what was in it.</summary>
    private Action<Dictionary<string, string>> _holdExtras;
    /// <summary>Puts those back when restoring.</summary>
    private Action<IReadOnlyDictionary<string, string>> _restoreExtras;

    #region Review

    /// <summary>
    /// Replaces whatever was held for this document, so a reload of one authorisation's claims
    /// never mixes with the previous read.
    /// </summary>
    public void SetClaims(int documentId, ServiceDocumentClaimsDto claims)
    {
        _documentClaims[documentId] = claims;
    }

    /// <summary>
    /// The read flag is kept apart from the list so that "not loaded yet" and "loaded and empty"
    /// give different refusals in AddClaimBlocker.
    /// </summary>
    public void SetPayments(IReadOnlyList<PaymentArrangementDto> payments)
    {
        _payments = payments;
        _paymentsRead = true;
    }

    /// <summary>
    /// Looks through support and administration claims of every authorisation read so far and takes
    /// the first with this id. It returns null when the claim's authorisation has not been read in
    /// yet.
    /// </summary>
    private ServiceClaimListDto Claim(int id) =>
        _documentClaims.Values.SelectMany(d => d.SupportClaims.Concat(d.AdministrationClaims))
            .FirstOrDefault(c => c.Id == id);

    /// <summary>
    /// Why this client can't be claimed against yet, or null when they can.
    /// </summary>
    public string AddClaimBlocker(int documentId)
    {
        // The checks run in a fixed order, and the first one that fails is the one the user sees.
        // Loading comes first because every later check needs this authorisation's claims.
        if (!_documentClaims.TryGetValue(documentId, out var claims))
        {
            return "This service authorisation's claims are still loading. Try again in a moment.";
        }

        // A switched-off service line is checked before AllowsClaims, so the user is told the area
        // is off rather than that the service type takes no claims.
        if (ServiceLine(claims.ServiceLineId) is { SwitchedOff: true })
        {
            return "This part of Raldalio is not switched on for your organisation.";
        }

        if (ServiceLine(claims.ServiceLineId) is { AllowsClaims: false } off)
        {
            return $"{off.ServiceTypeName} is not a service type claims are entered against.";
        }

        // A period opens a week after it starts. For example, an authorisation starting on the 1st
        // takes claims from the 8th, and the message names that day.
        if (!ClaimRules.PeriodIsClaimable(claims.StartDate, DateTime.Today))
        {
            return $"You are not able to add claims into this period yet. A service authorisation takes claims a week after it " +
                   $"starts, so this one opens on {FundingText.Day(claims.StartDate.AddDays(7))}.";
        }

        // Managers are passed in, so the settled-period rule can answer differently for people who
        // manage claims.
        if (ClaimRules.SettledPeriodRefusal(claims.EndDate, DateTime.Today, ManagesClaims) is { } closed)
        {
            return closed;
        }

        var subject = ReadsOwnRecord ? "your" : "this client's";
        // This check has to come before the Count below, because _payments is null until
        // SetPayments has run.
        if (!_paymentsRead)
        {
            return (ReadsOwnRecord ? "Your" : "This client's") + " payees are still loading. Try again in a moment.";
        }

        // Reached only once payees are known, so "none on file" is said only when it is true.
        if (_payments.Count == 0)
        {
            return ClientFundingRules.NoPayees(ReadsOwnRecord, CanAddPaymentInformation,
                "Add a payee under Payment information first.");
        }

        // A payee counts only when it can be claimed. People who don't manage claims also can't
        // use a provider payee, so a record holding only provider payees is refused for them.
        if (!_payments.Any(p => p.CanBeClaimed && (ManagesClaims || !p.IsProvider)))
        {
            return $"None of {subject} payees is approved. A claim cannot name a payee until a manager approves their payment information.";
        }

        // Null means a claim may be added. BuildAddClaim relies on this.
        return null;
    }

    /// <summary>
    /// Whose record this is, and so which payees and services may be named on a claim for it.
    /// </summary>
    private bool ReadsOwnRecord =>
        ViewerUserId is { } viewer && (_serviceClientId > 0 ? _serviceClientId : (_buildingFor ?? _user)?.Id) == viewer;

    /// <summary>
    /// The blocker is asked first, so a refused authorisation never gets a claim form built.
    /// </summary>
    private bool BuildAddClaim(int documentId) =>
        AddClaimBlocker(documentId) is null && BuildClaimForm(documentId, null);

    /// <summary>
    /// An unknown or not-yet-loaded claim id builds nothing and returns false.
    /// </summary>
    private bool BuildClaim(int claimId)
    {
        var claim = Claim(claimId);
        return claim is not null && BuildClaimForm(claim.ServiceDocumentId, claim);
    }

    #endregion

    #region Agency roster check — on page
    private void AddAgencyRosterItem(
        int? claimId,
        SelectField payee,
        DateField from,
        DateField to,
        Func<(int? PayeeId, DateTime? From, DateTime? To, string NursesRequired)> inputs)
    {
        // Each build starts from a clean roster state, so a check saved or read for an earlier
        // claim can't carry over onto this one.
        _agencyItem = new AgencyRosterItem();
        _agencyInputs = inputs;
        _agencyClaimId = claimId;
        _agencyLoadedKey = null;
        _agencySaved = null;
        _agencySavedRead = false;
        // The block is added to the page now, but the field hooks wait until the fields have been
        // wired.
        Items.Add(_agencyItem);
        _afterWire.Add(() =>
        {
            foreach (var input in new EditField[] { payee, from, to })
            {
                // The existing Edited handler is captured and still called first, so the host's
                // own reaction to an edit is kept.
                var earlier = input.Edited;
                input.Edited = () =>
                {
                    earlier?.Invoke();
                    // This is not awaited; the edit returns at once and the roster check refreshes
                    // on its own.
                    _ = LoadAgencyRosterAsync();
                };
            }

            // One refresh runs straight after wiring, so a claim opened with its payee and dates
            // already filled shows its check without an edit.
            _ = LoadAgencyRosterAsync();
        });
    }

    public void AgencyRosterEdited() => Edited();

    /// <summary>
    /// This clears everything AddAgencyRosterItem set, plus the last file reading, so a later page
    /// without the block finds _agencyItem null and skips all roster work.
    /// </summary>
    private void ResetAgencyRoster()
    {
        _agencyItem = null;
        _agencyInputs = null;
        _agencyLoadedKey = null;
        _agencyClaimId = null;
        _agencySaved = null;
        _agencySavedRead = false;
        _agencyReading = null;
    }

    private void ReadAgencyLines(string fileName, byte[] bytes)
    {
        // Files added on a page without the roster block are not read for staffing.
        if (_agencyItem is null)
        {
            return;
        }

        // An image can't be read for lines, so it counts as a reading with nothing in it rather
        // than leaving the previous file's reading in place.
        _agencyReading = Services.ClaimFileReading.IsImage(fileName)
            ? AgencyInvoiceReading.Nothing
            : AgencyInvoiceReader.Read(new MemoryStream(bytes));
        // Clearing the loaded key makes the next refresh load again even when payee and dates are
        // unchanged, so the new reading is taken into account.
        _agencyLoadedKey = null;
    }

    #endregion
    #region Agency roster check — refresh
    /// <summary>
    /// The agency worker's own check for the page about to save.
    /// Empty when there is no agency block or its inputs are not yet enough to check.
    /// </summary>
    private IReadOnlyList<QueueCheck> AgencyRosterChecks()
    {
        // Empty both when there is no block and when its state is not yet complete enough to
        // check.
        return _agencyItem?.State?.Checks() ?? [];
    }

    /// <summary>
    /// Wraps whatever sheet checks the host may supply so the worker's own agency check
    /// banners beside them. A no-op when the block is not shown.
    /// </summary>
    private void WrapAgencySheetChecks()
    {
        if (_agencyItem is null)
        {
            return;
        }

        // The current delegate is captured before it is replaced; the new one would otherwise call
        // itself. Each call wraps again, so calling this twice would list the roster check twice.
        var inner = _sheetChecks;
        _sheetChecks =
            async () =>
            {
                // A host that supplies no checks still gets the roster check.
                var host = inner is null
                    ? []
                    : await inner().ConfigureAwait(true);
                var own = AgencyRosterChecks();
                // The host's checks come first and the roster check after them.
                return [.. host, .. own];
            };
    }

    /// <summary>
    /// Writes the claim's check after the claim itself is saved. A failure here is said
    /// plainly; it neither fails the claim nor repeats it.
    /// </summary>
    private async Task<string> SaveAgencyRosterAsync(int claimId)
    {
        // Pages without the block have nothing to write, and null means nothing to report.
        if (_agencyItem is null)
        {
            return null;
        }

        try
        {
            // A complete state is saved. With no state but a check already on the claim, the
            // stored check is deleted. With neither, nothing is called.
            if (_agencyItem.State is { } want)
            {
                await _api.SaveAgencyRosterCheckAsync(claimId, want.ToRequest()).ConfigureAwait(true);
            }
            else if (_agencySaved is not null)
            {
                await _api.DeleteAgencyRosterCheckAsync(claimId).ConfigureAwait(true);
            }

            return null;
        }
        catch (Exception ex)
        {
            // The claim has already been saved by the time this runs, so the failure is reported
            // rather than thrown. The message asks for another Save instead of rolling the claim
            // back.
            return $"The claim is saved, but its check against the roster was not: {ex.ToUserMessage()} Press Save again to try once more.";
        }
    }

    #endregion

    /// <summary>
    /// The alerts of the record, less the one left out, as the requests that replace the whole list.
    /// </summary>
    public static List<UserAlertItemRequest> AlertItems(
        IEnumerable<UserAlertDto> alerts,
        int? without = null) =>
        (alerts ?? [])
        .Where(a => a.Id != without)
        .Select(a => new UserAlertItemRequest
        {
            Id = a.Id,
            AlertType = a.AlertType,
            Note = a.Note,
            PlanLabel = a.PlanLabel,
            PlanSteps = a.PlanSteps,
            StaffDirective = a.StaffDirective,
            IsActive = a.IsActive,
            ExpiresAt = a.ExpiresAt,
        })
        .ToList();

    /// <summary>
    /// Kinds without a label of their own show their enum name.
    /// </summary>
    private static string AlertKindLabel(AlertType kind)
    {
        return kind switch
        {
            AlertType.Deescalation => "De-escalation",
            AlertType.ContactRestriction => "Contact restriction",
            AlertType.Behavioural => "Behavioural",
            _ => kind.ToString(),
        };
    }

    /// <param name="canRemove">
    /// Whether the window in front of the person holds the Remove button this refusal points at.
    /// </param>
    public static string AlertExpiryRefusal(DateTime? expires, DateTime today, bool canRemove = true)
    {
        // No expiry means the alert never stops showing, so there is nothing to refuse. Only a day
        // after today passes. With today as the 10th, the 11th is accepted and the 10th is
        // refused, because on its expiry day the alert already stops showing.
        if (expires is not { } day || day.Date > today.Date)
        {
            return null;
        }

        // Remove is named only when the caller says the window holds that button.
        return canRemove
            ? $"Pick a day after today for the alert to expire. To take it off now, press Remove."
            : "Pick a day after today for the alert to expire.";
    }

    /// <summary>
    /// Only a service client record carries alerts. Any other record builds nothing.
    /// </summary>
    private bool BuildAlert(UserDetailDto user, string key)
    {
        var client = user.ServiceClientDetails;
        if (client is null)
        {
            return false;
        }

        // The key is "new" when adding. Otherwise it must be the numeric id of an alert on this
        // record.
        var creating = key == "new";
        UserAlertDto current = null;
        if (!creating)
        {
            if (!int.TryParse(key, out var alertId))
            {
                return false;
            }

            // The key came from a card on this record; a record refetched since would no
            // longer hold it, which refuses rather than editing someone else's alert.
            current = (client.Alerts ?? []).FirstOrDefault(a => a.Id == alertId);
            if (current is null)
            {
                return false;
            }
        }

        // MarkAdd is told whether this is an add, so the page is set up as one only when creating.
        IsWide = true;
        MarkAdd(creating);
        SetHead(
            creating ? "Add a client alert" : "Client alert",
            "Shows above every tab.",
            null);

        // A stored kind outside AlertKinds starts the select empty rather than picking an option
        // it doesn't offer.
        var kind = new SelectField(
            "Kind",
            AlertKinds.Select(AlertKindLabel).ToList(),
            current is not null && AlertKinds.Contains(current.AlertType)
                ? AlertKindLabel(current.AlertType)
                : null);
        var headline = new AreaField(
            "Headline",
            current?.Note,
            "The action to take.");
        var planLabel = new TextField("Plan label", current?.PlanLabel);
        var plan = new AreaField(
            "Plan",
            current?.PlanSteps,
            "One step per line, word for word.");
        var forStaff = new AreaField("For staff", current?.StaffDirective);
        var expires = new DateField(
            "Expires",
            current?.ExpiresAt,
            required: false,
            hint: "Leave it empty to keep the alert showing. On this day it stops showing.");

        Items.Add(new FieldRow(kind));
        Items.Add(new FieldRow(headline));
        Items.Add(new FieldRow(planLabel));
        Items.Add(new FieldRow(plan));
        Items.Add(new FieldRow(forStaff));
        Items.Add(new FieldRow(expires));
        // Remove is offered only for an alert that already exists, and it goes through the delete
        // page below with its id.
        if (current is not null)
        {
            Ending("Remove", $"deletealert:{current.Id}");
        }

        // The save reads the live fields when it runs, the edited alert among the others.
        _commit = () => SaveAlertAsync(user, client, current, kind, headline, planLabel, plan, forStaff, expires);
        return true;
    }

    /// <summary>Removes one alert by taking it out of the list sent back, the record otherwise untouched.</summary>
    private bool BuildAlertDelete(UserDetailDto user, string key)
    {
        // A missing client part or a key that isn't a number builds nothing.
        var client = user.ServiceClientDetails;
        if (client is null || !int.TryParse(key, out var alertId))
        {
            return false;
        }

        // The alert must still be on this record as loaded. A stale key refuses rather than acting
        // on a list that has changed.
        var alert = (client.Alerts ?? []).FirstOrDefault(a => a.Id == alertId);
        if (alert is null)
        {
            return false;
        }

        // The preferred name is used when it has any text; otherwise the first name.
        var name = user.PreferredName is { Length: > 0 } preferred
            ? preferred
            : user.FirstName;

        Confirm("Remove", "Remove this alert", true);
        SetHead(AlertKindLabel(alert.AlertType), $"A client alert on {name}'s record.",
            "Remove an alert once it no longer applies. To keep it showing for a while yet, give it an expiry day instead.");
        Items.Add(new FieldRow(new LockedField("Headline", alert.Note) { Prose = true }));
        Items.Add(new GroupHead("What changes"));
        Items.Add(new FieldRow(new LockedField("Above every tab", "The alert no longer shows, for anyone")));
        Items.Add(new FieldRow(new LockedField("This person's History", "Records that the alerts changed, and what they were")));

        // The full list minus this alert is sent, because the request replaces all of the record's
        // alerts. Every other alert goes back exactly as loaded.
        _commit = async () =>
        {
            try
            {
                await _api.UpdateUserAlertsAsync(
                    user.Id,
                    new UpdateUserAlertsRequest
                    {
                        Alerts = AlertItems(client.Alerts, without: alert.Id),
                    });
                return null;
            }
            catch (Exception ex) { return Said(ex); }
        };
        return true;
    }
}
