/*
 * Draws each PanelRow as a swatch, a label with an optional sub-line, and a bold figure, all
 * inside one section div; an empty Rows gives an empty section.
 */
using EvtaRel.UI.Appointments.Panel;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// The paid-hours card's rows: a swatch, the label with its optional sub-line, and the figure; warning rows are toned.
/// </summary>
public class HoursRows : ComponentBase
{
    /// <summary>The parent-built table's rows.</summary>
    [Parameter] public IEnumerable<PanelRow> Rows { get; set; } = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "hp-sec");
        // The rows are enumerated on every render, and the sequence numbers repeat on each pass
        // with no keys, so Blazor matches rows by position.
        foreach (var row in Rows)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "hp-row");
            // A null attribute value is left out, so only warning rows carry data-t.
            builder.AddAttribute(4, "data-t", row.Warn ? "warn" : null);

            builder.OpenElement(5, "i");
            builder.AddAttribute(6, "data-seg", row.Swatch);
            builder.AddAttribute(7, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n            ");

            builder.OpenElement(9, "span");
            builder.AddContent(10, row.Label);
            // Null or empty Sub text adds no small element.
            if (!string.IsNullOrEmpty(row.Sub))
            {
                builder.OpenElement(11, "small");
                builder.AddContent(12, row.Sub);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n            ");

            builder.OpenElement(14, "b");
            builder.AddContent(15, row.Figure);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
