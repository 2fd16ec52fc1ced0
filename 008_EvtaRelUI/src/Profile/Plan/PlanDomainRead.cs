/*
 * Renders one life domain of a plan as a page of stacked cards: a rating card (chart or
 * placeholder, facts, written words), one or two objective tables, a risks card and, when any
 * exist, a card of routines not tied to an objective. All content comes from the Plan and Domain
 * parameters, with Review choosing which past review is read (null means the live plan) and
 * Compared adding a second column wherever the two are laid side by side. Every derived value is a
 * computed property, so each render re-reads the current parameters. Clicks go back to the parent
 * through OnGoal, OnPickReview and the routine callbacks.
 */
using System.Globalization;
using System.Linq;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>
/// Everything recorded against one life domain — the arrangement, its
/// objectives, their ladders, and the routines and risks they pull in. Read
/// as one piece.
///
/// The objectives are split into Goals and Support Needs, each shown under
/// its own heading.
///
/// Sitting either side of a newer review, the objectives become the same
/// objectives there rather than lists you scroll between; and the rating and
/// the words about how they are doing change with the review too.
/// </summary>
public class PlanDomainRead : ComponentBase
{
    /// <summary>
    /// Plan holds the lookup tables (Goals, Risks, Routines) and the review History; Domain only
    /// holds ids into those tables, so both are needed for anything to render.
    /// </summary>
    [Parameter, EditorRequired] public ClientPlanReadDto Plan { get; set; } = default!;
    [Parameter, EditorRequired] public PlanDomainDto Domain { get; set; } = default!;

    /// <summary>The review being read (null = the plan as it stands now).</summary>
    [Parameter] public PlanReviewDto? Review { get; set; }

    /// <summary>What was written before, when two reviews are being laid side by side.</summary>
    [Parameter] public PlanReviewDto? Compared { get; set; }

    /// <summary>Opens an objective by its id.</summary>
    [Parameter] public EventCallback<int> OnGoal { get; set; }

    /// <summary>
    /// Both routine callbacks are handed unchanged to each PlanRoutineActs row, which is what
    /// raises them.
    /// </summary>
    [Parameter] public EventCallback<PlanRoutineDto?> OnEditRoutine { get; set; }
    [Parameter] public EventCallback<PlanRoutineDto?> OnDeleteRoutine { get; set; }

    /// <summary>Picks a review from the chart's axis.</summary>
    [Parameter] public EventCallback<int> OnPickReview { get; set; }

