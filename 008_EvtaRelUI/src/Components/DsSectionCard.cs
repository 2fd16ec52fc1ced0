using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>A card holding one section of a pane: its title line, a lead sentence under it, then what it holds.</summary>
public class DsSectionCard : ComponentBase
{
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Lead { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "ds-section-card");
        builder.OpenComponent<DsCardHead>(2);
        builder.AddComponentParameter(3, nameof(DsCardHead.Title), Title);
        builder.CloseComponent();
        if (!string.IsNullOrEmpty(Lead))
        {
            builder.OpenElement(4, "p");
            builder.AddAttribute(5, "class", "ds-section-lead");
            builder.AddContent(6, Lead);
            builder.CloseElement();
        }
        builder.AddContent(7, ChildContent);
        builder.CloseElement();
    }
}
