using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

/// <summary>
/// <b>The key under a chart</b> — one chip per band, in the band's tone, with the band's label and the
/// number behind it. The swatches are aria-hidden; the labels carry the meaning.
///
/// <para><see cref="Counts"/> is keyed by band <see cref="DsChartKey.Key"/>, not by label, because a
/// band's key and its label need not read the same.</para>
/// </summary>
public class ChartLegend : ComponentBase
{
    /// <summary>The bands, each drawn in its tone.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<DsChartKey> Keys { get; set; } = [];
    /// <summary>One figure per band, to the right of its label.</summary>
    [Parameter] public IReadOnlyDictionary<string, string>? Counts { get; set; }
    /// <summary>The line drawn across the bands — its own swatch and wording, since it is not part of the stack.</summary>
    [Parameter] public string? Line { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "ul");
        __builder.AddAttribute(1, "class", "dsc-legend");
        foreach (DsChartKey key in Keys)
        {
            __builder.OpenElement(2, "li");
            __builder.AddAttribute(3, "class", "dsc-lk");
            __builder.OpenElement(4, "span");
            __builder.AddAttribute(5, "class", "dsc-sw");
            // The tone is looked up against the whole key list, not the key alone.
            __builder.AddAttribute(6, "data-tone", DsChart.Tone(Keys, key.Key));
            // The swatch is hidden from assistive technology; the label beside it carries the
            // meaning.
            __builder.AddAttribute(7, "aria-hidden", "true");
            __builder.CloseElement();
            __builder.AddMarkupContent(8, " ");
            __builder.OpenElement(9, "span");
            __builder.AddContent(10, key.Label);
            __builder.CloseElement();
            // A band with no entry in Counts, or an empty one, gets no figure element at all.
            if (Counts?.GetValueOrDefault(key.Key) is { Length: > 0 } count)
            {
                __builder.OpenElement(11, "b");
                __builder.AddContent(12, count);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // The line's chip comes after every band and only when the wording is non-empty. Its
        // swatch is marked with data-line instead of a tone.
        if (Line is { Length: > 0 } line)
        {
            __builder.OpenElement(13, "li");
            __builder.AddAttribute(14, "class", "dsc-lk");
            __builder.AddMarkupContent(15, "<span class=\"dsc-sw\" data-line=\"1\" aria-hidden=\"true\"></span>");
            __builder.OpenElement(16, "span");
            __builder.AddContent(17, line);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
