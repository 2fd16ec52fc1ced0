namespace EvtaRel.UI.Shell;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

/// <summary>The full-width notice that work is being kept on this computer until Raldalio answers.</summary>
public class HeldWorkBand : ComponentBase
{
    /// <summary>What the band says; the held work's own sentence.</summary>
    [Parameter] public string? Sentence { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mx-band ob-band");
        builder.AddAttribute(2, "data-tone", "info");
        builder.AddAttribute(3, "role", "status");
        builder.AddMarkupContent(4, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "mx-band-verb");
        builder.AddContent(7, Sentence);
        builder.CloseElement();
        builder.CloseElement();
    }
}
