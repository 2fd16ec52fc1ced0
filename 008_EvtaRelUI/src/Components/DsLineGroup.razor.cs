/*
 * Renders a group heading, either plain or wrapped in a banded span when Band is set, followed by
 * a container that holds the group's rows from ChildContent.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

public class DsLineGroup : ComponentBase
{
    // A heading over a run of DsLine rows; with Band the heading wears a coloured band.
    [Parameter, EditorRequired] public string Label { get; set; } = "";
    [Parameter] public string? Band { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sr-grp");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sr-gl");
        // Any non-null Band, even an empty string, wraps the label in the band span and sets
        // data-band.
        if (Band is not null)
        {
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "ds-band");
            builder.AddAttribute(6, "data-band", Band);
            builder.AddContent(7, Label);
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(8, Label);
        }
        builder.CloseElement();

        // Adds a whitespace text node between the heading and the rows container.
        builder.AddMarkupContent(9, "\r\n    ");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "sr-gr");
        builder.AddContent(12, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }
}
