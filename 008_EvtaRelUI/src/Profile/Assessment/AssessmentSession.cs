using System.Text.Json;
using EvtaRel.UI.Profile.Assessment.Domain;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Assessment;

/// <summary>
/// One open plan, on this screen: where it is, whether what's on it is saved, and how to get the rest of it.
///
/// - Every screen of it reads and writes this one object. Switching screens never unloads
///   anything — a worker who has filled in half the goals and goes to read something else
///   comes back to the half they wrote.
/// - It knows when it is waiting to be saved and says so, so the worker never has to ask and
///   never has to press anything to be safe. A transient failure says "still here". One that
///   says "not allowed" says that.
/// </summary>
public sealed class AssessmentSession : IAsyncDisposable
{
    private readonly IRaldalioApiClient _api;
    private readonly EvtaRel.UI.Services.Connectivity.IConnectionState? _connection;
    private readonly TimeProvider _time;
    private CancellationTokenSource? _debounce;
    private CancellationTokenSource? _holdDebounce;
    private readonly SemaphoreSlim _saveGate = new(1, 1);
    private EvtaRel.UI.Services.Drafts.IDraftStore? _drafts;
    private EvtaRel.UI.Services.Drafts.DraftScope? _draftScope;
    private string _draftSummary = string.Empty;
    private bool _disposed;
    private bool _waiting;
    private EvtaRel.UI.Services.Connectivity.HeldWorkLedger? _ledger;
    private JsonElement? _saved;
    private int _edits;
    private string? _copy;
    private string? _heldFor;
    private int _copyAt = -1;

    // Thirty seconds of nothing is a pause, not a stopping. A worker who writes two goals in
    // succession should not be arguing with the screen about whether those were two edits.
    public TimeSpan IdleSaveAfter { get; init; } = TimeSpan.FromSeconds(30);

    /// <summary>The blocks the server took back on the last save that answered with any.</summary>
    public IReadOnlyList<PlanAssessmentBlockDto> TakenBack { get; set; } = [];

    public AssessmentSession(
        IRaldalioApiClient api,
        PlanAssessmentDto assessment,
        EvtaRel.UI.Services.Connectivity.IConnectionState? connection = null,
        TimeProvider? time = null)
    {
        _api = api;
        _connection = connection;
        _time = time ?? TimeProvider.System;
        Assessment = assessment;
        BaseFingerprint = AssessmentLocalCopy.Fingerprint(assessment);
        Place = FirstPlace();
    }

    /// <summary>What this session started from, or what the server last answered a save with.</summary>
    public string? BaseFingerprint { get; private set; }

    public PlanAssessmentDto Assessment { get; private set; }

    public event Action? Changed;

    /// <summary>Where the worker is now.</summary>
    public AssessmentPlace Place { get; private set; }

    /// <summary>True once the assessment has been changed since it was last saved. The screen shows
    /// it, so the worker is never guessing whether what is on it has been kept.</summary>
    public bool IsDirty { get; private set; }

    public bool IsSaving { get; private set; }

    /// <summary>Saved. Null until it has been.</summary>
    public DateTime? LastSaved { get; private set; }

    /// <summary>Why the last try did not take. Null when it did, or when nothing has been tried.</summary>
    public string? SaveFailure { get; private set; }

    /// <summary>
    /// True when the last attempt died for a reason that does not say the save did NOT happen: the
    /// answer was lost on the way back.
    /// </summary>
    public bool SaveMayHaveLanded { get; private set; }

    public static string FailureNote(string failure, bool notConfirmed) =>
        (notConfirmed ? "Not confirmed" : "Not saved") + " — " + failure;

    /// <summary>Somebody else's newer copy, when the last save was refused because of it.</summary>
    public PlanAssessmentLockConflictDto? Conflict { get; set; }

    /// <summary>
    /// True when the viewer may not edit this assessment.
    /// </summary>
    public bool IsViewOnly { get
        {
            var acts = Assessment.Acts;
            // With no Acts from the server, access is worked out from status. A completed plan
            // stays editable only for the approver.
            if (acts is null)
                return Assessment.IsViewOnly ||
                       Assessment.Status == MyPlanAssessmentStatus.Live ||
                       Assessment.Status == MyPlanAssessmentStatus.Completed && !IsApproverMode;
            return !acts.MayEdit;
        } }

    /// <summary>True when the viewer is the GM deciding a completed assessment.</summary>
    public bool IsApproverMode { get
        {
            var acts = Assessment.Acts;
            if (acts is null)
                return Assessment.Status == MyPlanAssessmentStatus.Completed &&
                       ViewerIsGm && !Assessment.IsViewOnly;
            return acts.MayDecide;
        } }

    /// <summary>Whether GM notes may be written — the server's word when it gave one, otherwise
    /// <see cref="IsApproverMode"/>.</summary>
    public bool WritesGmNotes { get
        {
            var acts = Assessment.Acts;
            return acts?.WritesGmNotes ?? IsApproverMode;
        } }

    public bool ViewerIsGm { get; set; }

    public int CurrentUserId { get; set; }

    /// <summary>The plan is done. After that the words are kept, not changed.</summary>
    public bool IsApproved { get
        {
            return Assessment.Status == MyPlanAssessmentStatus.Approved;
        } }

