/*
 * Shows the item being acted on in one line: its kind and optional model, its ident in a
 * monospaced face, then where it is. Kind, office and holder names all come from the cascaded
 * context's Index, so a PropFlowContext must be cascaded above this component.
 */
using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Property;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Property.Flows;

/// <summary>The item the flow is to act on — its kind, model and ident, and
/// where it stands now (its office, or whose it is and since when) — on one
/// small line.</summary>
public class PropSubject : ComponentBase
{
    [CascadingParameter] public PropFlowContext Ctx { get; set; } = null!;

    [Parameter, EditorRequired] public PropertyItemRowDto Item { get; set; } = null!;

    /// <summary>
    /// Items not issued show their office. Issued items show their holder, followed by " · since "
    /// and the stamped date only when Since has a value.
    /// </summary>
    private string Where => Item.Status != PropertyStatus.Issued
        ? Ctx.Index.OfficeName(Item.OfficeId)
        : $"{Ctx.Index.HeldBy(Item)}{(Item.Since is { } d ? " · since " + PropertyRules.Stamp(d, "d MMM yyyy") : "")}";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-it pf-subject");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "pf-it-t");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "pf-k");
        // The model is appended whenever it is non-null, so an empty model still adds the
        // separator.
        builder.AddContent(6, Ctx.Index.KindName(Item) + (Item.Model is { } model ? " · " + model : ""));
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n        ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "pf-v pf-mono");
        builder.AddContent(10, Item.Ident);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(11, "\r\n    ");
        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "pf-k");
        builder.AddContent(14, Where);
        builder.CloseElement();
        builder.CloseElement();
    }
}
