/*
 * Edits an existing routine or adds a new one under a goal through a one-step wizard. The
 * constructor copies the routine into Draft and also keeps a separate snapshot of it. Set changes
 * Draft, and IsDirty compares the two after normalising them. LoadSideAsync fills the side panel
 * with the routine's outcome history and the roster, and FinishAsync creates the routine when
 * ObjectiveId is set or updates it otherwise.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Plan;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>An existing routine (<see cref="Routine"/>) or a new one under <see cref="ObjectiveId"/>.</summary>
[WorkflowBody(typeof(PlanRoutineEditBody))]
public sealed class PlanRoutineEditWorkflow : WfWorkflow
{
    private readonly IRaldalioApiClient _api;

    public const string SideNotShown = "How this routine has gone, and who works its times, are shown to leaders who can see the roster.";
    /// <summary>A new routine has nothing to show. Who works it is the whole of the side.</summary>
    public const string SideNotShownNew = "Who works its times is shown to leaders who can see the roster.";

    /// <summary>How many weeks of history are read.</summary>
    public const int HistoryWeeks = 12;
    /// <summary>Two weeks forwards.</summary>
    public const int RosterDays = 14;

    /// <summary>
    /// Starts true so the side shows as loading until LoadSideAsync runs; that method clears it on
    /// every path, including failure.
    /// </summary>
    public bool SideLoading { get; private set; } = true;

    /// <summary>
    /// history picks the side tab opened first, and readsSide false makes LoadSideAsync skip both
    /// API calls.
    /// </summary>
    public PlanRoutineEditWorkflow(IRaldalioApiClient api, string clientName, PlanRoutineEditDto routine, bool history = true, bool readsSide = true)
    {
        _api = api;
        Routine = routine;
        ClientName = clientName;
        ReadsSide = readsSide;
        Draft = new UpdatePlanRoutineRequest
        {
            Name = routine.Name,
            Instructions = routine.Instructions,
            Safeguards = routine.Safeguards,
            PreferredTime = routine.PreferredTime,
            PreferredTimeUntil = routine.PreferredTimeUntil,
            Days = routine.Days,
            Priority = routine.Priority,
            CanDefer = routine.CanDefer,
            TargetDone = routine.TargetDone,
            TargetOutOf = routine.TargetOutOf,
            TargetTimes = routine.TargetTimes,
            TargetPeriod = routine.TargetPeriod
        };
        // The snapshot is a separate object, so edits made through Set never reach it and IsDirty
        // stays meaningful.
        _was = Copy(Draft);
        // A goal that is null or empty gives the no-goal subtitle; "Walk daily" gives "For Walk
        // daily".
        Subtitle = routine.For is { Length: > 0 } goal ? "For " + goal : "A routine with no goal";
        // New passes history false, so a new routine opens on the Who tab because it has no
        // outcomes yet.
        Tab = history ? SideTab.History : SideTab.Who;
    }

    /// <summary>Add a routine for the goal <paramref name="statement"/> underneath.</summary>
    public static PlanRoutineEditWorkflow New(IRaldalioApiClient api, string clientName, int clientId, int objectiveId, string? statement, bool readsSide = true) =>
        new(api, clientName,
            new PlanRoutineEditDto { ClientId = clientId, For = statement, PreferredTime = MyPlanPreferredTime.Anytime, Days = MyPlanDaysOfWeek.AllDays, Priority = MyPlanRoutinePriority.Normal, TargetDone = 8, TargetOutOf = 10 },
            history: false, readsSide: readsSide)
    { ObjectiveId = objectiveId };

    /// <summary>A routine being added (<see cref="New"/>), which has no id yet.</summary>
    public bool IsNew => Routine.Id == 0;

    public bool ReadsSide { get; }

    public PlanRoutineEditDto Routine { get; }

    public string ClientName { get; }

    /// <summary>
    /// Only New sets this, and its presence sends FinishAsync down the create path.
    /// </summary>
    public int? ObjectiveId { get; private init; }

    public override string Eyebrow => ClientName;

    public override string Title => IsNew ? "New routine" : "Edit routine";

    public override IReadOnlyList<string> StepNames => [Title];

    public override string FinishLabel => IsNew ? "Add routine" : "Save routine";

    public override bool Broad => true;

    public override bool Fill => true;

    /// <summary>
    /// A blocked routine's text takes precedence over both default lines.
    /// </summary>
    public override string Rule => Routine.Blocked ?? (IsNew ? "Added to the live plan straight away. Check-outs from now on ask it." : "A change applies from today. Times already marked keep their marks.");

    public string? Missing => PlanRoutineRules.Refusal(Draft);

    /// <summary>
    /// IsDirty is required here too, so a new routine can't be added with its untouched defaults
    /// until at least one field changes.
    /// </summary>
    public sealed override bool CanNext => Routine.Blocked == null && Missing == null && IsDirty && !IsBusy;

    public override bool IsDirty => !Same(Draft, _was);

    public override string DiscardLine => IsNew ? "The routine is not added." : "The routine stays as it was.";

    public UpdatePlanRoutineRequest Draft { get; }

    /// <summary>
    /// The action changes Draft in place, and Notify then re-renders so Missing, IsDirty and
    /// CanNext are read again.
    /// </summary>
    public void Set(Action<UpdatePlanRoutineRequest> change) { change(Draft); Notify(); }

    public SideTab Tab { get; private set; }

    public void Show(SideTab tab) { Tab = tab; Notify(); }

    public ApptRoutineOutcomeDto? Outcome { get; private set; }

    public string? Period { get; private set; }

    public bool NeverAnswered { get; private set; }

    public ApptRoutineRosterDto? Roster { get; private set; }

    public string? SideFailure { get; private set; }

    public DateTime? Picked { get; private set; }

    public void Pick(DateTime start) { Picked = start; Notify(); }

    /// <summary>
    /// Reads how the routine has gone, for an existing routine, and who works its times,
    /// when the side is shown at all.
    /// </summary>
    public async Task LoadSideAsync()
    {
        // When the side isn't read, loading ends at once and Outcome, Roster and SideFailure stay
        // null.
        if (!ReadsSide)
        {
            SideLoading = false;
            Notify();
            return;
        }

        try
        {
            // A new routine has no id to match in the outcomes, so only the roster is read.
            if (!IsNew)
            {
                var outcomes = await _api.GetApptRoutineOutcomesAsync(Routine.ClientId, HistoryWeeks);
                // A null Since sets NeverAnswered, which separates this case from a routine simply
                // absent from the list.
                NeverAnswered = outcomes.Since is null;
                Period = outcomes.Period;
                // Outcome is null when no entry matches this routine's id, and Picked is then null
                // as well.
                Outcome = outcomes.Routines.FirstOrDefault(o => o.RoutineId == Routine.Id);
                // Preselects the latest timeline entry, which assumes the timeline is in time
                // order.
                Picked = Outcome?.Timeline.LastOrDefault()?.Start;
            }

            Roster = await _api.GetApptRoutineRosterAsync(Routine.ClientId, RosterDays);
        }
        catch (Exception ex) { SideFailure = ex.ToUserMessage(); }
        // Runs after the try and catch, so loading ends whether or not the reads succeeded.
        SideLoading = false;
        Notify();
    }

    protected override async Task FinishAsync()
    {
        // The create request carries the goal and every Draft field; Id isn't sent because the new
        // id comes back from the call.
        if (ObjectiveId is { } goal)
        {
            var id = 0;
            // id is assigned inside the lambda, so Done receives the new routine's id only after
            // RunAsync reports success.
            if (await RunAsync(async () => id = await _api.CreatePlanRoutineAsync(Routine.ClientId, new CreatePlanRoutineRequest { ObjectiveId = goal, Name = Draft.Name, Instructions = Draft.Instructions, Safeguards = Draft.Safeguards, PreferredTime = Draft.PreferredTime, PreferredTimeUntil = Draft.PreferredTimeUntil, Days = Draft.Days, Priority = Draft.Priority, CanDefer = Draft.CanDefer, TargetDone = Draft.TargetDone, TargetOutOf = Draft.TargetOutOf, TargetTimes = Draft.TargetTimes, TargetPeriod = Draft.TargetPeriod })))
                Done(id);
            return;
        }
        // The update sends Draft itself, the same object that Set has been changing.
        if (await RunAsync(() => _api.UpdatePlanRoutineAsync(Routine.ClientId, Routine.Id, Draft)))
            Done(Routine.Id);
    }

    private readonly UpdatePlanRoutineRequest _was;

    private static UpdatePlanRoutineRequest Copy(UpdatePlanRoutineRequest r) => new()
    {
        Name = r.Name,
        Instructions = r.Instructions,
        Safeguards = r.Safeguards,
        PreferredTime = r.PreferredTime,
        PreferredTimeUntil = r.PreferredTimeUntil,
        Days = r.Days,
        Priority = r.Priority,
        CanDefer = r.CanDefer,
        TargetDone = r.TargetDone,
        TargetOutOf = r.TargetOutOf,
        TargetTimes = r.TargetTimes,
        TargetPeriod = r.TargetPeriod
    };

    /// <summary>
    /// Compares text trimmed, with null and empty treated alike. The time window and target fields
    /// are compared through the rules helpers with each side's priority and time, so differences
    /// those helpers map to the same value don't count as a change.
    /// </summary>
    private static bool Same(UpdatePlanRoutineRequest a, UpdatePlanRoutineRequest b) =>
        Text(a.Name) == Text(b.Name)
        && Text(a.Instructions) == Text(b.Instructions)
        && Text(a.Safeguards) == Text(b.Safeguards)
        && a.PreferredTime == b.PreferredTime
        && RoutineWindows.Normal(a.PreferredTime, a.PreferredTimeUntil) == RoutineWindows.Normal(b.PreferredTime, b.PreferredTimeUntil)
        && a.Days == b.Days && a.Priority == b.Priority && a.CanDefer == b.CanDefer
        && PlanRoutineRules.GaugeFor(a.Priority, a.PreferredTime, a.TargetDone, a.TargetOutOf) == PlanRoutineRules.GaugeFor(b.Priority, b.PreferredTime, b.TargetDone, b.TargetOutOf)
        && PlanRoutineRules.TimesFor(a.Priority, a.PreferredTime, a.TargetTimes) == PlanRoutineRules.TimesFor(b.Priority, b.PreferredTime, b.TargetTimes)
        && PlanRoutineRules.PeriodFor(a.Priority, a.PreferredTime, a.TargetTimes, a.TargetPeriod) == PlanRoutineRules.PeriodFor(b.Priority, b.PreferredTime, b.TargetTimes, b.TargetPeriod);

    /// <summary>
    /// "  Walk " and "Walk" compare equal, and so do null and "".
    /// </summary>
    private static string Text(string? value) => value?.Trim() ?? string.Empty;

    /// <summary>The two sides the editor opens to: how the routine has gone, and who works its times.</summary>
    public enum SideTab { History, Who }
}