    /// <summary>The server's words for a reviewed manager's draft that has no reviewer; null otherwise.</summary>
    public string? NoReviewerWords { get
        {
            var acts = Assessment.Acts;
            return acts is { Reviewed: true }
                   && acts.NoReviewerWords is { Length: > 0 }
                   && PlanReviewHold.IsManagersDraft(Assessment.Status)
                ? acts.NoReviewerWords
                : null;
        } }

    /// <summary>Who the review is signed by.</summary>
    public string ReviewerWord { get
        {
            var acts = Assessment.Acts;
            return acts is { AuthorAtTopRank: true }
                ? "Another person at the writer's rank"
                : "The general manager";
        } }

    /// <summary>
    /// What the assessment still needs before it can be submitted.
    /// </summary>
    public IReadOnlyList<PlanAssessmentBlockDto> Blocks => PlanAssessmentSubmitRules.GetBlocks(Assessment);

    /// <summary>
    /// The place a block points at.
    /// </summary>
    public AssessmentPlace? PlaceFor(PlanAssessmentBlockDto block) => block.Place switch
    {
        "notes" =>
            new AssessmentPlace(AssessmentStep.Notes),
        "setup" =>
            new AssessmentPlace(AssessmentStep.Setup),
        "switch" =>
            new AssessmentPlace(AssessmentStep.Switch),
        // The first section still missing its words, or the first of them when none is.
        "about" =>
            new AssessmentPlace(AssessmentStep.About, (AssessmentAboutMe.All
                .FirstOrDefault(s => string.IsNullOrWhiteSpace(AboutMeText(s.Key)) && !Assessment.Extras.AboutMeUnchanged.Contains(s.Key)) ?? AssessmentAboutMe.All[0]).Key),
        "domain" when block.LifeDomainId is { } domainId &&
            block.ObjectiveKey is { } key && Objective(key) is { } objective =>
            new AssessmentPlace(AssessmentStep.Domain, null, domainId, DomainPart.Running,
                objective.ObjectiveType == MyPlanObjectiveType.Desire ? DomainPage.Goal : DomainPage.SupportNeed,
                ItemKey: key),
        "domain" when block.LifeDomainId is { } domainId &&
            block.RiskKey is { } riskKey =>
            new AssessmentPlace(AssessmentStep.Domain, null, domainId, DomainPart.Running,
                DomainPage.Risk, ItemKey: riskKey),
        "domain" when block.LifeDomainId is { } domainId =>
            new AssessmentPlace(AssessmentStep.Domain, null, domainId),
        _ =>
            new AssessmentPlace(AssessmentStep.Review),
    };

    /// <summary>
    /// The client's first name.
    /// </summary>
    public string FirstName =>
        Assessment.ClientName.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault()
        ?? Assessment.ClientName;

    /// <summary>What this record holds.</summary>
    public PlanHoldsRules.Holds Holds => PlanHoldsRules.Of(Assessment);

    public bool Takes(PlanHoldsRules.Kind kind) => Holds.Takes(kind);

    /// <summary>True when this assessment holds any objectives or risks at all. For an overview-only
    /// support type this is false, and the domain screens leave only the life domain overview.</summary>
    public bool HoldsObjectives { get
        {
            if (PlanHoldsRules.IsOverviewOnly(Assessment.Extras.SupportType))
                return false;
            return Holds.HoldsAny
                   || Assessment.Objectives.Count > 0
                   || Assessment.Risks.Count > 0;
        } }

    /// <summary>
    /// The parts of the plan this assessment has a voice in — by what it holds, and by what it
    /// already carries.
    /// </summary>
    public IReadOnlyList<PlanWritingVoice.Part> VoiceParts
    {
        get
        {
            var parts = PlanWritingVoice.PartsFor(Holds).ToList();
            void Carried(PlanWritingVoice.Part part, bool any)
            {
                if (any && !parts.Contains(part))
                    parts.Add(part);
            }
            Carried(PlanWritingVoice.Part.Outcome,
                Assessment.Objectives.Any(objective => objective.ObjectiveType == MyPlanObjectiveType.Desire));
            Carried(PlanWritingVoice.Part.Strategy,
                Assessment.Objectives.Any(objective => objective.ObjectiveType == MyPlanObjectiveType.Need));
            Carried(PlanWritingVoice.Part.Risk, Assessment.Risks.Count > 0);
            // Filtering the fixed Parts list keeps the canonical order, whatever order the parts
            // were added in above.
            return PlanWritingVoice.Parts.Where(parts.Contains).ToList();
        }
    }

    /// <summary>True when there is no previous plan.</summary>
    public bool IsFirstPlan => Assessment.Previous is null;

    /// <summary>
    /// True when the assessment's support type has moved off the previous one.
    /// </summary>
    public bool IsSwitch => Assessment.Extras.PreviousSupportType is { } was && was != Assessment.Extras.SupportType;

    /// <summary>True when the plan is a review of an existing one.</summary>
    public bool IsCheckpoint => Assessment.AssessmentType == MyPlanAssessmentType.Review;

