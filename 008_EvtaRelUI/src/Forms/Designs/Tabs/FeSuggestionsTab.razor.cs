/*
 * Renders the draft's suggested actions as rows, then a button to add another. Each row shows the
 * action text, a badge when it must be done before the form closes, and cells for its condition,
 * recipient and due time. The row and its pencil button both invoke the context's `Open` callback
 * with the suggestion's index, and the add button invokes it with null. Nothing is cached: each
 * render reads `Ctx.Ed.Body` again.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Designs.Tabs;

/// <summary>The form's suggested actions, each row opening its suggestion for editing, with a
/// button at the end to add another.</summary>
public class FeSuggestionsTab : ComponentBase
{
    /// <summary>
    /// Supplies the editor whose body is listed, the `Open` callback and the `Positions` and
    /// `Tiers` passed to the recipient wording; it must be set before rendering.
    /// </summary>
    [Parameter, EditorRequired] public FeContext Ctx { get; set; } = null!;

    private Raldalio.Core.Forms.FormDefinitionBody Body => Ctx.Ed.Body;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fd-rows");
        // With no suggestions, only this note and the add button appear.
        if (Body.Suggestions.Count == 0)
            builder.AddMarkupContent(2, "<span class=\"fd-k\">No suggested actions</span>");

        for (var i = 0; i < Body.Suggestions.Count; i++)
        {
            // Copies the loop variable so each click lambda opens its own row; the shared `i`
            // would equal `Count` by the time a click fires.
            var at = i;
            var suggestion = Body.Suggestions[at];

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "fd-row fd-row-tall");

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "class", "fd-rmain");
            builder.AddAttribute(8, "title", "Edit suggested action");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open.Invoke(new FeOpenSuggestion(at))));

            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "fd-badges");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "fd-rl");
            builder.AddContent(14, suggestion.What);
            builder.CloseElement();
            if (suggestion.Must)
                builder.AddMarkupContent(15, "<span class=\"fd-bdg\">Must be done before it closes</span>");
            builder.CloseElement();

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "fd-grid3");
            // A suggestion without a condition reads "Always"; otherwise the condition is worded
            // by `FormDesignWords.Condition`, which is handed the whole body as well.
            Cell(builder, 18, "Suggested when", suggestion.When is { } condition
                ? Raldalio.Client.Forms.Designs.FormDesignWords.Condition(condition, Body)
                : "Always");
            Cell(builder, 19, "Given to", Raldalio.Client.Forms.Designs.FormDesignWords.Who(suggestion.Who, Ctx.Positions, Ctx.Tiers));
            // Only exactly 1 takes the singular; any other value, 0 included, is plural, so 0
            // reads "In 0 days".
            Cell(builder, 20, "Due", suggestion.DueDays == 1 ? "In 1 day" : $"In {suggestion.DueDays} days");
            builder.CloseElement();
            builder.CloseElement();

            // Unlike the steps list, every suggestion gets a pencil button, opening the same index
            // as the row.
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "fd-ico");
            builder.AddAttribute(24, "title", "Edit suggested action");
            builder.AddAttribute(25, "aria-label", "Edit " + suggestion.What);
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open.Invoke(new FeOpenSuggestion(at))));
            builder.OpenComponent<DsStrokeIcon>(27);
            builder.AddComponentParameter(28, "Kind", "pencil");
            builder.AddComponentParameter(29, "Size", "14px");
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "type", "button");
        builder.AddAttribute(32, "class", "fd-add");
        // A null index asks the opener for a new suggestion.
        builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Open.Invoke(new FeOpenSuggestion(null))));
        builder.OpenComponent<DsStrokeIcon>(34);
        builder.AddComponentParameter(35, "Kind", "plus");
        builder.AddComponentParameter(36, "Size", "13px");
        builder.CloseComponent();
        builder.AddContent(37, " Add a suggested action");
        builder.CloseElement();

        builder.CloseElement();
    }

    // One labelled value in a row's grid, in its own sequence region.
    private static void Cell(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        // The region keeps the inner sequence numbers 0 to 7 apart from the caller's 18 to 20, so
        // the three cells can reuse them.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "fd-cell");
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
}
