/*
 * Builds the assessment step shown when a person's support type changes, listing the live goals,
 * support needs and risks and what happens to each. Everything branches on
 * Session.HoldsObjectives: when the new type cannot hold objectives, every item is shown as
 * becoming inactive with no choice, and otherwise each row gets a keep/make-inactive control.
 * Choices are written into the session's per-item extras under the item's key and read back from
 * the assessment's ObjectiveExtras, so the header counts, per-group counts and row highlights all
 * follow the stored decisions. Items flagged IsNew are left out of every list and count.
 */
namespace EvtaRel.UI.Profile.Assessment.Steps;

using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Assessment;
using EvtaRel.UI.Profile.Assessment.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

public class AsmtSwitchStep : ComponentBase
{
    /// <summary>
    /// Added as raw markup beside the warning text, so it must stay static; the count and names
    /// next to it go in as encoded content instead.
    /// </summary>
    private const string WarningIcon =
        "<i aria-hidden=\"true\"><svg width=\"15\" height=\"15\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.7\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M8 2.4 14.2 13H1.8z\"></path><path d=\"M8 6.4v3.2\"></path><path d=\"M8 11.4v.1\"></path></svg></i>";

    /// <summary>
    /// The option values must match the two strings Decision accepts; any other stored Action is
    /// read back as undecided.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> Decisions =
    [
        new("keep", "Keep active"),
        new("inactive", "Make inactive"),
    ];

    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = null!;

    private Raldalio.Application.DTOs.Plan.PlanAssessmentDto A => Session.Assessment;

    /// <summary>
    /// True means the new support type keeps objectives, so each live item needs an explicit choice
    /// rather than being dropped.
    /// </summary>
    private bool ToFull => Session.HoldsObjectives;
    private string Previous => AssessmentWords.SupportTypeName(A.Extras.PreviousSupportType).ToLowerInvariant();
    private string Now => AssessmentWords.SupportTypeName(A.Extras.SupportType).ToLowerInvariant();

    /// <summary>
    /// Objectives added in this assessment (IsNew) are left out, so only items already on the plan
    /// are listed.
    /// </summary>
    private IEnumerable<Raldalio.Application.DTOs.Plan.PlanAssessmentObjectiveDto> Live(MyPlanObjectiveType type) =>
        A.Objectives.Where(o => !o.IsNew && o.ObjectiveType == type);

    /// <summary>
    /// Counts every non-new objective of any type plus every non-new risk, and is shown in the lead
    /// and the inactive warning.
    /// </summary>
    private int Total => A.Objectives.Count(o => !o.IsNew) + A.Risks.Count(r => !r.IsNew);

    /// <summary>
    /// Rebuilt on every read, so HeadNote, GroupNote and the render loop each see the current
    /// assessment data; a group with no matching items still appears, with an empty Rows list.
    /// </summary>
    private IReadOnlyList<Group> Groups =>
    [
        new("Live goals",
            Live(MyPlanObjectiveType.Goal).Select(o =>
                new Row(o.Key, o.Statement ?? "(no statement)",
                    Session.Domain(o.LifeDomainId)?.Name ?? "",
                    [
                        DomainVocab.StateWord(o),
                        ObjectiveRow.Progress(o) ?? "No ladder or milestones",
                        o.LastJournal is { } j ? "Last journal " + AssessmentWords.Ago(j) : "No journals",
                    ])).ToList()),
        new("Live support needs",
            Live(MyPlanObjectiveType.SupportNeed).Select(o =>
                new Row(o.Key, o.Statement ?? "(no statement)",
                    Session.Domain(o.LifeDomainId)?.Name ?? "",
                    [
                        DomainVocab.Levels.FirstOrDefault(l => l.Value == o.SupportLevel).Label ?? o.SupportLevel.ToString(),
                        o.Routines.Count == 1 ? "1 routine" : $"{o.Routines.Count} routines",
                    ])).ToList())
            { Foot = "Support needs are decided here for the same reason goals are — " + Now + " has nowhere to keep them." },
        new("Live risks",
            A.Risks.Where(r => !r.IsNew).Select(r =>
                new Row(r.Key, r.Summary ?? "(no summary)",
                    Session.Domain(r.LifeDomainId)?.Name ?? "",
                    [
                        DomainVocab.RiskLevel(r.Probability, r.Severity) ?? "Not rated",
                        (DomainVocab.Likelihoods.FirstOrDefault(x => x.Value == r.Probability).Label ?? r.Probability.ToString())
                            + " × " + (DomainVocab.Severities.FirstOrDefault(x => x.Value == r.Severity).Label ?? r.Severity.ToString()),
                    ])).ToList()),
    ];

    /// <summary>
    /// In full mode, counts undecided rows across all groups; for example 3 rows with one decided
    /// gives "2 still to decide", and zero open rows gives "All decided".
    /// </summary>
    private string HeadNote =>
        !ToFull
            ? Previous + " → " + Now
            : Groups.Sum(g => g.Rows.Count(r => Decision(r.Key) is null)) is var open && open > 0
                ? $"{open} still to decide"
                : "All decided";

    private string Lead => !ToFull
        ? $"{Session.FirstName}'s support type changes from {Previous} to {Now}. The domains keep a rating, a target and who supports them — there is nowhere in this plan for a goal, a support need or a risk."
        : $"{Session.FirstName}'s support type changes from {Previous} to {Now}, so nothing carries forward on its own this time. Each of the {Total} live items needs a decision.";

    /// <summary>
    /// In full mode, 4 rows with 1 stored decision reads "1 of 4 decided"; otherwise only the row
    /// count is given.
    /// </summary>
    private string GroupNote(Group group) => !ToFull
        ? $"{group.Rows.Count} — all become inactive"
        : $"{group.Rows.Count(r => Decision(r.Key) is not null)} of {group.Rows.Count} decided";

