/*
 * Draws each outcome in the design's body as a row and adds a final button. A row's click invokes
 * Ctx.Open with an FeOpenOutcome holding that outcome's index; the add button passes null instead.
 * The body is read through Ctx.Ed on every render, so the rows follow the current body each time
 * the tab renders.
 */
using Raldalio.Client.Forms.Designs;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Tabs;

/// <summary>How the form can end: each outcome with what it counts as and what reaches it, a row
/// opening its outcome for editing, and a button at the end to add another.</summary>
public class FeOutcomesTab : ComponentBase
{
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

    private Raldalio.Core.Forms.FormDefinitionBody Body => Ctx.Ed.Body;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fd-rows");
        // The empty message replaces the rows only; the add button below is still drawn.
        if (Body.Outcomes.Count == 0)
            builder.AddMarkupContent(2, "<span class=\"fd-k\">No outcomes</span>");

        for (var i = 0; i < Body.Outcomes.Count; i++)
        {
            // at copies i for this pass. Capturing i itself would give every row's click the final
            // value of the loop counter.
            var at = i;
            var outcome = Body.Outcomes[at];

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "fd-row");
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "fd-rmain");
            builder.AddAttribute(8, "title", "Edit outcome");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open.Invoke(new FeOpenOutcome(at))));
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "fd-rl");
            builder.AddContent(12, outcome.Label);
            builder.CloseElement();
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "fd-k");
            // The grey line is the result words, a middle dot, then the reach words. The reach
            // words are worked out with the whole body in hand.
            builder.AddContent(15, FormDesignWords.Result(outcome.Result) + " · " + FormDesignWords.Reach(outcome, Body));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "fd-add");
        // The add button sends a null index where the rows send a position.
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open.Invoke(new FeOpenOutcome(null))));
        builder.OpenComponent<DsStrokeIcon>(20);
        builder.AddComponentParameter(21, "Kind", "plus");
        builder.AddComponentParameter(22, "Size", "13px");
        builder.CloseComponent();
        builder.AddContent(23, " Add an outcome");
        builder.CloseElement();

        builder.CloseElement();
    }
}
