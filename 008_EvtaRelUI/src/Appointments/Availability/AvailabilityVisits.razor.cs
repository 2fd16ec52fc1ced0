/*
 * Renders a titled section listing appointment visits, or nothing at all when there are no visits
 * and no Empty text. A header shows the title, as a small span when Compact is set and as an h3
 * otherwise, plus a count badge when the list is non-empty. Each visit then becomes a list row
 * with its time range (optionally prefixed by its day), its title and How text, and its duration.
 * All wording comes from AvailabilityWords, computed from each visit's Start and End.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Appointments.Availability;

public class AvailabilityVisits : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public string Head { get; set; } = "";

    [Parameter]
    public string? Empty { get; set; }

    [Parameter]
    public bool WithDay { get; set; } = true;

    [Parameter]
    public bool Compact { get; set; }

    [Parameter]
    [EditorRequired]
    public IReadOnlyList<ApptZoneVisitDto> Visits { get; set; } = Array.Empty<ApptZoneVisitDto>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An Empty of "" is not null, so it still renders the header and a blank placeholder; only
        // null suppresses the whole section.
        if (Visits.Count == 0 && Empty == null)
            return;

        // Sequence numbers are fixed literals per source position so Blazor's diff can match the
        // same element across renders; inside the loop each row reuses the same numbers.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "abl-sec");
        builder.AddAttribute(2, "data-compact", Compact ? "1" : "0");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "abl-sh");
        // Compact swaps the heading for a span styled like the count badge; both branches show the
        // same Head text.
        if (Compact)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "abl-k abl-vh");
            builder.AddContent(7, Head);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(8, "h3");
            builder.AddAttribute(9, "class", "abl-st");
            builder.AddContent(10, Head);
            builder.CloseElement();
        }
        // The count badge is omitted when the list is empty, so an empty section shows only the
        // title and the Empty text.
        if (Visits.Count > 0)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "abl-k");
            builder.AddContent(13, Visits.Count);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (Visits.Count > 0)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "azn-gl");
            builder.AddAttribute(16, "role", "list");
            foreach (var visit in Visits)
            {
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "azn-gr");
                builder.AddAttribute(19, "role", "listitem");

                // The range text is computed once per visit and reused in either display form.
                var when = AvailabilityWords.Span(visit.Start, visit.End);
                builder.OpenElement(20, "span");
                builder.AddAttribute(21, "class", "azn-gt");
                // With WithDay true the text is the day, then " · ", then the range; with WithDay
                // false it is the range alone.
                builder.AddContent(22, WithDay ? AvailabilityWords.Day(visit.Start) + " · " + when : when);
                builder.CloseElement();
                // A literal space between the inline spans keeps their text apart when the markup
                // is read as plain text.
                builder.AddMarkupContent(23, " ");

                builder.OpenElement(24, "span");
                builder.AddAttribute(25, "class", "azn-gn");
                builder.OpenElement(26, "b");
                builder.AddContent(27, visit.Title);
                builder.CloseElement();
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "abl-k");
                builder.AddContent(30, visit.How);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(31, " ");

                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "azn-gk");
                builder.AddContent(34, AvailabilityWords.Duration(visit.Start, visit.End));
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            // Reached only when Empty is non-null, because the early return handles an empty list
            // with a null Empty.
            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "abl-k abl-none");
            builder.AddContent(37, Empty);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
