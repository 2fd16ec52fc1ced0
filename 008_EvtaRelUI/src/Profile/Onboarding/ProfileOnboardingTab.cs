/*
 * Shows and edits one person's onboarding record on a Blazor tab. OnParametersSetAsync loads the
 * record for ClientId through a keyed kept load, dropping the old record when the person changes,
 * and registers once with the cascading freshness tracker so it can call LoadAsync again. Every
 * record write except a document status change goes through RunAsync, which holds the saving flag,
 * runs the write, reloads and calls ShowDone, or puts the failure in the problem banner. Writes
 * that need confirming are staged in _ask and run only from ConfirmAskAsync. Static helpers build
 * display lines and rebuild update requests from the loaded DTOs, so a one-tap mark changes just
 * the status.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Onboarding;

public partial class ProfileOnboardingTab : ComponentBase, IDisposable
{
    /// <summary>
    /// The person whose record is shown; a change to it drops the loaded record before the new one
    /// is fetched.
    /// </summary>
    [Parameter, EditorRequired]
    public int ClientId { get; set; }

    /// <summary>
    /// When false, LockNote returns null for every section.
    /// </summary>
    [Parameter]
    public bool CanManage { get; set; }

    /// <summary>
    /// May be absent; then no source registers and only a change of person loads the record again.
    /// </summary>
    [CascadingParameter]
    public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    // The tab stays alive while the person changes (one component serves
    // every person), so the source registers on our first load and stays for
    // the component's life; it holds nothing the parameters don't carry.
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;

    /// <summary>
    /// Null until a load delivers a record, and reset to null when the person changes, so one
    /// person's record never shows under another.
    /// </summary>
    private OnboardingRecordDto? _record;
    /// <summary>
    /// Load failure text; a load that delivers a record clears it.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Write failure text; each write, form open and form close clears it first.
    /// </summary>
    private string? _problem;
    private string? _done;
    /// <summary>
    /// The person the last load was started for; it starts at 0, but a null record still forces
    /// that first load.
    /// </summary>
    private int _loadedFor;
    /// <summary>
    /// Set only inside RunAsync; SaveFormAsync checks it so a second submit during a write is
    /// ignored.
    /// </summary>
    private bool _saving;

    // The open form: null when none is. The step that opened it builds it.
    private OnboardingForm? _form;

    // The confirm the open step asked for, or null. Publish, removing a row
    // and ticking a check that carries a warning.
    private Ask? _ask;

    // The confirmation flashes and clears; a new one cancels the last timer.
    private CancellationTokenSource? _doneCts;

    /// <summary>
    /// True once the open form no longer matches what it was opened as.
    /// </summary>
    private bool FormHoldsTyping => _form is not null && _form.Fingerprint() != _formOpenedAs;

    protected override async Task OnParametersSetAsync()
    {
        // The ??= registers just once, on the first parameter set, and later person changes reuse
        // the same source.
        _freshnessSource ??= Freshness?.Register(LoadAsync);
        // Re-renders from the parent with the same person and a loaded record do not fetch again;
        // the same person with no record (a failed load) retries.
        if (_loadedFor == ClientId && _record is not null) return;
        if (_loadedFor != ClientId) _record = null;
        _loadedFor = ClientId;
        await LoadAsync();
    }

    /// <summary>
    /// The profile's kept load, built once from the service provider.
    /// </summary>
    private Services.KeptLoad Kept
        => _kept ??= Services.KeptLoad.For(Provider);

    /// <summary>
    /// Built lazily by Kept on first use.
    /// </summary>
    private Services.KeptLoad? _kept;

    /// <summary>
    /// Shorthand for the loaded record.
    /// </summary>
    private OnboardingRecordDto? R => _record;

    private async Task LoadAsync()
    {
        try
        {
            // The key joins the person's key with "onboarding"; the apply step stores the record,
            // clears any load failure and tells the freshness source a load landed, and
            // StateHasChanged is handed over as the re-render callback.
            await Kept.RunAsync(
                Services.KeptKeys.Person(ClientId) + "onboarding",
                () => OnboardingApi.GetOnboardingRecordAsync(Api, ClientId),
                record => { _record = record; _failure = null; _freshnessSource?.Loaded(); },
                StateHasChanged);
        }
        catch (Exception ex)
        {
            // The previous record, if any, stays on screen beside the failure text.
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Formats in the NZ culture; a null date gives null.
    /// </summary>
    private static string? Day(DateTime? d) => d?.ToString("d MMM yyyy", NzCulture.Nz);

    private static string DocumentsLine(OnboardingRecordDto? r)
    {
        var left = OnboardingRules.OutstandingDocuments(r);
        // The r! assumes a loaded record; with 3 of 8 documents outstanding this reads "3 of 8
        // outstanding", and with none, "All in".
        return left != 0 ? $"{left} of {r!.DocumentChecklist.Count} outstanding" : "All in";
    }

    private static IReadOnlyList<DsSegmentScope.Segment> Segments(OnboardingRecordDto? r)
    {
        // Taken once so every section's due count uses the same day.
        var today = NzClock.Today;
        // One segment per section, in OnboardingRules.Sections order; documents and reviews carry
        // a warn-toned count, and publish shows "Published" or ticked over total, such as "2/5".
        return OnboardingRules.Sections
            .Select(s => s.Key switch
            {
                "documents" => new DsSegmentScope.Segment(s.Key, s.Label, Tally(OnboardingRules.OutstandingDocuments(r)), Tone: "warn"),
                "reviews" => new DsSegmentScope.Segment(s.Key, s.Label, Tally(OnboardingRules.ReviewsDue(r, today)), Tone: "warn"),
                "publish" => new DsSegmentScope.Segment(s.Key, s.Label,
                    CountText: OnboardingRules.IsPublished(r!) ? "Published" : $"{OnboardingRules.TickedCount(r)}/{OnboardingRules.PublishChecks.Count}"),
                _ => new DsSegmentScope.Segment(s.Key, s.Label),
            })
            .ToList();
    }

    /// <summary>
    /// Zero or less gives null, so the segment shows no count.
    /// </summary>
    private static int? Tally(int n) => n > 0 ? n : null;

    /// <summary>
    /// First throws when the key is not one of the sections.
    /// </summary>
    private static string SectionLabel(string key) => OnboardingRules.Sections.First(s => s.Key == key).Label;

    /// <summary>
    /// The standing note under locked fields: the locking check, or the flat
    /// note once the record is published. Null where nothing is locked for
    /// this person (the reviews, and a manager viewing).
    /// </summary>
    private string? LockNote(OnboardingRecordDto? r, string section)
    {
        // Reviews never lock, so they never get a note.
        if (!CanManage || section == "reviews")
            return null;
        // The published note is checked before the per-section lock, so once published it replaces
        // any locking-check note; the publish section itself gets none.
        if (OnboardingRules.IsPublished(r!))
            return section == "publish"
                ? null
                : "This record is published, so this section is fixed. The reviews stay open.";
        // A note shows only when the section is locked and a locking check is named for it;
        // otherwise null.
        return OnboardingRules.IsLocked(r!, section) && OnboardingRules.LockingCheck(section) is { } check
            ? $"Fixed: “{check}” is ticked in Publish check. Untick it there to change this section."
            : null;
    }

    /// <summary>
    /// The columns the evidence layout splits its facts into: a ceiling
    /// split, so the left column holds the extra row.
    /// </summary>
    private static (IReadOnlyList<T> Left, IReadOnlyList<T> Right) Split<T>(IReadOnlyList<T> rows)
    {
        // Ceiling halving: 5 rows give 3 left and 2 right; 0 rows give two empty lists.
        var left = (rows.Count + 1) / 2;
        return (rows.Take(left).ToList(), rows.Skip(left).ToList());
    }

    /// <summary>
    /// Null and blank parts are dropped; when all are blank the result is an empty string.
    /// </summary>
    private static string Join(params string?[] parts) =>
        string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));

    /// <summary>
    /// A blank value gives null, which Join then drops.
    /// </summary>
    private static string? Pre(string label, string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : label + " " + value;

    private static string? SourceLine(string source, DateTime? on, string status) =>
        Join(Pre("Source:", source), Day(on), status) is { Length: > 0 } line ? line : null;

    private static string? DueLine(DateTime? due, string none) =>
        due is { } d ? "Due " + Day(d) : none;

    private void Open(OnboardingForm form)
    {
        _form = form;
        // The fingerprint taken here is what FormHoldsTyping compares against to spot unsaved
        // typing.
        _formOpenedAs = form.Fingerprint();
        _problem = null;
    }

    private static void Set(OnboardingForm f, string key, object? value)
        => f.Values[key] = value?.ToString();

    private void CloseForm()
    {
        // _formOpenedAs is left as is; FormHoldsTyping checks _form for null first, so it is not
        // read while no form is open.
        _form = null;
        _problem = null;
    }

    private async Task SaveFormAsync()
    {
        // Captured so the save runs against the form that was open when it was asked for.
        var f = _form;
        if (f is null || _saving) return;
        // The form closes only on success; after a failure it stays open with the typing kept and
        // the reason in the banner.
        if (await RunAsync(() => f.Save(f), "Saved")) _form = null;
    }

    /// <summary>
    /// Runs one record write and leaves the tab reloaded over it. False is a
    /// write that failed, with the reason in the banner it put up.
    /// </summary>
    private async Task<bool> RunAsync(Func<Task> write, string done)
    {
        _saving = true;
        _problem = null;
        try
        {
            await write();
            // Reloads so the tab shows the server's record after the write; LoadAsync catches its
            // own failure, so a failed reload still returns true.
            await LoadAsync();
            ShowDone(done);
            return true;
        }
        catch (Exception ex)
        {
            // On failure nothing is reloaded and the record stays as it was loaded.
            _problem = ex.ToUserMessage();
            return false;
        }
        finally
        {
            // Cleared even on failure, so a later save is not blocked.
            _saving = false;
        }
    }

    private void AskRemove(string name, Func<Task> remove)
        => _ask = new Ask("Remove " + name + "?", "It comes off the onboarding record.", "Remove", true, () => RunAsync(remove, "Removed"));

    private async Task ConfirmAskAsync()
    {
        var ask = _ask;
        if (ask is null) return;
        // Cleared before running so the confirm closes and a second confirm cannot run the same
        // write twice.
        _ask = null;
        await ask.Then();
    }

    private async Task SetDocumentAsync(OnboardingDocumentChecklistItemDto doc, object? value)
    {
        // An unparseable value or the status already held returns without a call.
        if (!Enum.TryParse<OnboardingDocumentReceiptStatus>(value?.ToString(), out var status) || status == doc.Status)
            return;
        _problem = null;
        try
        {
            // Skips RunAsync, so there is no reload and no saving flag for this write.
            await OnboardingApi.SetOnboardingDocumentAsync(Api, ClientId, doc.Id,
                new UpdateOnboardingDocumentChecklistItemRequest { Status = status });
            // The loaded DTO is updated in place only after the call succeeds; a failure leaves
            // the old status showing.
            doc.Status = status;
            ShowDone("Saved");
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Ticking a check that carries a warning asks first; anything else
    /// saves straight away.
    /// </summary>
    private async Task ToggleCheck(OnboardingRules.CheckItem check, bool on)
    {
        if (_record is not { } r)
            return;
        // Only ticking can ask; unticking always saves straight away.
        if (on && OnboardingRules.TickWarning(r, check.Key) is { } warning)
        {
            // The staged confirm saves the same check with the same value once confirmed.
            _ask = new Ask("Tick it anyway?", warning + " Tick it only if that is right for this person.", "Tick", false, () => SaveCheckAsync(check, on));
            return;
        }
        await SaveCheckAsync(check, on);
    }

    private Task SaveCheckAsync(OnboardingRules.CheckItem check, bool on)
    {
        // The record is read when the save runs, so a confirmed tick uses the record loaded at
        // confirm time.
        if (_record is not { } r) return Task.CompletedTask;
        // The last argument false leaves the record unpublished; only AskPublish passes true.
        return RunAsync(() => OnboardingApi.SaveOnboardingRecordAsync(
            Api, ClientId, OnboardingRules.RecordRequest(r, check.Key, on, false)), on ? "Ticked" : "Unticked");
    }

    private void AskPublish()
        => _ask = new Ask("Publish the record?", "Its entry fields are then fixed for good. The reviews and transition observations stay open.", "Publish", false,
            () => _record is { } r ? RunAsync(() => OnboardingApi.SaveOnboardingRecordAsync(
                Api, ClientId, OnboardingRules.RecordRequest(r, null, false, true)), "Published") : Task.CompletedTask);

    /// <summary>
    /// Runs a one-tap review mark against the loaded record.
    /// </summary>
    private Task MarkAsync(Func<OnboardingRecordDto, Task> mark)
    {
        // With no record loaded nothing is written.
        if (_record is not { } r) return Task.CompletedTask;
        return RunAsync(() => mark(r), "Saved");
    }

    private Task MarkWeek(OnboardingRecordDto r)
        => OnboardingApi.SaveOnboardingReviewOneWeekAsync(Api, ClientId,
            WeekRequest(r.ReviewOneWeek, OnboardingReviewStatus.Completed));

    private Task MarkMonth(OnboardingRecordDto r)
        => OnboardingApi.SaveOnboardingReviewOneMonthAsync(Api, ClientId,
            MonthRequest(r.ReviewOneMonth, OnboardingReviewStatus.Completed));

    private Task MarkPlanReady(OnboardingRecordDto r)
        => OnboardingApi.SaveOnboardingPlanDueAsync(Api, ClientId,
            PlanDueRequest(r.ReviewPlanDue, OnboardingPlanDueStatus.Completed));

    private Task MarkPlanPublished(OnboardingRecordDto r)
    {
        var request = PlanPublishedRequest(r.ReviewPlanPublished, OnboardingPlanPublishedStatus.Completed);
        // Overrides the copied published date with today.
        request.PublishedDate = NzClock.Today;
        return OnboardingApi.SaveOnboardingPlanPublishedAsync(Api, ClientId, request);
    }

    private static UpdateOnboardingReviewOneWeekRequest WeekRequest(OnboardingReviewOneWeekDto w, OnboardingReviewStatus status)
        => new()
        {
            Status = status,
            PersonSafeAndSettling = w.PersonSafeAndSettling, MedicationHealthInPlace = w.MedicationHealthInPlace,
            CriticalAlertsAccurate = w.CriticalAlertsAccurate, ImmediateRoutinesConfirmed = w.ImmediateRoutinesConfirmed,
            MissingInfoHasOwner = w.MissingInfoHasOwner, FeedbackSought = w.FeedbackSought, Comments = w.Comments
        };

    private static UpdateOnboardingReviewOneMonthRequest MonthRequest(OnboardingReviewOneMonthDto m, OnboardingReviewStatus status)
        => new()
        {
            Status = status,
            RoutinesAndSupportConfirmed = m.RoutinesAndSupportConfirmed, CommunityActivitiesContinuing = m.CommunityActivitiesContinuing,
            SafeguardsReviewed = m.SafeguardsReviewed, StaffingCompatibilitySuitable = m.StaffingCompatibilitySuitable,
            HealthFollowUpUnderstood = m.HealthFollowUpUnderstood, NewPreferencesAdded = m.NewPreferencesAdded,
            MyPlanInfoIdentified = m.MyPlanInfoIdentified, Comments = m.Comments
        };

    private static UpdateOnboardingReviewPlanDueRequest PlanDueRequest(OnboardingReviewPlanDueDto p, OnboardingPlanDueStatus status)
        => new()
        {
            DueDate = p.DueDate, Status = status,
            PersonInvolvedInPlan = p.PersonInvolvedInPlan, FamilyContributed = p.FamilyContributed,
            RoutinesPreferencesGoalsTransferred = p.RoutinesPreferencesGoalsTransferred, HealthSafeguardsCurrent = p.HealthSafeguardsCurrent,
            TransitionObservationsConsidered = p.TransitionObservationsConsidered, OutstandingActionsResolved = p.OutstandingActionsResolved,
            DraftReadyForReview = p.DraftReadyForReview, Comments = p.Comments
        };

    private static UpdateOnboardingReviewPlanPublishedRequest PlanPublishedRequest(OnboardingReviewPlanPublishedDto p, OnboardingPlanPublishedStatus status)
        => new()
        {
            PublishedDate = p.PublishedDate, Status = status,
            PlanApprovedAndPublished = p.PlanApprovedAndPublished, StaffHaveAccess = p.StaffHaveAccess,
            AlertsTransferredCorrectly = p.AlertsTransferredCorrectly, StaffAdvisedPrimaryRecord = p.StaffAdvisedPrimaryRecord,
            EntryRecordMarkedSuperseded = p.EntryRecordMarkedSuperseded, EntryRecordRetained = p.EntryRecordRetained, Comments = p.Comments
        };

    /// <summary>Ticked label pairs of a saved review, in the prefilled form's own order.</summary>
    private static IReadOnlyList<(string Key, string Label, bool Ticked)> WeekLines(OnboardingReviewOneWeekDto w) =>
    [
        ("safe", "The person appears safe and is settling into the home.", w.PersonSafeAndSettling),
        ("meds", "Medication, health instructions and supplies are in place.", w.MedicationHealthInPlace),
        ("alerts", "Critical alerts and staff instructions are accurate and understood.", w.CriticalAlertsAccurate),
        ("routines", "Immediate routines, communication needs and preferences have been confirmed.", w.ImmediateRoutinesConfirmed),
        ("missing", "Any missing information has an owner, a due date and an interim control.", w.MissingInfoHasOwner),
        ("feedback", "Feedback has been sought from the person and relevant staff.", w.FeedbackSought),
    ];

    private static IReadOnlyList<(string Key, string Label, bool Ticked)> MonthLines(OnboardingReviewOneMonthDto m) =>
    [
        ("routines", "Current routines and support requirements have been confirmed.", m.RoutinesAndSupportConfirmed),
        ("community", "Community activities, transport and relationships are continuing as intended.", m.CommunityActivitiesContinuing),
        ("safeguards", "Safeguards and risks have been reviewed against actual experience.", m.SafeguardsReviewed),
        ("staffing", "Staffing arrangements and compatibility remain suitable.", m.StaffingCompatibilitySuitable),
        ("health", "Health follow-up and monitoring arrangements are understood.", m.HealthFollowUpUnderstood),
        ("new", "New preferences, strengths and support needs have been added to the record.", m.NewPreferencesAdded),
        ("plan", "Information needed for the My Plan has been identified.", m.MyPlanInfoIdentified),
    ];

    private static IReadOnlyList<(string Key, string Label, bool Ticked)> PlanDueLines(OnboardingReviewPlanDueDto p) =>
    [
        ("involved", "The person has been involved in developing the My Plan.", p.PersonInvolvedInPlan),
        ("family", "Family, whānau or representatives have contributed where authorised and appropriate.", p.FamilyContributed),
        ("transferred", "Current routines, preferences, strengths and goals have been transferred.", p.RoutinesPreferencesGoalsTransferred),
        ("current", "Health, medication, safeguards and risks are current.", p.HealthSafeguardsCurrent),
        ("observations", "Transition observations and staff learning have been considered.", p.TransitionObservationsConsidered),
        ("outstanding", "Outstanding actions have been resolved or clearly carried forward.", p.OutstandingActionsResolved),
        ("draft", "The draft is ready for review and sign-off.", p.DraftReadyForReview),
    ];

    private static IReadOnlyList<(string Key, string Label, bool Ticked)> PlanPublishedLines(OnboardingReviewPlanPublishedDto p) =>
    [
        ("approved", "The My Plan has been approved and published.", p.PlanApprovedAndPublished),
        ("access", "Support workers have access to the published My Plan.", p.StaffHaveAccess),
        ("alerts", "Current alerts and essential staff instructions have transferred correctly.", p.AlertsTransferredCorrectly),
        ("primary", "Staff have been told the My Plan is now the primary support record.", p.StaffAdvisedPrimaryRecord),
        ("superseded", "The Entry and Initial Support Record has been marked superseded.", p.EntryRecordMarkedSuperseded),
        ("retained", "The entry record has been kept as part of the person's history.", p.EntryRecordRetained),
    ];

    /// <summary>
    /// Drop the keys for read-only display of what was ticked.
    /// </summary>
    private static IEnumerable<(string Label, bool Ticked)> WeekTicks(OnboardingReviewOneWeekDto w) => WeekLines(w).Select(x => (x.Label, x.Ticked));
    private static IEnumerable<(string Label, bool Ticked)> MonthTicks(OnboardingReviewOneMonthDto m) => MonthLines(m).Select(x => (x.Label, x.Ticked));
    private static IEnumerable<(string Label, bool Ticked)> PlanDueTicks(OnboardingReviewPlanDueDto p) => PlanDueLines(p).Select(x => (x.Label, x.Ticked));
    private static IEnumerable<(string Label, bool Ticked)> PlanPublishedTicks(OnboardingReviewPlanPublishedDto p) => PlanPublishedLines(p).Select(x => (x.Label, x.Ticked));

    private static IEnumerable<OnboardingField> TickFields(IEnumerable<(string Key, string Label, bool Ticked)> lines) =>
        lines.Select(l => new OnboardingField(l.Key, l.Label, OnboardingFieldKind.Tick));

    private static void TickValues(Dictionary<string, string?> values, IEnumerable<(string Key, string Label, bool Ticked)> lines)
    {
        foreach (var l in lines)
            values[l.Key] = OnboardingForm.Flag(l.Ticked);
    }
}
