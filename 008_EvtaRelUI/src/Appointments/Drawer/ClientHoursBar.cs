/*
 * Draws a client's hours as one hidden-from-screen-readers span of five segments, whose percentage
 * widths come from a single HoursGuide.Of(Hours) reading: hours before, open, this visit, hours
 * before that run over, and this visit's overrun. When that reading says Over and supplies a Mark,
 * a marker is placed at that left offset. With Legend set, entries from HoursGuide.Legend(Hours)
 * are listed under the bar.
 */
namespace EvtaRel.UI.Appointments.Drawer;

using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;

/// <summary>
/// A client's hours as one bar: the hours before, what is open, this visit's share and anything
/// over, with a mark where the limit falls and an optional legend. <see cref="HoursGuide"/> owns
/// the maths.
/// </summary>
public class ClientHoursBar : ComponentBase
{
    /// <summary>
    /// Not null-checked here, and handed unchanged to both HoursGuide calls.
    /// </summary>
    [Parameter][EditorRequired] public ApptClientHoursDto? Hours { get; set; }

    /// <summary>The larger bar.</summary>
    [Parameter] public bool Big { get; set; }

    /// <summary>Shows the legend under the bar.</summary>
    [Parameter] public bool Legend { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Read once, so every segment and the mark come from the same reading.
        var p = HoursGuide.Of(Hours);
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "abk-hb");
        __builder.AddAttribute(2, "data-g", "1");
        __builder.AddAttribute(3, "data-w", "1");
        // Blazor leaves out an attribute whose value is null, so data-big appears only on the
        // larger bar.
        __builder.AddAttribute(4, "data-big", Big ? "1" : null);
        __builder.AddAttribute(5, "aria-hidden", "true");
        __builder.OpenElement(6, "i");
        __builder.AddAttribute(7, "style", Width(p.Before));
        __builder.CloseElement();
        __builder.OpenElement(8, "i");
        __builder.AddAttribute(9, "data-open", "1");
        __builder.AddAttribute(10, "style", Width(p.Open));
        __builder.CloseElement();
        __builder.OpenElement(11, "i");
        __builder.AddAttribute(12, "data-add", "1");
        __builder.AddAttribute(13, "style", Width(p.This));
        __builder.CloseElement();
        __builder.OpenElement(14, "i");
        __builder.AddAttribute(15, "data-over", "1");
        __builder.AddAttribute(16, "style", Width(p.BeforeOver));
        __builder.CloseElement();
        __builder.OpenElement(17, "i");
        __builder.AddAttribute(18, "data-add", "1");
        __builder.AddAttribute(19, "data-over", "1");
        __builder.AddAttribute(20, "style", Width(p.ThisOver));
        __builder.CloseElement();
        // The mark needs both conditions; being over without a Mark draws nothing.
        if (p.Over) {
            if (p.Mark is { } mark) {
                __builder.OpenElement(21, "b");
                __builder.AddAttribute(22, "class", "abk-hbm");
                __builder.AddAttribute(23, "style", "left:" + mark.ToString("0.#", CultureInfo.InvariantCulture) + "%");
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
        if (Legend)
        {
            var key = HoursGuide.Legend(Hours);
            // Matches null as well as an empty list, so no empty legend box is written.
            if (key is { Count: > 0 })
            {
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "abk-hgl");
                foreach (var k in key)
                {
                    __builder.OpenElement(26, "span");
                    __builder.AddAttribute(27, "data-k", k.Kind);
                    // Each entry gets an empty swatch before its words.
                    __builder.AddMarkupContent(28, "<i aria-hidden=\"true\"></i>");
                    __builder.AddContent(29, k.Words);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
        }
    }

    /// <summary>
    /// Invariant culture keeps a dot separator; 62.46 gives "width:62.5%", and 40 gives
    /// "width:40%".
    /// </summary>
    static string Width(double pct) => "width:" + pct.ToString("0.#", CultureInfo.InvariantCulture) + "%";
}
