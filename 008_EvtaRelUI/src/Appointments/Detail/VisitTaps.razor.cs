/*
 * Renders the client's taps on a visit as an ordered list, when DetailTaps.Shows accepts the
 * detail. DetailTaps produces the rows and all the wording, including the title, each tap's label,
 * time, place and answers. This component adds tags for withdrawn, far-away or uncertain taps and
 * a group for the answers. No state is kept, and every render derives everything from Detail.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// The client's taps on the visit, oldest first: what each one was, when
/// and where it was made, and what the client answered. A tap taken back,
/// made away from the place, or with an uncertain location is tagged.
/// </summary>
public partial class VisitTaps : ComponentBase
{
    /// <summary>The shift's visit or group.</summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // If Shows is false, the whole section, including its heading, is left out.
        if (DetailTaps.Shows(Detail))
        {
            // Rows is built once per render, and the same list feeds both the count in the header
            // and the list items, so they cannot disagree.
            var rows = DetailTaps.Rows(Detail);

            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "avd-sec");
            __builder.OpenElement(2, "h3");
            __builder.AddAttribute(3, "class", "avd-sh");
            __builder.AddContent(4, DetailTaps.Title(Detail));
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "avd-shr");
            __builder.AddContent(7, DetailTaps.Count(rows.Count));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\r\n        ");
            __builder.OpenElement(9, "ol");
            __builder.AddAttribute(10, "class", "avd-taps");
            // The list's accessible name repeats the title and states the order, because the
            // visual heading does not say oldest first.
            __builder.AddAttribute(11, "aria-label", DetailTaps.Title(Detail) + ", oldest first");

            foreach (var t in rows)
            {
                __builder.OpenElement(12, "li");
                __builder.AddAttribute(13, "class", "avd-tap");
                // data-withdrawn is present only on taken-back taps, and the "Taken back" tag
                // below is shown as well.
                __builder.AddAttribute(14, "data-withdrawn", t.Withdrawn ? "1" : null);
                __builder.OpenElement(15, "span");
                __builder.AddAttribute(16, "class", "avd-tap-h");
                __builder.OpenElement(17, "b");
                __builder.AddContent(18, t.What);
                __builder.CloseElement();

                if (t.Withdrawn)
                {
                    __builder.AddMarkupContent(19, "<span class=\"avd-tap-tag\">Taken back</span>");
                }

                // Far takes precedence over Uncertain, so a tap shows at most one location tag,
                // while it may also carry the "Taken back" tag.
                if (t.Far)
                {
                    __builder.AddMarkupContent(20, "<span class=\"avd-tap-tag\" data-w=\"1\">Away from the place</span>");
                }
                else if (t.Uncertain)
                {
                    __builder.AddMarkupContent(21, "<span class=\"avd-tap-tag\">Location uncertain</span>");
                }

                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n                    ");
                __builder.OpenElement(23, "span");
                __builder.AddAttribute(24, "class", "avd-k");
                __builder.AddContent(25, t.When);
                __builder.CloseElement();

                // A tap with no place has no place span. A far tap's place is flagged with data-w
                // like its tag.
                var place = t.Place;
                if (place is not null)
                {
                    __builder.OpenElement(26, "span");
                    __builder.AddAttribute(27, "class", "avd-k");
                    __builder.AddAttribute(28, "data-w", t.Far ? "1" : null);
                    __builder.AddContent(29, place);
                    __builder.CloseElement();
                }

                // The answers group is emitted only when there is at least one answer, so taps
                // without answers have no empty header.
                if (t.Answers.Count > 0)
                {
                    __builder.OpenElement(30, "span");
                    __builder.AddAttribute(31, "class", "avd-tap-said");
                    __builder.AddAttribute(32, "role", "group");
                    __builder.AddAttribute(33, "aria-label", "What they answered");
                    // The visible header is aria-hidden because the group's aria-label already
                    // gives the same words, so a screen reader does not hear them twice.
                    __builder.AddMarkupContent(34, "<span class=\"avd-tap-said-h\" aria-hidden=\"true\">What they answered</span>");

                    foreach (var a in t.Answers)
                    {
                        __builder.OpenElement(35, "span");
                        __builder.AddAttribute(36, "class", "avd-tap-a");
                        __builder.AddContent(37, a);
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
}
