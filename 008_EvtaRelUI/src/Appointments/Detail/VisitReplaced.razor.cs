/*
 * Shows the shifts this one replaced, one block to a shift, and does nothing when there are none.
 * For each replaced shift, DetailReplaced.Rows supplies the labelled rows, and rows marked Struck
 * draw their value struck through. An open button per shift appears only when the host wires
 * OnSlide; a click calls the host with a VisitSlide for that shift.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// The shifts this one replaced: one block to a shift, its rows saying what changed, and a button that
/// opens it where the host can slide to it.
/// </summary>
public class VisitReplaced : ComponentBase
{
    [Parameter, EditorRequired] public required ApptShiftDetailDto Detail { get; set; }

    // Opens a replaced shift; without it, no open buttons are drawn.
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>
    /// When the detail is seen as a client, the slide carries the first client's id, or null if the
    /// card lists no clients; otherwise the id is always null.
    /// </summary>
    private Task OpenAsync(ApptReplacedDto r) => OnSlide.InvokeAsync(new VisitSlide(r.Key, Detail.AsClient ? Detail.Card.Clients.FirstOrDefault()?.ClientId : null));

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        var replaced = Detail.Replaced;
        // A null or empty Replaced list draws nothing, not even the heading.
        if (replaced is not { Count: > 0 })
            return;

        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "avd-sec avd-rpl");
        __builder.OpenElement(2, "h3");
        __builder.AddAttribute(3, "class", "avd-sh");
        __builder.AddContent(4, DetailReplaced.Heading(replaced));
        __builder.CloseElement();
        // Each loop pass gets its own shift variable, so every button's lambda opens the shift of
        // its own block.
        foreach (var shift in replaced)
        {
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "avd-rows avd-rpi");
            foreach (var row in DetailReplaced.Rows(shift, Detail.AsClient))
            {
                __builder.OpenElement(7, "span");
                __builder.AddContent(8, row.Label);
                __builder.OpenElement(9, "b");
                // A struck row wraps its value in an s element inside the bold, so it reads as a
                // value that was replaced.
                if (row.Struck)
                {
                    __builder.OpenElement(10, "s");
                    __builder.AddContent(11, row.Value);
                    __builder.CloseElement();
                }
                else
                {
                    __builder.AddContent(12, row.Value);
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // Checking HasDelegate keeps buttons off the screen when a click would reach no
            // handler.
            if (OnSlide.HasDelegate)
            {
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "avd-acts");
                __builder.OpenElement(15, "button");
                __builder.AddAttribute(16, "type", "button");
                __builder.AddAttribute(17, "class", "dcancel");
                __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(shift)));
                __builder.AddContent(19, DetailReplaced.OpenLabel(shift));
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    }
}
