using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Plan;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Assessment.Controls;
using EvtaRel.UI.Profile.Assessment.Domain;
using EvtaRel.UI.Profile.Plan;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Services.SaveStatus;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile.Assessment;

/// <summary>
/// The page an assessment is written, resumed and reviewed on: a rail of steps, the step
/// itself, a footer saying what the step needs, and the banners for locks, held copies and
/// review state.
/// </summary>
[Layout(typeof(AppLayout))]
[Route("/people/{ClientId:int}/assessment")]
[Route("/people/{ClientId:int}/assessment/{AssessmentId:int}")]
public partial class AssessmentPage : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The flow name handed to EditorTrail.Kept each time a new save time is seen, so the trail can
    /// tell this editor's saves apart from other flows.
    /// </summary>
    const string TrailFlow = "assessment";

    /// <summary>
    /// The last save time already reported to the trail. OnSessionChanged compares against it so
    /// one save is reported once, not on every change event.
    /// </summary>
    DateTime? _trailSaved;
    AssessmentSession? _session;
    ClientPlanReadDto? _plan;
    UserPermissionsDto? _permissions;

    PlanAssessmentDraftSummaryDto? _draft;
    PlanAssessmentLockConflictDto? _conflict;
    /// <summary>
    /// The assessment id the lock overlay is about. "view" and "take" read it, because the overlay
    /// can be raised before any session exists.
    /// </summary>
    int? _pendingId;
    /// <summary>
    /// Set when "start fresh" replaces a draft. The start request carries it so the server discards
    /// that draft, and its local copy is forgotten only after the start succeeds.
    /// </summary>
    int? _discardDraftId;
    IReadOnlyList<string>? _draftDone;
    bool _draftDoneFailed;
    /// <summary>
    /// Read from the draft itself, not the summary, so the resume note can tell whether the
    /// checkpoint was opened from this very alert.
    /// </summary>
    int? _draftTriggerGoal;
    /// <summary>
    /// Stays false until the draft has been read. While it is false the resume note treats the
    /// trigger goal as unknown and keeps its warning.
    /// </summary>
    bool _draftRead;

    bool _alertBandHidden;
    string? _serviceLine;
    string? _serviceNote;

    PlanAssessmentLaunchDto? _launch;
    Overlay _overlay = Overlay.None;
    AssessmentFlowRequest? _flow;
    bool _busy;

    string? _failure;
    string? _holdFailure;
    string? _overlayFailure;
    /// <summary>
    /// The client whose data is loaded. Together with the session it lets OnParametersSetAsync skip
    /// a reload when only the query or an unchanged id is re-supplied.
    /// </summary>
    int _loadedClient;
    System.Threading.Timer? _heartbeat;
    /// <summary>
    /// True only while this page believes it holds the server lock. ReleaseAsync and the heartbeat
    /// both check it, and it is cleared before any release call so a release is sent at most once.
    /// </summary>
    bool _holdsLock;

    /// <summary>Shown when the person asks to start an assessment without the permission to.</summary>
    const string StartRefused =
        "Your position does not include starting assessments. "
        + "If you should be starting them, ask your manager.";

    /// <summary>
    /// Said only where it is true: a client with no draft has nothing to open, so the
    /// refusal has to speak about starting.
    /// </summary>
    const string NoStartWords =
        "There is no assessment in progress to open, and your position does not include "
        + "starting assessments. If you should be starting them, ask your manager.";

    /// <summary>
    /// A local copy of unsaved work that could not be put back by itself (the assessment is
    /// view-only or has changed on the server since), waiting for the person to choose.
    /// </summary>
    AssessmentLocalCopy? _held;
    string? _heldNote;

    IDisposable? _routerGuard;
    IDisposable? _windowGuard;
    /// <summary>
    /// Set once leaving has begun.
    /// </summary>
    bool _leaving;
    (string Reason, Action Go)? _notSaved;
    (PlanAssessmentObjectiveDto Routine, int Pool, Action Go)? _untasked;
    bool _railCompact;
    bool _loading = true;

    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] SessionTrail Trail { get; set; } = null!;
    [Inject] IRecordPopout Popout { get; set; } = null!;
    [Inject] IDraftStore Drafts { get; set; } = null!;
    [Inject] ISessionStorage SignedIn { get; set; } = null!;
    [Inject] SaveStatusState SaveStatus { get; set; } = null!;
    [Inject] IConnectionState Connection { get; set; } = null!;
    [Inject] ConnectionScreens Screens { get; set; } = null!;
    [Inject] HeldWorkLedger HeldWork { get; set; } = null!;
    [Inject] IJSRuntime Js { get; set; } = null!;

    [Parameter] public int ClientId { get; set; }

    [Parameter] public int? AssessmentId { get; set; }

    [SupplyParameterFromQuery(Name = "new")]
    public string? NewQuery { get; set; }

    /// <summary>Back to the client's plan tab.</summary>
    void GoToPlan() => Nav.NavigateTo($"/people/{ClientId}?tab=plan", replace: false);

    /// <summary>
    /// The alert this assessment was opened from, or none. It travels in the URL so the
    /// start and the page after it both know which goal they came about.
    /// </summary>
    [SupplyParameterFromQuery(Name = "alert")]
    public string? AlertQuery { get; set; }

    /// <summary>The alert in scope, when the query names a real kind.</summary>
    (int GoalId, MyPlanAlertKind Kind)? _alert => ParseAlert(AlertQuery);

    /// <summary>The query form: <c>{goalId}.{(int)kind}</c>, nothing else.</summary>
    public static (int GoalId, MyPlanAlertKind Kind)? ParseAlert(string? query)
    {
        // The list pattern needs exactly two parts. "12.3" passes, but "12", "12.3.4", "0.3" and a
        // kind number the enum does not define all give null.
        if (query?.Split('.') is not [var id, var kind]
            || !int.TryParse(id, out var goalId) || goalId <= 0
            || !int.TryParse(kind, out var n) || !Enum.IsDefined((MyPlanAlertKind)n))
        {
            return null;
        }
        return (goalId, (MyPlanAlertKind)n);
    }

    /// <summary>The alert named by its title and, where known, the goal it is on.</summary>
    public static string AlertWords(MyPlanAlertKind kind, string? goal) =>
        goal is { Length: > 0 }
            ? PlanAlertRules.Title(kind) + " on “" + goal + "”"
            : "The " + PlanAlertRules.Title(kind) + " alert";

    /// <summary>
    /// How the alert stands in the assessment being opened, or nothing to say about it. A
    /// checkpoint opened from the alert's own goal is silent, because there the alert is
    /// what the checkpoint is about.
    /// </summary>
    public static (string Head, string Tone)? AlertStanding(
        (int GoalId, MyPlanAlertKind Kind)? alert,
        MyPlanAssessmentType type,
        MyPlanAssessmentStatus status,
        int? triggerGoal,
        string? goal,
        string? domain)
    {
        // A checkpoint whose trigger goal is the alert's own goal is silent. A comprehensive
        // assessment opened from the same goal still gets a band.
        if (alert is not var (goalId, kind)
            || (type == MyPlanAssessmentType.Checkpoint && triggerGoal == goalId))
        {
            return null;
        }

        var words = AlertWords(kind, goal);
        // Only Draft and Returned count as still open. Every other status takes the submitted
        // wording, because the alert can no longer be folded in.
        return status is not (MyPlanAssessmentStatus.Draft or MyPlanAssessmentStatus.Returned)
            ? (words + " is not part of this assessment, which has been submitted.",
               "The alert stays in your To do list until the next review that covers the goal is submitted, or you dismiss it there.")
            : type == MyPlanAssessmentType.Checkpoint
                ? (words + " is not part of this checkpoint.",
                   "If it rates " + DomainWords(domain) + ", the alert goes when it is submitted. If not, "
                        + "the alert stays in your To do list until a review covers the goal, or you dismiss it there.")
                : (words + " goes when this assessment is submitted.",
                   "A comprehensive assessment reviews the whole plan.");
    }

    /// <summary>
    /// The same standing, for a draft being offered for resuming: resuming it does not
    /// change what it is.
    /// </summary>
    public static string? ResumeAlertNote(
        (int GoalId, MyPlanAlertKind Kind)? alert,
        MyPlanAssessmentType draftType,
        int? draftTriggerGoal,
        bool draftRead,
        string? goal,
        string? domain)
    {
        if (alert is not var (goalId, kind))
        {
            return null;
        }
        if (draftType != MyPlanAssessmentType.Checkpoint)
        {
            return AlertWords(kind, goal) + " goes when this draft is submitted: "
                + "a comprehensive assessment reviews the whole plan.";
        }
        // Silence needs both a successful read of the draft and a matching trigger goal. If the
        // read failed, the warning shows even for the alert's own checkpoint.
        return draftRead && draftTriggerGoal == goalId
            ? null
            : AlertWords(kind, goal) + " is not part of this checkpoint, and resuming does not "
                + "add it. If it rates " + DomainWords(domain) + ", the alert goes when it is "
                + "submitted. To open a checkpoint from the alert instead, discard it and start fresh.";
    }

    static string DomainWords(string? domain) => domain is { Length: > 0 } ? domain : "the goal's domain";

    /// <summary>
    /// The goal the alert is about and its domain now, so the band can name them.
    /// </summary>
    (string? Goal, string? Domain) AlertGoal()
    {
        // With no plan loaded, or the goal gone from it, the band falls back to naming the alert
        // by kind alone.
        if (_alert is (var goalId, _)
            && _plan is { } plan
            && plan.Goals.TryGetValue(goalId, out var live))
        {
            return (live.Statement, plan.Domains.FirstOrDefault(d => d.LifeDomainId == live.LifeDomainId)?.Name);
        }
        return (null, null);
    }

    /// <summary>
    /// The band saying what the alert means in the open assessment, or none once dismissed.
    /// </summary>
    (string Head, string Tone)? AlertBand
    {
        get
        {
            var session = _session;
            return !_alertBandHidden && session is not null
                ? AlertStanding(_alert, session.Assessment.AssessmentType,
                    session.Assessment.Status, session.Assessment.TriggerObjectiveId,
                    AlertGoal().Goal, AlertGoal().Domain)
                : null;
        }
    }

    /// <summary>
    /// The resume card's own paragraph about the alert against the draft it offers, or none.
    /// </summary>
    string? ResumeAlert => _draft is { } d
        ? ResumeAlertNote(_alert, d.AssessmentType, _draftTriggerGoal, _draftRead, AlertGoal().Goal, AlertGoal().Domain)
        : null;

    string OverlayMode => _overlay switch
    {
        Overlay.Resume => "resume",
        Overlay.Open => "open",
        Overlay.Taken => "taken",
        _ => "launch",
    };

    /// <inheritdoc/>
    /// <remarks>
    /// An existing draft is always offered or opened before a new one can be started.
    /// </remarks>
    protected override async Task OnParametersSetAsync()
    {
        // Same assessment for the same client is already open, so a parameter refresh keeps the
        // session and its unsaved edits.
        if (_session is not null && _session.Assessment.Id == AssessmentId
                                 && _loadedClient == ClientId)
        {
            return;
        }
        // No id in the URL but a session is open: Attach is about to put the id in, and that URL
        // change must not start a second load.
        if (_loadedClient == ClientId && _session is not null && AssessmentId is null)
        {
            return;
        }

        // Recorded before the awaits, so a re-entry during loading sees this client as already in
        // hand.
        _loadedClient = ClientId;
        _loading = true;
        _failure = null;

        try
        {
            // Both requests start together. The plan result is awaited only after the permission
            // check, so a refused user is never held up by it.
            var permissionsTask = Api.GetCurrentUserPermissionsAsync();
            var planTask = Api.GetClientPlanAsync(ClientId);

            _permissions = await permissionsTask;
            // A user who cannot write assessments is sent back to the plan tab. replace keeps this
            // page out of history, so Back does not return to it.
            if (!ProfileAccess.WritesAssessmentsFor(_permissions))
            {
                Nav.NavigateTo($"/people/{ClientId}?tab=plan", replace: true);
                return;
            }

            try
            {
                // The plan is optional here: it only feeds the alert wording and the last-plan
                // line, so a failure leaves it null and the page still opens.
                _plan = await planTask;
            }
            catch (Exception)
            {
                _plan = null;
            }

            if (AssessmentId is { } existing)
            {
                await OpenAsync(existing);
                return;
            }

            // No assessment in the URL still asks for a draft first: an existing draft is
            // adopted rather than a second one created beside it.
            var drafts = await Api.GetPlanAssessmentDraftsAsync(ClientId);
            _draft = drafts.FirstOrDefault();

            // NoStartWords applies only when there is no draft, because then the refusal is about
            // starting, not opening.
            if (_draft is null && !CanStart)
            {
                _failure = NoStartWords;
                return;
            }
            if (_draft is null)
            {
                await ShowLaunchAsync();
                return;
            }

            // A submitted or approved row is opened as it is.
            if (_draft.Status is MyPlanAssessmentStatus.Submitted or MyPlanAssessmentStatus.Approved)
            {
                await OpenAsync(_draft.Id);
                return;
            }

            // New assessment asked for: offer to resume or discard the draft first.
            if (NewQuery is "1" or "true" && _draft.Discardable && CanStart)
            {
                _overlay = Overlay.Resume;
                // Not awaited: the resume card shows at once and fills in the done list when the
                // read finishes, through InvokeAsync.
                ReadDraftDoneAsync(_draft.Id);
                return;
            }

            // The conflict is built from the summary so the Open overlay can name the holder
            // without a round trip. With no lock time, now is used, which makes MinutesAgo 0.
            if (_draft.LockedByOther)
            {
                _pendingId = _draft.Id;
                _conflict = new PlanAssessmentLockConflictDto
                {
                    LockedById = _draft.LockedById ?? 0,
                    LockedByName = _draft.LockedByName,
                    LockedAt = _draft.LockedAt ?? DateTime.Now,
                    MinutesAgo = (int)Math.Round((DateTime.Now - (_draft.LockedAt ?? DateTime.Now)).TotalMinutes),
                };
                _overlay = Overlay.Open;
                return;
            }

            await OpenAsync(_draft.Id);
        }
        catch (ApiException ex)
        {
            // Refusals carry their own message for the user. Other API errors show the friendlier
            // UserMessage.
            _failure = ex.IsRefusal ? ex.Message : ex.UserMessage;
        }
        catch (Exception ex)
        {
            _failure = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Reads the offered draft view-only so the resume card can say what is done in it. A
    /// draft that cannot be read leaves the card without that list.
    /// </summary>
    async Task ReadDraftDoneAsync(int draftId)
    {
        _draftDone = null;
        _draftDoneFailed = false;
        _draftRead = false;
        _draftTriggerGoal = null;
        try
        {
            // Read view-only, without taking over, so looking at the draft for the resume card
            // never takes or disturbs its lock.
            var read = await Api.OpenPlanAssessmentAsync(draftId, false, true);
            if (read.Assessment is { } draft)
            {
                _draftDone = AssessmentDoneSoFar.Lines(draft);
                _draftTriggerGoal = draft.TriggerObjectiveId;
                _draftRead = true;
            }
            else
            {
                _draftDoneFailed = true;
            }
        }
        catch
        {
            _draftDoneFailed = true;
        }
        // Runs as fire-and-forget after the render has finished, so the state change has to be
        // marshalled back through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    bool CanSubmit => _permissions is not null
        && ProfileAccess.SubmitsAssessmentsFor(_permissions);

    bool CanStart => _permissions is not null
        && ProfileAccess.StartsAssessmentsFor(_permissions);

    /// <remarks>
    /// Approving and returning is the general manager's act; the server checks the same thing.
    /// </remarks>
    bool CanApprove => _permissions is not null
        && ManagerRules.IsGeneralManager(_permissions.IsSuperAdmin, _permissions.RoleRank);

    async Task ShowLaunchAsync()
    {
        try
        {
            // A failed launch read still shows the start form. Support types then fall back to an
            // empty list and the service note is left out.
            _launch = await Api.GetPlanAssessmentLaunchAsync(ClientId);
        }
        catch
        {
            _launch = null;
        }
        _overlay = Overlay.Launch;

        // The client's service lines say which support types the start form offers, so the
        // form says where its default came from.
        if (_serviceLine is null)
        {
            try
            {
                var lines = (await Api.GetServiceLinesForClientAsync(ClientId))
                    .Where(l => l.Status != ServiceLineStatus.Ended)
                    .ToList();
                // Example: one current Home care line started on a day gives "Home care · current
                // <day>". Two lines of the same type give "Home care · 2 lines", because names are
                // made distinct but the count is not.
                _serviceLine = lines.Count switch
                {
                    0 => "No service line",
                    1 => $"{lines[0].ServiceTypeName} · "
                        + $"{(lines[0].Status == ServiceLineStatus.Current ? "current" : "started")} "
                        + AssessmentWords.Day(lines[0].StartDate),
                    _ => $"{string.Join(" and ", lines.Select(l => l.ServiceTypeName).Distinct())} · {lines.Count} lines",
                };
                var allowed = _launch?.SupportTypes ?? new List<string>();
                _serviceNote = allowed.Count switch
                {
                    0 => null,
                    1 => $"From their Services tab. {(lines.Count == 1 ? lines[0].ServiceTypeName : "Their service types")} {(lines.Count == 1 ? "offers" : "offer")} {AssessmentWords.SupportTypeName(allowed[0]).ToLowerInvariant()} only.",
                    _ => $"From their Services tab. {(lines.Count == 1 ? lines[0].ServiceTypeName : "Their service types")} {(lines.Count == 1 ? "offers" : "offer")} {allowed.Count} support types — pick the one they receive.",
                };
            }
            catch
            {
                // The lines are only a default: the form still starts without them.
                _serviceLine = null;
            }
        }
    }

    async Task OpenAsync(int id, bool takeOver = false, bool viewOnly = false)
    {
        var opened = await Api.OpenPlanAssessmentAsync(id, takeOver, viewOnly);
        // A conflict means no assessment came back. The lock overlay is raised and the current
        // session, if any, is left attached.
        if (opened.Conflict is not null)
        {
            _pendingId = id;
            _conflict = opened.Conflict;
            _overlay = Overlay.Open;
            return;
        }
        if (opened.Assessment is { } assessment)
        {
            Attach(assessment);

            // A local copy of work the server never confirmed goes back in, where it can.
            await PutBackHeldCopyAsync();
        }
    }

    /// <summary>
    /// Scoped by tenant and assessment, so copies for different assessments, or the same id under
    /// another tenant, never collide.
    /// </summary>
    DraftScope HeldScope(int assessmentId) =>
        DraftScope.ForAssessment(SignedIn.TenantId, assessmentId);

    static string HeldAt(AssessmentLocalCopy held)
    {
        // Converted to New Zealand local time for display, for example "2:05pm on 3 Mar".
        var local = NzClock.FromUtc(held.HeldAtUtc);
        return $"{local:h:mmtt}".ToLowerInvariant() + $" on {local:d MMM}";
    }

    /// <summary>
    /// Puts back a local copy of unsaved work for the open assessment. A copy equal to the
    /// server's is forgotten; one that cannot be applied (view-only, or the server has moved
    /// on since) is held for the person to choose about.
    /// </summary>
    async Task PutBackHeldCopyAsync()
    {
        _held = null;
        _heldNote = null;

        var session = _session;
        if (session is null)
        {
            return;
        }

        var scope = HeldScope(session.Assessment.Id);

        AssessmentLocalCopy? held;
        try
        {
            // An unreadable store counts as having no copy. The page opens normally rather than
            // failing over local storage.
            held = Drafts.Load<AssessmentLocalCopy>(scope);
        }
        catch
        {
            return;
        }
        // A copy saved under another assessment id is ignored and left in the store.
        if (held?.Assessment is null || held.Assessment.Id != session.Assessment.Id)
        {
            return;
        }

        // The copy equals what the server already holds, so there is nothing to restore and it is
        // cleared.
        if (AssessmentLocalCopy.Fingerprint(held.Assessment) == session.BaseFingerprint)
        {
            ForgetHeld(scope);
            return;
        }

        // A copy that cannot simply be applied waits for the person's choice.
        if (session.IsViewOnly || held.BaseFingerprint != session.BaseFingerprint)
        {
            _held = held;
            return;
        }

        // RestoreAsync's result picks the wording: true gives the "back and saved" text, false the
        // "saves as soon as the server answers" text.
        var wasNotSaved = await session.RestoreAsync(held.Assessment);
        _heldNote = wasNotSaved
            ? "Your changes from " + HeldAt(held)
                + " had not reached the server. They are back and saved."
            : "Your changes from " + HeldAt(held)
                + " had not reached the server. They are back, and save as soon as the server answers.";
    }

    /// <summary>
    /// The person chose the held copy over what the server has.
    /// </summary>
    async Task PutHeldBackAsync()
    {
        var session = _session;
        if (session is null || _held is not { } held)
        {
            return;
        }

        // Cleared before the await, so the choice banner goes at once and a second press cannot
        // restore twice.
        _held = null;
        var wasNotSaved = await session.RestoreAsync(held.Assessment);
        _heldNote = wasNotSaved
            ? "Your changes from " + HeldAt(held) + " are back and saved."
            : "Your changes from " + HeldAt(held) + " are back, and save as soon as the server answers.";
    }

    /// <summary>
    /// Put them aside, keeping what is saved: this assessment's copy is forgotten for good.
    /// </summary>
    void KeepWhatIsSaved()
    {
        var session = _session;
        if (session is null)
        {
            return;
        }

        // The copy is forgotten in the store as well, so the same choice is not offered again on
        // the next open.
        ForgetHeld(HeldScope(session.Assessment.Id));
        _held = null;
    }

    void ForgetHeld(DraftScope scope)
    {
        try
        {
            Drafts.Clear(scope);
        }
        catch
        {
            // An empty store already reads nothing.
        }
    }

    void Attach(PlanAssessmentDto assessment)
    {
        // Unhooks the events of any earlier session before the new one is made, so its changes
        // cannot drive this page.
        Detach();
        _session = new AssessmentSession(Api, assessment, Connection)
        {
            CurrentUserId = _permissions?.UserId ?? 0,
            ViewerIsGm = CanApprove,
        };
        // Work that can be edited keeps a local copy, and is listed as held where the
        // connection screens are on.
        if (!_session.IsViewOnly)
        {
            // View-only sessions keep no local copy, so looking never leaves a copy behind to be
            // offered later.
            _session.KeepLocalCopyIn(Drafts, HeldScope(assessment.Id),
                $"{assessment.ClientName} — assessment");
            if (Screens.On)
            {
                _session.ListHeldIn(HeldWork);
            }
        }
        _trailSaved = _session.LastSaved;
        _session.Changed += OnSessionChanged;
        _session.FlowRequested += OnFlowRequested;
        // Only an editable draft, approved or returned assessment holds the lock.
        _holdsLock = !_session.IsViewOnly && assessment.Status is
            MyPlanAssessmentStatus.Draft or MyPlanAssessmentStatus.Approved or MyPlanAssessmentStatus.Returned;
        _overlay = Overlay.None;
        _conflict = null;
        _overlayFailure = null;

        // Sixty-second heartbeat keeps the lock alive.
        _heartbeat ??= new System.Threading.Timer(_ => _ = InvokeAsync(BeatAsync),
            null, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60));

        Trail.Record(new TrailEntry(
            Key: $"person/{ClientId}",
            Name: assessment.ClientName,
            Kind: TrailKind.Person,
            Centre: "People",
            Section: "Assessment",
            PersonType: "Client",
            At: DateTimeOffset.Now,
            Route: $"/people/{ClientId}/assessment/{assessment.Id}"));

        // Put the id in the URL now that there is one, replacing the entry so Back still
        // leaves the page.
        if (AssessmentId != assessment.Id)
        {
            // The alert query is carried over, so the band still knows its alert after the URL
            // changes.
            Nav.NavigateTo(
                $"/people/{ClientId}/assessment/{assessment.Id}"
                    + (_alert is var (goalId, kind) ? $"?alert={goalId}.{(int)kind}" : string.Empty),
                replace: true);
        }
    }

    void Detach()
    {
        var session = _session;
        if (session is null)
        {
            return;
        }

        session.Changed -= OnSessionChanged;
        session.FlowRequested -= OnFlowRequested;
    }

    void OnSessionChanged()
    {
        // If the server takes the lock back mid-draft, say so rather than waiting for this
        // person's next save to find out.
        if (_session?.Conflict is { } seized && _overlay == Overlay.None)
        {
            _conflict = seized;
            _overlay = Overlay.Taken;
        }
        // Session events may arrive off the render context, so the trail note and the render both
        // run through InvokeAsync.
        InvokeAsync(() =>
        {
            if (_session?.LastSaved is { } saved && saved != _trailSaved)
            {
                _trailSaved = saved;
                EditorTrail.Kept(Js, TrailFlow);
            }
            StateHasChanged();
        });
    }

    /// <summary>
    /// A step hands back a flow it needs a dialog for, and this page runs it.
    /// </summary>
    void OnFlowRequested(AssessmentFlowRequest request)
    {
        _flow = request;
        InvokeAsync(StateHasChanged);
    }

    async Task BeatAsync()
    {
        var session = _session;
        // Only a page that holds the lock and can write sends a heartbeat. The render below runs
        // on every beat, so "Saved n minutes ago" keeps up to date.
        if (session is not null && _holdsLock && !session.IsViewOnly)
        {
            // A recent or running save already refreshed the lock.
            if (!SaveStampedLock(session))
            {
                await PollTurns.HeartbeatAsync(Connection, Api, session.Assessment.Id);
            }
        }
        StateHasChanged();
    }

    /// <summary>True while the draft is mid-save or saved inside the last beat window.</summary>
    static bool SaveStampedLock(AssessmentSession s) =>
        s.Assessment.Status is MyPlanAssessmentStatus.Draft or MyPlanAssessmentStatus.Returned
        && (s.IsSaving || (s.LastSaved is { } saved && DateTime.Now - saved < TimeSpan.FromSeconds(60)));

    async Task StartAsync((MyPlanAssessmentType Type, string SupportType, IReadOnlyList<int>? CheckpointDomains) answer)
    {
        _busy = true;
        _overlayFailure = null;
        try
        {
            // Checked again at the moment of starting, so a loss of permission shows StartRefused
            // in the overlay.
            if (!CanStart)
            {
                _overlayFailure = StartRefused;
                return;
            }

            // Only a checkpoint takes the alert. A comprehensive start drops it, since it reviews
            // the whole plan anyway.
            var alert = answer.Type == MyPlanAssessmentType.Checkpoint ? _alert : null;
            var assessment = await Api.StartPlanAssessmentAsync(ClientId, new()
            {
                AssessmentType = answer.Type,
                SupportType = answer.SupportType,
                DiscardDraftId = _discardDraftId,
                CheckpointDomains = answer.Type == MyPlanAssessmentType.Checkpoint
                    ? answer.CheckpointDomains?.ToList()
                    : null,
                // A checkpoint opened from an alert carries the alert's goal with it.
                AlertObjectiveId = alert?.GoalId,
                AlertKind = alert?.Kind,
            });
            // The draft is only forgotten locally after the server accepted the start. A failed
            // start keeps both the draft and its copy.
            if (_discardDraftId is { } discarded)
            {
                ForgetHeld(HeldScope(discarded));
            }
            _discardDraftId = null;
            Attach(assessment);
        }
        catch (Exception ex)
        {
            _overlayFailure = Failure(ex);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// An answer from the overlay: start fresh, discard, resume, view, take over, or deal
    /// with a lock taken mid-edit.
    /// </summary>
    async Task AnswerOverlayAsync(string answer)
    {
        _busy = true;
        _overlayFailure = null;
        try
        {
            switch (answer)
            {
                case "fresh":
                    // Start a new one in place of the draft, which is discarded by the start.
                    if (_draft is not null)
                    {
                        _discardDraftId = _draft.Id;
                        // The draft is not discarded here. Its id rides on the start request, so
                        // backing out of the launch form leaves the draft untouched.
                        await ShowLaunchAsync();
                    }
                    break;
                case "discard":
                    if (_draft is not null)
                    {
                        var gone = _draft.Id;
                        // The server discard comes first. If it throws, the local copy and the
                        // _draft field both stay.
                        await Api.DiscardPlanAssessmentAsync(gone);
                        ForgetHeld(HeldScope(gone));
                        _draft = null;
                        _overlay = Overlay.None;
                        await GoNowAsync(GoToPlan);
                    }
                    break;
                case "resume":
                    if (_draft is not null)
                    {
                        await OpenAsync(_draft.Id);
                    }
                    break;
                case "view":
                    if (_pendingId is { } viewId)
                    {
                        await OpenAsync(viewId, viewOnly: true);
                    }
                    break;
                case "take":
                    if (_pendingId is { } takeId)
                    {
                        await OpenAsync(takeId, takeOver: true);
                    }
                    break;
                case "reclaim":
                    // Save again, taking the lock back with the work.
                    var mine = _session;
                    if (mine is not null)
                    {
                        // The conflict is cleared before the save, and SaveAsync(true) saves while
                        // taking the lock back.
                        mine.Conflict = null;
                        _overlay = Overlay.None;
                        await mine.SaveAsync(true);
                    }
                    break;
                case "drop":
                    // Give up the local edits and read the assessment as the server has it.
                    if (_session is { } taker)
                    {
                        var takenId = taker.Assessment.Id;
                        taker.Conflict = null;
                        // Replacing the session with its own assessment gives up the local edits
                        // before the view-only reopen attaches a fresh session.
                        taker.Replace(taker.Assessment);
                        await OpenAsync(takenId, viewOnly: true);
                    }
                    break;
                case "keep":
                    // Stay, and dismiss the notice.
                    if (_session is { } keeper)
                    {
                        keeper.Conflict = null;
                        _overlay = Overlay.None;
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            _overlayFailure = Failure(ex);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// Overlay close: a taken-lock notice is just dismissed; anything else backs out to the plan.
    /// </summary>
    Task CancelOverlayAsync()
    {
        // Closing the taken-lock notice only dismisses it, leaving the edits on screen. Every
        // other overlay backs out to the plan.
        if (_overlay == Overlay.Taken && _session is { } session)
        {
            session.Conflict = null;
            _overlay = Overlay.None;
            return Task.CompletedTask;
        }
        return GoNowAsync(GoToPlan);
    }

    async Task HoldAsync(PlanReviewHoldAct act)
    {
        var session = _session;
        // Refuses while another overlay or hold action is busy, so two hand-overs cannot run at
        // once.
        if (session is null || _busy)
        {
            return;
        }

        _busy = true;
        _holdFailure = null;
        try
        {
            // Unsaved edits are saved first; a failed save stops the hand-over.
            if ((!session.IsViewOnly && session.IsDirty) && !await session.SaveAsync())
            {
                _holdFailure = session.SaveFailure
                    ?? "Your edits could not be saved, so the assessment was not handed over.";
                return;
            }

            var id = session.Assessment.Id;
            await Api.HoldPlanAssessmentAsync(id, act);

            // The hold changed who has the lock, so reopen to read it fresh.
            _holdsLock = false;
            await OpenAsync(id);
        }
        catch (Exception ex)
        {
            _holdFailure = Failure(ex);
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// The general manager's name: the one holding the review now, or the one who decided it.
    /// </summary>
    static string GmName(PlanAssessmentDto a) =>
        a.GmHeldByName ?? a.ReviewedByName ?? "the general manager";

    /// <summary>
    /// First word of the name, for example "Ana Lee" gives "Ana". A null or empty name gives
    /// "They".
    /// </summary>
    static string First(string? name) => name is { Length: > 0 } n ? n.Split(' ')[0] : "They";
    static string HeldSince(PlanAssessmentDto a) => a.GmHeldAt is { } t ? $"{t:d MMM, h:mm tt}" : "—";

    /// <summary>
    /// The banner saying where the assessment stands in review and who holds it, read from
    /// the acts the server says this viewer has, or none.
    /// </summary>
    PenBanner? Pen(AssessmentSession s)
    {
        var assessment = s.Assessment;
        // No acts from the server means no review banner at all.
        if (assessment.Acts is not { } acts)
        {
            return null;
        }

        var by = assessment.AuthorName is { Length: > 0 } authorName ? authorName : "the service manager";
        var author = First(assessment.AuthorName);
        var was = NzStamp.ToStamp(assessment.SubmittedDate, "d MMM", "—");

        // Submitted with nobody holding the review. Whether the viewer may start the review, only
        // read it, or still edit it picks the wording.
        if (assessment.Status == MyPlanAssessmentStatus.Submitted && assessment.GmHeldById is null)
        {
            return acts.MayStartReview
                ? new PenBanner("Awaiting your review",
                    $"Submitted {was} by {by}. {author} can still change it until you start. Opening it changes nothing.", "info")
                : !acts.MayEdit
                    ? new PenBanner("Submitted for approval",
                        $"Submitted {was} by {by}. It reads here as it was sent, and comes back if it is returned.", "info")
                    : new PenBanner("Submitted for approval",
                        "Submitted " + AssessmentWords.Stamp(assessment.SubmittedDate)
                        + ". You can still change it until a general manager starts the review.", "info");
        }
        // Submitted and held by a general manager. Approver mode means this viewer is the one
        // holding it.
        if (assessment.Status == MyPlanAssessmentStatus.Submitted)
        {
            return s.IsApproverMode
                ? new PenBanner("You are reviewing this assessment", $"Submitted {was} by {by}, and yours since {HeldSince(assessment)}. Every step can be edited, and your notes stay yours until you approve it or return it.", "mine")
                : new PenBanner($"In review with {GmName(assessment)}", acts.IsGeneralManager ? $"Since {HeldSince(assessment)}. Nothing here can be changed while it is in review." : $"Since {HeldSince(assessment)}. Nothing here can be changed while it is in review, and it comes back to you if it is returned.", "info");
        }

        {
            // A returned review shows only while the assessment is back in Draft or Returned. Once
            // it is submitted again, the submitted banners above apply.
            var returned = assessment.ReviewState == "returned"
                && assessment.Status is MyPlanAssessmentStatus.Draft or MyPlanAssessmentStatus.Returned;
            if (!returned && assessment.Status != MyPlanAssessmentStatus.Approved)
            {
                return null;
            }
            var decided = assessment.ReviewedDate is { } r ? $"{r:d MMM, h:mm tt}" : "—";

            if (acts.DecidedIt)
            {
                return new PenBanner(
                    returned ? "You returned this assessment" : "You approved this assessment",
                    decided + ". It is back with " + author + " " + (returned ? "to change and submit again." : "to finalise."),
                    "info");
            }

            var head = (returned ? "Returned for changes" : "Approved") + " by " + GmName(assessment);
            // A general manager who is not the author gets the short line. The author gets the
            // notes count and the first note to jump to.
            if (acts.IsGeneralManager && assessment.AuthorId != _permissions?.UserId)
            {
                return new PenBanner(head, decided + ". It is back with " + author + ".", "info");
            }

            var notes = AssessmentGmNotes.List(s);
            var line = decided + "." + (returned ? "" : $" This is {s.FirstName}'s live plan.");
            if (notes.Count > 0)
            {
                line += notes.Count == 1 ? " The notes are on 1 place." : $" The notes are on {notes.Count} places.";
            }
            return new PenBanner(head, line, returned ? "warn" : "info",
                returned && !string.IsNullOrWhiteSpace(assessment.ReviewComment) ? assessment.ReviewComment : null,
                notes.Count > 0 ? notes[0].Place : null);
        }
    }

    sealed record PenBanner(string Head, string Line, string Tone, string? Quote = null, AssessmentPlace? FirstNote = null);

    /// <summary>
    /// Reopen the assessment, optionally taking over its lock; without taking over, a
    /// conflict comes back through the overlay.
    /// </summary>
    async Task ReopenAsync(bool takeOver)
    {
        var session = _session;
        if (session is null)
        {
            return;
        }

        try
        {
            await OpenAsync(session.Assessment.Id, takeOver: takeOver, viewOnly: false);
        }
        catch (Exception ex)
        {
            _failure = Failure(ex);
        }
    }

    /// <summary>
    /// Every non-API exception is treated as a failure to reach the server.
    /// </summary>
    static string Failure(Exception ex) => ex is ApiException api
        ? (api.IsRefusal ? api.Message : api.UserMessage)
        : "Raldalio could not reach the server. Nothing on screen has been lost. Try again in a moment.";

    /// <summary>Opens one of the page's dialog flows by name.</summary>
    void OpenFlow(string flow) => _flow = new AssessmentFlowRequest(flow, string.Empty);
    void CloseFlow() => _flow = null;

    /// <summary>The flow's outcome: reopen, refresh, or nothing to do.</summary>
    async Task FlowDoneAsync(string outcome)
    {
        _flow = null;
        switch (outcome)
        {
            case "taken":
                _holdsLock = false;
                if (_session is { } session)
                {
                    // The take-review flow took the lock for review, so the page reopens taking
                    // over to work from the server's state.
                    try { await OpenAsync(session.Assessment.Id, takeOver: true); }
                    catch (Exception ex) { _holdFailure = Failure(ex); }
                }
                break;
            case "submitted":
            case "approved":
            case "returned":
            case "livened":
            case "finalized":
                // These outcomes change who holds the lock on the server, so this page stops
                // holding it and will not release it when it leaves.
                _holdsLock = false;
                _session?.Notify();
                break;
        }
    }

    /// <summary>
    /// Back to the plan, saving whatever there is to save.
    /// </summary>
    Task LeaveAsync() => ExitAsync(GoToPlan);

    async Task ExportAsync()
    {
        var session = _session;
        if (session is null)
        {
            return;
        }

        // Only a dirty, editable session is saved first. A failed save still opens the export,
        // which then shows the last saved state.
        if (!session.IsViewOnly && session.IsDirty)
        {
            await session.SaveAsync();
        }

        // A draft's id, not the client's: this is the write-up, not the whole plan.
        PlanExportLauncher.Open(Popout, Nav, ClientId, session.Assessment.Id, ClientName);
    }

    /// <summary>Save and close, which is the same thing on this page.</summary>
    Task SaveAndCloseAsync() => ExitAsync(GoToPlan);

    [Inject] LeaveGuard Guard { get; set; } = null!;
    [Inject] IWindowHost ShellWindow { get; set; } = null!;

    /// <summary>
    /// The popped-out window this page is open in, or null when it is in the main window.
    /// </summary>
    [CascadingParameter] public PopoutWindowContext? Popped { get; set; }

    /// <summary>
    /// Unsaved work guards every navigation away and the closing of the window it is in.
    /// </summary>
    protected override void OnInitialized()
    {
        _routerGuard = Nav.RegisterLocationChangingHandler(OnLocationChanging);
        // Watches the popped-out window when the page is in one, otherwise the main shell window.
        // A close with unsaved work goes through the same exit as navigation.
        _windowGuard = Guard.Watch(this.Popped?.Window ?? ShellWindow,
            () => HoldsUnsavedWork, close => _ = InvokeAsync(() => ExitAsync(close)));
    }

    ValueTask OnLocationChanging(LocationChangingContext context)
    {
        // Navigation that only puts this assessment's own id in the URL, such as Attach's replace,
        // must not be stopped.
        if (!HoldsUnsavedWork || StaysHere(context.TargetLocation))
        {
            return ValueTask.CompletedTask;
        }

        // Navigation is stopped here and run again from ExitAsync once saving is settled. _leaving
        // makes the retry pass through the guard.
        context.PreventNavigation();
        var target = context.TargetLocation;
        _ = InvokeAsync(() => ExitAsync(() => Nav.NavigateTo(target, replace: false)));
        return ValueTask.CompletedTask;
    }

    /// <summary>Edits not yet saved, or a save still out, in an assessment this person may edit.</summary>
    bool HoldsUnsavedWork => _session is { IsViewOnly: false } s && (s.IsDirty || s.IsSaving);

    /// <summary>The assessment's own URL is not somewhere to leave from.</summary>
    bool StaysHere(string target) => _session is { } s
        && Nav.ToAbsoluteUri(target).AbsolutePath.TrimEnd('/')
            .Equals($"/people/{ClientId}/assessment/{s.Assessment.Id}", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Flush, release the lock, then go.
    /// </summary>
    async Task ExitAsync(Action go)
    {
        var session = _session;
        if (session is null)
        {
            await GoNowAsync(go);
            return;
        }

        if (session.IsViewOnly)
        {
            // Nothing here was ever this person's: there is nothing to flush.
            await GoNowAsync(go);
            return;
        }

        // A blank assessment asks first. Its answer calls ExitAsync again, so the checks below run
        // afresh.
        if (session.AskAboutBlank(() => _ = InvokeAsync(() => ExitAsync(go))))
        {
            return;
        }

        // A routine with no task stops the leave until the person drops it, writes its task, or
        // stays.
        if (session.RoutineWithNoTask is var (routine, pool))
        {
            _untasked = (routine, pool, go);
            StateHasChanged();
            return;
        }

        // A save already running is waited for before leaving.
        if (session.IsDirty || session.IsSaving)
        {
            _notSaved = null;
            StateHasChanged();
            // The status scope is disposed on every path out, including the early return after a
            // failed save.
            using (var status = SaveStatus.Begin("The assessment"))
            {
                if (session.IsSaving)
                {
                    await session.SettledAsync();
                }
                // Still dirty after a save that reported success means edits came in during the
                // save. Leaving then would lose them, so the person is asked.
                if (session.IsDirty && (!await session.SaveAsync() || session.IsDirty))
                {
                    // A conflict already has its own banner; anything else asks the person.
                    if (session.Conflict is null)
                    {
                        _notSaved = (FirstSentence(session.SaveFailure) ?? "the server did not take them", go);
                    }
                    StateHasChanged();
                    return;
                }
                await status.SucceededAsync();
            }
        }

        await GoNowAsync(go);
    }

    async Task GoNowAsync(Action go)
    {
        _leaving = true;
        // Bounded: a stuck release must not hold the person on this page.
        await Task.WhenAny(ReleaseAsync(), Task.Delay(TimeSpan.FromSeconds(3)));
        go();
    }

    Task SaveAgainAsync() => _notSaved is { } n ? ExitAsync(n.Go) : Task.CompletedTask;

    async Task LeaveWithoutSavingAsync()
    {
        if (_notSaved is not { } n)
        {
            return;
        }
        _notSaved = null;
        // Abandon comes before leaving, so the unsaved edits are given up rather than written on
        // the way out.
        _session?.Abandon();
        await GoNowAsync(n.Go);
    }

    /// <summary>Back to the work: nothing about leaving gets decided, and the page stays.</summary>
    void StayAfterNotSaved() => _notSaved = null;

    /// <summary>
    /// Drop the routine that has no task, then carry on where the dialog was sent from.
    /// </summary>
    async Task DropUntaskedAsync()
    {
        if (_untasked is not var (routine, pool, go) || _session is not { } session)
        {
            return;
        }
        _untasked = null;
        // The dropped routine is gone before ExitAsync runs again, so the check does not stop the
        // person a second time.
        session.DropRoutine(routine, pool);
        await ExitAsync(go);
    }

    /// <summary>Back, to write the task rather than save without one.</summary>
    void StayWithUntasked() => _untasked = null;

    /// <summary>Put the person where the one missing thing is, to write it.</summary>
    void WriteUntaskedTask()
    {
        if (_untasked is not var (routine, pool, _) || _session is not { } session)
        {
            return;
        }
        _untasked = null;
        session.GoTo(AssessmentSession.RoutinePlace(routine, pool));
    }

    /// <summary>What is about to be given up, and since when the server held it.</summary>
    string NotSavedBody(string reason)
    {
        var since = _session?.LastSaved is { } saved
            ? "since the last save (" + AssessmentWords.Ago(saved) + ")"
            : "since you opened it";
        // Assumes a non-empty reason: a blank one would throw. The caller passes a FirstSentence
        // result or a fixed fallback.
        return char.ToUpperInvariant(reason[0]) + reason[1..] + ". If you leave without saving, what you changed "
            + since + " is lost, " + "on this computer as well.";
    }

    /// <summary>The first sentence of a reason a save refused, without its closing full stop.</summary>
    static string? FirstSentence(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        // Cuts at the first ". ". For example "Lock lost. Try again." gives "Lock lost", and a
        // text with no ". " loses only its trailing dots.
        var break_ = text.IndexOf(". ", StringComparison.Ordinal);
        return (break_ > 0 ? text[..break_] : text).TrimEnd('.');
    }

    /// <summary>Give the lock back if this page is holding it. Idempotent.</summary>
    async Task ReleaseAsync()
    {
        if (!_holdsLock || _session is not { } session)
        {
            return;
        }
        // Cleared before the call, so concurrent exits and dispose send a single release.
        _holdsLock = false;
        try
        {
            await Api.ReleasePlanAssessmentAsync(session.Assessment.Id);
        }
        catch (Exception)
        {
            // The lock lapses on its own on the server; a page already leaving says nothing.
        }
    }

    /// <inheritdoc/>
    public async ValueTask DisposeAsync()
    {
        // The timer is stopped first so no beat fires while the session is being torn down.
        _heartbeat?.Dispose();
        _heartbeat = null;
        _routerGuard?.Dispose();
        _windowGuard?.Dispose();

        var session = _session;
        if (session is not null)
        {
            Detach();
            try
            {
                await session.DisposeAsync();
            }
            catch
            {
                // Nothing the person could do about it here.
            }
        }

        // Runs after the session is disposed, so any flush it performs comes before the lock is
        // given up.
        await ReleaseAsync();
    }

    string ClientName => _session?.Assessment.ClientName is { Length: > 0 } name
        ? name
        : _plan?.ClientName ?? "Client";

    string FirstName => ClientName.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? ClientName;

    string Initials
    {
        get
        {
            var parts = ClientName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // "?" for an empty name, one letter for a single word, otherwise first and last
            // initials. For example "Mary Jo Smith" gives "MS".
            return parts.Length switch
            {
                0 => "?",
                1 => parts[0][..1].ToUpperInvariant(),
                _ => (parts[0][..1] + parts[^1][..1]).ToUpperInvariant(),
            };
        }
    }

    string TypeLine => _session is { } s
        ? AssessmentWords.TypeName(s.Assessment.AssessmentType) + " · " + AssessmentWords.SupportTypeName(s.Assessment.Extras.SupportType)
        : "New assessment";

    string SavedNote => _session switch
    {
        null => "Nothing is saved until you start",
        { IsViewOnly: true } => "Read only",
        { IsSaving: true } => "Saving…",
        { SaveFailure: { } failure } s => AssessmentSession.FailureNote(failure, Screens.On && s.SaveMayHaveLanded),
        { IsDirty: true } => "Unsaved changes",
        { LastSaved: { } saved } => "Saved " + AssessmentWords.Ago(saved),
        _ => "Saved",
    };

    /// <summary>The client's last plan: its type, date and author.</summary>
    string? LastPlanLine => _plan?.History.LastOrDefault() is { } last
        ? last.TypeDisplay + ", " + AssessmentWords.Stamp(last.Date)
            + (last.AuthorName is { Length: > 0 } author ? " by " + author : "")
        : null;

    /// <summary>The previous plan and who took part in it, the client first.</summary>
    string LastLine(PlanAssessmentPreviousDto last)
    {
        var head = AssessmentWords.TypeName(last.AssessmentType) + " plan, " + AssessmentWords.Stamp(last.Date);
        var people = new List<string> { FirstName };
        if (!string.IsNullOrWhiteSpace(last.Participants))
        {
            // Trailing brackets are stripped, for example "Tom (brother)" gives "Tom". The
            // client's own name is skipped because they are already listed first.
            people.AddRange(last.Participants
                .Split(new[] { ',', ';', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(p => Regex.Replace(p, @"\s*\(.*?\)\s*$", string.Empty).Trim())
                .Where(p => p.Length > 0 && !p.Equals(ClientName, StringComparison.OrdinalIgnoreCase)));
        }
        else if (!string.IsNullOrWhiteSpace(last.AuthorName))
        {
            people.Add(last.AuthorName);
        }
        return head + " · " + string.Join(", ", people.Distinct());
    }

    enum Overlay
    {
        None,
        Launch,
        Resume,
        Open,
        Taken,
    }
}