    /// <summary>
    /// Returns the stored action only if it is exactly "keep" or "inactive"; a missing key or any
    /// other value counts as undecided.
    /// </summary>
    private string? Decision(string key) =>
        A.Extras.ObjectiveExtras.TryGetValue(key, out var e) &&
        (e.Action == "keep" || e.Action == "inactive") ? e.Action : null;

    /// <summary>
    /// Writes through Session.ObjectiveExtras(key) and then flags the session as changed; the
    /// re-render after the segment's callback then recomputes the counts from the stored value.
    /// </summary>
    private void Decide(string key, string action)
    {
        Session.ObjectiveExtras(key).Action = action;
        Session.MarkChanged();
    }

    /// <summary>
    /// Sequence numbers are fixed literals and repeat on each loop pass, letting Blazor's diff
    /// match the same element across renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "as-pg");
        builder.AddAttribute(2, "data-cols", "1");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "as-col");

        builder.OpenElement(5, "section");
        builder.AddAttribute(6, "class", "as-card");
        builder.OpenComponent<DsCardHead>(7);
        builder.AddComponentParameter(8, "Title", "What carries over");
        builder.AddComponentParameter(9, "Rule", true);
        builder.AddComponentParameter(10, "CountWords", HeadNote);
        builder.CloseComponent();
        // Literal newlines between inline elements keep the same whitespace the markup template
        // would produce.
        builder.AddMarkupContent(11, "\n");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "as-cb");
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "as-sec");
        builder.AddContent(16, Lead);
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "as-mut");
        builder.AddContent(20, "Nothing here changes ");
        builder.AddContent(21, Session.FirstName);
        builder.AddContent(22, "'s plan today. The decisions are applied when the assessment is approved, and staff keep working to the current plan until then.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The warning block is only rendered when the new type cannot hold objectives, because
        // there is nothing to decide.
        if (!ToFull)
        {
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "as-gap");
            builder.OpenElement(25, "b");
            builder.AddMarkupContent(26, WarningIcon + "All ");
            builder.AddContent(27, Total);
            builder.AddContent(28, " become inactive. There is no decision to make here.");
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n");
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "as-sec");
            builder.AddContent(32, "They stay readable on the last plan and in each item's own timeline, and come back as a choice if ");
            builder.AddContent(33, Session.FirstName);
            builder.AddContent(34, " moves to direct or flexible support again. Nothing is deleted.");
            builder.CloseElement();
            builder.CloseElement();
        }

        foreach (var group in Groups)
        {
            builder.OpenElement(35, "section");
            builder.AddAttribute(36, "class", "as-card");
            builder.OpenComponent<DsCardHead>(37);
            builder.AddComponentParameter(38, "Title", group.Name);
            builder.AddComponentParameter(39, "Level", 3);
            builder.AddComponentParameter(40, "Rule", true);
            builder.AddComponentParameter(41, "CountWords", GroupNote(group));
            builder.CloseComponent();
            builder.AddMarkupContent(42, "\n");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "as-cb");

            // An empty group still renders its card, with "None." in place of rows.
            if (group.Rows.Count == 0)
            {
                builder.AddMarkupContent(45, "<span class=\"as-mut\">None.</span>");
            }

            foreach (var row in group.Rows)
            {
                var decision = Decision(row.Key);
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "as-swr");
                // "1" marks a row still awaiting a choice, which only happens in full mode; rows
                // in the inactive-only mode are always "0".
                builder.AddAttribute(48, "data-todo", ToFull && decision is null ? "1" : "0");
                builder.OpenElement(49, "b");
                builder.AddContent(50, row.Text);
                builder.CloseElement();
                builder.AddMarkupContent(51, "\n");
                builder.OpenElement(52, "span");
                builder.AddAttribute(53, "class", "as-swm");
                builder.OpenElement(54, "span");
                builder.AddContent(55, row.Domain);
                builder.CloseElement();
                foreach (var meta in row.Meta)
                {
                    builder.OpenElement(56, "span");
                    builder.AddContent(57, meta);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(58, "\n");
                builder.OpenElement(59, "span");
                builder.AddAttribute(60, "class", "as-swd");
                if (ToFull)
                {
                    builder.OpenComponent<DsSegment>(61);
                    builder.AddComponentParameter(62, "Options", Decisions);
                    builder.AddComponentParameter(63, "Value", decision);
                    // The lambda captures this iteration's row, so each segment writes to its own
                    // item's key.
                    builder.AddComponentParameter(64, "ValueChanged",
                        EventCallback.Factory.Create<string>(this, value => Decide(row.Key, value)));
                    // View-only sessions still show the current choice but cannot change it.
                    builder.AddComponentParameter(65, "Disabled", Session.IsViewOnly);
                    builder.AddComponentParameter(66, "Small", true);
                    builder.AddComponentParameter(67, "AriaLabel", "What happens to " + row.Text);
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(68, "<span class=\"as-swt\">Becomes inactive</span>");
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            if (!string.IsNullOrEmpty(group.Foot))
            {
                builder.OpenElement(69, "span");
                builder.AddAttribute(70, "class", "as-mut");
                builder.AddContent(71, group.Foot);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Foot is optional and only rendered when non-empty; only the support-needs group sets it.
    /// </summary>
    private sealed record Group(string Name, IReadOnlyList<Row> Rows, string? Foot = null);

    /// <summary>
    /// Key ties the row to its extras entry; Meta holds the short status phrases shown after the
    /// domain name.
    /// </summary>
    private sealed record Row(string Key, string Text, string Domain, IReadOnlyList<string> Meta);
}
