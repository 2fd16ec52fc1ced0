using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Core.Funding;
using Microsoft.AspNetCore.Components;
using System.Linq;

namespace EvtaRel.UI.Profile;

public partial class ProfileFundingTab : ComponentBase
{
    // When the binding changes, take a fresh read pass.
    private int? _addressedClaim;
    private string? _addressedClaimMissing;
    /// <summary>
    /// Null until the tab is bound to profile services; nothing can be read before then.
    /// </summary>
    private ProfileServices? _bound;
    private List<FundingDocChip>? _chips;
    private string? _loadFailure;
    private FundingDocChip? _selected;

    // The figures' definition. The info mark's answer, centred — the same
    // shape the home tile's mark opens, so the two say the same thing one way.
    private bool _infoFootOpen;

    // A row's info mark names a payment; the note beside the foot reads it section by section.
    private int? _selectedPaymentId;
    /// <summary>
    /// The flash flag and the token source below go together. A newer flash can cancel an older
    /// one's pending switch-off through the source.
    /// </summary>
    private bool _paymentFlash;
    private int _seenSavedToken;
    /// <summary>
    /// Nullable because no flash may be scheduled. Replacing it without cancelling the old source
    /// would leave an earlier switch-off still able to fire.
    /// </summary>
    private CancellationTokenSource? _flashOff;

    // The claims foot, its own read. One bundle holds every claim on the row's
    // client's register (newest first), each with its own content and its run wording, so
    // this is the simplest surface on the tab: one read, one fetch, no client view threaded.
    private ServiceDocumentClaimsDto? _claimsDto;

    // The committed facts the tab reads; left of the head, beside the spine. The
    // case of the sheet's own is its project page, through the seam Profile already holds —
    // one page for this programme's claims (Accrual), another for its rates (ProGRESS), both
    // open a tab of the worker.
    private FundingInformation? _info;

    // The first screen's figures — the programme's totals, one worker's week of truth, and
    // travel on its own: the figures a queryall mail showed, minus the second week's.
    private List<FundingHeadFigure>? _head;

    // The projection, read once through the same seam Profile already holds, and
    // the week it holds open.
    private SupportProjectionDto? _projection;
    /// <summary>
    /// The open week is a single slot, so at most one projected week is held open at a time.
    /// </summary>
    private ProjectedWeekDto? _openWeek;

    // The foot's own read. PP's opening discipline: a fresh grid is provisional
    // until its rows arrive, then a second paint. The originals never question the failure
    // — Read's single false — and the layer may.
    private GridLoading _claimsLoading = new();
    private string? _claimsFailure;

    // The deposit read, its own step. The originals' read, path and hand fixed:
    // the committed take over getarrangement's rows (state -1 and unsigned are questions,
    // not facts), the due from PrepareProgressFile, agreed time keeping its honest empty.
    private ClientDepositDto? _deposit;
    private DepositFigures _depositFigures;

    // False until a read answers — a law to refuse, a bad request, an absent resource — so
    // the foot never mistakes a refusal for the one answer the tap line shows.
    private bool _depositRead;
    /// <summary>
    /// Each grid's loading state is created at construction, so markup can read it before any load
    /// starts without a null check.
    /// </summary>
    private GridLoading _depositLoading = new();
    private string? _depositFailure;

    // The line's own window, its own read, its own grid, beside the window's
    // own. The originals' ps_GetServiceFundingInformationList: window, total, effective
    // authorisation, rate and its source in one role-checked call; the one screen the
    // figures had read somewhere else, done here against the router's seam.
    private ServiceLineFundingDto? _funding;
    /// <summary>
    /// Kept apart from the funding value, so "not yet read" and "read but empty" stay distinct.
    /// </summary>
    private bool _fundingLoaded;
    private string? _fundingFailure;

    // The old windows: the same grid, read again with the archives folded in. The
    // originals' IFC002 chk_showarchived — the rows only, the header card untouched, the
    // read-path key kept false so the picked window holds. Off, the archived rows do not
    // exist; on, they bind on the picked authorisation's project.
    private bool _showArchived;

    // The running payments, their own grid and their own read.
    private bool _paymentsRead;
    /// <summary>
    /// Created up front for the same reason as the other grids' loading state.
    /// </summary>
    private GridLoading _paymentsLoading = new();
    private string? _paymentsFailure;

    // Paying a provider. A worker line's provider is its employer;
    // adding one names the company, the dates and the house notes it ever has been
    // or still is.
    private bool _addingProvider;
    private string? _providerFailure;

    // The planned-payments foot's own read, the same provisional discipline.
    private bool _plannedRead;

    // What has been committed, read on the tap; the model's own Failure.
    private bool _accrualRead;
    /// <summary>
    /// Created up front like the other loading states; a failed accrual read is held in the string
    /// below, not here.
    /// </summary>
    private GridLoading _accrualLoading = new();
    private string? _accrualFailure;

    // The planned grid, its own read. Not PP's, where the grid's rows are the
    // least-planned surface there is — this surface's EF grid is CLI's working set, its
    // own flow onto the same route table.
    private GridLoading _plannedLoading = new();
    /// <summary>
    /// A null failure string means no failure is recorded for this section; each section reports
    /// its own failure and none is shared.
    /// </summary>
    private string? _plannedFailure;
    /// <summary>
    /// Each section keeps its own KeptLoad, so one section's progress or failure never stands in
    /// for another's; the six fields match the six separately read sections.
    /// </summary>
    private KeptLoad? _keptClaims;
    private KeptLoad? _keptDeposit;
    private KeptLoad? _keptAccrual;
    private KeptLoad? _keptPlanned;
    private KeptLoad? _keptLine;
    private KeptLoad? _keptPayments;

    // The Funding tab's free plan. The command cuts on the
    // page's own projection; the device verifies it landed — and, because this surface
    // is the range-source reader's one home, too: the make-up rows are the range join's
    // own, so every client of this worker with a plan out across this range is refreshed
    // with its own cut.
    private bool _opensClaimRuns;
    private GenerationLineDto? _makeUp;
    private string? _makeUpMissing;
}