    /// <summary>
    /// Everything the worker has to get through — in the order they get through it. The sidebar lays
    /// these out and the buttons that move between them share the same list.
    /// </summary>
    public IReadOnlyList<AssessmentPlace> Places
    {
        get
        {
            var all = new List<AssessmentPlace>
            {
                new(AssessmentStep.Notes),
                new(AssessmentStep.Setup),
            };
            if (IsSwitch)
                all.Add(new(AssessmentStep.Switch));
            all.AddRange(AssessmentAboutMe.All.Select(section => new AssessmentPlace(AssessmentStep.About, section.Key)));
            foreach (var domain in Assessment.Domains.OrderBy(d => d.SortOrder))
            {
                all.Add(new AssessmentPlace(AssessmentStep.Domain, DomainId: domain.LifeDomainId, Part: DomainPart.Overview));
                if (HoldsObjectives)
                    all.Add(new AssessmentPlace(AssessmentStep.Domain, DomainId: domain.LifeDomainId, Part: DomainPart.Running));
            }
            all.Add(new(AssessmentStep.Review));
            return all;
        }
    }

    private AssessmentPlace FirstPlace() => new(AssessmentStep.Notes);

    /// <summary>
    /// Where the worker is in <see cref="Places"/>.
    /// </summary>
    public int PlaceIndex => IndexOf(Place.RailPlace);

    private int IndexOf(AssessmentPlace place)
    {
        var places = Places;
        for (int index = 0; index < places.Count; index++)
            if (places[index] == place)
                return index;
        return -1;
    }

    /// <summary>What is named next. Null on the last one.</summary>
    public AssessmentPlace? NextPlace
    {
        get
        {
            int index = PlaceIndex;
            return index >= 0 && index + 1 < Places.Count ? Places[index + 1] : null;
        }
    }

    public AssessmentPlace? PreviousPlace
    {
        get
        {
            int index = PlaceIndex;
            return index > 0 ? Places[index - 1] : null;
        }
    }

    /// <summary>Where the worker is going — though not until a blank made on the item being left
    /// has been asked about.</summary>
    public void GoTo(AssessmentPlace place)
    {
        // The question is asked only when the item changes. Moving between pages of the same goal
        // or risk never asks about it.
        if (place.ItemKey != Place.ItemKey && AskAboutBlank(() => Move(place)))
            return;
        Move(place);
    }

    /// <summary>Somewhere to go to that is made only once the worker has been asked about the one
    /// they are leaving.</summary>
    public void GoToNew(Func<AssessmentPlace> add)
    {
        // The new place is built only once the blank question has been answered, so nothing is
        // created for a move the worker then cancels.
        if (AskAboutBlank(() => Move(add())))
            return;
        Move(add());
    }

    private void Move(AssessmentPlace place)
    {
        // Moving between the screens of one section does not ask for a save each time.
        bool movedOut = place.RailPlace != Place.RailPlace || place.ItemKey != Place.ItemKey;
        // Place is set and the screen told before the save starts, so the move is not held up
        // waiting for the server.
        Place = place;
        Changed?.Invoke();
        if (movedOut && IsDirty)
            SaveAsync();
    }

    /// <summary>What the blank question is asking about right now.</summary>
    public Blank? BlankQuestion { get; private set; }

    /// <summary>Notes a goal or risk this sitting made — the only kind <see cref="BlankHere"/> asks about.</summary>
    public void NoteAdded(string key) => _addedHere.Add(key);
    private readonly HashSet<string> _addedHere = new();

    /// <summary>Blanks the worker chose to keep, so they are not asked about again.</summary>
    private readonly HashSet<string> _keptBlank = new();

    /// <summary>The item here, if this session added it and no one has typed anything into it yet.</summary>
    public string? BlankHere
    {
        get
        {
            // Only items this session added, not yet kept as blank, and with nothing decided or
            // noted against them are asked about. Items loaded from the server are never asked
            // about.
            if (IsViewOnly || Place.Step != AssessmentStep.Domain ||
                Place.ItemKey is not { } key || !_addedHere.Contains(key) || _keptBlank.Contains(key) || HeldAgainst(key))
                return null;
            if (Objective(key) is { } objective)
                return DomainWalk.IsBlank(objective) ? key : null;
            if (Risk(key) is { } risk)
                return DomainWalk.IsBlank(risk) ? key : null;
            return null;
        }
    }

    /// <summary>Asks about a blank left on the screen being left — and returns true when it has,
    /// carrying the move forward until the worker answers.</summary>
    public bool AskAboutBlank(Action then)
    {
        if (BlankHere is not { } key)
            return false;
        var objective = Objective(key);
        string noun = objective is null ? "risk" : PlanHoldsRules.Singular(PlanHoldsRules.KindOf(objective.ObjectiveType));
        BlankQuestion = new Blank(key, noun, then);
        Changed?.Invoke();
        return true;
    }

    /// <summary>Keep it marks the blank as kept; drop it takes it off the assessment.</summary>
    public void AnswerBlank(bool keep)
    {
        if (BlankQuestion is not { } blank)
            return;
        BlankQuestion = null;
        if (keep)
        {
            _keptBlank.Add(blank.Key);
            MarkChanged();
        }
        else
        {
            Drop(blank.Key);
        }
        // The move that was put off runs after the answer, whether the item was kept or dropped.
        blank.Then();
    }

    public void StayOnBlank()
    {
        BlankQuestion = null;
        Changed?.Invoke();
    }

    private void Drop(string key)
    {
        if (Objective(key) is { } objective)
            Assessment.Objectives.Remove(objective);
        else if (Risk(key) is { } risk)
            Assessment.Risks.Remove(risk);
        // Extras are keyed by the item's key and would otherwise be left behind for an item that
        // no longer exists.
        Assessment.Extras.ObjectiveExtras.Remove(key);
        MarkChanged();
    }

