/*
 * Draws up to two read-only sections of a shift's detail: the pay-and-charge rows and the pay line
 * rows as payroll will see them. Each section is drawn only when its part of `Detail` is present
 * and its row builder returns at least one row, so an empty part leaves no heading either. Nothing
 * is kept between renders; every render reads straight from `Detail`.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// What is done about the shift on the pay side: what a worker is owed for it
/// and where the matching charge went, and its pay line as payroll will have
/// it. Each part appears only once there is a line of it to say.
/// </summary>
public class VisitPayCharge : ComponentBase
{
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // `DetailRows.PayCharge` turns the part into label/value rows; the pattern checks both for
        // null and for `Count > 0`, so a part with no rows draws nothing.
        if (Detail.PayCharge is { } payCharge && DetailRows.PayCharge(payCharge) is { Count: > 0 } rows)
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "avd-sec");
            __builder.OpenElement(2, "h3");
            __builder.AddAttribute(3, "class", "avd-sh");
            // Charge is named in the heading only when the `Charge` list has entries; an empty
            // list gives just "Pay".
            __builder.AddContent(4, payCharge.Charge.Count > 0 ? "Pay and charge" : "Pay");
            __builder.CloseElement();
            __builder.AddMarkupContent(5, "\r\n        ");
            __builder.OpenElement(6, "div");
            __builder.AddAttribute(7, "class", "avd-rows");
            foreach (var row in rows)
            {
                __builder.OpenElement(8, "span");
                __builder.AddContent(9, row.Label);
                __builder.OpenElement(10, "b");
                __builder.AddContent(11, row.Value);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Sequence numbers carry on from 12 instead of restarting, because both sections share one
        // render tree and the diff matches elements by sequence number.
        if (Detail.PayLine is { } payLine && PayLineWords.Rows(payLine) is { Count: > 0 } lines)
        {
            __builder.OpenElement(12, "section");
            __builder.AddAttribute(13, "class", "avd-sec");
            __builder.OpenElement(14, "h3");
            __builder.AddAttribute(15, "class", "avd-sh");
            // The "once approved" wording needs both flags to be true; either one alone gives the
            // plain heading.
            __builder.AddContent(16, payLine.WhenApproved && payLine.InFile ? "Pay line, once approved" : "Pay line");
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\r\n        ");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "avd-rows");
            foreach (var line in lines)
            {
                __builder.OpenElement(20, "span");
                // An empty tone passes null, so the `data-t` attribute is left off that row
                // instead of being written empty.
                __builder.AddAttribute(21, "data-t", line.Tone.Length > 0 ? line.Tone : null);
                __builder.AddContent(22, line.Label);
                __builder.OpenElement(23, "b");
                __builder.AddContent(24, line.Value);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