    /// <summary>
    /// Sequence numbers here are fixed per source position, as Blazor's diff requires; repeated
    /// numbers inside loops are expected. Each fragment added with AddContent opens its own region,
    /// which is why the helper fragments restart their numbering at 0.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dr");

        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "c");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ch");
        builder.OpenElement(6, "h2");
        // The heading says "over time" only when a review is selected, because only then is the
        // history chart drawn.
        builder.AddContent(7, Review is null ? "Rating" : "Rating over time");
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n");
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "class", "cnt");
        builder.AddContent(11, RatedLine);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n");
        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "hist");
        if (Review is null)
        {
            // With no review selected, a static note stands in for the chart.
            builder.AddMarkupContent(15, "<div class=\"plot\"><p class=\"empty\" style=\"margin:0\">Ratings over time are drawn from assessments. This plan has not been reviewed at one yet.</p></div>");
        }
        else
        {
            // RenderChart is a method group converted to a RenderFragment, so it runs inside its
            // own region of the tree.
            builder.AddContent(16, RenderChart);
        }
        builder.AddContent(17, RenderFacts);
        builder.CloseElement();
        builder.AddContent(18, RenderWords);
        builder.CloseElement();

        // The Goals card is shown when there are goals, or when there are no support needs either,
        // so an empty domain still gets one card. Example: 0 goals and 0 needs gives a single
        // "Goals" card reading "No goals or support needs in this domain"; 0 goals and 2 needs
        // gives only the Support needs card.
        if (Goals.Count > 0 || Needs.Count == 0)
        {
            builder.AddContent(19, Objectives("Goals", Needs.Count == 0 ? "goals or support needs" : "goals", "Goal", Goals));
        }
        if (Needs.Count > 0)
        {
            builder.AddContent(20, Objectives("Support needs", "support needs", "Support need", Needs));
        }

        // The Risks card is always drawn, even when empty, unlike the loose-routines card below.
        builder.OpenElement(21, "section");
        builder.AddAttribute(22, "class", "c");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "ch");
        builder.AddMarkupContent(25, "<h2>Risks</h2>");
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "cnt");
        builder.AddContent(28, Risks.Count);
        builder.CloseElement();
        builder.CloseElement();
        if (Risks.Count == 0)
        {
            builder.AddMarkupContent(29, "<p class=\"empty\" style=\"margin:0;padding:11px 14px 13px\">No risks in this domain</p>");
        }
        foreach (var risk in Risks)
        {
            builder.AddContent(30, RiskRow(risk));
        }
        builder.CloseElement();

        // The loose-routines card is left out entirely when there are none.
        if (LooseRoutines.Count > 0)
        {
            builder.OpenElement(31, "section");
            builder.AddAttribute(32, "class", "c");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "ch");
            builder.AddMarkupContent(35, "<h2>Routines without a goal</h2>");
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "cnt");
            builder.AddContent(38, LooseRoutines.Count);
            builder.CloseElement();
            builder.CloseElement();
            foreach (var routine in LooseRoutines)
            {
                builder.AddContent(39, RoutineRow(routine));
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>The rating plot: the scale, the target, the line of ratings and the reviews along the bottom.</summary>
    private void RenderChart(RenderTreeBuilder builder)
    {
        // The plot has three layers: a y-axis of labels, an SVG area stretched to a 0–100 box, and
        // absolutely placed points over it. The buttons along the x-axis follow after them.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "plot");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "ch2");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "yax");
        // Labels run from 5 at the top down to 1; each is placed with the same ChartY mapping as
        // the points and target line, so they line up.
        for (var level = 5; level >= 1; level--)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "style", "top:" + Pct(ClientPlanRules.ChartY(level)));
            builder.AddContent(8, level);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "area");
        builder.OpenElement(12, "svg");
        builder.AddAttribute(13, "viewBox", "0 0 100 100");
        builder.AddAttribute(14, "preserveAspectRatio", "none");
        builder.AddAttribute(15, "aria-hidden", "true");
        // Horizontal guide lines at a quarter, half and three quarters of the height, in viewBox
        // units that map to percent because preserveAspectRatio is none.
        builder.AddMarkupContent(16, "<line class=\"gl\" x1=\"0\" y1=\"25\" x2=\"100\" y2=\"25\"></line>\n<line class=\"gl\" x1=\"0\" y1=\"50\" x2=\"100\" y2=\"50\"></line>\n<line class=\"gl\" x1=\"0\" y1=\"75\" x2=\"100\" y2=\"75\"></line>");
        // The target line is drawn only for a target above zero. The same ChartY value is written
        // as a bare number here, because SVG coordinates take no unit.
        if (Domain.TargetRating is > 0 and var target)
        {
            var y = Num(ClientPlanRules.ChartY(target));
            builder.OpenElement(17, "line");
            builder.AddAttribute(18, "class", "tg");
            builder.AddAttribute(19, "x1", "0");
            builder.AddAttribute(20, "y1", y);
            builder.AddAttribute(21, "x2", "100");
            builder.AddAttribute(22, "y2", y);
            builder.CloseElement();
        }
        // Each string ChartRuns returns becomes its own polyline, so the rating line can be drawn
        // in several separate pieces.
        foreach (var run in ClientPlanRules.ChartRuns(Ratings))
        {
            builder.OpenElement(23, "polyline");
            builder.AddAttribute(24, "class", "ln");
            builder.AddAttribute(25, "points", run);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(26, "\n");

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "pcols");
        // There is one column per history entry. A dot is drawn only where the rating is above
        // zero, but the column div is always opened so the columns stay aligned with the x-axis
        // buttons.
        foreach (var point in Points)
        {
            builder.OpenElement(29, "div");
            if (point.Rating > 0)
            {
                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "pt");
                builder.AddAttribute(32, "data-in", point.IsSelected ? "1" : "0");
                builder.AddAttribute(33, "data-cmp", point.IsCompared ? "1" : "0");
                builder.AddAttribute(34, "style", "top:" + Pct(ClientPlanRules.ChartY(point.Rating)));
                // Only the selected and compared reviews get a visible label, for example "3 · W"
                // when the stage word is W, or just "3" when it is empty.
                if (point.IsSelected || point.IsCompared)
                {
                    builder.OpenElement(35, "i");
                    builder.AddContent(36, point.Rating);
                    builder.AddContent(37, point.Stage is { Length: > 0 } ? " · " + point.Stage : "");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(38, "\n");

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "xax");
        // Points is a computed property, so it is rebuilt here; it walks Plan.History in the same
        // order as before, so the buttons match the columns above.
        foreach (var point in Points)
        {
            builder.OpenElement(41, "button");
            builder.AddAttribute(42, "type", "button");
            builder.AddAttribute(43, "data-in", point.IsSelected ? "1" : "0");
            builder.AddAttribute(44, "data-cmp", point.IsCompared ? "1" : "0");
            builder.AddAttribute(45, "title", point.Title);
            // The foreach variable is a fresh variable on each pass, so each button's lambda keeps
            // its own review id.
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPickReview.InvokeAsync(point.ReviewId)));
            builder.OpenElement(47, "b");
            builder.AddContent(48, point.Short);
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n");
            builder.OpenElement(50, "i");
            builder.AddContent(51, point.Type);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Target, support level, who supports and how.</summary>
    private void RenderFacts(RenderTreeBuilder builder)
    {
        // Four labelled facts; the "How" row is added only when there is text for it.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "facts");

        builder.OpenElement(2, "div");
        builder.AddMarkupContent(3, "<span>Wants to reach</span>\n");
        builder.OpenElement(4, "b");
        builder.AddContent(5, TargetLine);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n");

        builder.OpenElement(7, "div");
        builder.AddMarkupContent(8, "<span>Support level</span>\n");
        builder.OpenElement(9, "b");
        // Support level and who supports are read from the live Domain even while a review is
        // selected.
        builder.AddContent(10, ProfileFormat.Text(Domain.SupportLevelDisplay));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n");

        builder.OpenElement(12, "div");
        builder.AddMarkupContent(13, "<span>Who supports</span>\n");
        builder.OpenElement(14, "b");
        builder.AddContent(15, ProfileFormat.Text(Domain.SupportSourceDisplay));
        builder.CloseElement();
        builder.CloseElement();

        if (Domain.HowSupported is { Length: > 0 } how)
        {
            builder.OpenElement(16, "div");
            builder.AddMarkupContent(17, "<span>How</span>");
            builder.OpenElement(18, "b");
            builder.AddContent(19, how);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>The words written about the domain, one review or two side by side.</summary>
    private void RenderWords(RenderTreeBuilder builder)
    {
        // && binds tighter than ||, so this reads: unassigned, or (a review is selected and its
        // rating here is 0). A rating of 0 covers both a domain missing from that review and one
        // present but unrated.
        if (Domain.IsUnassigned || Review is not null && AtThisReview == 0)
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "empty");
            builder.AddAttribute(2, "style", "margin:0;padding:11px 14px 13px;border-top:1px solid var(--border-hairline)");
            builder.AddContent(3, Domain.IsUnassigned
                ? "These rows carry no life domain. They were migrated before domains were recorded."
                : $"This domain was not rated in the {Review?.Short} review.");
            builder.CloseElement();
            return;
        }

        // Both reviews must be set for the two-column layout; if only Compared is set, this falls
        // through to the single view.
        if (Compared is { } compared && Review is { } review)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "two2");
            builder.AddAttribute(6, "style", "border-top:1px solid var(--border-hairline)");
            // The left column needs no dash fallback because the early return above has already
            // ruled out a zero rating for a selected review.
            builder.AddContent(7, Column(review.Short, AtThisReview, AtThisReview.ToString(),
                ClientPlanRules.StageWord(Domain, AtThisReview) ?? "", Mine, "Not recorded"));
            builder.AddMarkupContent(8, "\n");
            builder.AddContent(9, Column(compared.Short, AtCompared, AtCompared > 0 ? AtCompared.ToString() : "–",
                AtCompared <= 0 ? "Not rated" : ClientPlanRules.StageWord(Domain, AtCompared) ?? "", Theirs, "Not in that review"));
            builder.CloseElement();
            return;
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "two");
        builder.AddAttribute(12, "style", "border-top:1px solid var(--border-hairline)");
        builder.AddContent(13, Prose("How I can get there", Mine?.WorkingWell));
        builder.AddMarkupContent(14, "\n");
        builder.AddContent(15, Prose("What I am working towards", Mine?.GetThere));
        // The year-in-review block appears when there is text, or when an Annual review is being
        // read, so an Annual review shows "Not recorded" rather than hiding the block. With no
        // review selected, only the text decides.
        if (Mine?.YearInReview is { Length: > 0 } || Review?.Type == MyPlanAssessmentType.Annual)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "full");
            builder.AddContent(18, Prose("Year in review", Mine?.YearInReview));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>One review's rating and words, for the side-by-side layout.</summary>
    private RenderFragment Column(string title, int rating, string shown, string stage, PlanReviewDomainDto? words, string empty) => builder =>
    {
        // The rating cell has data-r set to the raw number, so styling can key off it even when
        // the text shown is "–".
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col2");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "colh");
        builder.OpenElement(4, "span");
        builder.AddContent(5, title);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n");
        builder.OpenElement(7, "b");
        builder.AddAttribute(8, "class", "cn");
        builder.AddAttribute(9, "data-r", rating);
        builder.AddContent(10, shown);
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n");
        builder.OpenElement(12, "i");
        builder.AddContent(13, stage);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\n");
        // The empty text passed in replaces Prose's default, so a missing side reads "Not
        // recorded" or "Not in that review" as the caller chose.
        builder.AddContent(15, Prose("How I can get there", words?.WorkingWell, empty));
        builder.AddMarkupContent(16, "\n");
        builder.AddContent(17, Prose("What I am working towards", words?.GetThere, empty));
        builder.CloseElement();
    };

    /// <summary>What this domain was written as at the review being read.</summary>
    private PlanReviewDomainDto? Mine => Review is null
        ? new PlanReviewDomainDto
        {
            LifeDomainId = Domain.LifeDomainId, Rating = Domain.Rating, TargetRating = Domain.TargetRating,
            WorkingWell = Domain.WorkingWell, GetThere = Domain.GetThere,
            YearInReview = Domain.YearInReview, SupportLevelDisplay = Domain.SupportLevelDisplay,
            SupportSourceDisplay = Domain.SupportSourceDisplay ?? string.Empty
        }
        : Review.Domains.GetValueOrDefault(Domain.LifeDomainId);

    /// <summary>
    /// Null when there is no comparison, or the compared review has no entry for the domain.
    /// </summary>
    private PlanReviewDomainDto? Theirs => Compared?.Domains.GetValueOrDefault(Domain.LifeDomainId);
    /// <summary>
    /// Missing entries count as 0, which the rest of the code treats as "not rated".
    /// </summary>
    private int AtThisReview => Mine?.Rating ?? 0;
    private int AtCompared => Theirs?.Rating ?? 0;

    /// <summary>
    /// One rating per history entry in history order, 0 when the entry has no row for the domain or
    /// the domain is unassigned, so index i always matches Plan.History[i].
    /// </summary>
    private List<int> Ratings => Plan.History
        .Select(h => Domain.IsUnassigned ? 0 : h.Domains.GetValueOrDefault(Domain.LifeDomainId)?.Rating ?? 0).ToList();

    private List<ChartPoint> Points => Plan.History.Select((h, index) =>
    {
        // Ratings is rebuilt on each read, but it is built from the same history in the same
        // order, so index i is this entry's rating.
        var rating = Ratings[index];
        return new ChartPoint(h.Id, h.Short, h.TypeDisplay,
            $"{NzStamp.ToStamp(h.Date, "d MMM yyyy")} · {ProfileFormat.Text(h.AuthorName)}", rating,
            ClientPlanRules.StageWord(Domain, rating), h.Id == Review?.Id, h.Id == Compared?.Id);
    }).ToList();

    /// <summary>
    /// Examples: with a review selected and history of 4, 3 of them rated above zero, it reads
    /// "rated in 3 of 4 reviews" ("review" when the history has exactly one). Live with rating 3
    /// and stage word W, it reads "rated 3 · W", or "rated 3" when the word is empty.
    /// </summary>
    private string RatedLine => Domain.IsUnassigned ? "No domain recorded"
        : Review is not null
            ? $"rated in {Ratings.Count(r => r is > 0)} of {Plan.History.Count} review{(Plan.History.Count == 1 ? "" : "s")}"
            : Domain.Rating <= 0 ? "not rated yet"
            : $"rated {Domain.Rating}{(ClientPlanRules.StageWord(Domain, Domain.Rating) is { Length: > 0 } word ? " · " + word : "")}";

    /// <summary>
    /// Same shape as the live rating: target 4 with stage word W gives "4 · W"; a target of zero or
    /// less gives "Not set".
    /// </summary>
    private string TargetLine => Domain.TargetRating is > 0 and var target
        ? $"{target}{(ClientPlanRules.StageWord(Domain, target) is { Length: > 0 } word ? " · " + word : "")}"
        : "Not set";

    /// <summary>
    /// In the arrangement's own order, which is not id order once an
    /// objective has been added after the others.
    /// </summary>
    private List<PlanGoalDto> InDomain => Domain.GoalIds
        .Select(id => Plan.Goals.GetValueOrDefault(id)).Where(g => g != null).Select(g => g!).ToList();

    /// <summary>
    /// Anything that is not a support need counts as a goal, including kind None, so the two lists
    /// together always cover InDomain exactly.
    /// </summary>
    private List<PlanGoalDto> Goals => InDomain.Where(g => g.Kind != MyPlanObjectiveType.SupportNeed).ToList();
    private List<PlanGoalDto> Needs => InDomain.Where(g => g.Kind == MyPlanObjectiveType.SupportNeed).ToList();
    private List<PlanRiskDto> Risks => Domain.RiskIds.Select(id => Plan.Risks.GetValueOrDefault(id)).Where(r => r != null).Select(r => r!).ToList();

    /// <summary>
    /// Routines the domain holds outside any objective. One held by an
    /// objective is counted under that objective instead.
    /// </summary>
    private List<PlanRoutineDto> LooseRoutines => Domain.RoutineIds
        .Select(id => Plan.Routines.GetValueOrDefault(id)).Where(r => r != null && !r.ObjectiveId.HasValue).Select(r => r!).ToList();

    /// <summary>
    /// "2 Building, 1 Progressing" — how objectives read together by stage
    /// at the review being read, most common first.
    /// </summary>
    private List<(string Label, int Count)> Tally(List<PlanGoalDto> items) => items
        .Select(g => ClientPlanRules.StateAt(Plan, g, Review).Label).GroupBy(label => label)
        .Select(g => (Label: g.Key, Count: g.Count())).OrderByDescending(x => x.Count).ToList();

    /// <summary>
    /// What an objective said when this review was written, falling back to
    /// today's wording where it has not been superseded.
    /// </summary>
    private static string StatementAt(PlanGoalDto goal, PlanReviewDto? review)
        => review?.Goals.GetValueOrDefault(goal.ObjectiveId)?.Statement is { Length: > 0 } written
            ? written : goal.Statement is { Length: > 0 } now ? now : "(Untitled goal)";

    /// <summary>
    /// The meta line under an objective's statement: kind, category and routine count, joined by
    /// JoinMeta, with an empty string when it returns null.
    /// </summary>
    private string Subtitle(PlanGoalDto goal)
    {
        // The routine count comes from the review's snapshot only when that count is above zero;
        // otherwise every live routine pointing at this objective is counted, across the whole
        // plan. Example: a snapshot with 2 routines gives "2 routines"; an empty snapshot with 1
        // live routine gives "1 routine".
        var routines = Review?.Goals.GetValueOrDefault(goal.ObjectiveId)?.Routines.Count is > 0 and var n
            ? n : Plan.Routines.Values.Count(r => r.ObjectiveId == goal.ObjectiveId);
        return ProfileFormat.JoinMeta(
            goal.Kind is MyPlanObjectiveType.None or MyPlanObjectiveType.Goal ? null : goal.KindDisplay,
            goal.Category,
            routines > 0 ? $"{routines} routine{(routines == 1 ? "" : "s")}" : null) ?? string.Empty;
    }

    /// <summary>
    /// A goal counts as linked if either side names the other, and the search runs over every goal
    /// in the plan, not only this domain's.
    /// </summary>
    private List<PlanGoalDto> LinkedGoals(PlanRiskDto risk)
        => Plan.Goals.Values.Where(g => risk.GoalIds.Contains(g.ObjectiveId) || g.RiskIds.Contains(risk.Id)).ToList();

    /// <summary>
    /// One split of the agreement's objectives. Rendered once per kind
    /// because a Goal and a Support Need are headed differently.
    /// </summary>
    private RenderFragment Objectives(string title, string noun, string column, List<PlanGoalDto> items) => __builder2 =>
    {
        // The header carries the count; the body is either the empty message or a tally strip and
        // a grid of rows.
        __builder2.OpenElement(0, "section");
        __builder2.AddAttribute(1, "class", "c");
        __builder2.OpenElement(2, "div");
        __builder2.AddAttribute(3, "class", "ch");
        __builder2.OpenElement(4, "h2");
        __builder2.AddContent(5, title);
        __builder2.CloseElement();
        __builder2.OpenElement(6, "span");
        __builder2.AddAttribute(7, "class", "cnt");
        __builder2.AddContent(8, items.Count);
        __builder2.CloseElement();
        __builder2.CloseElement();

        if (items.Count == 0)
        {
            __builder2.OpenElement(9, "p");
            __builder2.AddAttribute(10, "class", "empty");
            __builder2.AddAttribute(11, "style", "margin:0;padding:11px 14px 13px");
            __builder2.AddContent(12, "No " + noun + " in this domain");
            __builder2.CloseElement();
        }
        else
        {
            __builder2.OpenElement(13, "div");
            __builder2.AddAttribute(14, "class", "tally");
            foreach (var (label, count) in Tally(items))
            {
                __builder2.OpenElement(15, "span");
                __builder2.OpenElement(16, "b");
                __builder2.AddContent(17, count);
                __builder2.CloseElement();
                // Labels are lowercased to read as a running phrase next to their counts.
                __builder2.AddContent(18, label.ToLowerInvariant());
                __builder2.CloseElement();
            }
            __builder2.CloseElement();

            __builder2.OpenElement(19, "div");
            __builder2.AddAttribute(20, "class", "gt");
            // data-cmp lets styling switch the grid between one and two state columns.
            __builder2.AddAttribute(21, "data-cmp", Compared is null ? "0" : "1");
            __builder2.AddAttribute(22, "style", "margin-top:8px");
            __builder2.OpenElement(23, "div");
            __builder2.AddAttribute(24, "class", "hd");
            __builder2.OpenElement(25, "span");
            __builder2.AddContent(26, column);
            __builder2.CloseElement();
            __builder2.AddMarkupContent(27, "\n");
            __builder2.OpenElement(28, "span");
            // The first state column is headed with the selected review's short name, or "Now" for
            // the live plan.
            __builder2.AddContent(29, Review?.Short ?? "Now");
            __builder2.CloseElement();
            if (Compared is not null)
            {
                __builder2.OpenElement(30, "span");
                __builder2.AddContent(31, Compared.Short);
                __builder2.CloseElement();
            }
            __builder2.CloseElement();

            foreach (var goal in items)
            {
                __builder2.OpenElement(32, "button");
                __builder2.AddAttribute(33, "class", "gr");
                __builder2.AddAttribute(34, "type", "button");
                // Each row opens its objective by id through OnGoal; the lambda captures this
                // pass's goal.
                __builder2.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGoal.InvokeAsync(goal.ObjectiveId)));
                __builder2.OpenElement(36, "span");
                __builder2.AddAttribute(37, "class", "stm");
                __builder2.OpenElement(38, "b");
                __builder2.AddContent(39, StatementAt(goal, Review));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(40, "\n");
                __builder2.OpenElement(41, "i");
                __builder2.AddContent(42, Subtitle(goal));
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(43, "\n");
                // The first cell uses Review, so it is live when Review is null; the second is
                // added only while comparing, using the compared review.
                __builder2.AddContent(44, Cell(goal, Review));
                if (Compared is not null)
                {
                    __builder2.AddContent(45, Cell(goal, Compared));
                }
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
        }

        __builder2.CloseElement();
    };

    private RenderFragment Cell(PlanGoalDto goal, PlanReviewDto? review) => __builder2 =>
    {
        // here is the objective's snapshot in the given review, and is always null when review is
        // null.
        var here = review?.Goals.GetValueOrDefault(goal.ObjectiveId);
        var state = ClientPlanRules.StateAt(Plan, goal, review);
        __builder2.OpenElement(0, "span");
        __builder2.AddAttribute(1, "class", "stt");
        // A pending state with no snapshot shows the fixed pending badge and waiting text and no
        // progress. This path is reached when the goal is not yet active, whether read live or at
        // a review.
        if (here is null && state.Label == ClientPlanRules.Pending.Label)
        {
            __builder2.OpenElement(2, "span");
            __builder2.AddAttribute(3, "class", "row");
            __builder2.OpenElement(4, "span");
            __builder2.AddAttribute(5, "class", "bd");
            __builder2.AddAttribute(6, "data-s", "new");
            __builder2.AddContent(7, ClientPlanRules.Pending.Label);
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(8, "\n");
            __builder2.AddMarkupContent(9, "<span class=\"row\"><span class=\"pr\">Waiting for the service agreement to be signed</span></span>");
        }
        else if (here is null && review is not null)
        {
            __builder2.AddMarkupContent(10, "<span class=\"na\">Not in that review</span>");
        }
        else
        {
            // Live reads use the goal's own ladders and milestones. Snapshot reads fall back to
            // live ladders when the snapshot has none, but never borrow live milestones; those
            // fall back to an empty list instead.
            var progress = here is null
                ? ClientPlanRules.ProgressOf(goal.Ladders, goal.Milestones, state)
                : ClientPlanRules.ProgressOf(
                    here.Ladders.Count > 0 ? here.Ladders : goal.Ladders,
                    here.Milestones.Count > 0 ? here.Milestones : [], state);

            __builder2.OpenElement(11, "span");
            __builder2.AddAttribute(12, "class", "row");
            __builder2.OpenElement(13, "span");
            __builder2.AddAttribute(14, "class", "bd");
            __builder2.AddAttribute(15, "data-s", Tone(state.Tone));
            __builder2.AddContent(16, state.Label);
            // A non-empty decision is shown in italics inside the state badge.
            if (state.Decision is { Length: > 0 } decision)
            {
                __builder2.OpenElement(17, "i");
                __builder2.AddContent(18, decision);
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            __builder2.CloseElement();

            // The bar needs both HasBar and a non-null Fraction; otherwise only the words line
            // follows.
            if (progress is { HasBar: true, Fraction: { } fraction })
            {
                __builder2.OpenElement(19, "span");
                __builder2.AddAttribute(20, "class", "row");
                __builder2.OpenElement(21, "span");
                __builder2.AddAttribute(22, "class", "pbar");
                __builder2.AddAttribute(23, "data-s", Tone(state.Tone));
                __builder2.OpenElement(24, "span");
                __builder2.AddAttribute(25, "class", "pfill");
                // The bar width comes from WidthStep, while the number beside it is the plain
                // rounded percent, so the two may differ. Example: a fraction of 0.333 prints
                // "33%".
                __builder2.AddAttribute(26, "style", "width:" + ClientPlanRules.WidthStep(fraction) + "%");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(27, "\n");
                __builder2.OpenElement(28, "span");
                __builder2.AddAttribute(29, "class", "pct");
                __builder2.AddContent(30, (int)Math.Round(fraction * 100));
                __builder2.AddContent(31, "%");
                __builder2.CloseElement();
                __builder2.CloseElement();
            }

            __builder2.OpenElement(32, "span");
            __builder2.AddAttribute(33, "class", "row");
            __builder2.OpenElement(34, "span");
            __builder2.AddAttribute(35, "class", "pr");
            __builder2.AddContent(36, progress.Words);
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
    };

    /// <summary>One risk with its badge, its details and the objectives it is linked to.</summary>
    private RenderFragment RiskRow(PlanRiskDto risk) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rkr");
        builder.OpenElement(2, "b");
        // Untitled risks get a placeholder so the row always has a heading.
        builder.AddContent(3, risk.Title is { Length: > 0 } ? risk.Title : "(Untitled risk)");
        builder.CloseElement();

        // With a review, the badge shows the action RiskAction derives from that review and takes
        // its tone from that action. Live, both the word and the tone come from the risk itself.
        var action = Review is { } review ? ClientPlanRules.RiskAction(review, risk) : ClientPlanRules.LiveRiskWord(risk);
        var tone = Review is null ? ClientPlanRules.LiveRiskTone(risk) : ClientPlanRules.RiskActionTone(action);
        var linked = LinkedGoals(risk);

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "bd");
        builder.AddAttribute(6, "data-s", tone);
        builder.AddContent(7, action);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\n");
        builder.OpenElement(9, "i");
        builder.AddContent(10, RiskSub(risk));
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "rkf");
        // Passing null as the empty text makes Prose return nothing for blank fields, so only
        // filled-in risk fields appear. Safeguards and emergency procedures are tagged "safe"
        // through data-k.
        builder.AddContent(14, Prose("Description", risk.Description, null));
        builder.AddContent(15, Prose("Triggers", risk.Triggers, null));
        builder.AddContent(16, Prose("Early warning signs", risk.EarlyWarningSigns, null));
        builder.AddContent(17, Prose("Symptoms", risk.Symptoms, null));
        builder.AddContent(18, Prose("Support guidance", risk.SupportGuidance, null));
        builder.AddContent(19, Prose("Safeguards", risk.Safeguards, null, "safe"));
        builder.AddContent(20, Prose("Emergency procedures", risk.EmergencyProcedures, null, "safe"));
        builder.AddContent(21, Prose("Resolved because", risk.ResolvedReason, null));
        builder.AddContent(22, Prose("Notes", risk.Notes, null));
        if (linked.Count > 0)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "fld");
            builder.AddMarkupContent(25, "<span>Linked to</span>\n");
            builder.OpenElement(26, "p");
            // Linked objectives are joined with newlines into one paragraph, each prefixed by its
            // kind, for example "Goal: statement", with a placeholder for a blank statement.
            builder.AddContent(27, string.Join("\n", linked.Select(g =>
                g.KindDisplay + ": " + (g.Statement is { Length: > 0 } statement ? statement : "(Untitled goal)"))));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>One routine outside any objective, with its actions and details.</summary>
    private RenderFragment RoutineRow(PlanRoutineDto routine) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rkr");
        builder.OpenElement(2, "b");
        builder.AddContent(3, routine.Name is { Length: > 0 } ? routine.Name : "(Untitled routine)");
        builder.CloseElement();
        // The priority badge is drawn only when a priority text exists, and always with the "bad"
        // tone.
        if (!string.IsNullOrEmpty(routine.PriorityDisplay))
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "bd");
            builder.AddAttribute(6, "data-s", "bad");
            builder.AddContent(7, routine.PriorityDisplay);
            builder.CloseElement();
        }
        builder.OpenElement(8, "i");
        builder.AddContent(9, RoutineSub(routine));
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n");

        builder.OpenComponent<PlanRoutineActs>(11);
        builder.AddComponentParameter(12, "Routine", routine);
        // Shown is passed as true only when no comparison is open.
        builder.AddComponentParameter(13, "Shown", Compared is null);
        builder.AddComponentParameter(14, "OnEdit", OnEditRoutine);
        builder.AddComponentParameter(15, "OnDelete", OnDeleteRoutine);
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "rkf");
        // As for risks, blank instructions and safeguards are left out rather than marked empty.
        builder.AddContent(19, Prose("Instructions", routine.Instructions, null));
        builder.AddContent(20, Prose("Safeguards", routine.Safeguards, null, "safe"));
        builder.CloseElement();

        builder.CloseElement();
    };

    /// <summary>A ladder tone as a data-s value; "neutral" and empty draw no colour.</summary>
    private static string? Tone(string tone) => tone is "neutral" or "" ? null : tone;

    /// <summary>One empty-able block of prose with its label above it.</summary>
    private RenderFragment? Prose(string label, string? text, string? empty = "Not recorded", string? kind = null)
        => string.IsNullOrEmpty(text) && empty is null ? null : __builder2 =>
    {
        __builder2.OpenElement(0, "div");
        __builder2.AddAttribute(1, "class", "fld");
        __builder2.AddAttribute(2, "data-k", kind);
        __builder2.OpenElement(3, "span");
        __builder2.AddContent(4, label);
        __builder2.CloseElement();
        __builder2.AddMarkupContent(5, "\n");
        __builder2.OpenElement(6, "p");
        __builder2.AddAttribute(7, "data-empty", string.IsNullOrEmpty(text) ? "1" : null);
        __builder2.AddContent(8, string.IsNullOrEmpty(text) ? empty : text);
        __builder2.CloseElement();
        __builder2.CloseElement();
    };

    /// <summary>A risk's line under its name — what it is and how bad, for what it hits.</summary>
    private static string RiskSub(PlanRiskDto risk) => ProfileFormat.JoinMeta(
        string.IsNullOrEmpty(risk.Category) ? "No category" : risk.Category,
        string.IsNullOrEmpty(risk.ProbabilityDisplay) || string.IsNullOrEmpty(risk.SeverityDisplay)
            ? "Probability and severity not assessed" : risk.ProbabilityDisplay + " / " + risk.SeverityDisplay) ?? string.Empty;

    /// <summary>What a routine runs on and how often, for the line under its title.</summary>
    private static string RoutineSub(PlanRoutineDto routine) => ProfileFormat.JoinMeta(
        ProfileFormat.JoinParts(", ", routine.TimeDisplay, routine.DaysDisplay), routine.Frequency,
        routine.CanDefer ? "Can be deferred" : "Cannot be deferred") ?? string.Empty;

    /// <summary>
    /// The invariant culture keeps a "." decimal point whatever the user's culture, as CSS and SVG
    /// require; "0.##" keeps at most two decimals, so 50 gives "50%" and 33.333 gives "33.33%".
    /// </summary>
    private static string Pct(double value) => value.ToString("0.##", CultureInfo.InvariantCulture) + "%";
    /// <summary>
    /// Same formatting as Pct, but with no unit, for SVG attributes.
    /// </summary>
    private static string Num(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// One review as drawn on the rating chart, and whether it is the review
    /// being read or the one being compared against.
    /// </summary>
    private sealed record ChartPoint(int ReviewId, string Short, string Type, string Title, int Rating, string Stage, bool IsSelected, bool IsCompared);
}