    /// <summary>A routine with instructions or safeguards written onto it and no task name, if there is one.</summary>
    public (PlanAssessmentObjectiveDto Owner, int Index)? RoutineWithNoTask
    {
        get
        {
            if (IsViewOnly)
                return null;
            foreach (var owner in Assessment.Objectives)
            {
                for (int index = 0; index < owner.Routines.Count; index++)
                {
                    var routine = owner.Routines[index];
                    if (string.IsNullOrWhiteSpace(routine.TaskName)
                        && (!string.IsNullOrWhiteSpace(routine.Instructions)
                            || !string.IsNullOrWhiteSpace(routine.Safeguards)))
                        return (owner, index);
                }
            }
            return null;
        }
    }

    public void DropRoutine(PlanAssessmentObjectiveDto owner, int index)
    {
        if (index < 0 || index >= owner.Routines.Count)
            return;
        owner.Routines.RemoveAt(index);
        MarkChanged();
    }

    public static AssessmentPlace RoutinePlace(PlanAssessmentObjectiveDto owner, int index) =>
        new(AssessmentStep.Domain, DomainId: owner.LifeDomainId, Part: DomainPart.Running,
            Page: DomainPage.Routine, ItemKey: owner.Key, SubKey: index.ToString());

    /// <summary>True when something has already been decided or noted against the item, so it is not
    /// a blank to ask about.</summary>
    private bool HeldAgainst(string key) =>
        Assessment.Extras.ObjectiveExtras.TryGetValue(key, out var extras) && extras.Action is not null ||
        Assessment.Extras.GmNotes.ContainsKey(PlanGmNotes.RecordKey(key));

    public PlanAssessmentDomainDto? Domain(int? lifeDomainId) =>
        lifeDomainId is { } id
            ? Assessment.Domains.FirstOrDefault(d => d.LifeDomainId == id)
            : null;

    public PlanAssessmentObjectiveDto? Objective(string? key) =>
        key is null ? null : Assessment.Objectives.FirstOrDefault(o => o.Key == key);

    public PlanAssessmentRiskDto? Risk(string? key) =>
        key is null ? null : Assessment.Risks.FirstOrDefault(r => r.Key == key);

    /// <summary>The little notes on one objective, made if there are none yet.</summary>
    public PlanAssessmentObjectiveExtrasDto ObjectiveExtras(string key)
    {
        if (!Assessment.Extras.ObjectiveExtras.TryGetValue(key, out var extras))
        {
            extras = new PlanAssessmentObjectiveExtrasDto();
            Assessment.Extras.ObjectiveExtras[key] = extras;
        }
        return extras;
    }

    /// <summary>The key for an objective or risk the worker has just made.</summary>
    public static string NewKey(string prefix) => $"{prefix}new-{Guid.NewGuid():N}";

    /// <summary>
    /// The text of one About Me section, or null when there is no such section.
    /// </summary>
    public string? AboutMeText(string key)
    {
        var section = AssessmentAboutMe.Find(key);
        return section is null
            ? null
            : Assessment.AboutMe.FirstOrDefault(a => a.SectionType == section.Legacy)?.Content;
    }

    /// <summary>
    /// What one About Me section said before, when the record holds it.
    /// </summary>
    public string? AboutMePrevious(string key)
    {
        var section = AssessmentAboutMe.Find(key);
        return section is null
            ? null
            : Assessment.AboutMe.FirstOrDefault(a => a.SectionType == section.Legacy)?.PreviousContent;
    }

    /// <summary>
    /// Changes one of the About Me texts, adding the section's entry when there is none.
    /// </summary>
    public void SetAboutMeText(string key, string text)
    {
        var section = AssessmentAboutMe.Find(key);
        if (section is null)
            return;
        var entry = Assessment.AboutMe.FirstOrDefault(a => a.SectionType == section.Legacy);
        if (entry is null)
        {
            entry = new PlanAssessmentAboutMeDto { SectionType = section.Legacy };
            Assessment.AboutMe.Add(entry);
        }
        entry.Content = text;
        MarkChanged();
    }

    /// <summary>
    /// Marks the assessment as needing a save, and waits a little before asking for one — so
    /// a worker who is still typing is not interrupted by a round-trip.
    /// </summary>
    public void MarkChanged()
    {
        // View-only sessions never become dirty, so nothing here queues a save or a local copy.
        if (IsViewOnly) return;
        IsDirty = true;
        _edits++;
        Changed?.Invoke();
        ScheduleHold();
        ScheduleSave(IdleSaveAfter);
    }

    private void ScheduleSave(TimeSpan delay)
    {
        if (_disposed) return;
        _debounce?.Cancel();
        var cancel = _debounce = new CancellationTokenSource();
        // Each new edit cancels the pending delay, so the save fires IdleSaveAfter after the last
        // edit. Five edits two seconds apart give one save, about 38 seconds after the first.
        Task.Delay(delay, _time, cancel.Token).ContinueWith(task =>
        {
            if (!task.IsCanceled)
                _ = SaveAsync();
        }, TaskScheduler.Default);
    }

