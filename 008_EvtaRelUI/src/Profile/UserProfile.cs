/*
 * Declares the state of a routable Blazor profile page rendered inside AppLayout. It is reachable
 * as /people/{Id} with an integer constraint on the id, as /me, or as /me/{Section}. Its fields
 * hold the loaded model and context, failure and refusal text, drawer and picker selections,
 * per-section revision counters, held drafts and writes, and JavaScript interop handles. Because
 * the component implements IDisposable, any new timer or interop handle added here is part of what
 * it owns.
 */
using System.Runtime.CompilerServices;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Taxis;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Training;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile;

[Layout(typeof(AppLayout))]
[Route("/people/{Id:int}")]
[Route("/me")]
[Route("/me/{Section}")]
public partial class UserProfile : ComponentBase, IDisposable
{
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// A handle to a JavaScript-side object, paired with a .NET reference that lets script call
    /// back into this same component instance.
    /// </summary>
    private Microsoft.JSInterop.IJSObjectReference? _focusWatch;
    private Microsoft.JSInterop.DotNetObjectReference<UserProfile>? _focusRef;
    private bool _own;
    private int _referralOpenedFor;
    private int _agreementOpenedFor;
    private string? _pendingView;
    private string? _heldDraft;
    private int _heldDraftFor;
    private DateTime _heldDraftUntilUtc;
    private int _pendingViewOpenedFor;
    private ProfileModel? _model;
    private ProfileContext? _ctx;
    private string? _failure;
    private bool _refused;
    private HazardDrawer? _hazardDrawer;
    private TrainingDrawerHost? _trainingDrawer;
    private RecordExport? _recordExport;
    private ClientTaxisDto? _taxisRead;
    private int? _linePick;
    private AgreementOpen? _agreementPick;
    private int? _planReviewId;
    private int? _savedPaymentId;
    private int _savedToken;
    private int? _planDomain;
    private int _loadedId;
    private string? _action;
    private string? _refusal;
    private string? _refusalSaid;
    private object? _primaryPending;
    private int _notesRevision;
    private int _documentsRevision;
    private int _taxisRevision;
    private int _consentsRevision;
    private bool _notesCanAdd;
    private bool _rosterBooks;
    private ProfileRoster? _roster;
    private bool _journalRefused;
    private RequestAccessButton? _requestAccess;
    private string? _pendingNoteScope;
    private int? _notesLoadedFor;
    private FundedAuthorisationDto? _adjustSubject;
    private FundingFix? _adjustFix;
    private FundingSelectionInfo? _fundingSelection;
    private ProfileEditor? _editor;
    private AccessBasis? _basis;
    private bool _reasonOpen;
    private ReasonPrompt? _reasonPrompt;
    /// <summary>
    /// Stores an asynchronous write as a delegate, so it can be run later instead of at once.
    /// </summary>
    private Func<Task>? _heldWrite;
    /// <summary>
    /// System.Threading.Timer callbacks run on a thread-pool thread outside Blazor's renderer
    /// context, so any UI state changed from them needs InvokeAsync before a re-render.
    /// </summary>
    private System.Threading.Timer? _basisClock;
    private string? _supervisorPhone;
    private string? _basisDrawn;
    private Task? _loadInFlight;
    private KeptLoad? _keptRecord;
    private const string JournalLabel = "Add journal entry";
    private const string TaxiBookingLabel = "Add booking";
    private int _returnOpenedFor;
    private const string ReturnOpen = "journal:return:";
    private const string ReturnTitle = "Rewrite journal entry";
    private int? _trailedId;
    private LastLinePrompt? _lastLine;
    private RenderMeter _renderMeter;
}
