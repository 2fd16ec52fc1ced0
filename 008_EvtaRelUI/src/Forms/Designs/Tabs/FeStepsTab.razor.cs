/*
 * Renders the steps of the draft held by the context's editor as a list of rows, then a button to
 * add a step. Each row shows the step's one-based position, its name and a grid of labelled cells
 * whose text comes from the private helpers below, which query the editor (`Ed`) and its draft
 * body. Clicking a row, or its pencil button, invokes the context's `Open` callback with the
 * step's index; the add button invokes it with null. The component keeps no state of its own, so
 * every render reads the current draft afresh.
 */
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Tabs;

/// <summary>The design's steps in order, each row opening its step for editing, with a button
/// at the end to add another step.</summary>
public class FeStepsTab : ComponentBase
{
    /// <summary>
    /// Supplies the editor, the `Open` callback and the `Positions` and `Tiers` used in wording;
    /// every member dereferences it, so it must be set.
    /// </summary>
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

    private Raldalio.Client.Forms.Designs.FormDraftEditor Ed => Ctx.Ed;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fd-rows");
        // With no steps, only this note and the add button are rendered.
        if (Ed.Body.Steps.Count == 0)
            builder.AddMarkupContent(2, "<span class=\"fd-k\">No steps. The form closes when it is filed.</span>");

        // The sequence numbers inside the loop repeat on every iteration, which the renderer
        // accepts for content built in a loop; rows carry no keys, so they are matched by position
        // when the list changes.
        for (var i = 0; i < Ed.Body.Steps.Count; i++)
        {
            // Copies the loop variable so each click lambda keeps its own index; capturing `i`
            // directly would give every lambda the shared final value, equal to `Count`.
            var at = i;
            var step = Ed.Body.Steps[at];

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "fd-row fd-row-tall");

            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "fd-chip-s");
            // Shown one-based, so the first step reads 1.
            builder.AddContent(7, at + 1);
            builder.CloseElement();

            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "fd-rmain");
            // System steps still open on click, but only to be read about; they get no pencil
            // button further down.
            builder.AddAttribute(11, "title", step.System ? "About this step" : "Edit step");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open.Invoke(new FeOpenStep(at))));

            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "fd-badges");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "fd-rl");
            builder.AddContent(17, step.Name);
            builder.CloseElement();
            if (step.System)
                builder.AddMarkupContent(18, "<span class=\"fd-bdg\" data-t=\"fixed\">System</span>");
            builder.CloseElement();

            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "fd-grid3");
            Cell(builder, 21, "fd-cell", "Who acts", Who(step));
            Cell(builder, 22, "fd-cell", "Decisions", Decisions(step));
            Cell(builder, 23, "fd-cell", "Target", Target(step));
            Cell(builder, 24, "fd-cell", "Fills", Fills(step));

            // Shown only when the step has at least one action; each action is named by its kind's
            // `Title`, or by the raw `Kind` string when `KindOf` returns null, so two actions read
            // "A, then B".
            var actions = FormStepActions.Of(step, Ed.Key);
            if (actions != null && actions.Count > 0)
                Cell(builder, 25, "fd-cell fd-span2", "When approved",
                    string.Join(", then ", actions.Select(a => FormStepActions.KindOf(a.Kind)?.Title ?? a.Kind)));

            // This cell and the next appear only when there is something to report, while "Skipped
            // when" is always shown and reads "Never" when no level skips the step.
            var closes = Ed.ClosesAt(step);
            if (closes != null && closes.Count > 0)
                Cell(builder, 26, "fd-cell fd-span2", "Closes here", Ed.WhenLevels(closes));

            if (Ed.ActionsGoTo(step) is { } goesTo)
                Cell(builder, 27, "fd-cell fd-span2", "Actions go to", goesTo.Name + ", to give out");

            Cell(builder, 28, "fd-cell fd-span2", "Skipped when", Skipped(step));
            builder.CloseElement();
            builder.CloseElement();

            // The pencil button opens the same step as the row button and is left out for system
            // steps.
            if (!step.System)
            {
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "type", "button");
                builder.AddAttribute(31, "class", "fd-ico");
                builder.AddAttribute(32, "title", "Edit step");
                builder.AddAttribute(33, "aria-label", "Edit " + step.Name);
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open.Invoke(new FeOpenStep(at))));
                builder.OpenComponent<DsStrokeIcon>(35);
                builder.AddComponentParameter(36, "Kind", "pencil");
                builder.AddComponentParameter(37, "Size", "14px");
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(38, "button");
        builder.AddAttribute(39, "type", "button");
        builder.AddAttribute(40, "class", "fd-add");
        builder.AddAttribute(41, "data-tour", "forms-add-step");
        // A null index asks the opener for a new step rather than an existing one.
        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open.Invoke(new FeOpenStep(null))));
        builder.OpenComponent<DsStrokeIcon>(43);
        builder.AddComponentParameter(44, "Kind", "plus");
        builder.AddComponentParameter(45, "Size", "13px");
        builder.CloseComponent();
        builder.AddContent(46, " Add a step");
        builder.CloseElement();

        builder.CloseElement();
    }

    // One labelled value in a row's grid, in its own sequence region.
    private static void Cell(RenderTreeBuilder builder, int sequence, string css, string label, string value)
    {
        // The region makes the inner sequence numbers 0 to 7 local, so one helper serves several
        // cells without clashing with the caller's numbers.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", css);
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "fd-k");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "fd-cv");
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private string Who(FormStepDef st)
    {
        // When the performer is set per level, that wording replaces any single person.
        if (Ed.WhoByLevel(st)) return "Set per level";
        // A tuple default from FirstOrDefault has a null Label, so an unmatched person falls back
        // to the generic wording below.
        var person = Ed.RecordPeople.FirstOrDefault(p => p.Who.Kind == st.Who.Kind && p.Who.Role == st.Who.Role).Label;
        return person ?? Raldalio.Client.Forms.Designs.FormDesignWords.Who(st.Who, Ctx.Positions, Ctx.Tiers);
    }

    private string Decisions(FormStepDef st)
    {
        if (st.System) return "Closes the form when the pay run is finalised";
        if (st.Decisions.Count == 0) return "None chosen";
        // `HandOn` becomes two entries when the step closes the form at any level; for example,
        // decisions [`HandOn`] on such a step read "Send on, Close", while other decisions get one
        // word each.
        return string.Join(", ", st.Decisions.SelectMany(d => d == FormDecision.HandOn && Ed.ClosesAt(st).Count > 0
            ? new[] { "Send on", "Close" } : new[] { Raldalio.Client.Forms.Designs.FormDesignWords.Decision(d) }));
    }

    /// <summary>
    /// System steps have no target; otherwise per-level targets win over the step's own
    /// `TargetHours`.
    /// </summary>
    private string Target(FormStepDef st) =>
        st.System ? "None" : Ed.TargetByLevel(st) ? "Set per level" : Raldalio.Client.Forms.Designs.FormDesignWords.Hours(st.TargetHours);

    private string Fills(FormStepDef st)
    {
        // Lists, in section order, the titles of sections whose `Step` equals this step's key.
        var names = Ed.Body.Sections.Where(s => s.Step == st.Key).Select(s => s.Title).ToList();
        return names.Count == 0 ? "No section" : string.Join(", ", names);
    }

    private string Skipped(FormStepDef st)
    {
        var levels = Ed.SkippedAt(st);
        return levels == null || levels.Count == 0 ? "Never" : Ed.WhenLevels(levels);
    }
}
