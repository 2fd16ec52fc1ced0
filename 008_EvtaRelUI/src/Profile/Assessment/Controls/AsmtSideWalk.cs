/*
 * Renders a row of three parts: a back arrow button, the caller's content in a middle div, and a
 * forward arrow button. Each button runs its side's Go action when clicked. A button is disabled
 * when its side is missing or has no Go. In that case its aria-label names the direction and
 * EndNoun instead of the side's title.
 */
using EvtaRel.UI.Profile.Assessment.Domain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Controls;

// A record's or a part's title with an arrow either side that walks to the one before and after it.
// With nothing that way the arrow stays, disabled, and says there is no previous or next EndNoun.
public class AsmtSideWalk : ComponentBase
{
    [Parameter] public AsmtStripSide? Previous { get; set; }
    [Parameter] public AsmtStripSide? Next { get; set; }
    [Parameter] public string EndNoun { get; set; } = "one";
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Each fragment numbers its own frames, so the two arrows can both use sequences 0 to 10
    /// without clashing.
    /// </summary>
    RenderFragment Arrow(AsmtStripSide? side, string glyph, string word) => builder =>
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "as-sa");
        builder.AddAttribute(3, "disabled", side?.Go is null);
        builder.AddAttribute(4, "title", side?.Title);
        // With word "Previous" and EndNoun "part", a missing side reads "No previous part".
        builder.AddAttribute(5, "aria-label", side?.Go is not null ? side.Title : $"No {word.ToLowerInvariant()} {EndNoun}");
        // Go is null-checked again, so clicking a side without an action does nothing. Passing
        // this as the receiver makes the component re-render after the click.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { side?.Go?.Invoke(); }));
        builder.OpenComponent<DomainGlyph>(7);
        builder.AddComponentParameter(8, "Kind", glyph);
        builder.AddComponentParameter(9, "Size", "12px");
        builder.AddComponentParameter(10, "Stroke", "2");
        builder.CloseComponent();
        builder.CloseElement();
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "as-walk");
        builder.AddContent(2, Arrow(Previous, "left", "Previous"));
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "as-wm");
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
        builder.AddContent(6, Arrow(Next, "right", "Next"));
        builder.CloseElement();
    }
}