    /// <summary>How long after an edit the copy on this device is refreshed — much shorter than
    /// <see cref="IdleSaveAfter"/>, because it is what the work is kept in while that save is owed.</summary>
    public TimeSpan HoldAfter { get; init; } = TimeSpan.FromSeconds(2);

    private readonly Lock _waitGate = new();

    private void ScheduleHold()
    {
        if (_disposed || _drafts is null)
            return;
        _holdDebounce?.Cancel();
        var cancel = _holdDebounce = new CancellationTokenSource();
        // IsDirty is checked again when the delay ends, because a save that finished in the
        // meantime already holds nothing to keep.
        Task.Delay(HoldAfter, _time, cancel.Token).ContinueWith(task =>
        {
            if (!task.IsCanceled && IsDirty)
                HoldLocalCopy();
        }, TaskScheduler.Default);
    }

    public static readonly TimeSpan RetryAfter = TimeSpan.FromSeconds(15);

    /// <summary>Failures in a row. The first is not announced; the second is.</summary>
    private int _transientFailures;

    /// <summary>
    /// Returns null for the first failure in a row, so one blip stays quiet. The second and later
    /// failures return the words. The count is reset by a success or a refusal.
    /// </summary>
    private string? Transient(string words) => ++_transientFailures <= 1 ? null : words;

