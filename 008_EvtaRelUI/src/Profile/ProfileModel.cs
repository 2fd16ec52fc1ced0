using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Training;

namespace EvtaRel.UI.Profile;

/// <summary>What the card may do with its subject, and the callbacks it uses to do it. The card's
/// capabilities arrive with it rather than being decided inside.</summary>
public sealed class ProfileContext
{
    /// <summary>
    /// The only required permission; every other flag defaults to false, so a context that omits
    /// one denies that action.
    /// </summary>
    public required bool CanEdit { get; init; }

    public bool CanEditHr { get; init; }

    public bool CanChangePayrollInputs { get; init; }

    public bool CanEditBanking { get; init; }

    public bool CanManageAlerts { get; init; }

    /// <summary>Whether this manages the client's not-to-be-sent list.</summary>
    public bool KeepsNotToBeSent { get; init; }

    /// <summary>
    /// Used together with KeepsNotToBeSent; it receives the list once loaded.
    /// </summary>
    public Action<Raldalio.Application.DTOs.AppointmentCentre.NotToBeSentListDto>? NotToBeSentLoaded { get; init; }

    public bool CanChangePlaces { get; init; }

    public bool CanManageTeamMembers { get; init; }

    public bool ReadsAlerts { get; init; }

    public bool CanChangeMentalHealth { get; init; }
    public bool CanApproveExits { get; init; }
    public bool CanManageServices { get; init; }
    public bool CanExitServices { get; init; }

    /// <summary>Whether they may hold a service and put it back.</summary>
    public bool CanHoldServices { get; init; }

    /// <summary>Whether they may set down an authorisation of their own.</summary>
    public bool CanAddAuthorisation { get; init; }

    /// <summary>Whether they may adjust a line's funding.</summary>
    public bool CanAdjustFunding { get; init; }

    /// <summary>Whether they may set down money held on the client's behalf.</summary>
    public bool CanManageDeposits { get; init; }
    public bool CanManageFunding { get; init; }
    public bool CanChangeRates { get; init; }
    public bool CanChangeAdminPercentage { get; init; }
    public bool CanChangePlannedPurchases { get; init; }
    public bool CanChangeServicesPurchased { get; init; }
    public bool ReadsFundingTerms { get; init; }

    public bool OpensFundingCentre { get; init; }

    /// <summary>Whether the worker doing this reads funding as finance does.</summary>
    /// <remarks>Not the same as <c>CanAdjustFunding</c>.</remarks>
    public bool ReadsFundingAsFinance { get; init; }
    public bool ReadsOwnRecord { get; init; }
    /// <summary>
    /// Copy, Call, Email, OpenMaps, Edit, Add, SetPrimary and Remove are required because the card
    /// invokes them without a null check option; the nullable callbacks below may be left unset.
    /// </summary>
    public required Func<string, Task> Copy { get; init; }
    public required Func<string, Task> Call { get; init; }
    public required Func<string, Task> Email { get; init; }
    public required Func<string, Task> OpenMaps { get; init; }
    public required Action<string> Edit { get; init; }
    public required Action<string> Add { get; init; }
    public Action<string, CredentialDocumentRead, IReadOnlyList<string>>? EditFromDocument { get; init; }
    public required Action<object> SetPrimary { get; init; }
    public required Action<object> Remove { get; init; }
    /// <summary>
    /// The int passed alongside the loaded detail identifies which item the data belongs to,
    /// matching ClaimsLoaded.
    /// </summary>
    public Action<int, ServiceLineDetailDto>? DocumentsLoaded { get; init; }
    public Action<int, ServiceDocumentClaimsDto>? ClaimsLoaded { get; init; }
    public Action<ClientDepositDto, DepositFigures>? DepositLoaded { get; init; }
    public Action<IReadOnlyList<PaymentArrangementDto>>? PaymentsLoaded { get; init; }
    public Action<IReadOnlyList<PlannedPurchaseDto>>? PlannedLoaded { get; init; }
    public Action<ServiceLineFundingDto>? FundingLoaded { get; init; }
    public Action<PersonNotesDto>? NotesLoaded { get; init; }
    public Action<IReadOnlyList<PersonDocumentRow>>? PersonDocumentsLoaded { get; init; }

    public bool ReadsFunderBilling { get; init; }
    public Action<FunderBillingDto>? FunderBillingLoaded { get; init; }
    public Action<ClientTaxisDto, IReadOnlyList<TaxiCompanyDto>>? TaxisLoaded { get; init; }
    public Action<ClientConsentsDto>? ConsentsLoaded { get; init; }
    public Action<FundingSelectionInfo>? FundingSelection { get; init; }
    public Action<FundingFix>? FixFunding { get; init; }
    /// <summary>
    /// Shown and Export take the same request type.
    /// </summary>
    public Action<RecordExportRequest>? Shown { get; init; }
    public Action<RecordExportRequest>? Export { get; init; }
    /// <summary>
    /// Awaited by the card to refresh its data after a change.
    /// </summary>
    public Func<Task>? Reload { get; init; }

    /// <summary>
    /// Receives a name and the raw file bytes; the caller awaits it.
    /// </summary>
    public Func<string, byte[], Task>? ReturnFromFile { get; init; }

    public Action<string>? AskFor { get; init; }

    public Action? AskReason { get; init; }
    /// <summary>
    /// The default returns an empty string, so callers always get a string unless null is set
    /// explicitly.
    /// </summary>
    public Func<string>? PersonFirst { get; init; } = () => string.Empty;
    public Action<HazardOpen>? OpenHazard { get; init; }
    public Action<TrainingOpen>? OpenTraining { get; init; }

    /// <summary>How a request button sends its request.</summary>
    public Func<RequestAccessButton.Draft, Task<string>> SendRequest { get; init; } = null!;

    /// <summary>
    /// Defaults to null, like SendRequest; the card must be given this before a withdraw is
    /// attempted, or the call throws.
    /// </summary>
    public Func<Task<string>> WithdrawRequest { get; init; } = null!;
    /// <summary>
    /// Defaults to a function returning null, so a card built without it sees no section requests
    /// rather than failing.
    /// </summary>
    public Func<SectionRequests?> Requests { get; init; } = () => null;
    /// <summary>
    /// Defaults to null; a non-null result names who the card is being viewed as.
    /// </summary>
    public Func<string?> ViewingAs { get; init; } = () => null;
}

/// <summary>One tile of the person dashboard; <paramref name="IsGap"/> marks a value that is not
/// available.</summary>
public sealed record DashboardTile(string Label, string Source, string Value, string Detail, bool IsGap = false);
