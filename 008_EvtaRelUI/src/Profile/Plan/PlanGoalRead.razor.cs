using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>A goal, read as one piece: what it is, where it stands, and the way up
/// it, with its routines beneath. There are no ladder buttons and no milestone buttons.</summary>
public class PlanGoalRead : ComponentBase, IDisposable
{
    private KeptLoad? _kept;
    private ApptRoutineOutcomesDto? _outcomes;
    private int? _outcomesFor;
    private ApptRoutineRosterDto? _roster;
    private const string WhereWeAre = "Where we are";

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Parameter, EditorRequired] public ClientPlanReadDto Plan { get; set; } = default!;
    [Parameter, EditorRequired] public PlanGoalDto Goal { get; set; } = default!;
    [Parameter] public EventCallback<PlanRoutineDto> OnEditRoutine { get; set; }
    [Parameter] public EventCallback<PlanRoutineDto> OnDeleteRoutine { get; set; }
    [Parameter] public EventCallback<PlanRoutineDto> OnHistoryRoutine { get; set; }
    [Parameter] public EventCallback<PlanGoalDto> OnAddRoutine { get; set; }
    [Parameter] public PlanReviewDto? Review { get; set; }

    /// <summary>Set when the goal is read against another review, which sits right
    /// of <see cref="Review"/>.</summary>
    [Parameter] public PlanReviewDto? Compared { get; set; }

    [Parameter] public bool ReadsRoutines { get; set; } = true;

    /// <summary>
    /// With no review, every field falls back to the goal as it stands. A review that lacks this
    /// goal also yields null, and so falls back the same way.
    /// </summary>
    private PlanReviewGoalDto? Snapshot => Review is null ? null : Review.Goals.GetValueOrDefault(Goal.ObjectiveId);

    /// <summary>Whether the side column has real content: the path, or today only the
    /// linked risks. Without either, "Where we are" fills it instead.</summary>
    private bool SideHolds => Blocks(Goal.Ladders, Goal.Milestones).Count > 0 || (ShowsToday && LinkedRisks.Count > 0);

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gp");
        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "c");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "gmeta");
        if (Compared is null)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "bd");
            builder.AddAttribute(8, "data-s", Tone(State.Tone));
            builder.AddContent(9, State.Label);
            builder.CloseElement();
        }
        if (Goal.Kind != MyPlanObjectiveType.Goal)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "bd");
            builder.AddContent(12, Goal.KindDisplay);
            builder.CloseElement();
        }
        foreach (string fact in MetaFacts)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "sep");
            builder.AddContent(15, fact);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (Compared is { } compared && Review is { } review)
        {
            // The two reviews side by side, then the fields both share underneath.
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "two2");
            builder.AddContent(18, Side(review));
            builder.AddMarkupContent(19, " ");
            builder.AddContent(20, Side(compared));
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", "display:grid;gap:8px;padding:0 14px 13px");
            foreach (var (label, value, kind) in SharedFields)
            {
                builder.AddContent(23, Prose(label, value, kind));
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "gb");

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "txt");
            // "Where we are" is left out here only when the side column will draw it. The label
            // test depends on the SingleFields label matching WhereWeAre exactly.
            foreach (var (label, value, kind) in SingleFields.Where(f => SideHolds || f.Label != WhereWeAre))
            {
                builder.AddContent(28, Prose(label, value, kind));
            }
            builder.CloseElement();
            builder.AddMarkupContent(29, " ");

            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "side" + (SideHolds ? "" : " rtx-fill"));
            if (!SideHolds)
            {
                // The snapshot's text wins over the goal's, as it does in SingleFields, so both
                // places show the same words.
                builder.AddContent(32, Prose(WhereWeAre, Snapshot?.WhereWeAre ?? Goal.WhereWeAre, null));
            }
            // The side path is always live and uses the goal's present ladders and milestones,
            // even when an older review is shown. Only the snapshot fields above follow the
            // review.
            builder.AddContent(33, Path(Goal.Ladders, Goal.Milestones, true, "Now"));
            if (ShowsToday && LinkedRisks.Count > 0)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "style", "display:grid;gap:var(--space-1-5)");
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "srule");
                builder.AddMarkupContent(38, "<h4>Linked risks</h4> ");
                builder.OpenElement(39, "i");
                builder.AddContent(40, Plural(LinkedRisks.Count, "risk"));
                builder.CloseElement();
                builder.CloseElement();
                foreach (PlanRiskDto risk in LinkedRisks)
                {
                    builder.OpenElement(41, "article");
                    builder.AddAttribute(42, "class", "rtf");
                    builder.OpenElement(43, "div");
                    builder.AddAttribute(44, "class", "rtn");
                    builder.OpenElement(45, "b");
                    builder.AddContent(46, string.IsNullOrEmpty(risk.Title) ? "(Untitled risk)" : risk.Title);
                    builder.CloseElement();
                    builder.AddMarkupContent(47, " ");
                    builder.OpenElement(48, "span");
                    builder.AddAttribute(49, "class", "bd");
                    builder.AddAttribute(50, "data-s", ClientPlanRules.LiveRiskTone(risk));
                    builder.AddContent(51, ClientPlanRules.LiveRiskWord(risk));
                    builder.CloseElement();
                    builder.AddMarkupContent(52, " ");
                    builder.OpenElement(53, "i");
                    builder.AddContent(54, string.IsNullOrEmpty(risk.Category) ? "No category" : risk.Category);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(55, " ");
                    builder.AddContent(56, Prose("Early warning signs", risk.EarlyWarningSigns, null, true));
                    builder.AddMarkupContent(57, " ");
                    builder.AddContent(58, Prose("Safeguards", risk.Safeguards, "safe", true));
                    builder.AddMarkupContent(59, " ");
                    builder.AddContent(60, Prose("Emergency procedures", risk.EmergencyProcedures, "safe", true));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();

        if (Compared is null)
        {
            builder.OpenComponent<PlanRoutinesCard>(61);
            builder.AddComponentParameter(62, "Routines", (IReadOnlyList<PlanRoutineDto>)CardRoutines);
            builder.AddComponentParameter(63, "IsNeed", Goal.Kind == MyPlanObjectiveType.Need);
            builder.AddComponentParameter(64, "Today", ShowsToday);
            builder.AddComponentParameter(65, "ReadsSide", ReadsRoutines);
            // HeldAt is set only for a past review, so the card can say when the routines were
            // held. Today it stays null.
            builder.AddComponentParameter(66, "HeldAt", ShowsToday ? null : Review?.Short);
            builder.AddComponentParameter(67, "Outcomes", _outcomes);
            builder.AddComponentParameter(68, "Roster", _roster);
            builder.AddComponentParameter(69, "OnHistory", OnHistoryRoutine);
            builder.AddComponentParameter(70, "OnEdit", OnEditRoutine);
            builder.AddComponentParameter(71, "OnDelete", OnDeleteRoutine);
            // The callback is wrapped so the card's argument-less add raises this goal. Passing
            // default when nothing is bound lets the card see HasDelegate as false.
            builder.AddComponentParameter(72, "OnAdd", OnAddRoutine.HasDelegate
                ? EventCallback.Factory.Create(this, () => OnAddRoutine.InvokeAsync(Goal))
                : default(EventCallback));
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Outcomes load only for the live goal read alone, with routines shown and at least one
        // present; they load once per client. A new Goal under the same client reuses what is
        // already held, because the outcomes and roster are read per person, not per goal.
        if (!(Compared is null && ShowsToday && ReadsRoutines && Routines.Count > 0) || _outcomesFor == Plan.ClientId) return;
        // This is set before the await, so a second parameter pass arriving while the load runs
        // does not start another one.
        _outcomesFor = Plan.ClientId;
        // The source registers only once, on the first load. Its refresh reloads both reads and
        // then re-renders through InvokeAsync, because the tracker may call it from outside the
        // renderer's context.
        _freshnessSource ??= Freshness?.Register(async () => { await LoadOutcomesAsync(); await InvokeAsync(StateHasChanged); });
        await LoadOutcomesAsync();
    }

    /// <summary>Reads the routine outcomes and roster; a read that fails leaves that one empty.</summary>
    private async Task LoadOutcomesAsync()
    {
        try
        {
            // The key takes the person's prefix plus the window, so a different number of weeks
            // needs a different key. Loaded() is signalled only when the outcomes arrive, not the
            // roster.
            await Kept.RunAsync(KeptKeys.Person(Plan.ClientId) + "routine-outcomes-12", () => Api.GetApptRoutineOutcomesAsync(Plan.ClientId, 12),
                outcomes => { _outcomes = outcomes; _freshnessSource?.Loaded(); }, StateHasChanged, null);
        }
        catch (Exception) { _outcomes = null; }

        try
        {
            // This key names no window even though 14 is passed. Changing that number without
            // changing the key would let a value kept under the old window be served.
            await Kept.RunAsync(KeptKeys.Person(Plan.ClientId) + "routine-roster", () => Api.GetApptRoutineRosterAsync(Plan.ClientId, 14),
                roster => _roster = roster, StateHasChanged, null);
        }
        catch (Exception) { _roster = null; }
    }

    /// <summary>
    /// Each access recomputes this, and it is read twice per render at 68 and 69.
    /// </summary>
    private GoalState State => ClientPlanRules.StateAt(Plan, Goal, Review);

    /// <summary>False when the review shown is not the latest one filed: everything
    /// then is past tense.</summary>
    private bool ShowsToday => Review is null || IsLatest(Review);

    /// <summary>The routines against this goal, as the plan holds them now.</summary>
    private List<PlanRoutineDto> Routines => Plan.Routines.Values.Where(r => r.ObjectiveId == Goal.ObjectiveId).ToList();

    /// <summary>The routines to show: the live ones from today, and at another review
    /// the set the goal's snapshot carries from then.</summary>
    private List<PlanRoutineDto> CardRoutines => ShowsToday ? Routines : Snapshot?.Routines ?? [];

    /// <summary>The risks linked to this goal either way round, resolved ones last and
    /// the highest scores first.</summary>
    private List<PlanRiskDto> LinkedRisks => [.. Plan.Risks.Values
        .Where(r => Goal.RiskIds.Contains(r.Id) || r.GoalIds.Contains(Goal.ObjectiveId))
        .OrderBy(r => r.IsResolved)
        .ThenByDescending(r => r.Score ?? 0)];

    // The goal's facts for the header line, empty ones left out.
    private List<string> MetaFacts => new List<string?>
    {
        Goal.Category,
        Goal.SupportLevelDisplay,
        Goal.Hours > 0 ? $"{Goal.Hours:0.#} h" : null,
        Goal.Frequency,
        Goal.Cadence is { Length: > 0 } cadence ? $"review every {cadence}" : null,
    }.Where(f => !string.IsNullOrEmpty(f)).Select(f => f!).ToList();

    /// <summary>The flat fields, one per kind of thing the goal holds. <c>kind</c>
    /// marks the one a reader needs to look at twice, in colour, rather than by word.</summary>
    private List<(string Label, string? Value, string? Kind)> SingleFields => Present(
    [
        // "Now" is a claim about today, so behind a later review it does not render.
        ("Next step", ShowsToday ? Goal.NextStep : null, null),
        ("How often, against the target", ShowsToday ? HitRateWords : null, null),
        ("Where we are", Snapshot?.WhereWeAre ?? Goal.WhereWeAre, null),
        ("What staff do", Snapshot?.WhatStaffDo ?? Goal.WhatStaffDo, null),
        ("Safeguards", Snapshot?.Safeguards ?? Goal.Safeguards, "safe"),
        ("Progress comment", Snapshot?.ProgressComment ?? Goal.ProgressComment, null),
        ("Adjusted support actions", Snapshot?.AdjustedSupportActions, null),
        ("Closing statement", Snapshot?.ClosingStatement, null),
        ("When to review", Goal.WhenToReview, null),
    ]);

    /// <summary>The flat fields shown once beneath two compared reviews.</summary>
    private List<(string Label, string? Value, string? Kind)> SharedFields => Present(
    [
        ("What staff do", Snapshot?.WhatStaffDo ?? Goal.WhatStaffDo, null),
        ("Safeguards", Snapshot?.Safeguards ?? Goal.Safeguards, "safe"),
        ("Adjusted support actions", Snapshot?.AdjustedSupportActions, null),
        ("Closing statement", Snapshot?.ClosingStatement, null),
        ("When to review", Goal.WhenToReview, null),
    ]);

    /// <summary>Only the fields that hold something.</summary>
    private static List<(string Label, string? Value, string? Kind)> Present(List<(string Label, string? Value, string? Kind)> fields) =>
        fields.Where(f => !string.IsNullOrEmpty(f.Value)).ToList();

    /// <summary>The same goal at one review, drawn as the plan it was filed as: the
    /// narrative and the shape, side by side.</summary>
    private RenderFragment Side(PlanReviewDto review) => builder =>
    {
        // A review that does not hold this goal shows "Not in that review" in place of its fields.
        PlanReviewGoalDto? snapshot = review.Goals.GetValueOrDefault(Goal.ObjectiveId);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col2");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "gch");
        builder.OpenElement(4, "span");
        builder.AddContent(5, review.Short);
        builder.CloseElement();
        if (snapshot is not null)
        {
            // The goal's state, read from the decision that review recorded.
            GoalState state = ClientPlanRules.StateOf(snapshot.Decision, snapshot.IsNew);
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "bd");
            builder.AddAttribute(8, "data-s", Tone(state.Tone));
            builder.AddContent(9, state.Label);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (snapshot is null)
        {
            builder.AddMarkupContent(10, "<p class=\"empty\" style=\"margin:0\">Not in that review</p>");
        }
        else
        {
            builder.AddContent(11, Prose(WhereWeAre, snapshot.WhereWeAre, null));
            builder.AddContent(12, Prose("Progress comment", snapshot.ProgressComment, null));
            // A snapshot with no ladders borrows the goal's present ones, but its milestones are
            // always its own. The rung is marked only when this review is the latest; otherwise
            // the stage passed on is -1.
            builder.AddContent(13, Path(
                snapshot.Ladders.Count > 0 ? snapshot.Ladders : Goal.Ladders,
                snapshot.Milestones,
                IsLatest(review),
                review.Short));

            // The routines this goal was filed with: the set itself, not its
            // results or its history.
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "style", "display:grid;gap:6px");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "srule");
            builder.AddMarkupContent(18, "<h4>Routines</h4> ");
            builder.OpenElement(19, "i");
            builder.AddContent(20, snapshot.Routines.Count);
            builder.AddContent(21, " at ");
            builder.AddContent(22, review.Short);
            builder.CloseElement();
            builder.CloseElement();
            if (snapshot.Routines.Count == 0)
            {
                builder.AddMarkupContent(23, "<p class=\"empty\" style=\"margin:0\">No routines</p>");
            }
            foreach (var routine in snapshot.Routines)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "rtn");
                builder.OpenElement(26, "b");
                builder.AddContent(27, string.IsNullOrEmpty(routine.Name) ? "(Untitled routine)" : routine.Name);
                builder.CloseElement();
                if (!string.IsNullOrEmpty(routine.PriorityDisplay))
                {
                    builder.OpenElement(28, "span");
                    builder.AddAttribute(29, "class", "bd");
                    builder.AddAttribute(30, "data-s", "bad");
                    builder.AddContent(31, routine.PriorityDisplay);
                    builder.CloseElement();
                }
                builder.OpenElement(32, "i");
                builder.AddContent(33, RoutineSub(routine));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    /// <summary>One ladder a goal climbs, rung by rung. Only one rung is reached, the
    /// one the goal is on; the ones above it are read as done and the ones below as
    /// still to come. <paramref name="heading"/> names the step's own place in the
    /// order, because a goal can hold more than one ladder.</summary>
    private RenderFragment Ladder(PlanLadderDto ladder, int stage, string when, string heading) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:grid;gap:6px");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "srule");
        builder.OpenElement(4, "h4");
        builder.AddContent(5, heading);
        builder.CloseElement();
        builder.AddMarkupContent(6, " ");
        builder.OpenElement(7, "i");
        builder.AddContent(8, LadderSub(ladder, stage));
        builder.CloseElement();
        builder.CloseElement();

        foreach (var (rung, i) in ladder.Rungs.Select((r, i) => (r, i)))
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "rung");
            // A stage of -1 leaves every rung unmarked. A stage at or past the rung count marks
            // them all done, with none marked "now".
            builder.AddAttribute(11, "data-st", i < stage ? "done" : i == stage ? "now" : null);
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "n");
            builder.AddContent(14, i + 1);
            builder.CloseElement();
            builder.AddMarkupContent(15, " ");
            builder.OpenElement(16, "div");
            builder.OpenElement(17, "b");
            builder.AddContent(18, rung);
            builder.CloseElement();
            if (i == stage)
            {
                builder.OpenElement(19, "i");
                builder.AddContent(20, when);
                builder.AddContent(21, string.IsNullOrEmpty(ladder.Rate) ? "" : " — " + ladder.Rate);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    /// <summary>The road up, in the order the plan gives it. Only a live path marks the
    /// rung the goal is on.</summary>
    private RenderFragment Path(
        IReadOnlyList<PlanLadderDto> ladders,
        IReadOnlyList<PlanMilestoneDto> milestones,
        bool live,
        string when) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:contents");
        foreach (PathBlock block in Blocks(ladders, milestones))
        {
            if (block.Ladder is { } ladder)
            {
                // For a past path, -1 leaves every rung neutral, and LadderSub then reports that
                // no rung was recorded.
                builder.AddContent(2, Ladder(ladder, live ? ladder.Stage : -1, when, block.Heading));
            }
            else
            {
                builder.AddContent(3, Milestones(block.Milestones!, block.Heading));
            }
        }
        builder.CloseElement();
    };

    /// <summary>The steps of a goal's way up, in the order the plan lists them. A run
    /// of milestones with nothing between them is one group by construction of
    /// <see cref="PlanPath.Read{TMilestone,TLadder}"/>; a ladder closes the run before
    /// it.</summary>
    private static List<PathBlock> Blocks(
        IReadOnlyList<PlanLadderDto> ladders,
        IReadOnlyList<PlanMilestoneDto> milestones)
    {
        List<PathBlock> blocks = [];
        List<PlanMilestoneDto>? run = null;
        int runStart = 0;

        void Close()
        {
            if (run is { Count: > 0 })
            {
                blocks.Add(new PathBlock(
                    run.Count == 1 ? $"Step {runStart} · Milestone" : $"Steps {runStart}–{runStart + run.Count - 1} · Milestones, one after another",
                    null,
                    run));
            }
            // The run is reset here, so the next milestone starts a new run and records its own
            // start step.
            run = null;
        }

        int step = 0;
        foreach (PlanPath.ReadStep<PlanMilestoneDto, PlanLadderDto> s in PlanPath.Read(milestones, ladders))
        {
            step++;
            if (s.Milestone is { } milestone)
            {
                run ??= [];
                // runStart is taken only from the first milestone of a run, because Close has
                // already reset run to null.
                if (run.Count == 0) runStart = step;
                run.Add(milestone);
                continue;
            }

            // Any non-milestone step ends the run before it, so the run's heading numbers stay in
            // order ahead of this step.
            Close();
            if (s.Group is { } group)
            {
                // A group's milestones may be done in any order; its own title names it.
                blocks.Add(new PathBlock($"Step {step} · {(s.GroupTitle is { Length: > 0 } title ? title : "Milestone group")}, in any order", null, group));
                continue;
            }

            // Reaching this line assumes a step that is neither a milestone nor a group carries a
            // ladder.
            blocks.Add(new PathBlock($"Step {step} · {(s.Ladder.Title is { Length: > 0 } lt ? lt : "Progress markers")}", s.Ladder, null));
        }

        // This closes a run of milestones that ends the path, which nothing else would flush.
        Close();
        return blocks;
    }

    /// <summary>A block of the goal's way up: either one ladder drawn rung by rung, or
    /// a run of milestones drawn together. Which it is is <see cref="Ladder"/> being
    /// set; <see cref="Milestones"/> is the group's own list otherwise.</summary>
    private sealed record PathBlock(string Heading, PlanLadderDto? Ladder, List<PlanMilestoneDto>? Milestones);

    /// <summary>A run of milestones under the step's own heading, with how many of
    /// them are done and a tick against each one that is.</summary>
    private RenderFragment Milestones(IReadOnlyList<PlanMilestoneDto> milestones, string heading) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "display:grid;gap:6px");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "srule");
        builder.OpenElement(4, "h4");
        builder.AddContent(5, heading);
        builder.CloseElement();
        builder.AddMarkupContent(6, " ");
        builder.OpenElement(7, "i");
        builder.AddContent(8, milestones.Count(m => m.IsCompleted));
        builder.AddContent(9, " of ");
        builder.AddContent(10, milestones.Count);
        builder.AddContent(11, " done");
        builder.CloseElement();
        builder.CloseElement();

        foreach (var m in milestones)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "ms");
            builder.AddAttribute(14, "data-d", m.IsCompleted ? "1" : "0");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "k");
            builder.AddContent(17, m.IsCompleted ? "✓" : "");
            builder.CloseElement();
            builder.AddMarkupContent(18, " ");
            builder.OpenElement(19, "span");
            builder.AddContent(20, ProfileFormat.Text(m.Description));
            if (ClientPlanRules.MilestoneNote(m) is { } note)
            {
                // Under review and not yet done reads as a warning.
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "bd");
                // A null tone draws the note without a colour. Only an undone milestone under
                // review reads as a warning.
                builder.AddAttribute(23, "data-s", m.UnderReview && !m.IsCompleted ? "warn" : null);
                builder.AddContent(24, note);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    };

    private string HitRateWords => ClientPlanRules.HitRateLine(Goal);

    /// <summary>One field, with an explicit none rather than an absent heading.</summary>
    private RenderFragment? Prose(string label, string? text, string? kind, bool skipEmpty = false)
    {
        // Optional prose, such as a risk's fields: with nothing recorded it is left
        // out rather than shown as "Not recorded".
        if (string.IsNullOrEmpty(text) && skipEmpty)
        {
            return null;
        }

        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fld");
            builder.AddAttribute(2, "data-k", kind);
            builder.OpenElement(3, "span");
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.AddMarkupContent(5, " ");
            builder.OpenElement(6, "p");
            // data-empty marks the placeholder so the stylesheet can tell it apart from recorded
            // text.
            builder.AddAttribute(7, "data-empty", string.IsNullOrEmpty(text) ? "1" : null);
            builder.AddContent(8, string.IsNullOrEmpty(text) ? "Not recorded" : text);
            builder.CloseElement();
            builder.CloseElement();
        };
    }

    /// <summary>Whether this is the latest review on file. The saved set is read from
    /// its end rather than <c>FirstOrDefault</c>, because it is stored oldest first.</summary>
    private bool IsLatest(PlanReviewDto review) =>
        Plan.History.Count > 0 && Plan.History[^1].Id == review.Id;

    /// <summary>Where a ladder stands, in the two words a reader reaches for: the
    /// target the rate is measured against, and the rate, or else the position on
    /// the ladder.</summary>
    private static string LadderSub(PlanLadderDto ladder, int stage)
    {
        List<string> parts = [];
        // A target of 0 or less is left out. For example, a target of 3 with a rate of "2/wk"
        // gives "target 3/wk · 2/wk".
        if (ladder.Target > 0) parts.Add($"target {ladder.Target}/wk");
        parts.Add(!string.IsNullOrEmpty(ladder.Rate) ? ladder.Rate! :
            stage >= 0 ? $"rung {stage + 1} of {ladder.Rungs.Count}" : "no rung recorded at this review");
        return string.Join(" · ", parts);
    }

    /// <summary>A word from the chart, rendered as the <c>data-s</c> the stylesheet
    /// colours. A neutral or empty one draws bare.</summary>
    private static string? Tone(string? tone) => tone is "neutral" or "" ? null : tone;

    /// <summary>A routine's line under its name: the time and days together, the
    /// frequency, and whether it can be deferred.</summary>
    private static string RoutineSub(PlanRoutineDto routine) => ProfileFormat.JoinMeta(
    [
        ProfileFormat.JoinParts(", ", [routine.TimeDisplay, routine.DaysDisplay]),
        routine.Frequency,
        routine.CanDefer ? "Can be deferred" : "Cannot be deferred",
    ]) ?? string.Empty;

    /// <summary>
    /// Only exactly 1 is singular: 0 reads "0 risks" and 1 reads "1 risk".
    /// </summary>
    private static string Plural(int count, string word) => $"{count} {word}{(count == 1 ? "" : "s")}";
}
