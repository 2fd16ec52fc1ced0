using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Plan;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Plan;

public partial class PlanRoutineEditBody : ComponentBase
{
    [Parameter, EditorRequired] public PlanRoutineEditWorkflow Flow { get; set; } = default!;

    private UpdatePlanRoutineRequest d => Flow.Draft;
    /// <summary>
    /// Every input is disabled while the routine is in an assessment; the missing-fields line is
    /// hidden too.
    /// </summary>
    private bool ro => Flow.Routine.Blocked is not null;
    private bool must => d.Priority == MyPlanRoutinePriority.MustDo;

    // When this draft routine comes up, against the shifts it could land in (null until
    // the roster has loaded). Derived per render: editing the times or days redraws it
    private IReadOnlyList<RoutineAhead.Due>? Times => Flow.Roster is { } roster
        ? RoutineAhead.Times(d.PreferredTime, d.Days, roster, NzClock.Now, d.PreferredTimeUntil)
        : null;

    private static readonly IReadOnlyList<DsSegment.Option> WhenOptions = PlanRoutineVocabulary.Whens
        .Select(w => new DsSegment.Option(w.Value.ToString(), w.Stored, Title: w.Window)).ToList();
    private static readonly IReadOnlyList<DsSegment.Option> DayOptions = PlanRoutineVocabulary.Days
        .Select(x => new DsSegment.Option(x.Value.ToString(), x.Stored)).ToList();
    private static readonly (MyPlanFrequencyPeriod value, string name)[] Periods =
    {
        (MyPlanFrequencyPeriod.Day, "day"),
        (MyPlanFrequencyPeriod.Week, "week"),
        (MyPlanFrequencyPeriod.Fortnight, "fortnight"),
        (MyPlanFrequencyPeriod.Month, "month"),
    };

    private IReadOnlySet<string> WhenValues => PlanRoutineVocabulary.Whens
        .Where(w => w.Value == MyPlanPreferredTime.AsNeeded
            ? d.PreferredTime == MyPlanPreferredTime.AsNeeded
            : RoutineWindows.IsWindow(d.PreferredTime) && RoutineWindows.Ticked(d.PreferredTime, d.PreferredTimeUntil).Contains(w.Value))
        .Select(w => w.Value.ToString()).ToHashSet();

    private IReadOnlySet<string> DayValues => PlanRoutineVocabulary.Days
        .Where(x => d.Days.HasFlag(x.Value))
        .Select(x => x.Value.ToString()).ToHashSet();
    /// <summary>
    /// Exactly one option changes per tap, so the symmetric difference holds one value and First()
    /// returns it. Two changes would silently drop all but one; an empty difference throws.
    /// </summary>
    private static string Toggled(IReadOnlySet<string> before, IReadOnlySet<string> after) =>
        after.Except(before).Concat(before.Except(after)).First();

    // A tap the windows cannot take leaves the times as they were and says why; a tap that
    // leaves every window ticked turns into As needed and says so
    private string? _whenSays;
    private void TapWindow(MyPlanPreferredTime tapped)
    {
        var choice = RoutineWindows.Toggle(d.PreferredTime, d.PreferredTimeUntil, tapped);
        if (!choice.Ok)
        {
            // The draft is not touched, so the segment redraws from the old times and the tap
            // appears undone.
            _whenSays = choice.Problem;
            return;
        }

        // Only a tap on a single window that ends with every window ticked gets the note. Tapping
        // As needed itself says nothing.
        var allNeeded = tapped != MyPlanPreferredTime.AsNeeded && choice.When == MyPlanPreferredTime.AsNeeded;
        _whenSays = allNeeded ? "Every window ticked is As needed: any time that day, done by midnight." : null;
        Flow.Set(r => (r.PreferredTime, r.PreferredTimeUntil) = (choice.When, choice.Until));
    }

    /// <summary>
    /// Loads the side panel data, which also feeds the roster and history previews. Both stay empty
    /// until it finishes.
    /// </summary>
    protected override async Task OnInitializedAsync() => await Flow.LoadSideAsync();

    // On: fills each empty cap with its default (8 of 10, once a week). Off clears the caps
    private static void SetTells(UpdatePlanRoutineRequest r, bool on)
    {
        // The fields are filled whatever the window. With As needed only TargetTimes and
        // TargetPeriod are shown, so the done/out-of pair is kept for a later switch back.
        r.TargetDone = on ? r.TargetDone ?? 8 : null;
        r.TargetOutOf = on ? r.TargetOutOf ?? 10 : null;
        r.TargetTimes = on ? r.TargetTimes ?? 1 : null;
        r.TargetPeriod = on ? r.TargetPeriod ?? MyPlanFrequencyPeriod.Week : null;
    }

    // Keeps the times-done cap within the new count of last times
    private static void SetOutOf(UpdatePlanRoutineRequest r, int outOf)
    {
        r.TargetOutOf = outOf;
        // An unset cap counts as 8 before clamping. Lowering the count to 5 with no cap set leaves
        // 5 of 5.
        r.TargetDone ??= 8;
        if (r.TargetDone > outOf)
            r.TargetDone = outOf;
    }
}
