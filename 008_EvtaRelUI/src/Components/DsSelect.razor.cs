/*
 * Renders a select whose options are the given start and end pairs. Each option's value is
 * SupervisionView.Stamp of its start, and its text is SupervisionView.Span of the pair. The
 * current Value is matched through the same stamp. On change, the chosen option's stamp is read
 * back with FromStamp, and the result goes to ValueChanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Components;

/// <summary>
/// A drop-down of time slots, each named by its span; the value is the start of the one picked.
/// </summary>
public class DsSelect : ComponentBase
{
    [Parameter] public string? Id { get; set; }

    [Parameter] public IReadOnlyList<(DateTime Start, DateTime End)> Options { get; set; } = [];

    [Parameter] public string? ClassName { get; set; }

    [Parameter] public DateTime? Value { get; set; }

    [Parameter] public EventCallback<DateTime?> ValueChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "id", Id);
        builder.AddAttribute(2, "class", ClassName);
        // Value is written with the same Stamp the options use, so a Value equal to an option's
        // Start selects that option. A null Value writes an empty string.
        builder.AddAttribute(3, "value", Value is { } v ? SupervisionView.Stamp(v) : "");
        builder.AddAttribute(4, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => ValueChanged.InvokeAsync(SupervisionView.FromStamp(e.Value as string))));
        foreach (var (start, end) in Options)
        {
            builder.OpenElement(5, "option");
            builder.AddAttribute(6, "value", SupervisionView.Stamp(start));
            builder.AddContent(7, SupervisionView.Span(start, end));
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