    /// <summary>Saves once. A failure keeps <see cref="IsDirty"/> set, so the caller can see
    /// that what is on screen has not been kept and try again.
    /// A success also clears the copy on this device.</summary>
    public async Task<bool> SaveAsync(bool force = false)
    {
        if (IsViewOnly) return true;
        if (!IsDirty && !force) return true;
        // The copy on this device is refreshed before the length check and before waiting on the
        // gate, so the work is kept even when this save is refused or queued behind another.
        HoldLocalCopy();
        // Text past the limits never reaches the server; this is the one check every screen's save goes through.
        if (PlanTextLimits.FirstTooLong(Assessment) is { } tooLong)
        {
            SaveFailure = tooLong;
            SaveMayHaveLanded = false;
            Changed?.Invoke();
            return false;
        }
        // One save at a time: the debounce, the retry, the connection coming back and disposal can
        // all call this at once, and the gate makes the later call send the newer state after the
        // earlier one answers.
        await _saveGate.WaitAsync();
        try
        {
            IsSaving = true;
            SaveMayHaveLanded = false;
            Changed?.Invoke();
            // Cleared before the request goes out, so any edit made while it is in flight sets it
            // again and the work is not mistaken for saved when the reply lands.
            IsDirty = false; // edits made while the save is out set it again
            var result = await _api.SavePlanAssessmentAsync(Assessment.Id, Assessment, force);
            if (result.Conflict is { } conflict)
            {
                // Somebody else has it open. Keep what is here and say so.
                IsDirty = true;
                Conflict = conflict;
                StopHolding();
                return false;
            }
            if (result.Assessment is { } saved)
            {
                // The server is the authority on the record's identity and its lifecycle.
                var sent = AssessmentLocalCopy.Fingerprint(saved);
                Merge(saved);
                BaseFingerprint = sent;
            }
            if (result.TakenBack.Count > 0)
                TakenBack = result.TakenBack;
            else if (Assessment.Status == MyPlanAssessmentStatus.Completed)
                TakenBack = [];
            // A reply for what was sent says nothing about edits typed while it was out. The local
            // copy stays until a save leaves nothing unsent.
            if (!IsDirty) // the local copy is only safe to drop when nothing has been typed past what was sent
                ReleaseLocalCopy();
            LastSaved = DateTime.Now;
            SaveFailure = null;
            _transientFailures = 0; // the next failure is the first again
            Unhold(result.Assessment);
            StopWaiting();
            return true;
        }
        catch (ConnectivityException error)
        {
            IsDirty = true;
            // Only a connectivity failure of this kind leaves the outcome open. Every other path
            // sets it false, so the screen can say "not confirmed" rather than "not saved".
            SaveMayHaveLanded = error.Kind == ConnectivityKind.MayHaveLanded;
            FailedForNow(error.TimedOut
                ? "the server did not answer in time. Your words are still here and will save when it answers."
                : "the server cannot be reached. Your words are still here and will save when it is back.", outage: true);
            return false;
        }
        catch (ApiException error) when ((int)error.StatusCode >= 500)
        {
            // The server had its own problem. Keep what is here and say so.
            IsDirty = true;
            FailedForNow(error.UserMessage, outage: false);
            return false;
        }
        catch (ApiException error)
        {
            IsDirty = true;
            // A refusal is not transient, so the count starts over. A later network failure is
            // then treated as the first again and not announced.
            _transientFailures = 0;
            // A refusal is the server's own message and is what the worker needs.
            SaveFailure = error.IsRefusal ? error.Message : error.UserMessage;
            // A refusal or conflict is not retried. No retry is scheduled here, and the ledger
            // entry stops sending itself, so the work is not sent again and again.
            StopHolding();
            return false;
        }
        catch
        {
            IsDirty = true;
            FailedForNow("the server cannot be reached. Your words are still here and will save when it is back.", outage: true);
            return false;
        }
        finally
        {
            IsSaving = false;
            _saveGate.Release();
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// A save failed. The first failure in a row is not announced unless the session is already
    /// waiting for a connection or the local copy could not be kept; the second always is.
    /// </summary>
    private void FailedForNow(string words, bool outage)
    {
        SaveFailure = Transient(words);
        // The finally makes sure the retry is still scheduled when noting the held work throws.
        try
        {
            NoteHeld(outage);
        }
        finally
        {
            RetryLater();
        }
        if (SaveFailure is not null)
            return;
        bool waiting;
        using (_waitGate.EnterScope())
            waiting = _waiting;
        if (waiting || Held == EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.NotKept)
            SaveFailure = words;
    }

    /// <summary>Tries again later, or once the connection is back when polls are paused.</summary>
    private void RetryLater()
    {
        // When the connection does not pause polls, or there is no connection state, the save is
        // tried again on a timer. When it does pause them, the timer is cancelled and the save
        // waits for the connection to come back.
        if (_connection?.PausesPolls != true)
        {
            ScheduleSave(RetryAfter);
            return;
        }
        HoldLocalCopy();
        _debounce?.Cancel();
        WaitForRaldalio();
    }

    private void WaitForRaldalio()
    {
        if (_connection is null) return;
        using (_waitGate.EnterScope())
        {
            if (_waiting || _disposed) return;
            _waiting = true;
            _connection.Changed += OnConnectionChanged;
        }
        // The connection may have come back before the subscription was made.
        if (!_connection.PausesPolls)
            OnConnectionChanged();
    }

    private void OnConnectionChanged()
    {
        if (_connection is null || _connection.PausesPolls)
            return;
        // Only the call that actually unsubscribed goes on to save. Several Changed events
        // arriving together therefore start at most one save.
        if (!StopWaiting()) return;
        if (IsDirty)
            _ = Task.Run(() => SaveAsync());
    }

    /// <summary>Removes this session from <see cref="EvtaRel.UI.Services.Connectivity.IConnectionState.Changed"/>.
    /// Returns whether this is what unsubscribed.</summary>
    private bool StopWaiting()
    {
        if (_connection is null) return false;
        using (_waitGate.EnterScope())
        {
            if (!_waiting) return false;
            _waiting = false;
            _connection.Changed -= OnConnectionChanged;
        }
        return true;
    }

    private void Merge(PlanAssessmentDto saved)
    {
        var target = Assessment;
        target.Status = saved.Status;
        target.LockedById = saved.LockedById;
        target.LockedByName = saved.LockedByName;
        target.LockedAt = saved.LockedAt;
        target.GmHeldById = saved.GmHeldById;
        target.GmHeldByName = saved.GmHeldByName;
        target.GmHeldAt = saved.GmHeldAt;
        target.Acts = saved.Acts;
        target.ReviewState = saved.ReviewState;
        target.ReviewedById = saved.ReviewedById;
        target.ReviewedByName = saved.ReviewedByName;
        target.ReviewedDate = saved.ReviewedDate;
        target.SubmittedDate = saved.SubmittedDate;
        target.ServiceAgreementSigned = saved.ServiceAgreementSigned;
        target.Holds = saved.Holds;
        target.ReadsLiveReasons = saved.ReadsLiveReasons;
        target.Participants = saved.Participants;

        // Fields that are the server's alone, such as status, locks, review and acts, are always
        // taken from the reply. Content fields are taken only when nothing newer has been typed
        // since.
        if (IsDirty)
            return; // newer than this reply — the next save will take it
        target.Extras.GmNotes = saved.Extras.GmNotes;
        // Decisions are GM actions, so the reply can carry ones the worker's own copy never had.
        foreach (var objective in target.Objectives)
        {
            var confirmed = saved.Objectives.FirstOrDefault(s => s.Key == objective.Key);
            if (confirmed is not null)
                objective.Decision = confirmed.Decision;
        }
        foreach (var risk in target.Risks)
        {
            var confirmed = saved.Risks.FirstOrDefault(s => s.Key == risk.Key);
            if (confirmed is not null)
                risk.Action = confirmed.Action;
        }
    }

    /// <summary>
    /// Puts another copy of the same assessment in its place, so every screen reading from
    /// here shows it.
    /// </summary>
    public void Replace(PlanAssessmentDto assessment)
    {
        Assessment = assessment;
        BaseFingerprint = AssessmentLocalCopy.Fingerprint(assessment);
        IsDirty = false;
        ReleaseLocalCopy();
        Unhold(assessment);
        Changed?.Invoke();
    }

    public EvtaRel.UI.Services.SaveStatus.SaveStatusPhase Held { get; private set; }
    public bool HeldAfterOutage { get; private set; }
    public string? HeldWhy { get; private set; }

    /// <summary>The words this sitting has typed and not yet kept, for the worker to copy elsewhere —
    /// only while they could not be kept on this device.</summary>
    public string? HeldCopy
    {
        get
        {
            if (Held != EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.NotKept)
                return null;
            // The text is rebuilt only when the edit count has moved. Unhold resets _copyAt to -1
            // so the next read always rebuilds it.
            if (_copyAt != _edits)
            {
                _copy = Typed(lines => string.Join("\n\n", lines));
                _copyAt = _edits;
            }
            return _copy;
        }
    }

    /// <summary>Lists this session's unsaved work in the ledger of the user signed in now.</summary>
    public void ListHeldIn(EvtaRel.UI.Services.Connectivity.HeldWorkLedger ledger)
    {
        _ledger = ledger;
        _heldFor = ledger.SignedInNow;
        // The snapshot is the baseline that typed words are measured against. Until this runs,
        // TypedSinceSaved returns an empty list.
        _saved = AssessmentTyped.Snapshot(Assessment);
    }

    /// <summary>The ledger, while it still belongs to the user it was listed for.</summary>
    private EvtaRel.UI.Services.Connectivity.HeldWorkLedger? Listing =>
        _ledger is { } ledger && _heldFor is { } heldFor &&
        string.Equals(ledger.SignedInNow, heldFor, StringComparison.Ordinal)
            ? ledger
            : null;

    /// <summary>
    /// The words this sitting typed since the last save the server answered.
    /// </summary>
    public IReadOnlyList<string> TypedSinceSaved()
    {
        if (_saved is not { } sent)
            return [];
        return AssessmentTyped.Since(sent, Assessment);
    }

    /// <summary>
    /// What the typed words become, or null when they cannot be read.
    /// </summary>
    private string? Typed(Func<IReadOnlyList<string>, string?> shape)
    {
        try { return shape(TypedSinceSaved()); }
        catch (System.Exception) { return null; }
    }

    /// <summary>
    /// The first place holding words typed since the last save, or null.
    /// </summary>
    private TypedPlace? FirstTypedPlace()
    {
        try
        {
            return _saved is { } sent
                ? AssessmentTyped.PlacesSince(sent, Assessment).FirstOrDefault()
                : null;
        }
        catch (System.Exception) { return null; }
    }

    /// <summary>
    /// The ledger entry's id.
    /// </summary>
    private string HeldId => $"assessment:{_draftScope?.CompositeKey ?? Assessment.Id.ToString(System.Globalization.CultureInfo.InvariantCulture)}";

    private void NoteHeld(bool outage)
    {
        if (_ledger is null)
            return;
        try
        {
            HoldLocalCopy();
            var before = Listing;
            if (before is null)
                return;
            // Whether the device copy failed decides what the ledger is told. A failed copy is
            // released, because there is nothing on the device to list.
            var draft = _drafts is null || _draftScope is null ? null : _drafts.StateOf(_draftScope);
            var draftFailed = draft == EvtaRel.UI.Services.Drafts.DraftSaveState.Failed;
            HeldWhy = draftFailed
                ? EvtaRel.UI.Services.SaveStatus.SavePill.Why(_drafts?.WhyNotKept)
                : null;
            HeldAfterOutage = outage;
            // A server-side error is not an outage, so no Kept entry is listed for it, only
            // NotKept when the device copy failed.
            if (!outage)
            {
                Held = draftFailed
                    ? EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.NotKept
                    : EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.Idle;
                if (draftFailed)
                    before.Release(HeldId, _heldFor);
                return;
            }
            Held = draft switch
            {
                EvtaRel.UI.Services.Drafts.DraftSaveState.Saved => EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.Kept,
                EvtaRel.UI.Services.Drafts.DraftSaveState.Failed => EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.NotKept,
                _ => EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.Idle,
            };
            if (Held == EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.Kept)
            {
                var where = FirstTypedPlace();
                before.Hold(new EvtaRel.UI.Services.Connectivity.HeldWorkEntry(
                    HeldId, EvtaRel.UI.Services.Connectivity.HeldWorkKind.Assessment, "Assessment",
                    Assessment.ClientName, DateTime.UtcNow,
                    where is { LifeDomainId: { } domain } ? Domain(domain)?.Name : null,
                    EvtaRel.UI.Services.Connectivity.HeldWorkRules.FirstLine(where?.Words), !_disposed,
                    OutboxItem: null), _heldFor);
            }
            else
                before.Release(HeldId, _heldFor);
        }
        catch (System.Exception) { }
    }

    private void Unhold(PlanAssessmentDto? answered)
    {
        Held = EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.Idle;
        HeldAfterOutage = false;
        HeldWhy = null;
        _copyAt = -1;
        if (_ledger is null)
            return;
        // What is typed is counted against the save's answer, not against what was sent.
        if (answered is not null)
            _saved = AssessmentTyped.Snapshot(answered);
        _ledger.Release(HeldId, _heldFor);
    }

    private void StopHolding()
    {
        Held = EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.Idle;    // a conflict or refusal is said in the header line
        HeldAfterOutage = false;
        HeldWhy = null;
        try
        {
            if (Listing is not null && _drafts is { } drafts && _draftScope is { } scope &&
                drafts.StateOf(scope) is EvtaRel.UI.Services.Drafts.DraftSaveState.Failed)
            {
                HeldWhy = EvtaRel.UI.Services.SaveStatus.SavePill.Why(drafts.WhyNotKept);
                Held = EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.NotKept;
            }
        }
        catch (System.Exception) { }
        try { _ledger?.StopsSendingItself(HeldId, _heldFor); }
        catch (System.Exception) { }
    }

    /// <summary>
    /// Waits for any save that is running right now to come back, whether it succeeded or
    /// failed.
    /// </summary>
    public async Task SettledAsync()
    {
        // Taking the gate and handing it straight back waits for any save in progress without
        // holding up the ones after it.
        await _saveGate.WaitAsync();
        _saveGate.Release();
    }

    /// <summary>
    /// Gives up on what this session holds: nothing queued is saved, the local copy is cleared and
    /// the ledger entry released.
    /// </summary>
    public void Abandon()
    {
        _debounce?.Cancel();
        _holdDebounce?.Cancel();
        IsDirty = false;
        SaveFailure = null;
        SaveMayHaveLanded = false;
        ReleaseLocalCopy();
        Held = EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.Idle;
        HeldAfterOutage = false;
        HeldWhy = null;
        _ledger?.Release(HeldId, _heldFor);
        StopWaiting();
        Changed?.Invoke();
    }

    /// <summary>
    /// Where the worker's own words are kept while a save is owed. The summary is what is shown
    /// when the copy is found again.
    /// </summary>
    public void KeepLocalCopyIn(EvtaRel.UI.Services.Drafts.IDraftStore drafts,
                                EvtaRel.UI.Services.Drafts.DraftScope scope, string summary)
    {
        _drafts = drafts;
        _draftScope = scope;
        _draftSummary = summary;
        _copyFor = drafts.WritesFor;
    }
    private string? _copyFor;

    /// <summary>True when the draft store still writes for the user it was handed over for.</summary>
    private bool InItsOwnFile => string.Equals(_drafts?.WritesFor, _copyFor, System.StringComparison.Ordinal);

    private void HoldLocalCopy()
    {
        if (_drafts is null || _draftScope is null || IsViewOnly) return;
        try
        {
            // Once the draft store writes for another user, this session no longer writes to it or
            // clears it.
            if (!InItsOwnFile) return;
            _drafts.Save(_draftScope,
                new AssessmentLocalCopy(Assessment, BaseFingerprint, DateTime.UtcNow), _draftSummary);
            // The draft is cast to the inventory to flush it without waiting, so a quick reload
            // still finds the copy.
            _ = ((EvtaRel.UI.Services.Drafts.IDraftInventory)_drafts).FlushAsync();
        }
        catch
        {
            // The save against the server still runs.
        }
    }

    private void ReleaseLocalCopy()
    {
        if (_drafts is null || _draftScope is null) return;
        try
        {
            if (InItsOwnFile)
                _drafts.Clear(_draftScope);
        }
        catch
        {
            // Leaving a copy behind costs nothing.
        }
    }

    /// <summary>
    /// Puts what was left on this device back into the assessment, where it is the same one.
    /// The record's lifecycle fields stay as the server has them.
    /// </summary>
    public async Task<bool> RestoreAsync(PlanAssessmentDto held)
    {
        if (IsViewOnly || held.Id != Assessment.Id)
            return false;

        // Every field the server owns is copied from the live record onto the held copy, so
        // restoring changes only the worker's words and never the status, locks or review.
        var live = Assessment;
        held.ClientId = live.ClientId;
        held.ClientName = live.ClientName;
        held.AuthorId = live.AuthorId;
        held.AuthorName = live.AuthorName;
        held.Status = live.Status;
        held.DateCreated = live.DateCreated;
        held.DateCompleted = live.DateCompleted;
        held.SubmittedDate = live.SubmittedDate;
        held.ReviewedDate = live.ReviewedDate;
        held.ReviewedById = live.ReviewedById;
        held.ReviewedByName = live.ReviewedByName;
        held.ReviewComment = live.ReviewComment;
        held.ReviewState = live.ReviewState;
        held.LivenedDate = live.LivenedDate;
        held.LivenedByName = live.LivenedByName;
        held.ServiceAgreementSigned = live.ServiceAgreementSigned;
        held.LockedById = live.LockedById;
        held.LockedByName = live.LockedByName;
        held.LockedAt = live.LockedAt;
        held.IsViewOnly = live.IsViewOnly;
        held.GmHeldById = live.GmHeldById;
        held.GmHeldByName = live.GmHeldByName;
        held.GmHeldAt = live.GmHeldAt;
        held.Acts = live.Acts;
        held.Previous = live.Previous;

        Assessment = held;
        // The restored copy is sent right away. A refusal or conflict then shows up now rather
        // than at the next idle pause.
        IsDirty = true; // send what was held
        Changed?.Invoke();
        return await SaveAsync();
    }

    /// <summary>Tells the screen that something outside what it is drawing has happened to the
    /// session.</summary>
    public void Notify() => Changed?.Invoke();

    /// <summary>Something outside the domain screens wants a flow opened on them.</summary>
    public event Action<AssessmentFlowRequest>? FlowRequested;

    public void RequestFlow(string flow, string? itemKey = null) =>
        RequestFlow(new AssessmentFlowRequest(flow, itemKey, null, false, null));

    public void RequestFlow(AssessmentFlowRequest request) => FlowRequested?.Invoke(request);

    public async ValueTask DisposeAsync()
    {
        // Set under the lock so a WaitForRaldalio call racing disposal does not subscribe after
        // StopWaiting has run.
        using (_waitGate.EnterScope())
            _disposed = true;
        StopWaiting();
        _debounce?.Cancel();
        _holdDebounce?.Cancel();
        // Pending edits get one last save before the session goes. A failure here is left to the
        // held copy and the ledger.
        if (IsDirty)
            await SaveAsync();
        // A plan navigated away from keeps its kept entry.
        if (Held == EvtaRel.UI.Services.SaveStatus.SaveStatusPhase.Kept)
            _ledger?.StopsSendingItself(HeldId, _heldFor);
    }

    /// <summary>A blank goal or risk the worker is being asked about, and the move to carry on with.</summary>
    public sealed record Blank(string Key, string Noun, Action Then);
}
