/*
 * Shows, for each line that DetailPlaceCompare.Of builds from the detail's KmOptions, what was
 * rostered next to what happened, with one table row per line headed by the line's End. Rows
 * marked Different get a data-d attribute on their outcome cell and a visible "Different" label
 * after the outcome and its How text. When Of returns null or an empty list, the component renders
 * no table, caption or header.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Detail;

/// Rostered radius then what happened (adr 0130): the two cards side by side
/// carry no wording of their own, and on a phone they stack; this says which is
/// which, and where they differ it says so out loud rather than only by colour
/// (adr 0056). Nothing on screen when there is nothing to show.
public class VisitPlaceCompare : ComponentBase
{
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Of runs again on every render, so the table follows whatever Detail the parent passes in
        // most recently.
        var lines = DetailPlaceCompare.Of(Detail.KmOptions);
        if (lines is not null && lines.Count > 0)
        {
            __builder.OpenElement(0, "table");
            __builder.AddAttribute(1, "class", "avd-cmp");
            __builder.AddMarkupContent(2, "<caption class=\"avd-k\">Rostered and what happened</caption>\r\n        ");
            // The empty first cell sits above the row-header column, so the two column headers
            // line up over the rostered and outcome cells.
            __builder.AddMarkupContent(3,
                "<thead><tr><td></td><th scope=\"col\">Rostered</th><th scope=\"col\">What happened</th></tr></thead>\r\n        ");
            __builder.OpenElement(4, "tbody");
            // Every row reuses sequence numbers 5 to 22 and sets no key, so on re-render Blazor
            // diffs the rows by their position.
            foreach (var line in lines)
            {
                __builder.OpenElement(5, "tr");
                __builder.OpenElement(6, "th");
                __builder.AddAttribute(7, "scope", "row");
                __builder.AddContent(8, line.End);
                __builder.CloseElement();
                __builder.AddMarkupContent(9, "\r\n                    ");
                __builder.OpenElement(10, "td");
                __builder.OpenElement(11, "b");
                __builder.AddContent(12, line.Rostered);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(13, "\r\n                    ");
                __builder.OpenElement(14, "td");
                // A null value makes Blazor leave the attribute out, so data-d="1" appears only on
                // rows that differ and styling can select them.
                __builder.AddAttribute(15, "data-d", line.Different ? "1" : null);
                __builder.OpenElement(16, "b");
                __builder.AddContent(17, line.Happened);
                __builder.CloseElement();
                __builder.OpenElement(18, "span");
                __builder.AddContent(19, line.How);
                __builder.CloseElement();
                if (line.Different)
                {
                    __builder.OpenElement(20, "em");
                    __builder.AddAttribute(21, "class", "avd-cmp-d");
                    __builder.AddContent(22, "Different");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
